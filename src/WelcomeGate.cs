/*
 * Persists whether the welcome code has been accepted, as a small text file under the user's
 * roaming application data folder. IsUnlocked treats the gate as open only when that file exists
 * and, after trimming, holds exactly the marker value; any read failure counts as locked.
 * SetUnlocked creates the folder and writes the value, and ClearUnlocked deletes the file,
 * ignoring any error.
 */
using System;
using System.IO;

namespace SyroTra
{
    /// <summary>Unlock marker for the free-tools welcome screen (Audio Compressor).</summary>
    internal static class WelcomeGate
    {
        private const string ProductFolderName = "Compressor";
        private const string MarkerFileName = "welcome_unlocked.txt";
        /// <summary>
        /// Changing this value relocks every install, because previously written files no longer
        /// match.
        /// </summary>
        private const string MarkerValue = "unlocked_v1";

        public static string UnlockCode => "FreeRendaTorTools";

        /// <summary>
        /// Recomputed on every access as roaming app data, then a fixed vendor folder, then
        /// Compressor, then the marker file name.
        /// </summary>
        private static string MarkerPath
        {
            get
            {
                string appData = Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData);
                return Path.Combine(appData, "RendaTor", ProductFolderName, MarkerFileName);
            }
        }

        public static bool IsUnlocked()
        {
            try
            {
                if (!File.Exists(MarkerPath))
                    return false;
                // Trim lets a file with a trailing newline or spaces still match.
                string text = File.ReadAllText(MarkerPath).Trim();
                return string.Equals(text, MarkerValue, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        public static void SetUnlocked()
        {
            string? folder = Path.GetDirectoryName(MarkerPath);
            if (string.IsNullOrEmpty(folder))
                return;
            // CreateDirectory builds every missing level and does nothing if the folder exists;
            // unlike the other two methods, IO errors here reach the caller.
            Directory.CreateDirectory(folder);
            File.WriteAllText(MarkerPath, MarkerValue);
        }

        /// <summary>
        /// Deleting the marker makes the next launch ask for the welcome code again; a missing file
        /// or a failed delete leaves no error behind.
        /// </summary>
        public static void ClearUnlocked()
        {
            try
            {
                if (File.Exists(MarkerPath))
                    File.Delete(MarkerPath);
            }
            catch
            {
            }
        }
    }
}
