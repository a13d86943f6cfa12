using System;
using System.IO;

namespace PhoneFlash.Utilities
{
    /// <summary>
    /// Writes each line, with its time and level, to the log file in the app's folder and raises
    /// LogUpdated with it. Callers log from several threads, so writes are serialized.
    /// </summary>
    public static class Logger
    {
        public static string logFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PhoneFlash", "PhoneFlash.log");

        public static event Action<string> LogUpdated;

        private static readonly object _lock = new object();

        public static void info(string message) => write(LogLevel.Info, message);

        public static void warn(string message) => write(LogLevel.Warning, message);

        public static void error(string message) => write(LogLevel.Error, message);

        private static void write(LogLevel level, string message)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}";
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                File.AppendAllText(logFile, line + Environment.NewLine);
            }
            LogUpdated?.Invoke(line);
        }
    }
}
