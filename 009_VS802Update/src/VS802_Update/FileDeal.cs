/*
 * Recursively empties a folder, which must already exist because Directory.GetFileSystemEntries
 * throws otherwise. Files are deleted, empty subfolders are removed, and non-empty subfolders are
 * emptied by a recursive call.
 */
using System;
using System.IO;

namespace VS802_Update
{
    public class FileDeal
    {
        public static void DeleteFolder(string dir)
        {
            foreach (string d in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(d))
                {
                    FileInfo fi = new FileInfo(d);
                    // Read-only files are reset to Normal first, since File.Delete fails on them.
                    if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        fi.Attributes = FileAttributes.Normal;
                    File.Delete(d);//直接删除其中的文件                        
                }
                else
                {
                    DirectoryInfo d1 = new DirectoryInfo(d);
                    if (d1.GetFiles().Length == 0 && d1.GetDirectories().Length == 0)
                    {
                        Directory.Delete(d);
                    }
                    else
                    {
                        DeleteFolder(d1.FullName);////递归删除子文件夹
                    }
                }
            }
        }
    }
}
