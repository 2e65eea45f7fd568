/*
 * Lists the kinds of resource, each with a DescriptionAttribute label that EnumHelper's
 * description methods read. No member has value 5 or 6, so dictionaries built from it skip those
 * keys.
 */
using System.ComponentModel;

namespace GalvaNo.UpdateProtocol
{
    public enum ResourceType
    {
        [DescriptionAttribute("LOGO")]
                Logo = 0x00,
        [DescriptionAttribute("屏保")]
                ScreenSaver = 0x01,
        [DescriptionAttribute("主界面")]
                MainBackground = 0x02,
        [DescriptionAttribute("配置")]
                SmartHomeConfig = 0x03,
        [DescriptionAttribute("设备配置")]
                AppInfoConfig = 0x04,
        [DescriptionAttribute("设备防区配置")]
        DeviceAreaConfig = 0x07,
    }
}
