using System.Collections.Generic;

namespace VS802_Update.Cls
{
    /// <summary>
    /// 切换线程使用的参数
    /// </summary>
    public class UpdatePara
    {
        //设备类型
        public string Devleixing { get; set; }
        //版本文件
        public string Version_file { get; set; }
        //升级文件路径
        public string UpadateFilePath { get; set; }
        //升级方式类型
        public int UpadateUpgrade_type { get; set; }
        //是否选中 广播搜索--我们现在把这个功能去掉了
        public bool BroadcastFlag { get; set; }
        //是否升级BootLoader
        public bool BootloaderFlag { get; set; }
        //是否升级Recovery
        public bool RecoveryFlag { get; set; }
        /// <summary>
        /// 设备列表
        /// </summary>
        public List<Equipment> Updatelist { get; set; }
    }
}
