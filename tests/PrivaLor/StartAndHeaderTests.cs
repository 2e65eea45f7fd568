using System;
using System.Configuration;
using System.IO;
using System.Linq;
using GalvaNo.UpdateProtocol;
using PrivaLor;
using PrivaLor.ComEnum;
using PrivaLor.Server;
using PrivaLor.Util;
using ResxEdit;
using Xunit;
using Config = ManagerCenter.Confige.Config;

namespace Intercom.Tests.PrivaLor
{
    public class StartAndHeaderTests
    {
        /// <summary>App_Startup's steps before the window (App itself is a WPF type), in its order, with PrivaLor.exe.config.</summary>
        [Fact]
        public void StartTakesLanguageFileAndConnectionString()
        {
            string oldCon = global::MyORM.Operate.con;
            File.WriteAllText(Header.FileLanguagePath, "0");
            try
            {
                Lang.Init();
                Lang.languageflag = 1;
                if (File.Exists(Header.FileLanguagePath))
                {
                    Header.LanguageType = (LanguageTypeEnum)int.Parse(File.ReadAllText(Header.FileLanguagePath));
                    new LanguageHelper().SetLanguage(Header.LanguageType);
                }
                Assert.Equal("Cancel", Lang.ReadResxBystrKey("Cancel"));

                var settings = ConfigurationManager.OpenExeConfiguration(typeof(Header).Assembly.Location).AppSettings.Settings;
                settings["IPArithmeticType"].Value = "SR715";
                global::MyORM.Operate.con = settings["StrSqlCon"].Value;
                Config.SetIPArithmeticType(settings["IPArithmeticType"].Value);
                Config.SetSoftType(settings["SoftType"].Value);
                Assert.Equal(Config.EnumIPArithmeticType.SR715, Config.IPArithmeticType);
                Assert.Empty(new VersionServer().Get());
            }
            finally
            {
                File.Delete(Header.FileLanguagePath);
                global::MyORM.Operate.con = oldCon;
                Config.IPArithmeticType = Config.EnumIPArithmeticType.Default;
            }
        }

        /// <summary>10.3.1.1 is indoor phone (0x61) building 1, unit 2, floor 1, room 2, door 1 under the IP arithmetic.</summary>
        [Fact]
        public void HeadCarriesDeviceIdCommandAndPayloadLength()
        {
            byte[] head = Header.header.CommonDataHead("10.3.1.1", 0x04, 0x10, 1);

            Assert.Equal(42, head.Length);
            Assert.Equal(new byte[] { 0x47, 0x56, 0x53, 0x47, 0x56, 0x53, 0xA5, 0xA5, 0xA5, 0xA5 }, head.Take(10));
            Assert.Equal(new byte[] { 0x61, 0x01, 0x02, 0x01, 0x02, 0x01 }, head.Skip(10).Take(6));
            Assert.Equal(CommandHead.GetCipher(head.Skip(22).Take(8).ToArray()), head.Skip(30).Take(8));
            Assert.Equal(new byte[] { 0x04, 0x10, 0x01, 0x00 }, head.Skip(38));
        }

        [Fact]
        public void SubstringEndsBeforeItsEndIndex()
        {
            Assert.Equal("BC", global::PrivaLor.Dravevio.Tool.Common.GlobalUtil.substring("ABCDEF", 1, 3));
        }

        /// <summary>A device known only by its IP (SIP or KC2153 search) goes into updatelist.bin with that IP.</summary>
        [Fact]
        public void DeviceMadeFromIpCarriesItIntoUpdateList()
        {
            var equip = Header.header.Change_IPToEquip("10.3.1.1");

            var dev = global::PrivaLor.Update.Update123.GetVS802UpdateDevMethod(new System.Collections.Generic.List<ManagerCenter.Cls.Equipment> { equip }).Single();
            Assert.Equal("10.3.1.1", dev.IP);
        }
    }
}
