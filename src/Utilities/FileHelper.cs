using System.IO;
using System.Linq;

namespace PhoneFlash.Utilities
{
    public static class FileHelper
    {
        /// <summary>
        /// Copies the folder with its files and subfolders, overwriting files already there.
        /// </summary>
        public static void CopyDirectory(string sourceDir, string destinationDir)
        {
            Directory.CreateDirectory(destinationDir);
            foreach (string file in Directory.GetFiles(sourceDir))
                File.Copy(file, Path.Combine(destinationDir, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(sourceDir))
                CopyDirectory(dir, Path.Combine(destinationDir, Path.GetFileName(dir)));
        }

        /// <summary>
        /// Searches the folder and its subfolders; null when the file is not there.
        /// </summary>
        public static string FindFile(string fileName, string folder)
        {
            return Directory.GetFiles(folder, fileName, SearchOption.AllDirectories).FirstOrDefault();
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
