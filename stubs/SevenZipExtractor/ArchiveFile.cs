// Stand-in for the SevenZipExtractor package, which is not served here. It keeps only what
// FileExtractService calls and hands the work on to SharpCompress, which opens zip, rar and 7z
// archives by their signature.
using System;
using System.Collections.Generic;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace SevenZipExtractor
{
    public class ArchiveFile : IDisposable
    {
        private readonly string _archiveFilePath;

        public ArchiveFile(string archiveFilePath)
        {
            _archiveFilePath = archiveFilePath;
            using var archive = ArchiveFactory.OpenArchive(archiveFilePath);
            Entries = archive.Entries.Select(e => new Entry { FileName = e.Key }).ToList();
        }

        public IList<Entry> Entries { get; }

        /// <summary>
        /// A wrong password throws.
        /// </summary>
        public void Extract(string outputFolder, bool overwriteFiles, string password)
        {
            using var archive = ArchiveFactory.OpenArchive(_archiveFilePath, new ReaderOptions { Password = password });
            foreach (var entry in archive.Entries.Where(e => !e.IsDirectory))
            {
                entry.WriteToDirectory(outputFolder, new ExtractionOptions { ExtractFullPath = true, Overwrite = overwriteFiles });
            }
        }

        public void Dispose()
        {
        }
    }

    public class Entry
    {
        public string FileName { get; set; }
    }
}
