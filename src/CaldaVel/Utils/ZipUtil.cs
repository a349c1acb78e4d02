/*
 * Extracts a zip archive, overwriting existing files, only after checking that every entry path
 * resolves inside the destination folder. Any entry outside it, or any exception, makes UnZip
 * return false.
 */
using Ionic.Zip;
using System;
using System.IO;

namespace CaldaVel.Utils
{
    public class ZipUtil
    {
        public static bool UnZip(string fileToUnZip, string zipedFolder)
        {
            try
            {
                using (var zip = new ZipFile(fileToUnZip))
                {
                    string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(zipedFolder) ? "." : zipedFolder);
                    // The trailing separator stops a sibling such as C:\out2 from passing the
                    // prefix test for C:\out. An entry ../x.txt under C:\out\ resolves to C:\x.txt
                    // and is rejected before anything is written.
                    if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        baseFolder += Path.DirectorySeparatorChar;
                    }

                    foreach (ZipEntry entry in zip)
                    {
                        string target = Path.GetFullPath(Path.Combine(baseFolder, entry.FileName));
                        if (!target.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }
                    }

                    zip.ExtractAll(zipedFolder, ExtractExistingFileAction.OverwriteSilently);
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
