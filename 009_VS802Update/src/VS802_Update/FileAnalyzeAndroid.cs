/*
 * Clears the temp loader and files folders under the application directory, then copies
 * import_file_name into temp\files as import_safefile_name; it always returns true.
 */
using System;
using System.IO;
using System.Windows;

namespace VS802_Update
{
    public class FileAnalyzeAndroid : FileAnalyze
    {
        public override bool Aanalyze()
        {
            FileDeal.DeleteFolder(AppDomain.CurrentDomain.BaseDirectory + "temp\\loader");
            FileDeal.DeleteFolder(AppDomain.CurrentDomain.BaseDirectory + "temp\\files");
            File.Copy(import_file_name, AppDomain.CurrentDomain.BaseDirectory + "temp\\files\\" + import_safefile_name);
            return true;
        }
    }
}
