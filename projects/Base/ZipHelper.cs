using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Base
{
    /// <summary>
    /// Writes the upload zips (one text file per entry) and unpacks the update's .deploy file.
    /// </summary>
    public class ZipHelper
    {
        /// <summary>
        /// fileName becomes the entry path inside the archive, so it may contain folders separated
        /// by '/'.
        /// </summary>
        public class ZipContent
        {
            public string fileName;
            public string fileContent;
        }

        public static void WriteZipFile(string zipFileName, ZipContent zipContent)
        {
            WriteZipFile(zipFileName, new List<ZipContent> { zipContent });
        }

        /// <summary>
        /// An existing file is overwritten.
        /// </summary>
        public static void WriteZipFile(string zipFileName, List<ZipContent> zipContents)
        {
            using (FileStream fs = new FileStream(zipFileName, FileMode.Create, FileAccess.Write))
            using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Create))
            {
                foreach (ZipContent zipContent in zipContents)
                {
                    // Disposing the writer closes the entry before the next CreateEntry, which
                    // Create mode requires; Encoding.UTF8 also writes a byte order mark at the
                    // start.
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(zipContent.fileName).Open(), Encoding.UTF8))
                    {
                        writer.Write(zipContent.fileContent);
                    }
                }
            }
        }

        /// <summary>
        /// Extracts every entry below targetFolder, overwriting files that are already there.
        /// </summary>
        public static void ExtractZipFile(string zipFileName, string targetFolder)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFileName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.Combine(targetFolder, entry.FullName);
                    // An empty Name means a folder entry, whose FullName ends with a separator.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    // ExtractToFile does not create missing folders, so the parent is made first.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }
    }
}
