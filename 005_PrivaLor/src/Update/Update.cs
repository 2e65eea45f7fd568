/*
 * Converts the application's device records into the update tool's device records, locates the
 * update tool and its device-list file under the application folder, and classifies an update file
 * by its extension. The message constants, a one-entry device list and the grid column headers are
 * declared twice: once nested in Update123 and once at namespace level. The using static brings
 * the nested set into scope. The two FliqloList fields hold different Device types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using ManagerCenter.Cls;
using LightningUpgrade;
using PrivaLor.Data;
using System.Web;
using VS802_Update.Cls;
using static PrivaLor.Update.Update123.Config;

namespace PrivaLor.Update
{
    public class Update123
    {
        public class Config
        {
            public const string Message_Update_Error1 = "18053014";
            public const string Message_Update_Error2 = "18053015";
            public const string Message_Update_Error3 = "18053016";
            public const string Message_Update_Error4 = "目前不支持此功能！";  //目前不支持此功能！.
            public const string Message_Update_Error5 = "启动 {0} 出错！";

            public static List<Device> FliqloList = new List<Device>() {
                    new Device(Device.Type.DEV_INDOORPHONE),
                 };
            public static string[] dgvHead = new string[] { "选择", "设备名称", "软件版本", "IP地址", "设备编号", "", "" };
        }

        /// <summary>
        /// Builds one record per input, in the same order. A unit device gets characters 2 to 9 of
        /// EQUIP_NUMBER followed by No5 padded to two digits; any other device gets characters 2 to
        /// 5. The type is the first two characters read as a decimal number and written as two hex
        /// digits. For example, EQUIP_NUMBER "1201020304" with No5 7 gives a unit device the number
        /// "0102030407" and the type "0C". An EQUIP_NUMBER too short for these substrings, or with
        /// a non-digit type part, throws.
        /// </summary>
        public static List<VS802_Update.Cls.Equipment> GetVS802UpdateDevMethod(List<ManagerCenter.Cls.Equipment> realUpdateList)
        {
            List<VS802_Update.Cls.Equipment> updateList = new List<VS802_Update.Cls.Equipment>();
            foreach (var deviceUnit in realUpdateList)
            {
                VS802_Update.Cls.Equipment device = new VS802_Update.Cls.Equipment();
                if (new Device(deviceUnit.Type).IsUnitDevice())
                {
                    device.equip_number = deviceUnit.EQUIP_NUMBER.Substring(2, 8) + deviceUnit.No5.ToString("D2");
                }
                else
                {
                    device.equip_number = deviceUnit.EQUIP_NUMBER.Substring(2, 4);
                }
                device.IP = deviceUnit.IP;
                device.equip_type = int.Parse(deviceUnit.EQUIP_NUMBER.Substring(0, 2)).ToString("X2");
                updateList.Add(device);
            }

            return updateList;
        }

        /// <summary>
        /// Both paths are joined onto the application's base directory with backslashes, and
        /// nothing here checks that the files exist.
        /// </summary>
        public static void GetUpdatePathMethod(out string path, out string exepath)
        {
            path = AppDomain.CurrentDomain.BaseDirectory + "tool\\VS802_Update\\data\\updatelist.bin";
            exepath = AppDomain.CurrentDomain.BaseDirectory + "tool\\VS802_Update\\VS802_Update.exe";
        }

        /// <summary>
        /// Matches the extension anywhere in the lowercased path, not only at its end, and tests
        /// .bin first. So "a.BIN" gives 0, "pkg.tar" gives 2 and "x.bin.apk" gives 0. Any other
        /// path throws ArgumentException.
        /// </summary>
        public int GetResourceParaMethod(string filepath)
        {
            //bin apk tar
            int m_updateType = 0;
            string fileName = filepath.ToLower();
            if (fileName.Contains(".bin"))
            {
                m_updateType = 0;
            }
            else if (fileName.Contains(".apk") || fileName.Contains(".tar"))
            {
                m_updateType = 2;
            }
            else
            {
                throw new ArgumentException("UpdateType type 异常");
            }
            return m_updateType;
        }

    }

    /// <summary>
    /// Namespace-level copy of the nested Config, with the same strings but FliqloList built from
    /// ManagerCenter.Data.Device. An edit to one set does not carry over to the other.
    /// </summary>
    public class Config
    {
        public const string Message_Update_Error1 = "18053014";
        public const string Message_Update_Error2 = "18053015";
        public const string Message_Update_Error3 = "18053016";
        public const string Message_Update_Error4 = "目前不支持此功能！";
        public const string Message_Update_Error5 = "启动 {0} 出错！";

        public static List<ManagerCenter.Data.Device> FliqloList = new List<ManagerCenter.Data.Device>() {
                new ManagerCenter.Data.Device(ManagerCenter.Data.Device.Type.DEV_INDOORPHONE),
             };
        public static string[] dgvHead = new string[] { "选择", "设备名称", "软件版本", "IP地址", "设备编号", "", "" };
    }
}
