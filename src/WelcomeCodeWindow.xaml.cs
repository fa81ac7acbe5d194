/*
 * Modal dialog that App shows when no unlock marker exists. It compares the typed code with
 * WelcomeGate's code and reports the outcome through DialogResult, which App uses to choose
 * between opening the main window and shutting down. A match also writes the marker, so later
 * launches skip this dialog.
 */
using System;
using System.Windows;
using System.Windows.Navigation;

namespace SyroTra
{
    public partial class WelcomeCodeWindow : Window
    {
        public WelcomeCodeWindow()
        {
            InitializeComponent();
            CodeBox.Focus();
        }

        private void Unlock_Click(object sender, RoutedEventArgs e)
        {
            // Surrounding whitespace is ignored but case is not: the ordinal comparison requires
            // exactly the same characters.
            string entered = (CodeBox.Text ?? "").Trim();
            if (string.Equals(entered, WelcomeGate.UnlockCode, StringComparison.Ordinal))
            {
                WelcomeGate.SetUnlocked();
                // App's ShowDialog call returns this value, and true is the only result that leads
                // to the main window.
                DialogResult = true;
                Close();
                return;
            }

            MessageBox.Show(
                this,
                "That Welcome Code is not correct.\n\nVisit RendaTor.com to get the current code.",
                "Incorrect Code",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // A false result makes App shut the application down.
            DialogResult = false;
            Close();
        }

        private void WebsiteLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = e.Uri.AbsoluteUri,
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(psi);
            }
            catch
            {
                MessageBox.Show(this, "Could not open the website in your browser.");
            }

            e.Handled = true;
        }
    }
}
