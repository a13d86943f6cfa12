/*
 * Streams a file from a URL to disk in 8 KB chunks, logging progress and an estimated time left
 * when the server sends a content length. DownloadFileAsync creates a fresh cancellation source
 * per call and stores it in a field that StopDownload cancels. The method returns true only after
 * the whole body has been written; HTTP errors and exceptions are logged and return false, and a
 * cancellation also deletes the partial file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PhoneFlash.Utilities;

namespace PhoneFlash.Services
{
    public class FileDownloadService
    {
        private CancellationTokenSource _cts;

        public async Task<bool> DownloadFileAsync(string fileUrl, string destinationPath)
        {
            // Replacing the source on every call means StopDownload targets only the latest call;
            // an earlier download keeps its own token.
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;
            bool res = false;
            try
            {
                
                // An infinite timeout lets large files run as long as needed, so stopping relies
                // on the token instead.
                using (HttpClient httpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan })
                {
                    // Get response headers first to get total file size.
                    using (HttpResponseMessage response = await httpClient.GetAsync(fileUrl, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            Logger.error($"Error: Download failed with HTTP {response.StatusCode}");
                            return false;
                        }

                        long? totalBytes = response.Content.Headers.ContentLength;
                        long totalRead = 0;

                        byte[] buffer = new byte[8192];
                        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
                        Logger.info("Starting download...");

                        int lastLoggedPercentage = 0; // Track last logged percentage
                        DateTime lastLogTime = DateTime.Now; // Track last log time

                        using (var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            while (true)
                            {
                                // Checked before each read so a cancel between chunks surfaces as
                                // TaskCanceledException, which the handler below turns into
                                // deleting the partial file.
                                if (token.IsCancellationRequested)
                                    throw new TaskCanceledException();

                                int read = await stream.ReadAsync(buffer, 0, buffer.Length, token);
                                if (read == 0)
                                    break;

                                fileStream.Write(buffer, 0, read);
                                totalRead += read;

                                if (totalBytes.HasValue)
                                {
                                    // Computed in long before the cast, so large files do not
                                    // overflow: 4,194,304 of 10,485,760 bytes gives 40.
                                    int percentage = (int)((totalRead * 100) / totalBytes.Value);
                                    // The 0.1 s added to elapsed time keeps the first chunk from
                                    // dividing by zero, and Math.Max below keeps time left finite
                                    // when speed is under 1 byte per second.
                                    double speed = totalRead / (stopwatch.Elapsed.TotalSeconds + 0.1);
                                    double timeLeft = (totalBytes.Value - totalRead) / Math.Max(speed, 1.0);

                                    // Log every 10% increase or every 5 seconds, whichever comes first
                                    if (percentage >= lastLoggedPercentage + 10 ||
                                        (DateTime.Now - lastLogTime).TotalSeconds >= 5)
                                    {
                                        string progressMessage = $"Downloading: {percentage}% - Time Left: {Math.Max(0, timeLeft):F1} sec";
                                        Logger.info(progressMessage);

                                        // Storing the reached percentage, not a multiple of ten,
                                        // means a log at 13% makes the next percentage-based log
                                        // wait for 23%.
                                        lastLoggedPercentage = percentage;
                                        lastLogTime = DateTime.Now;
                                    }
                                }
                            }
                        }

                        stopwatch.Stop();

                        Logger.info($"Download complete in {stopwatch.Elapsed.TotalSeconds:F2} seconds");
                        res = true;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                Logger.warn("Download canceled.");
                if (File.Exists(destinationPath))
                {
                    try
                    {
                        File.Delete(destinationPath);
                        Logger.info("Partial file deleted.");
                    }
                    catch (Exception ex)
                    {
                        Logger.error("Error deleting partial file: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.error("Error: " + ex.Message);
            }
            return res;

        }

        public void StopDownload()
        {
            _cts?.Cancel();
        }
    }
}
