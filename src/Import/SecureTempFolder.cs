using System.IO;

namespace PhoneFlash.Import
{
    /// <summary>
    /// A new empty folder under the temp folder for each unpacked archive.
    /// </summary>
    public static class SecureTempFolder
    {
        public static string Create()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }

        public static void Delete(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
    }
}
