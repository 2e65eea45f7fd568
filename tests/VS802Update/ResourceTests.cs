using VS802_Update;
using Xunit;

namespace Intercom.Tests.VS802Update
{
    public class ResourceTests
    {
        /// <summary>The texts of the window and its dialogs follow the language chosen (zh-CN from the satellite Resource.zh-CN.resx).</summary>
        [Fact]
        public void ChineseCultureAnswersChineseTexts()
        {
            ResourceCulture.SetCurrentCulture("zh-CN");
            Assert.Equal("确定", ResourceCulture.GetString("OK"));
            Assert.Equal("查询", ResourceCulture.GetString("query"));
            ResourceCulture.SetCurrentCulture("en-US");
            Assert.Equal("Query", ResourceCulture.GetString("query"));
        }
    }
}
