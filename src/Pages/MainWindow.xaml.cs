/*
 * Runs a PowerPoint presentation in an external viewer and restarts it whenever the source file
 * changes. A presentation chosen at start-up or from the menu is copied to the temp folder, the
 * copy is launched with the viewer picked by LoadViewerPath, and an MD5 hash of the source is kept
 * in pptHash. A one-shot timer then rehashes the source every 2.5 s on a pool thread; on a
 * different hash it copies again and runs StartPresentation on the UI thread. timerShouldRun gates
 * every re-arm, and a minimized window hides to a tray icon.
 */
using LaminaSharp.Classes;
using LaminaSharp.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Shapes;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Microsoft.Win32;
using Icon = System.Drawing.Icon;
using Timer = System.Timers.Timer;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Path = System.IO.Path;
using LicenseManager = LaminaSharp.Classes.LicenseManager;

namespace LaminaSharp
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Executable and switches chosen by LoadViewerPath; StartPresentation joins the switches
        /// with the quoted temp copy path to form the arguments.
        /// </summary>
        private string strViewerExecutable = string.Empty;
        private string strViewerSwitches = string.Empty;
        /// <summary>
        /// pptPresentationPath is the source file that is watched and hashed; strPresentationPath
        /// is the temp copy the viewer actually opens.
        /// </summary>
        private string pptPresentationPath = string.Empty;
        private string strPresentationPath;

        /// <summary>
        /// Cleared before each action that stops or replaces the viewer and set again once watching
        /// resumes; while false, HandleTimer neither compares nor re-arms.
        /// </summary>
        private bool? timerShouldRun = false;
        /// <summary>
        /// Set by VerifyLicense at load and after the licence dialog; gates both automatic start
        /// and Presentation_Open_Click.
        /// </summary>
        private bool? hasValidLicense = false;

        /// <summary>
        /// MD5 of the source when the running copy was started; null until the first successful
        /// StartPresentation, which HandleTimer treats as nothing to watch.
        /// </summary>
        private byte[] pptHash;
        /// <summary>
        /// Static, so every window shares one timer; StartPresentation disposes the old one and
        /// replaces it on each start.
        /// </summary>
        private static System.Timers.Timer timer;
        /// <summary>
        /// The viewer process last started; CloseViewer disposes it and sets it back to null.
        /// </summary>
        private Process process;
        /// <summary>
        /// Created on the first detected change and reused afterwards; StartPresentation hides it
        /// again once a hash has been taken.
        /// </summary>
        private LoadingScreen _loadingScreen;

        public MainWindow()
        {
            InitializeComponent();
            // The tray icon is the way back once OnStateChanged has hidden a minimized window.
            CreateNotifyIcon();
        }

        private void CreateNotifyIcon()
        {
            var ni = new NotifyIcon();
            ni.Icon = new Icon(Application.GetResourceStream(new Uri("favicon.ico", UriKind.Relative)).Stream);
            ni.Visible = true;
            // Disposing on Closed removes the tray icon together with the window instead of
            // leaving it in the tray.
            Closed += (s, e) => ni.Dispose();
            ni.MouseClick += (s, e) => {

                // Only a left click restores; Show undoes the Hide from OnStateChanged, and Normal
                // leaves the minimized state.
                if (e.Button == MouseButtons.Left)
                {
                    Show();
                    WindowState = WindowState.Normal;
                }
            };
        }

        protected override void OnStateChanged(EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                Hide();
            }

            base.OnStateChanged(e);
        }

        /// <summary>
        /// Auto start runs only with a valid licence and when a viewer path resolves.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {         
            // The menu tick mirrors the saved HideLog flag, so the toggle in View_HideLog_Click
            // starts from the right state.
            var hideLog = Properties.Settings.Default.HideLog;
            MenuItem_HideLog.IsChecked = hideLog;

            // Check license
            hasValidLicense = VerifyLicense();

            // ppt viewer laden
            if (LoadViewerPath() && Properties.Settings.Default.AutomaticStart == true && hasValidLicense == true)
            {
                // LoadViewerPath is evaluated first in the condition, so the viewer fields are
                // filled and its missing-path message is logged even when auto start is off.
                pptPresentationPath = Properties.Settings.Default.PresentationPath;
                AddStatusLine("Automatischer Start: " + pptPresentationPath);

                // A failed copy has already been logged inside CopyPresentation; then no viewer
                // starts and no timer is created.
                if (CopyPresentation())
                    StartPresentation();
            }
        }
        
        /// <summary>
        /// Reads the saved name and key and checks them with LicenseManager; on failure it also
        /// shows a blocking error box, both at load and after the licence dialog.
        /// </summary>
        private bool VerifyLicense()
        {
            var tmpLicenseName = Properties.Settings.Default.LicenseName;
            var tmpLicenseKey = Properties.Settings.Default.LicenseKey;

            LicenseManager licenseManager = new LicenseManager();
            if (licenseManager.VerifyLicenseKey(tmpLicenseKey, tmpLicenseName))
            {        
                AddStatusLine("Gültige Lizenz für " + tmpLicenseName + " gefunden");
                return true;
            }
            else
            {
                MessageBox.Show("Keine gültige Lizenz gefunden, bitte hinterlegen Sie eine Lizenz unter Hilfe > Lizenz", "Lamina", MessageBoxButton.OK, MessageBoxImage.Error);
                AddStatusLine("Keine gültige Lizenz gefunden");
                return false;
            }
        }

        /// <summary>
        /// Chooses the executable by priority: the viewer path wins when that file exists,
        /// otherwise the PowerPoint path, each with its own switch; when neither exists it logs and
        /// returns false. On false the fields keep their earlier values.
        /// </summary>
        private bool LoadViewerPath()
        {
            // PowerPoint Pfad laden
            var pptOwnPath = Properties.Settings.Default.PowerPointPath;
            var pptViewerPath = Properties.Settings.Default.PowerPointViewerPath;

            // PowerPoint Viewer anhaengen falls vorhanden
            if (File.Exists(pptViewerPath))
            {
                strViewerExecutable = pptViewerPath;
                strViewerSwitches = @" /F ";
            }

            // PowerPoint Viewer am besten anhaengen, falls nicht vorhanden dann
            // PowerPoint nehmen, falls vorhanden
            else if (File.Exists(pptOwnPath))
            {
                strViewerExecutable = pptOwnPath;
                strViewerSwitches = @" /S ";
            }

            // weder PowerPoint noch PowerPoint Viewer verwendbar
            else
            {
                AddStatusLine("Bitte konfigurieren Sie den Pfad zum PowerPoint Viewer oder PowerPoint");
                return false;

            }
            return true;
        }

        private void Presentation_Open_Click(object sender, RoutedEventArgs e)
        {
            if (hasValidLicense == false)
            {
                MessageBox.Show("Bitte hinterlegen Sie eine gültige Lizenz um eine Präsentation zu starten.", "Präsentation starten", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (LoadViewerPath() == false)
                return;

            // disable the timer timer which could relaunch the presentation
            timerShouldRun = false;
            timer?.Stop();

            var openLaminaDialog = new OpenFileDialog();
            openLaminaDialog.Filter = @"PowerPoint-Präsentationen (*.pptx;*.ppt;*.pps)|*.pptx;*.ppt;*.pps";

            // Open the project if the selection dialog doesn't fail
            if (openLaminaDialog.ShowDialog() == true)
            {
                // A new choice replaces the watched source; if the copy fails, the timer stays
                // stopped and timerShouldRun false, so watching of the previous file ends too.
                pptPresentationPath = openLaminaDialog.FileName;
                if (CopyPresentation())
                    StartPresentation();
                return;
            }

            // Reached only when the dialog is cancelled: watching of the previous presentation
            // resumes.
            timerShouldRun = true;
            timer?.Start();
        }

        /// <summary>
        /// The show always runs from a copy in the temp folder under a new GUID name, keeping the
        /// original's extension, so the viewer never holds the watched file open. Returns false on a
        /// failed copy, so that the callers do not start the show.
        /// </summary>
        private bool CopyPresentation()
        {
            AddStatusLine("Öffne Präsentation " + pptPresentationPath);

            // Presentation kopieren
            var tmpFilename = Path.GetTempPath() + Guid.NewGuid().ToString() + Path.GetExtension(pptPresentationPath);
            // Example: a source named demo.pptx is copied into the temp folder as a new GUID
            // followed by .pptx.
            try
            {
                File.Copy(pptPresentationPath, tmpFilename, true);
            }
            catch (Exception e)
            {
                AddStatusLine("Error: " + e.Message);
                return false;
            }

            AddStatusLine("Präsentation kopiert nach " + tmpFilename);
            // strPresentationPath changes only after a successful copy, so a failed copy leaves
            // the previous temp path in place.
            strPresentationPath = tmpFilename;
            return true;
        }

        /// <summary>
        /// Stops watching before closing the viewer, so no tick can restart the show in between;
        /// nothing restarts until the user opens a presentation again.
        /// </summary>
        private void Presentation_Close_Click(object sender, RoutedEventArgs e)
        {
            timerShouldRun = false;
            timer?.Stop();
            CloseViewer();

        }
        /// <summary>
        /// Restarts the viewer on the current temp copy: stops watching, hides the window, closes
        /// any running viewer, starts a new process, hashes the source and arms a fresh 2.5 s
        /// one-shot timer. It runs on the UI thread, whether from Window_Loaded, the open dialog,
        /// or HandleTimer through Dispatcher.Invoke.
        /// </summary>
        private void StartPresentation()
        {         
            // disable timer temporarily
            timerShouldRun = false;
            timer?.Stop();
            
            // hide window
            this.Hide();

            // close viewer
            CloseViewer();

            // return if presentation is not set
            if (string.IsNullOrEmpty(pptPresentationPath))
                return;

            // Starte presentation
            process = new Process();
            // Arguments become the switches followed by the quoted temp path, such as /S
            // "…\Temp\<guid>.pptx"; the quotes keep a path with spaces as one argument.
            process.StartInfo.FileName = strViewerExecutable;
            process.StartInfo.Arguments = strViewerSwitches + "\"" + strPresentationPath + "\"";

            try
            {
                process.Start();
            }
            catch (Exception e)
            {
                AddStatusLine("Error: " + e.Message);
                // On a failed start the process object is released, and no hash or timer is set
                // up, so this show is not watched.
                process.Dispose();
                process = null;
                return;
            }
       

            AddStatusLine("PowerPoint mit Präsentation " + strPresentationPath + " gestartet");

            // Returning here skips the hash and the timer, so a path without a directory or file
            // name is shown but never watched.
            if (String.IsNullOrEmpty(Path.GetDirectoryName(pptPresentationPath)))
                return;
            if (String.IsNullOrEmpty(Path.GetFileName(pptPresentationPath)))
                return;

            // Read file to get initial hash
            using var md5 = MD5.Create();
            // FileShare.ReadWrite lets the hash read the source even while another program has it
            // open for writing.
            using var fileStream = File.Open(pptPresentationPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            pptHash = md5.ComputeHash(fileStream);

            // Hex form for the log: bytes 0x0A 0xFF give "0A-FF" from BitConverter, then "0aff"
            // after the dashes are removed and the text is lowercased.
            string strChecksum = BitConverter.ToString(pptHash).Replace("-", "").ToLowerInvariant();
            AddStatusLine("Prüfsumme der Präsentation: " + strChecksum);

            // Hides the loading screen that HandleTimer showed before this restart.
            if(_loadingScreen != null && _loadingScreen.IsVisible == true)
            {
                _loadingScreen.Hide();
            }

            // The old timer is disposed before a new one replaces the static field, so the
            // replaced timer fires no more; AutoReset false makes each timer fire once until
            // HandleTimer starts it again.
            timer?.Dispose();
            timer = new Timer
            {
                AutoReset = false,
                Interval = 2500
            };
            
            // Elapsed runs on a thread-pool thread, which is why HandleTimer reaches the window
            // only through Dispatcher.Invoke.
            timer.Elapsed += (sender, e) => HandleTimer();
            timerShouldRun = true;
            timer.Start();
        }

        /// <summary>
        /// Runs once per tick: rehashes the source and, when the hash differs, shows the loading
        /// screen, copies the file and restarts the show on the UI thread; otherwise it re-arms the
        /// timer while timerShouldRun is true. Hashing and copying happen on the timer thread.
        /// </summary>
        private void HandleTimer()
        {
            // A tick that was already queued when watching was turned off ends here without
            // re-arming.
            if (timerShouldRun == false)
            {
                AddStatusLine("timerShouldRun is false");
                
                return;
            }

            // With no source path or no hash to compare against, watching stops.
            if (String.IsNullOrEmpty(pptPresentationPath) || pptHash == null)
            {
                timerShouldRun = false;
                timer?.Stop();
                return;
            }

            // The placeholder is replaced by a successful hash; on failure the method returns
            // before any comparison.
            byte[] newHash = new byte[1];

            try
            {
                using var md5 = MD5.Create();
                using var fileStream = File.Open(pptPresentationPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                newHash = md5.ComputeHash(fileStream);
            }
            catch (Exception e)
            {
                // An unreadable source, for example one that is locked or missing during a save,
                // is only logged, and the timer is re-armed, so the check repeats 2.5 s later.
                AddStatusLine(e.Message);
                if (timerShouldRun == true)
                    timer?.Start();
                return;
            }

            if (!newHash.SequenceEqual(pptHash))
            {
                // LoadingScreen anzeigen
                Dispatcher.Invoke(() =>
                {
                    // Runs on the UI thread through Dispatcher.Invoke, because the window must be
                    // created and shown there; the screen is created once and reused.
                    if (_loadingScreen == null)
                        _loadingScreen = new LoadingScreen();

                    _loadingScreen.Show();
                });

                // Neue PPT initialisieren
                var tmpFilename = Path.GetTempPath() + Guid.NewGuid().ToString() + Path.GetExtension(pptPresentationPath);
                try
                {
                    // A new GUID name each time means the copy the running viewer has open is not
                    // overwritten.
                    File.Copy(pptPresentationPath, tmpFilename, true);
                }
                catch (Exception e)
                {
                    // pptHash stays old, so the next tick sees the change again and retries the copy
                    AddStatusLine("Error: " + e.Message);
                    if (timerShouldRun == true)
                        timer?.Start();
                    return;
                }

                // The temp path is set before StartPresentation, which launches whatever
                // strPresentationPath names; StartPresentation then hashes the source again
                // itself.
                pptHash = newHash;              
                strPresentationPath = tmpFilename;

                string strChecksum = BitConverter.ToString(newHash).Replace("-", "").ToLowerInvariant();

                // Invoke blocks this timer thread until the restart finishes on the UI thread;
                // StartPresentation arms a new timer, so this one is not restarted.
                Dispatcher.Invoke(() => {
                    AddStatusLine("Prüfsumme der Präsentation: " + strChecksum);
                    AddStatusLine("Datei wurde verändert, starte Präsentation neu");
                    AddStatusLine("Präsentation kopiert nach " + tmpFilename);
                    StartPresentation();
                });
                
            }
            else if (timerShouldRun == true)
            {
                // Unchanged source: the one-shot timer is re-armed, giving one check every 2.5 s
                // plus the hashing time.
                timer?.Start();
            }
        }

        /// <summary>
        /// Appends a timestamped line to the log box; Dispatcher.Invoke lets it be called from the
        /// timer thread as well as from the UI thread. While HideLog is set nothing is written, so
        /// messages from that time are lost.
        /// </summary>
        private void AddStatusLine(string text)
        {
            if (Properties.Settings.Default.HideLog == true)
                return;

            Dispatcher.Invoke(() =>
            {
                // The opening bracket sits inside the format string, which copies it literally,
                // and the closing one is appended, giving lines such as "[day.month.year
                // hour:min:sec] text".
                tbStatus.Text += DateTime.Now.ToString("[dd.MM.yyyy H:mm:ss") + "] ";
                tbStatus.Text += text + "\n";
                tbStatus.ScrollToEnd();
            });
        }
          
        private void Application_Settings_Click(object sender, RoutedEventArgs e)
        {
            var settings = new Settings();
            // ShowDialog blocks until the settings window closes, so the viewer is chosen again
            // right after any saved change; a running show keeps its old viewer until the next
            // start.
            settings.ShowDialog();

            // ppt viewer laden
            LoadViewerPath();
        }

        private void Application_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Stops and disposes the shared timer and closes the viewer, so the timer starts no new
        /// ticks and the external show does not outlive the window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            timerShouldRun = false;
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
            }

            CloseViewer();
        }

        private void Info_Click(object sender, RoutedEventArgs e)
        {
            var about = new About();
            about.ShowDialog();
        }

        /// <summary>
        /// Asks the viewer to close its main window and waits up to 2 s; if it cannot be asked or
        /// does not exit in time, the process is killed. A viewer that has already exited is only
        /// released.
        /// </summary>
        private void CloseViewer()
        {
            // close viewer
            if (process != null && !process.HasExited)
            {
                // CloseMainWindow returns false when the process has no main window or the close
                // message could not be sent; that case goes straight to Kill.
                var closed = process.CloseMainWindow();
                if (!closed)
                {
                    AddStatusLine("Schließen der Präsentation fehlgeschlagen, sende Kill-Signal");
                    process.Kill();
                }
                else
                {
                    if (!process.WaitForExit(2000))
                    {
                        AddStatusLine("Schließen der Präsentation fehlgeschlagen, sende Kill-Signal");
                        process.Kill();
                    }
                }
            }
            process?.Dispose();
            process = null;
        }

        private void Lizenz_Click(object sender, RoutedEventArgs e)
        {
            var license = new License();
            // The licence dialog saves or clears the stored licence itself; checking again after
            // it closes updates hasValidLicense for the open button.
            license.ShowDialog();

            // Check license
            hasValidLicense = VerifyLicense();
        }

        private void View_HideLog_Click(object sender, RoutedEventArgs e)
        {
            // Flips and saves the flag, then mirrors it on the menu item; turning the log off also
            // clears the text already shown.
            var checkState = Properties.Settings.Default.HideLog;
            checkState = !checkState;

            Properties.Settings.Default.HideLog = checkState;
            Properties.Settings.Default.Save();

            MenuItem_HideLog.IsChecked = checkState;

            if (checkState == true)
                tbStatus.Clear();
        }
    }
}
