using System;
using System.IO;
using Newtonsoft.Json;

namespace PhoneFlash.Utilities
{
    /// <summary>
    /// The stored login and the last counts from the server, kept as JSON in the app's folder.
    /// </summary>
    public class UserSettings
    {
        private static readonly string settingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PhoneFlash", "settings.json");

        public string Username { get; set; }
        public string Token { get; set; }
        public int TotalBurns { get; set; }
        public int Credits { get; set; }

        /// <summary>
        /// Without a settings file an empty instance comes back.
        /// </summary>
        public static UserSettings Load()
        {
            if (!File.Exists(settingsFile))
                return new UserSettings();
            return JsonConvert.DeserializeObject<UserSettings>(File.ReadAllText(settingsFile)) ?? new UserSettings();
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
            File.WriteAllText(settingsFile, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
