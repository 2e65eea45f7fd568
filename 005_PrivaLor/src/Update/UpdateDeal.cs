/*
 * Decides which devices may receive an update or resource file, using lists of version entries
 * read from the XML configuration. The constructor reads the two lists for its UpdateType into s1
 * (801 entries) and s2 (802 entries). versionCheck then routes a device list to one of the
 * matching methods. These filter by each device's SoftVersion, set IsFlag801 or IsFlag802 to show
 * which list matched, and throw ArgumentException with a localized message when nothing fits. The
 * firmware path also checks the update file's name against the version the user selected.
 * GetUpdatePathMethod returns the list file and executable paths of the matching updater tool.
 */
using System;
using System.Collections.Generic;
using ManagerCenter.Cls;
using ManagerCenter.Confige;
using VS802_Update.Cls;
using System.IO;
using System.Windows.Forms;
using PrivaLor;
using Equipment = ManagerCenter.Cls.Equipment;

namespace PrivaLor.Update
{
    using Common = ManagerCenter.Common;
    /// <summary>
    /// 升级中所需要判断的工具方法
    /// </summary>
    public class UpdateDeal
    {
        #region 基本属性
        /// <summary>
        /// 是否需要校验的文件 默认是true
        /// </summary>
        private bool ischeckFile = true;
        /// <summary>
        /// When false, the Update path skips comparing the file name's version with the selected
        /// version.
        /// </summary>
        public bool IscheckFile
        {
            get { return ischeckFile; }
            set { ischeckFile = value; }
        }
        /// <summary>
        /// 升级的类型3中
        /// </summary>
        private UpdateType updatetype;
        /// <summary>
        /// Holds the trimmed 801 entries for the constructor's type: GetUpdateStrMethod's str801
        /// output lands in tem2, which fills s1.
        /// </summary>
        public string[] s1 = new string[] { };
        /// <summary>
        /// Holds the trimmed 802 entries. Every lookup checks these before s1, so a version present
        /// in both lists counts as 802.
        /// </summary>
        public string[] s2 = new string[] { };
        /// <summary>
        /// Static and shared by all instances; only GetUpdateType3StrMethod refills it.
        /// </summary>
        private static List<string> _Updatetype3List=new List<string>();
        public static List<string> Updatetype3List
        {
            get { return UpdateDeal._Updatetype3List; }
        }
        
        /// <summary>
        /// Supplies Version_file, the update file name checked in the Update path, and
        /// UpadateFilePath, whose existence as a directory decides whether an extension is
        /// stripped.
        /// </summary>
        private VS802_Update.Cls.UpdatePara updatepara;
        private PrivaLor.Data.Device.Type devType;
        /// <summary>
        /// 当前选择的版本号
        /// </summary>
        public string Devversion;
        /// <summary>
        /// 返回当前选择的产品是802还是801
        /// </summary>
        private bool isflag802 = false;
        /// <summary>
        /// 返回当前选择的产品是801
        /// </summary>
        private bool isflag801 = false;
        /// <summary>
        /// 返回当前选择的产品是802
        /// </summary>
        public bool IsFlag802 { get { return isflag802; } }
        /// <summary>
        /// Set by the version lookups. The 802 flag is set on a first-pass match, and this one is
        /// set only when the 802 pass found nothing.
        /// </summary>
        public bool IsFlag801 { get { return isflag801; } }
        /// <summary>
        /// 升级中BackGround与Logo的所有可升级的版本号
        /// </summary>
        private static List<string> _UpdateAllType = new List<string>();
        public static List<string> UpdateAllType
        {
            get { return UpdateDeal._UpdateAllType; }
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="updatetype">升级的类型3中</param>
        /// <param name="updatepara">升级的参数</param>
        /// <param name="devType">当前升级配置的状态</param>
        /// <param name="Devversion">升级中当前真实的版本号</param>
        public UpdateDeal(UpdateType updatetype, VS802_Update.Cls.UpdatePara updatepara, PrivaLor.Data.Device.Type devType, string Devversion)
        {
            this.updatetype = updatetype;
            this.updatepara = updatepara;
            this.devType = devType;
            this.Devversion = Devversion;
            // The lists are read here from the constructor's type; the type argument passed to
            // versionCheck later does not change them.
            GetDevUpdateTypeListMethod();
        }
        /// <summary>
        /// 初始化可升级的列表
        /// </summary>
        private void GetDevUpdateTypeListMethod()
        {
            UpdateType type = updatetype;
            string tem1, tem2;
            // The outputs arrive as (802, 801), so tem1 holds the 802 text and tem2 the 801 text.
            GetUpdateStrMethod(type, out tem1, out tem2);
            // Split drops empty pieces, so " A_ ; B_;" becomes "A_" and "B_" after trimming.
            s1 = tem2.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            s2 = tem1.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < s1.Length; i++)
            {
                s1[i] = s1[i].Trim();
            }
            for (int i = 0; i < s2.Length; i++)
            {
                s2[i] = s2[i].Trim();
            }
        }
        /// <summary>
        /// Replaces Updatetype3List with the trimmed, non-empty entries of the updatetype3 key.
        /// RootPath is set to the application's base directory before the read.
        /// </summary>
        public static void GetUpdateType3StrMethod()
        {
            _Updatetype3List.Clear();
            ManagerCenter.Config.RootPath = AppDomain.CurrentDomain.BaseDirectory;
            string tem = Common.ReadXmlConfig("updatetype3");
            string[] tem1 = tem.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var var in tem1)
            {
                _Updatetype3List.Add(var.Trim());
            }
        }

        /// <summary>
        /// 获取配置文档中可升级版本的节点
        /// </summary>
        private static void GetUpdateStrMethod(UpdateType type, out string str802, out string str801)
        {
            // MainPage and Fliqlo take their 802 list from the VS802LogoType key, the same key as
            // Logo, and the file-transfer types use one key for both lists. An unknown type throws
            // ArgumentOutOfRangeException.
            switch (type)
            {
                case UpdateType.Update:
                    str801 = Common.ReadXmlConfig("VS801Type");
                    str802 = Common.ReadXmlConfig("VS802Type");
                    break;
                case UpdateType.Logo:
                    str801 = Common.ReadXmlConfig("VS801LogoType");
                    str802 = Common.ReadXmlConfig("VS802LogoType");
                    break;
                case UpdateType.MainPage:
                    str801 = Common.ReadXmlConfig("VS801BackType");
                    str802 = Common.ReadXmlConfig("VS802LogoType");
                    break;
                case UpdateType.Fliqlo:
                    str801 = Common.ReadXmlConfig("VS801FliqType");
                    str802 = Common.ReadXmlConfig("VS802LogoType");
                    break;
                case UpdateType.GuangGao:
                    str801 = Common.ReadXmlConfig("ggtype1");
                    str802 = Common.ReadXmlConfig("ggtype2");
                    break;
                case UpdateType.HttpFile:
                    str801 = Common.ReadXmlConfig("httpfile");
                    str802 = Common.ReadXmlConfig("httpfile");
                    break;
                case UpdateType.UdpFile_Logo:
                    str801 = Common.ReadXmlConfig("udpfile_logo");
                    str802 = Common.ReadXmlConfig("udpfile_logo");
                    break;
                case UpdateType.UdpFile_Back:
                    str801 = Common.ReadXmlConfig("udpfile_back");
                    str802 = Common.ReadXmlConfig("udpfile_back");
                    break;
                case UpdateType.UdpFile_Fliq:
                    str801 = Common.ReadXmlConfig("udpfile_fliq");
                    str802 = Common.ReadXmlConfig("udpfile_fliq");
                    break;
                case UpdateType.UdpFile_DeviceAreaConfig:
                    str801 = Common.ReadXmlConfig("udpfile_deviceareaconfig");
                    str802 = Common.ReadXmlConfig("udpfile_deviceareaconfig");
                    break;
                default:
                    throw new ArgumentOutOfRangeException("未知UpdateType type");
            }
        }

        /// <summary>
        /// 获取所有的可升级的列表-（用于配置是否可以升级）
        /// </summary>
        /// <param name="updatetype">当前升级配置的状态</param>
        /// <returns>升级列表</returns>
        public static List<string> GetAllDevUpdateConfigList(UpdateType updatetype)
        {
            // Returns the 801 entries, then the 802 entries, each only once in first-seen order:
            // 801 [A, B] and 802 [B, C] give [A, B, C].
            string tem1, tem2;
            GetUpdateStrMethod(updatetype, out tem1, out tem2);
            string[] s1 = tem2.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string[] s2 = tem1.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < s1.Length; i++)
            {
                s1[i] = s1[i].Trim();
            }
            for (int i = 0; i < s2.Length; i++)
            {
                s2[i] = s2[i].Trim();
            }
            List<string> allDevUpdateList = new List<string>();
            foreach (var var in s1)
            {
                if (!allDevUpdateList.Contains(var))
                {
                    allDevUpdateList.Add(var);
                }
            }
            foreach (var var in s2)
            {
                if (!allDevUpdateList.Contains(var))
                {
                    allDevUpdateList.Add(var);
                }
            }
            return allDevUpdateList;
        }
        #endregion
        #region 判断升级类型的版本是否符合当前要求

        /// <summary>
        /// 获取当前升级的数据列表中的所有可升级的项
        /// </summary>
        /// <param name="reReadVersionList">重新读取的版本号列表</param>
        /// <param name="selectDevversion">选择的版本号列表</param>
        /// <returns>返回自己可升级的列表</returns>
        private List<Equipment> GetRealUpdateListIsUpdateMethod(List<Equipment> reReadVersionList, string selectDevversion)
        {
            // Firmware path. Confirms the update file matches the selected version, finds that
            // version in the 802 list and then the 801 list, and returns the devices with the same
            // base version. Each failure throws ArgumentException with a localized message.
            List<Equipment> realupdatelist = new List<Equipment>();
            //可操作的版本号
            string utype = null;
            //文件的大版本
            string updateFileType = updatepara.Version_file;
            // When UpadateFilePath is an existing directory, Version_file is used as is. Otherwise
            // an extension is stripped only if the last '.' lies within the last four characters:
            // "AB_7_1.bin" loses ".bin", while "V1.2_A_B" keeps its dot.
            if (Directory.Exists(updatepara.UpadateFilePath))
            {

            }
            else
            {
                if (updateFileType.Contains(".") && updateFileType.LastIndexOf(".") > (updateFileType.Length - 5))
                {
                    updateFileType = updatepara.Version_file.Substring(0, updatepara.Version_file.LastIndexOf('.'));
                }
            }
            if (ischeckFile)
            {
                // Builds the base version by dropping _Update/_update and then cutting the last
                // two '_' segments, so "AB_7_100_200" becomes "AB_7". A name with fewer
                // underscores loses fewer segments.
                string tempstr7 = updateFileType.Replace("_Update", "").Replace("_update", "");
                int tempint2 = tempstr7.LastIndexOf("_", tempstr7.Length - 1);
                if (tempint2 != -1) tempstr7 = tempstr7.Substring(0, tempint2);
                tempint2 = tempstr7.LastIndexOf("_", tempstr7.Length - 1);
                if (tempint2 != -1) tempstr7 = tempstr7.Substring(0, tempint2);

                // With Romote_CompareHeaderEnable off, the base must equal the selection with
                // trailing '_' removed. With it on, the base need only start with it, so "AB_7"
                // accepts the selection "AB_".
                if (!Header.Romote_CompareHeaderEnable)
                {
                    if (!string.Equals(tempstr7, selectDevversion.TrimEnd('_')))
                    {
                        string str = Lang.ReadResxBystrKey("18053015");
                        str += "\r\n" + string.Format(Lang.ReadResxBystrKey("19072301"), selectDevversion.TrimEnd('_'));
                        str += "\r\n" + string.Format(Lang.ReadResxBystrCommentOfCN("当前选择的文件的软件版本为{0}_XXX_XXXX"), tempstr7.TrimEnd('_'));
                        str += "\r\n" + string.Format(Lang.ReadResxBystrKey("19072305"), selectDevversion.TrimEnd('_'));
                        throw new ArgumentException(str);
                    }
                }
                else
                {
                    if (tempstr7.StartsWith(selectDevversion.TrimEnd('_')))
                    {

                    }
                    else
                    {
                        string str = Lang.ReadResxBystrKey("18053015");
                        // The prefix branch strips the _XXX_XXXX placeholder from each line of the
                        // message.
                        str += "\r\n" + string.Format(Lang.ReadResxBystrKey("19072301"), selectDevversion.TrimEnd('_')).Replace("_XXX_XXXX", "");
                        str += "\r\n" + string.Format(Lang.ReadResxBystrCommentOfCN("当前选择的文件的软件版本为{0}_XXX_XXXX"), tempstr7.TrimEnd('_')).Replace("_XXX_XXXX", "");
                        str += "\r\n" + string.Format(Lang.ReadResxBystrKey("19072305"), selectDevversion.TrimEnd('_')).Replace("_XXX_XXXX", "");
                        throw new ArgumentException(str);
                    }
                }
            }

            // An entry matches only by equality once trailing '_' is removed from both sides; the
            // first hit wins, and break stops the search.
            foreach (string var in s2)
            {
                //这里判断是否存在和802这个版本号的文件local_Version == flag21_,这里必须加_  因为21_包含2.了
                if (string.Equals(selectDevversion.TrimEnd('_'), var.TrimEnd('_')))
                {
                    utype = var;
                    isflag801 = false;
                    isflag802 = true;
                    break;
                }
            }
            if (utype == null)
            {
                foreach (string var in s1)
                {
                    if (string.Equals(selectDevversion.TrimEnd('_'), var.TrimEnd('_')))
                    {
                        utype = var;
                        isflag801 = true;
                        isflag802 = false;
                        break;
                    }
                }
            }
            if (utype == null)
            {
                throw new ArgumentException(Lang.ReadResxBystrKey("18053014"));
            }
            realupdatelist.Clear();
            // Each device's SoftVersion is reduced to its base in the same way as the file name,
            // then compared with utype by equality or prefix according to the same flag.
            foreach (var var in reReadVersionList)
            {
                // Versions shorter than utype are skipped before any parsing.
                if (var.SoftVersion.Length < utype.Length) continue;
                string tempstr7 = var.SoftVersion.Replace("_Update", "").Replace("_update", "");
                int tempint2 = tempstr7.LastIndexOf("_", tempstr7.Length - 1);
                if (tempint2 != -1) tempstr7 = tempstr7.Substring(0, tempint2);
                tempint2 = tempstr7.LastIndexOf("_", tempstr7.Length - 1);
                if (tempint2 != -1) tempstr7 = tempstr7.Substring(0, tempint2);

                if (!Header.Romote_CompareHeaderEnable)
                {
                    if (string.Equals(tempstr7, utype.TrimEnd('_')))
                    {
                        realupdatelist.Add(var);
                    }
                }
                else
                {
                    if (tempstr7.StartsWith(utype.TrimEnd('_')))
                    {
                        realupdatelist.Add(var);
                    }
                }
            }
            // No matching device throws with key 18053015, the same key used for the file mismatch
            // above.
            if (realupdatelist.Count == 0)
            {
                string tarr = Lang.ReadResxBystrKey("18053015");
                throw new ArgumentException(tarr);
            }
            return realupdatelist;
        }

        /// <summary>
        /// A looser firmware match that uses only the file name. utype becomes a list entry
        /// contained anywhere in that name, and the devices kept are those whose SoftVersion
        /// contains utype.
        /// </summary>
        private List<Equipment> GetRealUpdateListIsUpdateMethod_H(List<Equipment> reReadVersionList)
        {
            List<Equipment> realupdatelist = new List<Equipment>();
            //可操作的版本号
            string utype = null;
            //文件的大版本
            string updateFileType = updatepara.Version_file;
            // Here any '.' causes stripping at the last one, wherever it sits.
            if (updateFileType.Contains("."))
            {
                updateFileType = updatepara.Version_file.Substring(0, updatepara.Version_file.LastIndexOf('.'));
            }
            // There is no break, so the last contained entry wins: with s2 [A1, A12] and the file
            // "A12_x", utype ends as A12. s1 is searched only when s2 gave none.
            foreach (string var in s2)
            {
                if (updateFileType.Length < var.Length) continue;
                if (updateFileType.Contains(var))
                {
                    utype = var;
                    isflag801 = false;
                    isflag802 = true;
                }
            }
            if (utype == null)
            {
                foreach (string var in s1)
                {
                    if (updateFileType.Length < var.Length) continue;
                    if (updateFileType.Contains(var))
                    {
                        utype = var;
                        isflag801 = true;
                        isflag802 = false;
                    }
                }
            }
            if (utype == null)
            {
                throw new ArgumentException(Lang.ReadResxBystrKey("18053014"));
            }
            realupdatelist.Clear();
            foreach (var var in reReadVersionList)
            {
                if (var.SoftVersion.Length < utype.Length) continue;
                if (var.SoftVersion.Contains(utype))
                {
                    realupdatelist.Add(var);
                }
            }
            if (realupdatelist.Count == 0)
            {
                throw new ArgumentException(Lang.ReadResxBystrKey("18053015"));
            }
            return realupdatelist;
        }

        /// <summary>
        /// Resource path with prefix matching. Keeps the devices whose SoftVersion starts with an
        /// 802 entry, for example "ABC_7_1" against "ABC_"; only when none match is the 801 list
        /// tried.
        /// </summary>
        private List<Equipment> GetRealUpdateListIsOtherMethod(List<Equipment> reReadVersionList)
        {
            List<Equipment> realupdatelist = new List<Equipment>();
            realupdatelist.Clear();
            foreach (Equipment var in reReadVersionList)
            {
                bool res = false;
                foreach (string var1 in s2)
                {
                    if (var.SoftVersion.Length < var1.Length) continue;
                    if (string.Equals(var.SoftVersion.Substring(0, var1.Length), var1))
                    {
                        res = true;
                        break;
                    }
                }
                if (res)
                {
                    realupdatelist.Add(var);
                }
            }
            // isflag801 keeps its earlier value when the 802 pass finds devices.
            isflag802 = realupdatelist.Count == 0 ? false : true;
            if (realupdatelist.Count == 0)
            {
                foreach (Equipment var in reReadVersionList)
                {
                    bool res = false;
                    foreach (string var1 in s1)
                    {
                        if (var.SoftVersion.Length < var1.Length) continue;
                        if (string.Equals(var.SoftVersion.Substring(0, var1.Length), var1))
                        {
                            res = true;
                            break;
                        }
                    }
                    if (res)
                    {
                        realupdatelist.Add(var);
                    }
                }
                isflag801 = realupdatelist.Count == 0 ? false : true;
            }
            // Empty results from both passes throw with key 18053016.
            if (realupdatelist.Count == 0)
            {
                throw new ArgumentException(Lang.ReadResxBystrKey("18053016"));
            }
            return realupdatelist;
        }

        /// <summary>
        /// Same two-pass order as GetRealUpdateListIsOtherMethod, but an entry may occur anywhere
        /// in SoftVersion, so "X_ABC_7" matches "ABC_" here but not there.
        /// </summary>
        private List<Equipment> GetRealUpdateListIsOtherMethod_H(List<Equipment> reReadVersionList)
        {
            List<Equipment> realupdatelist = new List<Equipment>();

            realupdatelist.Clear();
            foreach (Equipment var in reReadVersionList)
            {
                bool res = false;
                foreach (string var1 in s2)
                {
                    if (var.SoftVersion.Length < var1.Length) continue;
                    if (var.SoftVersion.Contains(var1))
                    {
                        res = true;
                        break;
                    }
                }
                if (res)
                {
                    realupdatelist.Add(var);
                }
            }
            isflag802 = realupdatelist.Count == 0 ? false : true;
            if (realupdatelist.Count == 0)
            {
                foreach (Equipment var in reReadVersionList)
                {
                    bool res = false;
                    foreach (string var1 in s1)
                    {
                        if (var.SoftVersion.Length < var1.Length) continue;
                        if (var.SoftVersion.Contains(var1))
                        {
                            res = true;
                            break;
                        }
                    }
                    if (res)
                    {
                        realupdatelist.Add(var);
                    }
                }
                isflag801 = realupdatelist.Count == 0 ? false : true;
            }
            if (realupdatelist.Count == 0)
            {
                throw new ArgumentException(Lang.ReadResxBystrKey("18053016"));
            }
            return realupdatelist;
        }

        /// <summary>
        /// 重新读取的列表复制到真实的升级版本号中
        /// </summary>
        /// <param name="type">升级方式</param>
        /// <param name="reReadVersionList">重新读取的版本号列表</param>
        public List<Equipment> versionCheck(UpdateType type, List<Equipment> reReadVersionList, string selectDevversion)
        {

            // Update goes to the strict, file-checked method, and selectDevversion is used only
            // there. Resource types use prefix matching when SoftType is EnumSoftType.JALRATIX801
            // and substring matching otherwise. GuangGao and HttpFile are accepted by
            // GetUpdateStrMethod but reach the default here and throw.
            switch (type)
            {
                case UpdateType.Update:
                    return GetRealUpdateListIsUpdateMethod(reReadVersionList, selectDevversion);
                case UpdateType.Logo:
                case UpdateType.MainPage:
                case UpdateType.Fliqlo:
                case UpdateType.UdpFile_Logo:
                case UpdateType.UdpFile_Back:
                case UpdateType.UdpFile_Fliq:
                case UpdateType.UdpFile_DeviceAreaConfig:
                    if (ManagerCenter.Confige.Config.SoftType == ManagerCenter.Confige.Config.EnumSoftType.JALRATIX801)
                    {
                        return GetRealUpdateListIsOtherMethod(reReadVersionList);
                    }
                    else
                    {
                        return GetRealUpdateListIsOtherMethod_H(reReadVersionList);
                    }
                default:
                    throw new ArgumentOutOfRangeException("未知 UpdateType type");
            }
        }
        #endregion
        #region 根据类型获取发起进程的路劲
        /// <summary>
        /// 根据升级类型需要修改升级文件和应用程序
        /// </summary>
        public void GetUpdatePathMethod(out string path, out string exepath)
        {
            // Keyed on the constructor's type: Update uses the VS802_Update tool folder, and every
            // other type uses the ResourceUpdateTool folder, both under Application.StartupPath.
            UpdateType type = updatetype;
            switch (type)
            {
                case UpdateType.Update:
                    //升级类型:
                    path = Application.StartupPath + "\\tool\\VS802_Update\\data\\updatelist.bin";
                    exepath = Application.StartupPath + "\\tool\\VS802_Update\\VS802_Update.exe";
                    break;
                default:
                    path = Application.StartupPath + "\\tool\\ResourceUpdateTool\\data\\updatelist.bin";
                    exepath = Application.StartupPath + "\\tool\\ResourceUpdateTool\\ResourceUpdateTool.exe";
                    break;
            }
        }
        #endregion

    }
}
