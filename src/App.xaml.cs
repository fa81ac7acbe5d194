/*
 * Decides at startup whether to open the main window directly or to require the welcome dialog
 * first, based on WelcomeGate's stored marker. The shutdown mode starts as explicit so that
 * closing the modal dialog does not end the app. Once the main window is shown, the mode switches
 * so that closing that window ends the app.
 */
using System.Windows;

namespace SyroTra
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Do not auto-show MainWindow (StartupUri removed). Keep the app alive while the welcome
            // dialog closes.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            if (WelcomeGate.IsUnlocked())
            {
                MainWindow = new MainWindow();
                MainWindow.Show();
                ShutdownMode = ShutdownMode.OnMainWindowClose;
            }
            else
            {
                var welcome = new WelcomeCodeWindow();
                bool? accepted = welcome.ShowDialog();
                // Any result other than true, including a dialog closed without pressing Unlock,
                // ends the app before any main window exists.
                if (accepted != true)
                {
                    Shutdown();
                    return;
                }

                MainWindow = new MainWindow();
                MainWindow.Show();
                ShutdownMode = ShutdownMode.OnMainWindowClose;
            }
        }
    }
}
