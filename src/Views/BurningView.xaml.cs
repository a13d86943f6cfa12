/*
 * Runs one device-flashing job from a WPF view. A Start click checks login and credits, then
 * StartBurningProcess installs the driver, waits for the phone on USB, fetches and unpacks a
 * firmware archive, and passes the extracted scatter file and detected port to FlashingTool. Each
 * step reports through UpdateProgress, which sets the status text and writes to Logger, while the
 * log list mirrors Logger through its LogUpdated event. A FlashTransaction row is inserted before
 * flashing and later set to Completed, Failed or Synced, the last after a background server call
 * that also refreshes credits. The start button doubles as a cancel button, with _isBurning and
 * the shared cts coordinating the two roles.
 */
using Microsoft.Win32;
using PhoneFlash.Import;
using PhoneFlash.Logic.Display;
using PhoneFlash.Models;
using PhoneFlash.Services;
using PhoneFlash.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PhoneFlash.Views
{
    /// <summary>
    /// Interaction logic for BurningView.xaml
    /// </summary>
    public partial class BurningView : UserControl
    {
        private MainWindow _mainWindow;
        /// <summary>
        /// One instance for the view, so the StopDownload call in CancelBurningProcess reaches the
        /// same service that performs the download.
        /// </summary>
        private readonly FileDownloadService _downloadService;
        /// <summary>
        /// Replaced on every Start click; StartBurningProcess copies its token at entry, so
        /// CancelBurningProcess cancels whichever job started most recently.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Set from PortDetector only after the USB wait succeeds, then handed to FlashingTool as
        /// the port to flash over.
        /// </summary>
        private string? detectedPort;
        /// <summary>
        /// True from a Start click until ResetStartButton runs; while it is true, a click goes to
        /// the cancel branch instead of starting a second job.
        /// </summary>
        private bool _isBurning = false;
        /// <summary>
        /// Starting value only; DownloadVersionFileIfNeeded overwrites it with a temp path named
        /// after the fetched URL, and ExtractVersionFile reads whatever it holds at that point.
        /// </summary>
        private string rarFilePath = Path.Combine(Path.GetTempPath(), "version_show.rar");
        /// <summary>
        /// Filled by ExtractVersionFile with a fresh folder on each run; it is deleted after
        /// flashing, or straight away when extraction fails.
        /// </summary>
        private string extractDir = null;
        /// <summary>
        /// Holds the path returned by extraction and stays null when extraction fails, which is how
        /// ExtractVersionFile decides success.
        /// </summary>
        private string scatterFilePath = null;
        /// <summary>
        /// Forms the archive name requested from the server, so "showf2" asks for "showf2.rar"; the
        /// firmware combo box overwrites it with the selected item's Tag.
        /// </summary>
        private string _selectedFirmwareType = "showf2";
        public BurningView(MainWindow mainWindow)
        {
            InitializeComponent();
            // Matches the four progress values the job sets, one after each of driver, download,
            // extraction and flashing; CancelBurningProcess treats reaching this value as
            // finished.
            this.ProgressBarStatus.Maximum = 4;

            // Subscribe to logs
            Logger.LogUpdated += AddLogToUI;

            _mainWindow = mainWindow;
            _downloadService = new FileDownloadService();
            cts = new CancellationTokenSource();

            // Initialize button state based on credits and unsynced burns
            ResetStartButton();

            // React to credit changes to update enabled state
            Action<int> creditsChanged = (credits) => BtnStart.IsEnabled = isEnabledFlash();
            // The handlers are kept in locals so Unloaded can remove the same delegate instances;
            // any change to credits or the unsynced flag re-evaluates whether the button is
            // enabled.
            UserState.Instance.CreditsChanged += creditsChanged;
            Action<bool> hasUnsyncedChanged = (hasUnsynced) => BtnStart.IsEnabled = isEnabledFlash();
            UserState.Instance.HasUnsyncedChanged += hasUnsyncedChanged;

            // Each navigation shows a new view, so an unloaded one leaves the static events.
            Unloaded += (sender, e) =>
            {
                Logger.LogUpdated -= AddLogToUI;
                UserState.Instance.CreditsChanged -= creditsChanged;
                UserState.Instance.HasUnsyncedChanged -= hasUnsyncedChanged;
            };
        }
        public async Task<bool> _StartBurningProcess()
        {
            // Log under a distinct transaction to help track failures
            FlashTransaction trx = CreateTrx();
            OnBurningCompleted(trx.TransactionId);
            return true;
        }
        public async Task<bool> StartBurningProcess()
        {
            bool success = false;
            // This job's own token: a later Start makes a new source.
            CancellationToken token = cts.Token;

            await Task.Delay(1000);

            // Step 1: Install Driver
            UpdateProgress("Installing driver...");
            // A false result skips every later step and ends in the outer else branch, before any
            // USB wait.
            bool successIntall = await InstallDriver();
            this.ProgressBarStatus.Value = 1;
            await Task.Delay(100);
            if (successIntall)
            {
                // Step 2: Check USB Connection
                UpdateProgress("יש לחבר את המכשיר למחשב");
                // The 1800-second limit lets the job wait up to thirty minutes for the device;
                // cancelling cts makes Task.Delay throw from this await instead of returning
                // false.
                bool successConnect = await WaitForUSBConnection(token, 1800);
                if (!successConnect)
                {
                    OnBurningFailed();
                    return success;
                }
                detectedPort = PortDetector.DetectPhonePort();
                UpdateProgress("Checking version file...");
                // Step 3: Download the version RAR file
                bool successDownload = await DownloadVersionFileIfNeeded();
                this.ProgressBarStatus.Value = 2;
                await Task.Delay(100);

                if (successDownload)
                {
                    // Step 4: Extract RAR File
                    UpdateProgress("Extracting version file...");
                    bool successExtract = await ExtractVersionFile();
                    this.ProgressBarStatus.Value = 3;
                    await Task.Delay(100);

                    // Once extraction has succeeded, every outcome of the try below, including
                    // cancellation and exceptions from flashing, runs the finally block that
                    // deletes extractDir.
                    if (successExtract)
                    {
                        // Step 5: Run the flashing tool on the extracted file
                        try
                        {
                            // A cancel after the USB wait stops the job here, before it flashes.
                            token.ThrowIfCancellationRequested();
                            // Log under a distinct transaction to help track failures
                            FlashTransaction trx = CreateTrx();

                            UpdateProgress("Starting flashing process...");
                            // The pending transaction was inserted just above, so a true result
                            // leads OnBurningCompleted to mark it Completed, and a false one marks
                            // it Failed below.
                            success = await RunFlashingSoftware(this.scatterFilePath);
                            // Ensure progress bar completes when flashing succeeds
                            if (success)
                            {
                                this.ProgressBarStatus.Value = 4;
                                await Task.Delay(100);

                                OnBurningCompleted(trx.TransactionId);
                            }
                            else
                            {
                                // Log the error on your system
                                App.FlashDb.UpdateStatus(trx.TransactionId, FlashStatus.Failed, DateTime.Now);
                                OnBurningFailed();
                            }
                        }
                        catch
                        {
                            // Catches the cancellation check and any exception thrown out of
                            // RunFlashingSoftware.
                            UpdateProgress("Process Failed. Please check logs.", LogLevel.Error);
                            OnBurningFailed();
                        }
                        finally
                        {
                            SecureTempFolder.Delete(extractDir);
                        }

                    }
                    else
                    {
                        // Reached when extraction returns no scatter file; ExtractVersionFile has
                        // already removed its folder.
                        UpdateProgress("No available Version file. Please try again later.", LogLevel.Error);
                        OnBurningFailed();
                    }
                }
                else
                {
                    UpdateProgress("Downloading failed. Please try again later.", LogLevel.Error);
                    OnBurningFailed();
                }
            }
            else
            {
                UpdateProgress("Driver installation failed. Please check logs.", LogLevel.Error);
                OnBurningFailed();
            }

            // True only when FlashingTool reported success; every earlier failure path has already
            // reset the UI through OnBurningFailed.
            return success;
        }

        /// <summary>
        /// Inserts a Pending row keyed by a fresh GUID before flashing starts, so a later status
        /// update has a record to change; StartedAt uses local time.
        /// </summary>
        FlashTransaction CreateTrx()
        {
            string username = UserState.Instance.Username;
            FlashTransaction trx = new FlashTransaction
            {
                TransactionId = Guid.NewGuid().ToString(),
                Username = username,
                DeviceId = App.DeviceId,
                StartedAt = DateTime.Now,
                Status = FlashStatus.Pending
            };
            App.FlashDb.InsertTransaction(trx);
            return trx;
        }

        /// <summary>
        /// Writes to TxtProgress, so it must run on the UI thread, and callers on other threads go
        /// through Dispatcher.Invoke as RunFlashingSoftware does. Any level other than Warning or
        /// Error is logged as info.
        /// </summary>
        void UpdateProgress(string message, LogLevel level= LogLevel.Info)
        {
            this.TxtProgress.Text = message;
            switch (level)
            {
                case LogLevel.Warning:
                    Logger.warn(message);
                    break;
                case LogLevel.Error:
                    Logger.error(message);
                    break;
                default:
                    Logger.info(message);
                    break;
            }
        }

        /// <summary>
        /// Runs pnputil to add and install the bundled .inf, reading both output streams before
        /// waiting for exit. The result is set in order: "Already exists" in stdout sets true, any
        /// stderr text or "Failed" in stdout sets false, and exit code 0 then sets true regardless.
        /// For example, stderr text with exit code 0 still returns true, while a missing .inf file
        /// or a thrown exception returns false.
        /// </summary>
        private async Task<bool> InstallDriver()
        {
            bool res = false;
            string driverFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Drivers\mtk-usb-vcom-1611001\cdc-acm.inf");

            try
            {
                if (File.Exists(driverFile))
                {
                    ProcessStartInfo psi = new ProcessStartInfo
                    {
                        FileName = "pnputil.exe",
                        Arguments = $"/add-driver \"{driverFile}\" /install",
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };

                    using (Process process = new Process { StartInfo = psi })
                    {
                        process.Start();

                        string output = await process.StandardOutput.ReadToEndAsync();
                        string error = await process.StandardError.ReadToEndAsync();

                        await process.WaitForExitAsync();
                        bool isAdmin = IsAdministrator();

                        if (!string.IsNullOrWhiteSpace(output))
                        {
                            if (output.Contains("Already exists", StringComparison.OrdinalIgnoreCase))
                            {
                                res = true;
                                UpdateProgress("Driver already installed.");
                            }
                            else
                            {
                                UpdateProgress(output);
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(error) || output.Contains("Failed", StringComparison.OrdinalIgnoreCase))
                        {
                            // The admin check only chooses which error message is shown; both
                            // branches return false unless the exit code turns out to be 0.
                            if (!isAdmin)
                            {
                                UpdateProgress("התקנת הדרייבר דורשת הרשאות של מנהל. יש לסגור ולפתוח מחדש את התוכנה כמנהל.", LogLevel.Error);
                                res = false;
                            }
                            else
                            {
                                UpdateProgress(error, LogLevel.Error);
                                res = false;
                            }
                        }

                        UpdateProgress($"Driver installation finished. ExitCode={process.ExitCode}");

                        // ✅ ExitCode 0 = OK
                        if (process.ExitCode == 0)
                        {
                            res = true;
                        }
                    }
                }
                else
                {
                    UpdateProgress("Driver file not found: " + driverFile, LogLevel.Warning);
                }
            }
            catch (Exception ex)
            {
                UpdateProgress("Driver installation failed: " + ex.Message, LogLevel.Error);
            }

            return res;
        }
        /// <summary>
        /// Starts a new instance of this executable with the "runas" verb, which asks Windows for
        /// elevation, then ends the current process with exit code 0 whether or not the new one
        /// started.
        /// </summary>
        void RelaunchAsAdmin()
        {
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = Process.GetCurrentProcess().MainModule.FileName,
                UseShellExecute = true,
                Verb = "runas" // ⚡ forces admin relaunch
            };

            Process.Start(psi);
            Environment.Exit(0); // exit current process
        }
        /// <summary>
        /// True when the current Windows identity is in the built-in Administrators role.
        /// </summary>
        bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Polls once a second until IsPhoneConnected finds the device or timeoutSeconds of
        /// wall-clock time have passed, then logs an error and returns false.
        /// </summary>
        private async Task<bool> WaitForUSBConnection(CancellationToken token, int timeoutSeconds = 1800)
        {
            DateTime start = DateTime.Now;
            Logger.info("ממתין שהמערכת תזהה את המכשיר שלך...");
            while ((DateTime.Now - start).TotalSeconds < timeoutSeconds)
            {
                if (IsPhoneConnected())
                    return true;
                await Task.Delay(1000, token);
            }
            Logger.error("Failed to detect your phone. Please try again later.");
            return false;
        }

        /// <summary>
        /// Queries WMI for Plug and Play entities whose DeviceID contains the given vendor and
        /// product pair; one or more matches counts as connected.
        /// </summary>
        private bool IsPhoneConnected()
        {
            using ManagementObjectSearcher scanner = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE '%VID_0E8D&PID_2000%'");
            using ManagementObjectCollection found = scanner.Get();
            return found.Count > 0;
        }

        /// <summary>
        /// Asks FileFetchService for the URL of "&lt;firmware type&gt;.rar" and keeps the archive
        /// in the temp folder under the URL's file name. A file already at that path is reused
        /// without downloading, so an older archive with the same name is not refreshed. A null URL
        /// or an exception gives false.
        /// </summary>
        private async Task<bool> DownloadVersionFileIfNeeded()
        {

            var success = false;
            try
            {
                var fileSuffix = _selectedFirmwareType+".rar";

                var fileUrl = await FileFetchService.FetchFileFromWordPressSite(fileSuffix, null);
                if (fileUrl != null)
                {
                    var fileName = Path.GetFileName(fileUrl);
                    // A URL ending in "/showf2.rar" maps to showf2.rar in the user's temp folder,
                    // and ExtractVersionFile then reads this path.
                    rarFilePath = Path.Combine(Path.GetTempPath(), fileName);

                    if (File.Exists(rarFilePath))
                    {
                        UpdateProgress("Version file already exists, skipping download.");
                        success = true;
                    }
                    else
                    {
                        UpdateProgress("Downloading version file...");

                        success = await _downloadService.DownloadFileAsync(fileUrl, rarFilePath);
                    }
                }
                else        
                {
                    Logger.warn("No version file found.");
                }
            }
            catch (Exception ex)
            {
                UpdateProgress("Error downloading version file: " + ex.Message, LogLevel.Error);
            }
             

            return success;
        }
        /// <summary>
        /// Loads the archive password, creates a new temp folder and extracts rarFilePath into it.
        /// It contains no await, so it runs to completion on the calling thread. On failure the
        /// folder is removed here rather than by StartBurningProcess.
        /// </summary>
        private async Task<bool> ExtractVersionFile()
        {
            string password = SecureSecretStore.LoadPassword();
            extractDir = SecureTempFolder.Create();
            UpdateProgress("File Extracting started.");
            scatterFilePath = FileExtractService.ExtractRarFile(rarFilePath, extractDir, password.AsSpan());
            var success = scatterFilePath is not null;
            if (success)
            {
                UpdateProgress("Version file extracted successfully.");
            }
            else
            {
                SecureTempFolder.Delete(extractDir);
                UpdateProgress("Failed to extract version file");
            }
            return success;
        }
        private async Task<bool> RunFlashingSoftware(string scatterFilePath)
        {
            // Passed to FlashingTool as true on every run.
            bool resetPhone = true;
            // Flashing runs on a thread-pool thread. Its progress callback arrives off the UI
            // thread and has to go through Dispatcher.Invoke, because UpdateProgress writes to
            // TxtProgress.
            bool success = await Task.Run(
                () => FlashingTool.FlashDevice(scatterFilePath,detectedPort, resetPhone, (msg, level) =>
                {
                    // Always call UpdateProgress on UI thread
                    Dispatcher.Invoke(() => UpdateProgress(msg, level));
                })
            );
            if (success)
            {
                UpdateProgress("Flashing process completed successfully!");

            }
            else
            {
                // The right-to-left message box appears in addition to the logged error below.
                MessageBox.Show("תהליך הצריבה נכשל. אנא נסה שנית", "שגיאה", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
                UpdateProgress("Flashing process Failed. Please Check logs.",LogLevel.Error);
            }
            return success;
        }

        /// <summary>
        /// Has three branches: a user who is not logged in is offered LoginWindow, and the main
        /// window then closes; a permitted, idle state starts a job; any other click is treated as
        /// a cancel request.
        /// </summary>
        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            UserSettings settings = UserSettings.Load();
            // A login counts only when saved settings exist with both a username and a token.
            bool isLogin = settings != null && !string.IsNullOrEmpty(settings.Username) && !string.IsNullOrEmpty(settings.Token);

            if (!isLogin)
            {
                MessageBoxResult res = MessageBox.Show("בכדי לבצע צריבה עליך להיות מחובר. האם תרצה להתחבר עכשיו?", "הודעת התחברות", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
                if (res == MessageBoxResult.Yes)
                {
                    LoginWindow loginView = new LoginWindow();
                    loginView.Show();
                    Application.Current.MainWindow?.Close();
                }
            } else if (isEnabledFlash() && !_isBurning)
            {
                _isBurning = true;
                BtnStart.IsEnabled = false; // prevent double click

                try
                {
                    // Update button visuals to "Cancel"
                    BtnStartIcon.Text = "⏹";
                    BtnStartLabel.Text = "עצור";
                    BtnStart.Tag = "Cancel"; // set state
                }
                catch { /* ignore if UI elements aren't accessible */  }

                // Re-enable button for clicks in "Cancel" mode
                BtnStart.IsEnabled = true;

                // Must be assigned before the call below, because StartBurningProcess reads
                // cts.Token synchronously before its first await.
                cts = new CancellationTokenSource();
                // The task is not awaited; the job reports its own outcome through
                // OnBurningCompleted or OnBurningFailed.
                _ = StartBurningProcess();
            }
            else
            {
                CancelBurningProcess();
                BtnStart.Tag = "Start";
            }
        }
       
        /// <summary>
        /// Acts only while the progress bar is below its maximum of 4, so a job that has finished
        /// flashing cannot be cancelled, and declining the prompt leaves everything running. On Yes
        /// it stops the flashing tool and the download, cancels the job token, and resets the bar
        /// and the button.
        /// </summary>
        public void CancelBurningProcess()
        {
            if (this.ProgressBarStatus.Value < ProgressBarStatus.Maximum)
            {
        
                MessageBoxResult confirmResult = MessageBox.Show("האם אתה בטוח שברצונך לעצור?", "אישור", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
                
                if (confirmResult == MessageBoxResult.Yes)
                {
                    UpdateProgress("Process canceled by user.",LogLevel.Warning);
                    FlashingTool.StopFlashingProcess();
                    _downloadService.StopDownload();
                    cts.Cancel();
                    OnBurningFailed();
                }

             
            }

        }

        /// <summary>
        /// Logger may raise LogUpdated on any thread, so the list update is marshalled to the UI
        /// thread; the handler is removed when the view unloads.
        /// </summary>
        private void AddLogToUI(string logMessage)
        {
            Dispatcher.Invoke(() =>
            {
                LogListBox.Items.Add(logMessage);
                LogListBox.ScrollIntoView(logMessage); // Auto-scroll to the latest log
            });
        }

        /// <summary>
        /// Opens Logger.logFile in Notepad when it exists and otherwise shows an error box.
        /// </summary>
        private void OpenLogFile_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(Logger.logFile))
            {
                Process.Start("notepad.exe", Logger.logFile); // Open log file in Notepad
            }
            else
            {
                MessageBox.Show("קובץ לוג לא נמצא!", "שגיאה", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
            }
        }
        /// <summary>
        /// Joins the log list items, which AddLogToUI adds as strings, one per line; an empty list
        /// leaves the clipboard unchanged.
        /// </summary>
        private void CopyLogs_Click(object sender, RoutedEventArgs e)
        {
            if (LogListBox.Items.Count > 0)
            {
                var logs = string.Join(Environment.NewLine, LogListBox.Items.Cast<string>());
                Clipboard.SetText(logs);
            }
        }

        /// <summary>
        /// Resets the bar to 0 and restores the Start state; ResetStartButton enables the button
        /// again only if isEnabledFlash holds.
        /// </summary>
        private void OnBurningFailed()
        {
            this.ProgressBarStatus.Value = 0;
            // Restore button state so user can start again
            try { ResetStartButton(); } catch {  }
        }
        /// <summary>
        /// Marks the transaction Completed locally, then syncs with the server on a thread-pool
        /// task while the view switches to BurningSuccessView.
        /// </summary>
        private void OnBurningCompleted(string trxId)
        {
            // Update local transaction status and try syncing with server
            try
            {
                App.FlashDb.UpdateStatus(trxId, FlashStatus.Completed, DateTime.Now);
                var settings = UserSettings.Load();

                // On a server success, the saved settings and UserState take the returned credit
                // and burn totals, and the row becomes Synced. On failure HasUnsynced is set,
                // which disables the start button through isEnabledFlash. UserState is changed
                // through the application dispatcher because its change events update the button.
                _ = Task.Run(async () =>
                {
                    var res = await BurnService.SuccessBurnAsync(UserState.Instance.Token, trxId, App.DeviceId);

                    if (res.Success)
                    {
                        // Update local DB
                        settings.TotalBurns = res.NewTotal;
                        settings.Credits = res.Credits;
                        settings.Save();

                        App.FlashDb.UpdateStatus(trxId, FlashStatus.Synced, DateTime.Now);

                        // Update UI
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            UserState.Instance.Credits = res.Credits;
                            UserState.Instance.TotalBurns = res.NewTotal;
                        });
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() => UserState.Instance.HasUnsynced = true);
                        Logger.error("Failed to increment burn count: " + res.Message);
                    }
                });
            }
            catch { /* ignore */ }
            _mainWindow.ShowView(new BurningSuccessView(_mainWindow));
            // Return button to initial state so the user can run again
            try { ResetStartButton(); } catch { /* ignore */ }
        }

        /// <summary>
        /// With 3 credits and HasUnsynced true this gives false, with 1 credit and nothing unsynced
        /// it gives true, and with 0 credits it is always false.
        /// </summary>
        private bool isEnabledFlash()
        {
            return !UserState.Instance.HasUnsynced && UserState.Instance.Credits > 0;
        }
        /// <summary>
        /// Also clears _isBurning, so the next click starts a job again rather than going to the
        /// cancel branch.
        /// </summary>
        private void ResetStartButton()
        {
            _isBurning = false;
            BtnStartIcon.Text = "▶";
            BtnStartLabel.Text = "התחל צריבה";
            BtnStart.Tag = "Start";
            BtnStart.IsEnabled = isEnabledFlash();
        }

        private void ResetOptionChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Stores the chosen item's Tag as the firmware type used to build the next download name;
        /// it does not affect a job that is already past the download step.
        /// </summary>
        private void FirmwareTypeSelect_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (FirmwareTypeSelect.SelectedItem is ComboBoxItem selectedItem)
            {
                _selectedFirmwareType = selectedItem.Tag.ToString();
                
            }
        }

        /// <summary>
        /// Toggles the drop-down of the ComboBox that FindParent returns for the clicked element,
        /// and does nothing when none is found.
        /// </summary>
        private void ContentPresenter_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var comboBox = this.FindParent<ComboBox>(sender as DependencyObject);
            if (comboBox != null)
            {
                comboBox.IsDropDownOpen = !comboBox.IsDropDownOpen;
            }
        }
    }
}
