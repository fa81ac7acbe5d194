/*
 * WelcomeGate's marker, kept in a temp folder that stands in for the roaming application data
 * folder (on Linux .NET reads it from XDG_CONFIG_HOME), so the real user's folder is never touched.
 */
using System;
using System.IO;
using Xunit;

namespace SyroTra.Tests
{
    public class WelcomeGateTests : IDisposable
    {
        private readonly string? savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string folder = Directory.CreateTempSubdirectory("syrotra").FullName;

        public WelcomeGateTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedConfigHome);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Marker_UnlocksOnlyWhenItHoldsTheMarkerValue()
        {
            Assert.Equal(folder, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            Assert.False(WelcomeGate.IsUnlocked());

            WelcomeGate.SetUnlocked();
            Assert.True(WelcomeGate.IsUnlocked());

            string marker = Assert.Single(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
            File.WriteAllText(marker, "unlocked_v1 \n");
            Assert.True(WelcomeGate.IsUnlocked());
            File.WriteAllText(marker, "Unlocked_v1");
            Assert.False(WelcomeGate.IsUnlocked());

            WelcomeGate.SetUnlocked();
            WelcomeGate.ClearUnlocked();
            Assert.False(WelcomeGate.IsUnlocked());
        }
    }
}
