/*
 * Handles common file-system chores: finding a numbered name that is not yet taken, stripping
 * characters the platform rejects, telling UNC roots from local ones, copying or moving directory
 * trees, renaming with existence checks, listing file names, and comparing same-named files in two
 * folders. Comparison goes through GetChecksum, which hashes with MD5 and turns any read failure
 * into a logged null, so callers only see true or false. The recursive copy names its backup
 * folders with StringHelper.getDayMonthYearTime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Base
{
    public class FileHelper
    {
        /// <summary>
        /// Returns the path unchanged if nothing exists there; otherwise it keeps raising a
        /// trailing _number suffix until a free path turns up, so "report.txt" becomes
        /// "report_1.txt", then "report_2.txt". Leading zeros are lost, so "report_05.txt" becomes
        /// "report_6.txt".
        /// </summary>
        public static string GetUnusedFileName(string fileName)
        {
            while (File.Exists(fileName))
            {
                string ext = Path.GetExtension(fileName);
                string file = Path.GetFileNameWithoutExtension(fileName);
                string folder = Path.GetDirectoryName(fileName);
                // The last underscore in the name without extension marks where a counter may
                // start, so "my_file_3" splits into base "my_file" and suffix "3".
                int index = file.LastIndexOf("_");

                if (index == -1)
                {
                    fileName = Path.Combine(folder, file + "_" + 1 + ext);
                }
                else
                {
                    int number = -1;
                    string indexStr = file.Substring(index + 1);
                    // A suffix that is not a number, or a negative one, stays part of the name,
                    // so "a_b.txt" becomes "a_b_1.txt".
                    if (!int.TryParse(indexStr, out number) || number < 0)
                    {
                        index = file.Length;
                        number = 0;
                    }

                    if (number != -1)
                    {
                        number++;
                    }

                    // Cuts off the old counter, or nothing when index was set to the full length,
                    // before the new counter is added.
                    string newFileName = file.Substring(0, index);

                    fileName = Path.Combine(folder, newFileName + "_" + number + ext);
                }
            }

            return fileName;
        }

        public static string GetValidFileName(string fileName)
        {
            // Invalid characters are removed rather than replaced, so a name made only of them
            // comes back empty.
            var invalidFileChars = new string(Path.GetInvalidFileNameChars());

            for (int i = 0; i < invalidFileChars.Length; i++)
            {
                fileName = fileName.Replace(invalidFileChars[i] + "", "");
            }

            return fileName;
        }

        public static string GetValidDirectoryName(string dir)
        {
            // Slashes, wildcards and "!" are added to the platform's invalid path characters, so
            // the result is a single folder name rather than a path.
            var invalidPathChars = new string(Path.GetInvalidPathChars()) + "*" + "?" + "!" + "/" + "\\";

            for (int i = 0; i < invalidPathChars.Length; i++)
            {
                dir = dir.Replace(invalidPathChars[i] + "", "");
            }

            return dir.Trim();
        }

        public static bool IsNetworkPath(string path)
        {
            // For \\server\share\dir the root is \\server\share, whose URI is UNC, while a drive
            // root such as C:\ gives a file URI that is not UNC.
            string root = Directory.GetDirectoryRoot(path);
            Uri uri = null;

            if (!Uri.TryCreate(root, UriKind.Absolute, out uri))
            {
                return false;
            }

            return uri.IsUnc;
        }

        /// <param name="sourceDirectory">fromDir</param>
        /// <param name="destinationDirectory">toDir</param>
        public static void CopyFilesAndDirectories(string sourceDirectory, string destinationDirectory, string fileFilter = null, bool move = false)
        {
            // Moving relocates the whole tree in one call and ignores fileFilter. Only the
            // destination's parent, taken as the text up to its last backslash, is created first,
            // because Directory.Move needs the parent to exist and the target to be absent.
            if (move)
            {
                Directory.CreateDirectory(destinationDirectory.Substring(0, destinationDirectory.LastIndexOf("\\") + 1));
                Directory.Move(sourceDirectory, destinationDirectory);
                return;
            }

            Directory.CreateDirectory(destinationDirectory);

            if (fileFilter == null)
            {
                fileFilter = "*";
            }

            // Copy all of the files
            foreach (string sourceFilePath in Directory.GetFiles(sourceDirectory, fileFilter, SearchOption.TopDirectoryOnly).ToList())
            {
                //skip thumbs.db
                if (Path.GetFileName(sourceFilePath) == "Thumbs.db")
                {
                    continue;
                }

                string destFilePath = Path.Combine(destinationDirectory, Path.GetFileName(sourceFilePath));

                //Backup
                if (File.Exists(destFilePath))
                {
                    // Backups go into a folder inside the destination named BACKUP_ plus the
                    // current time to the second. The time is read again for each file.
                    string dirName = Path.Combine(destinationDirectory, "BACKUP_" + StringHelper.getDayMonthYearTime(DateTime.Now));
                    Directory.CreateDirectory(dirName);
                    File.Copy(destFilePath, Path.Combine(dirName, Path.GetFileName(destFilePath)));
                }

                //Copy source to destination
                File.Copy(sourceFilePath, destFilePath, true);
            }

            // The recursive call passes the filter on and leaves move false, so subfolders are
            // always copied. All folders are created, but only files that match the filter are
            // copied.
            foreach (string sourceFolderPath in Directory.GetDirectories(sourceDirectory, "*", SearchOption.TopDirectoryOnly).ToList())
            {
                string onlyFolderName = sourceFolderPath.Substring(sourceFolderPath.LastIndexOf("\\") + 1);
                Directory.CreateDirectory(Path.Combine(destinationDirectory, onlyFolderName));
                CopyFilesAndDirectories(sourceFolderPath, Path.Combine(destinationDirectory, onlyFolderName), fileFilter: fileFilter);
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the source is missing, the new name exists, or
        /// the move fails.
        /// </summary>
        public static bool RenameDirectory(string directory, string newDirectoryName)
        {
            var success = true;
            try
            {
                if (Directory.Exists(directory) && !Directory.Exists(newDirectoryName))
                {
                    Directory.Move(directory, newDirectoryName);
                }
                else
                {
                    success = false;
                }
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Unlike RenameDirectory, this throws a plain Exception that names the file when the
        /// source is missing or the target exists.
        /// </summary>
        public static void RenameFile(string fileName, string newFileName)
        {
            if (File.Exists(fileName) && !File.Exists(newFileName))
            {
                File.Move(fileName, newFileName);
            }
            else
            {
                throw new Exception("Fehler beim Umbenennen der Datei " + fileName);
            }
        }

        public static string[] GetFilesInDirectory(string path)
        {
            var files = Directory.GetFiles(path);
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetFileName(files[i]);
            }

            return files;
        }

        public static bool CompareFiles(string[] updateFiles, string path1, string path2)
        {
            return CompareFiles(new List<string>(updateFiles), path1, path2);
        }

        /// <summary>
        /// Only the file-name part of each entry is used, looked up in both folders. The loop stops
        /// at the first checksum mismatch. An empty list gives true, and a file missing from both
        /// folders yields null twice and so counts as equal.
        /// </summary>
        public static bool CompareFiles(List<string> updateFiles, string path1, string path2)
        {
            bool equal = true;
            try
            {
                foreach (string updateFile in updateFiles)
                {
                    string fileName = Path.GetFileName(updateFile);

                    var hashCode1 = GetChecksum(Path.Combine(path1, fileName));
                    var hashCode2 = GetChecksum(Path.Combine(path2, fileName));

                    if (hashCode1 != hashCode2)
                    {
                        equal = false;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                equal = false;
            }

            return equal;
        }

        /// <summary>
        /// Returns 32 lowercase hex digits with no dashes. On any failure it logs through
        /// TextLog.AddMessage and returns null.
        /// </summary>
        public static string GetChecksum(string filePath)
        {
            try
            {
                using (var fileStream = File.OpenRead(filePath))
                {
                    using (MD5 md5 = new MD5CryptoServiceProvider())
                    {
                        byte[] fileData = md5.ComputeHash(fileStream);
                        fileStream.Close();
                        return BitConverter.ToString(fileData).Replace("-", "").ToLower();
                    }
                }
            }
            catch (Exception e)
            {
                TextLog.AddMessage(e, false);
            }

            return null;
        }

        /// <summary>
        /// gets the actual "file or folder" in a path ending or not ending with "\"
        /// </summary>
        /// <returns></returns>
        public static string GetFinalPath(string url)
        {
            string file = null;
            try
            {
                // One trailing separator is dropped, so "C:\a\b\" gives "b". A backslash takes
                // precedence over a slash, so "a\b/c" gives "b/c", and a null url ends in the
                // catch and returns null.
                if (url.EndsWith("\\") || url.EndsWith("/"))
                {
                    url = url.Remove(url.Length - 1);
                }

                int index = -1;
                index = url.LastIndexOf("\\");
                if (index == -1)
                {
                    index = url.LastIndexOf("/");
                }
                // Adding one turns a -1 "not found" into 0, so a string with no separator is
                // returned whole.
                index++;

                file = url.Substring(index);
            }
            catch (Exception)
            {
                file = null;
            }

            return file;
        }

    }
}
