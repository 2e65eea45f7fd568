using PrivaLor;
using PrivaLor.ComEnum;
using PrivaLor.Util;
using ResxEdit;
using Xunit;
using Device = PrivaLor.Data.Device;

namespace Intercom.Tests.PrivaLor
{
    public class LangTextsTests
    {
        /// <summary>005's device-type names come from the Chinese wordings of the language files, in the language the program sets.</summary>
        [Fact]
        public void DeviceTypeNamesFollowTheLanguage()
        {
            int oldFlag = Lang.languageflag;
            LanguageTypeEnum oldType = Header.LanguageType;
            try
            {
                Lang.Init();
                new LanguageHelper().SetLanguage(LanguageTypeEnum.EN_US);
                Assert.Equal("Gate station", Device.str_Type(Device.Type.DEV_PERIMETERGATE));
                Assert.Equal("PC Guard unit", Device.str_Type(Device.Type.DEV_PC));

                new LanguageHelper().SetLanguage(LanguageTypeEnum.ZH_CN);
                Assert.Equal("围墙机", Device.str_Type(Device.Type.DEV_PERIMETERGATE));
                Assert.Equal("PC管理机", Device.str_Type(Device.Type.DEV_PC));
            }
            finally
            {
                Header.LanguageType = oldType;
                Lang.languageflag = oldFlag;
            }
        }
    }
}
