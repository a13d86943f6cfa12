/*
 * Runs an external flash tool as a child process against a scatter file and decides success by
 * reading its console output. FlashDevice first makes sure a local copy of the tool exists, starts
 * the process with redirected streams and waits for it to exit, while StopFlashingProcess can kill
 * it from elsewhere through the shared static process field. The scatter file is deleted in every
 * outcome, since the finally block runs after success, failure and exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

using PhoneFlash.Utilities;

/// <summary>
/// Provides functionality to flash devices using the SPFlashTool.
/// </summary>
namespace PhoneFlash.Services
{
    public class FlashingTool
    {
        /// <summary>
        /// Shared between FlashDevice and StopFlashingProcess; only one flash is tracked at a time,
        /// and a new FlashDevice call disposes the previous instance.
        /// </summary>
        private static Process process;

        /// <summary>
        /// Flashes a device using the specified scatter file and port.
        /// </summary>
        /// <param name="scatterFile">The path to the scatter file.</param>
        /// <param name="port">The port to use for flashing.</param>
        /// <param name="resetPhone">Indicates whether to reset the phone after flashing.</param>
        /// <param name="progressCallback">A callback to report progress and log messages.</param>
        /// <returns>True if flashing is successful; otherwise, false.</returns>
        public static async Task<bool> FlashDevice(string scatterFile, string port, bool resetPhone, Action<string, LogLevel> progressCallback = null)
        {

            try
            {
                bool isSuccess = false;
                bool hasErrors = false;
                bool readyForFlash = false;

                string localAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PhoneFlash");
                string localSPToolDir = Path.Combine(localAppData, "SPFlashTool");
                string sourceSPToolDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "SPFlashTool");

                // Ensure SPFlashTool is copied correctly
                if (!Directory.Exists(localSPToolDir) || Directory.GetFiles(localSPToolDir, "*", SearchOption.AllDirectories).Length != Directory.GetFiles(sourceSPToolDir, "*", SearchOption.AllDirectories).Length)
                {
                    // Reached when the local copy is missing or its recursive file count differs
                    // from the bundled Resources copy; deleting first removes files absent from
                    // the source, while a same-count copy with changed contents is kept.
                    if (Directory.Exists(localSPToolDir)) Directory.Delete(localSPToolDir, true);
                    FileHelper.CopyDirectory(sourceSPToolDir, localSPToolDir);
                    Logger.info("SPFlashTool copied from Resources to Local directory.");
                }

                string toolPath = Path.Combine(localSPToolDir, "flash_tool.exe");
                string daFile = FileHelper.FindFile("MTK_AllInOne_DA.bin", localSPToolDir);

                // The scatter and DA paths are quoted so paths containing spaces stay single
                // arguments.
                string arguments = $"-c firmware-upgrade -s \"{scatterFile}\" -d \"{daFile}\" -t without -r -b";

                var psi = new ProcessStartInfo
                {
                    FileName = toolPath,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                process?.Dispose();
                process = new Process { StartInfo = psi };

                process.OutputDataReceived += (sender, e) =>
                {
                    // A null Data marks the end of the redirected stream and is ignored.
                    if (e.Data == null) return;

                    Logger.info("Flashing Output: " + e.Data);
                    if (e.Data.Contains("Scanning USB port"))
                    {
                        progressCallback?.Invoke("מתחבר למכשיר...", LogLevel.Info);
                    }
                    else if (e.Data.Contains("USB port detected") && readyForFlash == false)
                    {
                        // The flag makes the flashing message go out only once, even if the tool
                        // prints the detection line repeatedly.
                        readyForFlash = true;
                        progressCallback?.Invoke("Flashing device ...", LogLevel.Info);
                    }
                    else if (e.Data.Contains("Download Succeeded"))
                    {
                        isSuccess = true;
                    }
                };

                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data == null) return;
                    // Skipping this one line keeps it from counting as an error; any other stderr
                    // line sets hasErrors.
                    if (e.Data.Contains("Qt: Untested Windows version")) return;
                    Logger.error("Flashing Errors: " + e.Data);
                    hasErrors = true;
                };

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                await process.WaitForExitAsync();

                // If StopFlashingProcess has already set the field to null, the null-conditional
                // yields null, the comparison is false and the run is reported as stopped by the
                // user.
                if (process?.HasExited == true)
                {
                    // Success needs both the Download Succeeded line on stdout and no counted
                    // stderr line; a success line plus one error line still returns false.
                    if (isSuccess && !hasErrors)
                    {
                        Logger.info("Flashing succeeded.");
                        return true;
                    }
                    else
                    {
                        Logger.warn($"Flashing did not finish successfully. Success Detected: {isSuccess}, Errors Detected: {hasErrors}");
                        return false;
                    }
                }
                else
                {
                    Logger.warn("Flashing process was already terminated by user.");
                    return false;
                }

            }
            catch (Exception ex)
            {
                Logger.error("Error starting flashing process: " + ex.Message);
                return false;
            }
            finally
            {
                // Runs on every path, including the early returns and the catch, so the scatter
                // file does not survive a flash attempt.
                FileHelper.DeleteFile(scatterFile);
                Logger.info("Version file deleted successfully.");
            }

        }

        public static async Task StopFlashingProcess()
        {
            await Task.Run(() =>
            {
                try
                {
                    if (process is not null && !process.HasExited)
                    {
                        Logger.info("Attempting to stop flashing process...");
                        process.Kill();
                        // Kill is followed by a wait of up to 5000 ms; if the process is still
                        // running, taskkill /F is started for its PID without waiting for it.
                        bool exited = process.WaitForExit(5000); // Wait up to 5 seconds

                        if (!exited)
                        {
                            Logger.warn("Process did not exit, attempting force kill...");
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = "taskkill",
                                Arguments = $"/F /PID {process.Id}",
                                CreateNoWindow = true,
                                UseShellExecute = false
                            });

                        }
                        else
                        {
                            Logger.info("Flashing process stopped successfully.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.error("Error stopping process: " + ex.Message);
                }
                finally
                {
                    // Clearing the field after disposing lets a pending FlashDevice see null and
                    // makes a repeated stop call do nothing.
                    if (process != null)
                    {
                        process.Dispose();
                        process = null;
                    }
                }
            });
        }
    }
}
