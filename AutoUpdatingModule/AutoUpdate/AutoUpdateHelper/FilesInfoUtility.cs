/*
 * Builds a list of relative path and lowercase MD5 hex pairs for the files in a folder and in its
 * direct subfolders, one level deep. GetLocalFilesInfo creates one MD5 instance and passes it to
 * each GetFilesInfo call, which joins every relative name to the base folder before hashing. Files
 * that cannot be opened are skipped without a trace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace AutoUpdatingModule.AutoUpdate.AutoUpdateHelper
{
    public class FilesInfoUtility
    {
        public static List<LocalFile> GetLocalFilesInfo(string path)
        {
            using (MD5 md5 = MD5.Create())
            {
                List<LocalFile> localFiles = new List<LocalFile>();
                try
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(path);
                    // Only bare file names are kept, so each entry is relative to path.
                    List<string> currentFilesList = directoryInfo.GetFiles().Select(x => x.Name).ToList();
                    List<DirectoryInfo> currentDirInfo = directoryInfo.GetDirectories().ToList();
                    localFiles.AddRange(GetFilesInfo(currentFilesList, md5, path));
                    foreach (DirectoryInfo subDirectoryInfo in currentDirInfo)
                    {
                        // Subfolder files are named "sub\file" relative to path, and folders
                        // nested below the first level are not visited.
                        localFiles.AddRange(
                            GetFilesInfo(
                                subDirectoryInfo.GetFiles().Select(x => subDirectoryInfo.Name + @"\" + x.ToString()).ToList(), md5,
                                path));
                    }
                }
                catch (Exception)
                {
                    // If listing fails partway, for example on an unreadable subfolder, the
                    // entries gathered up to then are returned instead of none.
                    return localFiles;
                }

                return localFiles;
            }
        }

        public static List<LocalFile> GetFilesInfo(List<string> files, MD5 md5, string appFolder)
        {
            List<LocalFile> localFiles = new List<LocalFile>();
            foreach (var file in files)
            {
                try
                {
                    string hash = "";
                    // The relative name is joined to the base folder with a backslash, so a name
                    // like "sub\a.dll" resolves under appFolder.
                    using (var stream = System.IO.File.OpenRead(appFolder + @"\" + file))
                    {
                        var hashBytes = md5.ComputeHash(stream);
                        // Each byte becomes two lowercase hex digits, so byte 0x0A gives "0a" and
                        // a 16-byte MD5 gives 32 characters.
                        foreach (var hashByte in hashBytes)
                            hash += string.Format("{0:x2}", hashByte);
                    }
                    // The entry is added only after hashing finishes, so a file that fails to open
                    // or read leaves no entry.
                    localFiles.Add(new LocalFile(file, hash));
                }
                catch (Exception)
                {
                }
            }

            return localFiles;
        }
    }
}
