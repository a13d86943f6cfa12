/*
 * Extracts an archive into a folder and returns the path of the scatter file it contained, or null
 * when extraction fails or no such entry exists.
 */
using SevenZipExtractor;
using System;
using System.IO;
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows.Threading;
using PhoneFlash.Utilities;

namespace PhoneFlash.Services
{
    class FileExtractService
    {
        public static string ExtractRarFile(string rarFilePath, string outputDir, ReadOnlySpan<char> password)
        {
            try
            {
                using (ArchiveFile archive = new ArchiveFile(rarFilePath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        // Every entry is resolved and checked before anything is written; one
                        // entry resolving outside outputDir aborts the whole extraction with an
                        // exception that the catch turns into null.
                        string destinationPath = Path.GetFullPath(Path.Combine(outputDir, entry.FileName));

                        if (!destinationPath.StartsWith(Path.TrimEndingDirectorySeparator(Path.GetFullPath(outputDir)) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                            throw new InvalidOperationException(
                                "Blocked path traversal in archive.");
                    }

                        archive.Extract(outputDir, true, password.ToString());
                    string extractedScatterFilePath = null;


                    foreach (var entry in archive.Entries)
                    {
                        // If several entries end with scatter.txt, the last one in entry order
                        // wins.
                        if (entry.FileName.EndsWith("scatter.txt", StringComparison.OrdinalIgnoreCase))
                        {
                            extractedScatterFilePath = Path.Combine(outputDir, entry.FileName);
                        }
                    }

                    // This marks every file under outputDir, including files that were there
                    // before extraction, as hidden and system.
                    foreach (var file in Directory.GetFiles(outputDir, "*", SearchOption.AllDirectories))
                    {
                        File.SetAttributes(file, FileAttributes.Hidden | FileAttributes.System | FileAttributes.NotContentIndexed); 
                    }
                    Logger.info("Extraction complete.");
                    return extractedScatterFilePath;
                }
            }
            catch (Exception ex)
            {
                Logger.error("Error extracting RAR file: " + ex.Message);
                return null;
            }

        }


    }
}
