using System;
using System.IO;
using PhoneFlash.Utilities;

namespace PhoneFlash.Import
{
    /// <summary>
    /// The archive password is not part of the program: the user puts it in archive.key in the
    /// app's folder (see README).
    /// </summary>
    public static class SecureSecretStore
    {
        private static readonly string keyFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PhoneFlash", "archive.key");

        /// <summary>
        /// Without the key file the password is empty, so the archive does not open.
        /// </summary>
        public static string LoadPassword()
        {
            if (!File.Exists(keyFile))
            {
                Logger.error("Archive password file not found: " + keyFile);
                return string.Empty;
            }
            return File.ReadAllText(keyFile).Trim();
        }
    }
}
