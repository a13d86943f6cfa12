using System;

namespace PhoneFlash.Utilities
{
    /// <summary>
    /// PHONEFLASH_SERVER (scheme, host and port, no trailing slash) replaces the scheme and host of
    /// the site's addresses when it is set; unset, the addresses stay as written.
    /// </summary>
    public static class ServerAddress
    {
        public static string Apply(string url)
        {
            string server = Environment.GetEnvironmentVariable("PHONEFLASH_SERVER");
            if (string.IsNullOrEmpty(server))
                return url;
            return server + new Uri(url).PathAndQuery;
        }
    }
}
