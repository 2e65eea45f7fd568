using System.IO;
using System.Windows;

namespace VS802_Update
{
    public class FileAnalyzeAndroid : FileAnalyze
    {
        public override bool Aanalyze()
        {
            FileDeal.DeleteFolder(MainWindow.baseDirectory + "temp\\loader");
            FileDeal.DeleteFolder(MainWindow.baseDirectory + "temp\\files");
            File.Copy(import_file_name, MainWindow.baseDirectory + "temp\\files\\" + import_safefile_name);
            return true;
        }
    }
}
