/*
 * Maps device type codes, written as two-digit uppercase hex strings, to the DEV_TYPE enum and
 * back to display text. GetDev_TypeByValueStr is the entry point for every method here that takes
 * a string. It scans the enum once for each distinct string and caches the match in DevDictionary.
 * GetDev_TypeStr reads the DescriptionAttribute of an enum member, and the IsDevLever methods
 * group codes into sets. A string with no matching member makes the lookup throw, so every method
 * that takes a string throws for it too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace VS802_Update.Cls
{
    public class Dev
    {

        /// <summary>
        /// Maps a code string to its enum value. Only GetDev_TypeByValueStr fills it, and only with
        /// strings that matched a member.
        /// </summary>
        public static Dictionary<string, DEV_TYPE> DevDictionary = new Dictionary<string, DEV_TYPE>();
        private static readonly object lock_devdc = new object();
        /// <summary>
        /// Checks the cache, then checks again under the lock before scanning, so two threads do
        /// not both Add the same key (Add throws on a duplicate). The match is exact and
        /// case-sensitive: "C1" gives DEV_MTCARD, but "c1" or "1" match nothing. A null request
        /// throws ArgumentNullException from ContainsKey.
        /// </summary>
        public static DEV_TYPE GetDev_TypeByValueStr(string request)
        {
            if (!DevDictionary.ContainsKey(request))
            {
                lock (lock_devdc)
                {
                    if (!DevDictionary.ContainsKey(request))
                    {
                        foreach (int value in System.Enum.GetValues(typeof(DEV_TYPE)))
                        {
                            // ToString("X2") on the int turns 0x12 into "12" and 0xc1 into "C1".
                            // EquipmentSv uses the same format for equip_type.
                            if (request == value.ToString("X2"))
                            {
                                DevDictionary.Add(request, (DEV_TYPE)value);
                                return DevDictionary[request];
                            }
                        }
                    }
                    else
                    {
                        return DevDictionary[request];
                    }
                }
            }
            else
            {
                return DevDictionary[request];
            }
            // Reached only when no member's code equals the request; the exception message is the
            // request itself.
            throw new System.ArgumentException(string.Format("{0}", request));
        }
        /// <summary>
        /// Finds the member by name and returns its Description. A value with no named member, such
        /// as (DEV_TYPE)0x20, whose ToString is "32", has no field and gives an empty string. A
        /// member without a description, or any reflection error, also gives an empty string.
        /// </summary>
        public static string GetDev_TypeStr(DEV_TYPE request)
        {
            try
            {
                System.Type t = request.GetType();
                FieldInfo fi = t.GetField(request.ToString());
                if (null == fi) return string.Empty;
                DescriptionAttribute da = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
                if (da != null)
                {
                    return da.Description;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }

        }
        /// <summary>
        /// Unlike the enum overload, this one throws ArgumentException for an unknown code, because
        /// the lookup runs outside any try.
        /// </summary>
        public static string GetDev_TypeStr(string request)
        {
            DEV_TYPE requ = GetDev_TypeByValueStr(request);
            return GetDev_TypeStr(requ);
        }
        /// <summary>
        /// True for hex codes 12 to 16 (DEV_GUARD through DEV_POWER). DEV_PC (11) and DEV_TestBoard
        /// (17) are not included.
        /// </summary>
        public static bool IsDevLever1(string request)
        {
            DEV_TYPE leverrequest = Dev.GetDev_TypeByValueStr(request);
            if (leverrequest == DEV_TYPE.DEV_GUARD ||
                        leverrequest == DEV_TYPE.DEV_PERIMETERGATE ||
                        leverrequest == DEV_TYPE.DEV_CARD ||
                           leverrequest == DEV_TYPE.DEV_IPCAMERA ||
                          leverrequest == DEV_TYPE.DEV_POWER
                )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True for 31, 32, 34, 35 and 36. No member has 33, so "33" throws instead of returning
        /// false.
        /// </summary>
        public static bool IsDevLever3(string request)
        {
            DEV_TYPE leverrequest = Dev.GetDev_TypeByValueStr(request);
            if (leverrequest == DEV_TYPE.DEV_GUARDUNIT ||
                        leverrequest == DEV_TYPE.DEV_DOORSTATION ||
                        leverrequest == DEV_TYPE.DEV_CARDUNIT ||
                           leverrequest == DEV_TYPE.DEV_ELEVATOR ||
                          leverrequest == DEV_TYPE.DEV_POWERUINT
                )
            {
                return true;
            }
            return false;
        }
        public static bool IsDevLever5(string request)
        {
            DEV_TYPE leverrequest = Dev.GetDev_TypeByValueStr(request);
            if (leverrequest == DEV_TYPE.DEV_INDOOESTATION ||
                       leverrequest == DEV_TYPE.DEV_MINIOS)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True for C1 and C2. Like every IsDevLever method, it throws instead of returning false
        /// for a code with no member.
        /// </summary>
        public static bool IsDevLever23(string request)
        {
            DEV_TYPE leverrequest = Dev.GetDev_TypeByValueStr(request);
            if (leverrequest == DEV_TYPE.DEV_MTCARD ||
                       leverrequest == DEV_TYPE.DEV_MT_CPP)
            {
                return true;
            }
            return false;
        }
        public static bool IsDevLever221(string request)
        {
            DEV_TYPE leverrequest = Dev.GetDev_TypeByValueStr(request);
            if (leverrequest == DEV_TYPE.DEV_MTROOMOS)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True for 41, 42 and 43. The medical codes 45 to 48 belong to none of these groups.
        /// </summary>
        public static bool IsDevLever22(string request)
        {
            DEV_TYPE leverrequest = Dev.GetDev_TypeByValueStr(request);
            if (leverrequest == DEV_TYPE.DEV_MTAREAOS ||
                     leverrequest == DEV_TYPE.DEV_MTGUARD ||
                         leverrequest == DEV_TYPE.DEV_MTAREA_ZLP)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Every value fits in one byte, and its X2 text is the key that GetDev_TypeByValueStr
        /// accepts. The Description texts are what GetDev_TypeStr returns.
        /// </summary>
        public enum DEV_TYPE
        {
            [Description("PC管理机")]
            DEV_PC = 0x11,
            [Description("管理机")]
            DEV_GUARD = 0x12,//管理机
            [Description("围墙机")]
            DEV_PERIMETERGATE = 0x13,//围墙机
            [Description("联网刷卡头")]
            DEV_CARD = 0x14,//联网刷卡头
            [Description("IP摄像头")]
            DEV_IPCAMERA = 0x15,                 //IP摄像头
            [Description("联网电源")]
            DEV_POWER = 0x16,//联网电源

            [Description("单元管理机")]
            DEV_GUARDUNIT = 0x31,//单元管理机
            [Description("门口机")]
            DEV_DOORSTATION = 0x32,//门口机
            [Description("单元刷卡头")]
            DEV_CARDUNIT = 0x34,//单元刷卡头
            [Description("电梯联动")]
            DEV_ELEVATOR = 0x35,//电梯联动
            [Description("单元电源")]
            DEV_POWERUINT = 0x36,//单元电源
            [Description("室内机")]
            DEV_INDOOESTATION = 0x61,//室内机
            [Description("小门口机")]
            DEV_MINIOS = 0x62,//小门口机
            [Description("全部")]
            DEV_ALL = 0xff,

            [Description("医疗智能护士站管理机")]
            DEV_MTGUARD = 0x41,
            [Description("医疗智能病区门口机")]
            DEV_MTAREAOS = 0x42,
            [Description("医疗智能走廊屏")]
            DEV_MTAREA_ZLP = 0x43,
            [Description("医疗智能探视主机")]
            DEV_MTAREA_TSZJ = 0x45,
            [Description("医疗智能探视机")]
            DEV_MTAREA_TSJ = 0x46,
            [Description("医疗智能探视分机")]
            DEV_MTAREA_TSFJ = 0x47,
            [Description("医疗智能值班室分机")]
            DEV_MTAREA_ZBSFJ = 0x48,
            [Description("医疗智能病房门口机")]
            DEV_MTROOMOS = 0x81,
            [Description("医疗智能电子床头卡")]
            DEV_MTCARD = 0xc1,
            [Description("医疗智能床旁屏")]
            DEV_MT_CPP = 0xc2,

            [Description("测试设备")]
            DEV_TestBoard = 0x17,//测试设备


        }
    }
}
