/*
 * Holds program-wide state as static fields: a data file path, update and auto-update flags,
 * update job parameters, a zoom limit and the local IP. A second class in another namespace keeps
 * the version-check settings as static auto-properties. Any code may read or set these values at
 * any time, and nothing here locks them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VS802_Update.Cls;

namespace ManagerCenter
{
    public class Config
    {
        #region REL_DPT===============文件路径类
        /// <summary>
        /// Built from the application base directory, so it does not depend on the current working
        /// directory.
        /// </summary>
        public static string EquipAutoSechearListFilePath = AppDomain.CurrentDomain.BaseDirectory + "data\\equipment_autosechear_all.bin";//所有的设备的缓存。
        #endregion
        #region REL_DPT===============升级类
        public static bool PCUpdateFlag = false;//PC升级状态。
        #endregion
        #region REL_DPT ===============高速盘格式化自动升级状态
        public static bool UpdateAutoByDevVersionFlag = false;//启动自动升级状态。
        public static bool UpdateAutoByDevVersionEnable = false;//启动自动升级状态使能，用于其他状态锁定。
        /// <summary>
        /// Starts with a single entry; other code can add more.
        /// </summary>
        public static List<string> UpdateAutoOldDevVersion = new List<string>() { "HBDES_IS_HB 7 HA_V1.00_20190507" };
        public static string UpdateAutoNewDevVersion = "HBDES_IS_HB 7 HA_V1.04_20190518_Update.bin";
        public static int UpdateAutoDevType = 0;
        #endregion
        public static string LoadingText = ""; //Loading 文本
        /// <summary>
        /// Empty until set, so Common resolves Config.cfg relative to the working directory until
        /// then.
        /// </summary>
        public static string RootPath = ""; //软件根路径      

        #region REL_DPT/RANY_DLD ============升级
        public static string UpadateFilePath;//升级本地文件路径
        public static string UpadateVersion_file;//升级版本文件名 
        public static int UpadateUpgrade_type;//升级类型
        public static int UpadateLanguage_type;//升级语言类型
        /// <summary>
        /// Null until a list is assigned.
        /// </summary>
        public static List<Equipment> Updatelist;//升级设备列表
        #endregion
        public static int ZoomMax = 200;//放大倍数上限

        public static string localIp;//本地IP
        private static string _SqlConnString = "";

        //调试跟踪模块
        public static Boolean Debug = false;
        private static string _CpuIDConnString = "";
    }
}
namespace VS802_Update
{
    /* 模    块 : CheckVersionConfige
     * 描    述 : 其中包含了 检测版本是否需要更新的 设定值。
    */
    public class CheckVersionConfige
    {
        #region REL_DPT:用于表示检测版本是否发生了变化。
        /// <summary>
        /// Until they are set, these auto-properties hold false and null.
        /// </summary>
        public static bool checkversion_enable { get; set; }//表示 检测版本是否需要更新 的使能标志"true"表示需要检测，"false"表示不需要检测。
        public static string checkversion_software { get; set; }//表示 软件版本 的版本号或文件名，为空则表示不检测指定版本文件。
        public static string checkversion_hardware { get; set; }//表示 固件版本 的版本号或文件名，为空则表示不检测指定版本文件。
        public static string checkversion_mcu { get; set; }//表示 Mcu烧录器版本 的版本号或文件名，为空则表示不检测指定版本文件。
        public static string checkversion_android { get; set; }//表示 Android固件版本 的版本号或文件名，为空则表示不检测指定版本文件。
        #endregion
    }
}
