using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;

namespace ArgosUpload
{
    /// <summary>
    /// One listing entry: the file name and the date recorded for it.
    /// </summary>
    public class MibFile
    {
        public string mibFileName;
        public DateTime lastModified;
    }

    /// <summary>
    /// The local mibListing.txt, in the server listing's format: name, tab, de-DE date; one a line.
    /// </summary>
    public class MibListingFileManager
    {
        private List<MibFile> mibFiles = new List<MibFile>();

        public MibListingFileManager(string mibListingFileName)
        {
            // A missing file gives an empty listing, so every file the server lists counts as new.
            if (!File.Exists(mibListingFileName))
                return;

            foreach (string line in File.ReadAllLines(mibListingFileName))
            {
                string[] split = line.Trim().Split(Definitions.TAB_CHAR);
                DateTime lastModified;
                // A line without exactly one tab, or with a date that de-DE cannot parse, is
                // dropped here. It is therefore also missing when the listing is written back.
                if (split.Length == 2 && DateTime.TryParse(split[1], Definitions.deDE, System.Globalization.DateTimeStyles.None, out lastModified))
                    mibFiles.Add(new MibFile { mibFileName = split[0], lastModified = lastModified });
            }
        }

        /// <summary>
        /// Null when the file is not listed.
        /// </summary>
        public MibFile getMibFile(string mibFileName)
        {
            return mibFiles.FirstOrDefault(m => m.mibFileName == mibFileName);
        }

        /// <summary>
        /// Changes only the first entry with this name and adds a new entry when none exists.
        /// Nothing is saved until writeMibListingFile runs.
        /// </summary>
        public void setDateForMibFile(string mibFileName, DateTime lastModified)
        {
            MibFile mibFile = getMibFile(mibFileName);
            if (mibFile == null)
            {
                mibFile = new MibFile { mibFileName = mibFileName };
                mibFiles.Add(mibFile);
            }
            mibFile.lastModified = lastModified;
        }

        public void writeMibListingFile(string mibListingFileName)
        {
            // The date is written with the same de-DE culture the constructor parses with, so the
            // file reads back. The default format keeps only whole seconds, so a DateTime.Now
            // loses its fraction here.
            File.WriteAllLines(mibListingFileName, mibFiles.Select(m => m.mibFileName + Definitions.TAB_CHAR + m.lastModified.ToString(Definitions.deDE)));
        }
    }
}
