using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;

using System.Windows;

using PhoneFlash.Models;
using PhoneFlash.Utilities;

namespace PhoneFlash.Services
{
    /// <summary>
    /// Represents a media item from the WordPress API.
    /// </summary>
    public class MediaItem
    {
        public Title title { get; set; } = new Title();
        public string source_url { get; set; } = string.Empty;
        public int id { get; set; }
    }

    /// <summary>
    /// Represents the title of a media item.
    /// </summary>
    public class Title
    {
        public string rendered { get; set; } = string.Empty;
    }

    /// <summary>
    /// Provides functionality to fetch files from a WordPress site.
    /// </summary>
    class FileFetchService
    {
        /// <summary>
        /// The HTTP client used for making requests.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Fetches a file from a WordPress site based on the provided suffix and prefix.
        /// </summary>
        /// <param name="fileSuffix">The suffix of the file to search for.</param>
        /// <param name="filePrefix">The prefix of the file to search for (optional).</param>
        /// <returns>The URL of the fetched file, or null if not found.</returns>
        public static async Task<string?> FetchFileFromWordPressSite(string fileSuffix, string filePrefix = null)
        {
            // Twenty results give the prefix filter candidates to choose from; without a prefix
            // only the newest match by date is needed.
            string perPage = filePrefix != null ? "20" : "1";
            string? fileUrl = null;

            string wordpressApiUrl = ServerAddress.Apply($"https://media-host.example/wp-json/wp/v2/media?search={fileSuffix}&per_page={perPage}&order=desc&orderby=date");
            try
            {
                List<MediaItem> mediaItems = await client.GetFromJsonAsync<List<MediaItem>>(wordpressApiUrl)!;

                if (filePrefix is not null)
                    mediaItems = mediaItems?.Where(m => m.title.rendered.StartsWith(filePrefix, StringComparison.OrdinalIgnoreCase)).ToList();

                var firstFile = mediaItems?.FirstOrDefault();

                if (firstFile != null)
                {
                    fileUrl = firstFile.source_url;
                }
            }
            catch (HttpRequestException exHttp)
            {
                // The network message is always logged; the exception detail is added only when it
                // does not name the media host.
                Logger.error("לא ניתן להתחבר לרשת. בדוק את חיבור האינטרנט ונסה שוב");
                if (!exHttp.Message.Contains("media-host.example"))
                    Logger.error("Error fetching file: " + exHttp.Message);
            }
            catch (Exception ex)
            {
                Logger.error("Error fetching file: " + ex.Message);
            }
            // Null on no match or on any error; exceptions are not rethrown.
            return fileUrl;
        }
    }
}
