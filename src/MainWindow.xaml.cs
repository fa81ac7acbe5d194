/*
 * Drives the main window. Choosing a file sets both the input path and an output path beside it,
 * and the slider keeps a dB gain in a field. The compress button runs AudioCompressor on a worker
 * task with both buttons disabled until it finishes. After a successful run, Explorer opens with
 * the new file selected, falling back to opening its folder. Failures at each step are shown in
 * message boxes instead of being rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Win32;

namespace SyroTra
{
    public partial class MainWindow : Window
    {
        // These store what the user picked and what we'll save to
        private string? inputFile = null;
        /// <summary>
        /// Assigned only alongside inputFile in BrowseButton_Click and cleared with it when a pick
        /// fails; CompressButton_Click refuses to start without it.
        /// </summary>
        private string? outputFile = null;

        // Gain (dB) applied on top of the fixed -1 dB peak normalization at compress time
        private float userGainDb = 0.0f;

        public MainWindow()
        {
            InitializeComponent();
        }

        // Small helper so we can show pretty error popups
        private void ShowError(string message, string title = "Error")
        {
            MessageBox.Show(this, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        // Small helper so we can show pretty info popups
        private void ShowInfo(string message, string title = "Info")
        {
            MessageBox.Show(this, message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // Browse for a file
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    Filter =
                        "Audio Files (*.wav;*.aiff;*.aif;*.pcm;*.flac;*.alac;*.mp3;*.aac;*.m4a;*.ogg;*.wma;*.amr;*.opus;*.mid;*.midi;*.ra;*.au;*.voc;*.snd)|" +
                        "*.wav;*.aiff;*.aif;*.pcm;*.flac;*.alac;*.mp3;*.aac;*.m4a;*.ogg;*.wma;*.amr;*.opus;*.mid;*.midi;*.ra;*.au;*.voc;*.snd",
                    Title = "Select an audio file"
                };

                // ShowDialog returns true only when a file was confirmed; cancelling leaves any
                // earlier selection in place.
                if (dialog.ShowDialog() == true)
                {
                    inputFile = dialog.FileName;

                    // If something weird happens, treat it like nothing is selected
                    if (string.IsNullOrWhiteSpace(inputFile) || !File.Exists(inputFile))
                    {
                        ShowError("Could not load the selected file.");
                        inputFile = null;
                        outputFile = null;
                        SelectedFileText.Text = "No file selected";
                        StatusText.Text = "Ready";
                        return;
                    }

                    // Prepare output path in the same folder
                    string? folder = Path.GetDirectoryName(inputFile);
                    // GetDirectoryName yields null or empty for a root or a bare path, in which
                    // case the handler returns without building an output path.
                    if (string.IsNullOrEmpty(folder))
                    {
                        ShowError("Could not determine the file folder.");
                        return;
                    }

                    string baseName = Path.GetFileNameWithoutExtension(inputFile);
                    // Example: C:\Music\song.mp3 gives C:\Music\song_compressed.wav, always with a
                    // .wav extension whatever the input format.
                    outputFile = Path.Combine(folder, baseName + "_compressed.wav");

                    SelectedFileText.Text = "Selected: " + Path.GetFileName(inputFile);
                    StatusText.Text = "Ready to compress.";
                }
            }
            catch (Exception ex)
            {
                ShowError("Unexpected error while selecting a file:\n" + ex.Message);
            }
        }

        // Volume slider moved
        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider snaps to whole ticks from -12 to 12, so this always holds an integer dB
            // value; it is only read when compression starts.
            userGainDb = (float)e.NewValue;

            if (VolumeLabel != null)
            {
                string centerTag = userGainDb == 0 ? " (default)" : "";
                // The format +0;-0;0 shows +5, -3 or 0, so positive gains carry an explicit sign.
                VolumeLabel.Text = $"Output Volume: {userGainDb:+0;-0;0} dB{centerTag}";
            }
        }

        // This runs when the big button is clicked
        private async void CompressButton_Click(object sender, RoutedEventArgs e)
        {
            // Checked again because the file may have been moved or deleted since it was picked.
            if (string.IsNullOrWhiteSpace(inputFile) || !File.Exists(inputFile))
            {
                ShowError("Please select an audio file first.", "No File");
                return;
            }

            if (string.IsNullOrWhiteSpace(outputFile))
            {
                ShowError("Output path was not set. Please re-select your file.");
                return;
            }

            StatusText.Text = "Compressing...";

            // Disabling both buttons keeps a second run or a new pick from changing inputFile and
            // outputFile while the worker uses them.
            CompressButton.IsEnabled = false;
            BrowseButton.IsEnabled = false;

            try
            {
                // Run compression on a background thread so the window does not freeze
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // Any exception from decoding, processing or writing surfaces at the await and
                    // is reported by the catch below, after which finally re-enables the buttons.
                    AudioCompressor.Compress(inputFile, outputFile, userGainDb);
                });

                // Execution resumes on the UI thread after the await, which is why the controls
                // can be updated directly here.
                StatusText.Text = "Done. Exported: " + outputFile;

                ShowInfo(
                    "Compression complete!\n\nSaved to:\n" + outputFile);

                // Open the folder where it was saved
                OpenOutputFolder(outputFile);
            }
            catch (Exception ex)
            {
                StatusText.Text = "Error during compression.";
                ShowError(
                    "There was an error while compressing:\n\n" + ex.Message);
            }
            finally
            {
                CompressButton.IsEnabled = true;
                BrowseButton.IsEnabled = true;
            }
        }

        // Helper for "Open Output Folder"
        private void OpenOutputFolder(string path)
        {
            try
            {
                // Avoids opening Explorer on a file that was not written.
                if (!File.Exists(path))
                {
                    ShowError("The output file could not be found after compression.");
                    return;
                }

                // /select shows the file highlighted inside Explorer
                Process.Start("explorer.exe", $"/select,\"{path}\"");
            }
            catch
            {
                // Reached only when starting Explorer with /select throws; opening the plain
                // folder is tried once, and any further failure is ignored.
                try
                {
                    // Fallback: just open the folder if /select doesn't work
                    string? folder = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        Process.Start("explorer.exe", folder);
                    }
                }
                catch
                {
                    // If even that fails, leave it silently
                }
            }
        }

        // Open the website link in the user's default browser
        private void WebsiteLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute must be true on .NET for a URL to open in the default browser;
                // otherwise Process.Start treats the link as an executable name.
                var psi = new ProcessStartInfo
                {
                    FileName = e.Uri.AbsoluteUri,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch
            {
                // Fallback: tell the user the browser could not be opened
                ShowError("Could not open the website in your browser.", "Error");
            }

            // Marked handled in both outcomes, so the Hyperlink does nothing further with the
            // click.
            e.Handled = true;
        }
    }
}
