using System;
using System.Collections.Generic;
using System.IO;
using ManagerCenter.Data;
using ResxEdit;
using Xunit;

namespace Intercom.Tests.Shared
{
    public class SettingsAndLangTests
    {
        [Fact]
        public void SettingsRoundTripThroughConfigCfg()
        {
            string root = Path.Combine(Path.GetTempPath(), "cfg" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            string old = ManagerCenter.Config.RootPath;
            ManagerCenter.Config.RootPath = root;
            try
            {
                ManagerCenter.Common.SaveXmlConfig("updatetype3", "VIIP-PE");
                ManagerCenter.Common.SaveXmlConfig("checkversion_hard", "H1");
                Assert.Equal("VIIP-PE", ManagerCenter.Common.ReadXmlConfig("updatetype3"));
                Assert.Equal("H1", ManagerCenter.Common.ReadXmlConfig("checkversion_hard"));
                Assert.Equal("", ManagerCenter.Common.ReadXmlConfig("missing"));
                Assert.True(File.Exists(root + "Config.cfg"));
            }
            finally
            {
                ManagerCenter.Config.RootPath = old;
            }
        }

        [Fact]
        public void LangLooksUpKeysAndChineseWordingInTheCurrentLanguage()
        {
            Lang.Init();
            Lang.languageflag = 0;
            Assert.Equal("Cancel", Lang.ReadResxBystrKey("Cancel"));
            Assert.Equal("Cancel", Lang.ReadResxBystrCommentOfCN("取消"));
            Assert.Equal("not find strKey=NoSuchKey", Lang.ReadResxBystrKey("NoSuchKey"));
            Assert.Equal("not find content", Lang.ReadResxBystrCommentOfCN("没有"));

            Lang.languageflag = 1;
            Assert.Equal("取消", Lang.ReadResxBystrKey("Cancel"));
            Assert.Equal("取消", Lang.ReadResxBystrCommentOfCN("取消"));
            Lang.languageflag = 0;
        }

        [Fact]
        public void StartProcessPassesArgumentsWithSpacesAndRelaysStdout()
        {
            var lines = new List<string>();
            var p = new StartProcess("/bin/echo", new[] { "a b", "UpdateSuccess:127.0.0.2;" });
            p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            p.Start();
            p.WaitForExit();
            Assert.True(p.State);
            Assert.Equal(new[] { "a&nbspb UpdateSuccess:127.0.0.2;" }, lines);
        }
    }
}
