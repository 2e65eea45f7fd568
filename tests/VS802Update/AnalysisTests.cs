using System;
using System.IO;
using VS802_Update;
using Xunit;

namespace Intercom.Tests.VS802Update
{
    public class AnalysisTests
    {
        [Fact]
        public void ApkReplacesTheFilesOfTheLastImport()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(dir + "temp/loader");
            Directory.CreateDirectory(dir + "temp/files");
            File.WriteAllText(dir + "temp/loader/bootloader.bin", "old");
            File.WriteAllText(dir + "temp/files/app.bin", "old");
            string apk = Path.Combine(Path.GetTempPath(), "update 1.apk");
            File.WriteAllText(apk, "apk");

            Assert.True(new FileAnalyzeAndroid { import_file_name = apk, import_safefile_name = "update 1.apk" }.Aanalyze());
            Assert.Empty(Directory.GetFiles(dir + "temp/loader"));
            Assert.Equal(new[] { dir + "temp/files/update 1.apk" }, Directory.GetFiles(dir + "temp/files"));
            File.Delete(apk);
        }
    }
}
