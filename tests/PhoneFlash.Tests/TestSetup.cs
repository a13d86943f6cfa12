using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The tests share the app's folders, its database and the site's static addresses.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhoneFlash.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Points the app's folders (ApplicationData and LocalApplicationData, which follow the XDG
        /// variables on Linux) at a new temp folder before any of the program's classes is used.
        /// </summary>
        [ModuleInitializer]
        internal static void PointAppFoldersAtTemp()
        {
            string root = Path.Combine(Path.GetTempPath(), "PhoneFlash.Tests", Guid.NewGuid().ToString("N"));
            // GetFolderPath answers empty for a folder that does not exist.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(root, "config")).FullName);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(root, "data")).FullName);
        }
    }
}
