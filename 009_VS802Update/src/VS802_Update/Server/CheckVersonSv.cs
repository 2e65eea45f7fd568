/*
 * Loads expected version values from the XML config into CheckVersionConfige, then checks a list
 * of discovered devices against them. ReadConfige must run first, since ShowCheckResult only reads
 * the static fields it sets. A device matches when every configured version equals its own and its
 * MAC starts with "1C" or "80". The number of matches is shown in a message box, with an error
 * icon if any device failed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using VS802_Update.Cls;
using System.Windows.Controls;
using static System.Windows.Forms.Control;
using ManagerCenter;
using Common = ManagerCenter.Common;



namespace VS802_Update.Server
{
    public class CheckVersonSv
    {
        /// <summary>
        /// 读取配置文件
        /// </summary>
        public void ReadConfige()
        {
            // Only the exact text "true" turns the flag on. Nothing here turns it off, so a flag
            // set earlier stays set.
            if ("true".Equals(Common.ReadXmlConfig("checkversion_enable")))
            {
                CheckVersionConfige.checkversion_enable = true;
            }
           
            // An empty or missing value leaves the previous setting in place. A check that was
            // never configured stays empty and is skipped later.
            if (!String.IsNullOrEmpty(Common.ReadXmlConfig("checkversion_software")))
            {
                CheckVersionConfige.checkversion_software = Common.ReadXmlConfig("checkversion_software").Trim();
            }
            if (!String.IsNullOrEmpty(Common.ReadXmlConfig("checkversion_hardware")))
                CheckVersionConfige.checkversion_hardware = Common.ReadXmlConfig("checkversion_hardware").Trim();

            if (!String.IsNullOrEmpty(Common.ReadXmlConfig("checkversion_mcu")))
                CheckVersionConfige.checkversion_mcu = Common.ReadXmlConfig("checkversion_mcu").Trim();

            if (!String.IsNullOrEmpty(Common.ReadXmlConfig("checkversion_android")))
                CheckVersionConfige.checkversion_android = Common.ReadXmlConfig("checkversion_android").Trim();
        }
        /// <summary>
        /// 版本检查结果显示
        /// </summary>
        public void ShowCheckResult(List<DEVICE_BASE_INFO> dev_info_list, DataGrid dgv)
        {
            int i1 = 0;
            int i2 = 0;
            // Tests run in this order: software, hardware, MCU, Android, then MAC. The first
            // failure counts the device once in i2 and moves to the next device. For example,
            // three devices, one with a wrong software version, give i1 = 2, i2 = 1 and the error
            // icon.
            foreach (DEVICE_BASE_INFO info in dev_info_list)
            {
                if (!String.IsNullOrEmpty(CheckVersionConfige.checkversion_software))
                {
                    if (CheckVersionConfige.checkversion_software.Equals(info.software_version))
                    {
                    }
                    else
                    {
                        i2++;continue;
                    }
                }
                if (!String.IsNullOrEmpty(CheckVersionConfige.checkversion_hardware))
                {
                    if (CheckVersionConfige.checkversion_hardware.Equals(info.hardware_version))
                    {
                    }
                    else
                    {
                        i2++; continue;
                    }
                }
                if (!String.IsNullOrEmpty(CheckVersionConfige.checkversion_mcu))
                {
                    if (CheckVersionConfige.checkversion_mcu.Equals(info.mcu_version))
                    {
                    }
                    else
                    {
                        i2++; continue;
                    }
                }
                if (!String.IsNullOrEmpty(CheckVersionConfige.checkversion_android))
                {
                    if (CheckVersionConfige.checkversion_android.Equals(info.android_version))
                    {
                    }
                    else
                    {
                        i2++; continue;
                    }
                }
                // The equality and prefix tests are case-sensitive, so a MAC starting with "1c"
                // fails; a null mac throws.
                if (!info.mac.StartsWith("1C") && !info.mac.StartsWith("80"))
                { i2++; continue; }
                i1++;
            }
            // Only the match count is shown; the failure count decides just the icon.
            String str = string.Format("{0}\r\n\r\n{1}:{2}", ResourceCulture.GetString("searching_finished"), "版本和Mac匹配成功数量", i1.ToString().PadLeft(5, ' '));
            if (i2 > 0)
            {
                CYMessageBox.Show(str, "提示", CYMessageBox.CYButtons.OK, CYMessageBox.CYIcon.Error);
            }
            else
                CYMessageBox.Show(str);
        }
    }
}
