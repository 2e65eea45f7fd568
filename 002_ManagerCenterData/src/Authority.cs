/*
 * Lists the items of the nested Type enum, each carrying a Chinese label in a MarkAttribute, and
 * maps each item to that label. When the class is first used, the static AuMarkDc is filled from
 * those attributes through EnumHelper<MarkAttribute>.GetDescriptionDictionary, keyed by each
 * member's int value. An Authority instance holds only one Type. GetTypeAtt reads the label for
 * that Type from the shared dictionary, so labels come from the attributes and are never stored
 * per instance.
 */
using System;
using System.Collections.Generic;

namespace ManagerCenter.Data
{
    public class Authority
    {
        /// <summary>
        /// Values run from 1 to 57 inside the regions, with widely spaced eight-digit values mixed
        /// in. The code here relies only on each value being unique, because AuMarkDc is keyed by
        /// value. Gate_Station_config = 09 is decimal 9, since C# has no octal literals.
        /// </summary>
        public enum Type
        {
            #region 系统配置
            [Mark("系统设置")]  
            System_settings=1,
            [Mark("小区信息设置")]  Residential_complexes_config = 2,
            [Mark("小区结构设置")]  
            Residential_complexes_structure_config =3,
            [Mark("软件功能设置")]  Config_software_functions = 4,
            [Mark("工程配置")]  Engineering_config = 5,
            #endregion

            #region 联网设备配置
            [Mark("联网设备配置")]  
            Networked_device_config = 6,
            [Mark("读取联网设备")]  
            Read_network =7,
            [Mark("管理机配置")]  Guard_Unit_config = 8,
            [Mark("围墙机配置")]  Gate_Station_config = 09,
            [Mark("刷卡头配置")]  Networked_Card_Reader_config = 10,
            /// <summary>
            /// The #region markers only group lines in the editor; which region a member sits in
            /// has no effect on its value or on AuMarkDc.
            /// </summary>
            [Mark("设备列表")]  Networked_DevList_config = 19030901,
            #endregion

            #region 单元设备配置
            [Mark("单元设备配置")]
            Unit_device_config = 11,
            [Mark("单元配置")]  Unit_config = 12,
            [Mark("门口机配置")]  Outdoor_Station_config = 13,
            [Mark("单元刷卡头配置")]  Card_Reader_config = 14,
            [Mark("室内机配置")]  Indoor_Station_config = 15,
            #endregion

            #region 地图定位
            [Mark("片区配置")]  Area_config = 16,
            [Mark("地图定位")]  
            Location_map=17,
            #endregion

            #region 人员管理
            [Mark("工作人员管理")]  
            Staff_mgt = 18,
            [Mark("部门管理")]  
            Department_mgt = 19,
            [Mark("工作人员添加")]  
            Add_staff = 20,
            [Mark("工作人员列表")]  
            Staff_list = 21,
            #endregion

            #region 住户管理
            [Mark("业主信息管理")]  
            Resident_mgt = 22, 
            [Mark("业主信息录入")]  
            Enroll_resident = 23, 
            [Mark("业主信息列表")]  
            Resident_list = 24,

            [Mark("开锁权限")]  
            ResidentAu_list = 19030501, 
            [Mark("批量录入住户信息")]  
            ResidentMulEnroll_list = 19030502,
            [Mark("设备人脸同步记录")]  
            ResidentFaceAsyn_list = 19030503,


            #endregion
            [Mark("设备名字列表")]  
            DeviceName_list = 20060201,


            #region 门禁卡
            [Mark("门禁卡")]  
            RF_card = 25, 
            [Mark("门禁卡注册")]  
            Card_register = 26, 
            [Mark("单张卡注册")]  
            Register_one_card = 27,
            [Mark("批量卡注册")]  
            Bulk_register_card = 28, 
            [Mark("门禁卡管理")]  
            Card_mgt = 29, 
            [Mark("门禁卡列表")]  
            Card_list = 30,
            [Mark("读卡头数据")]  
            Read_Card_Reader_data = 31,
            #endregion

            #region 信息发布
            [Mark("信息发布")]  
            Messages = 32,
            [Mark("信息发送")]  
            Messages_part = 33, 
            [Mark("信息接收")]  
            Receive_message = 34,
            #endregion

            #region 故障报警
            [Mark("设备故障报警")]  
            Fault_alarm = 35,
            [Mark("开关故障检测")]  
            Enable_fault_detection =36, 
            [Mark("设备线路状态表")]  
            Device_status_list = 37,
            [Mark("设备检测记录")]  
            Device_check_record = 38,
            #endregion

            #region 记录管理
            [Mark("记录管理")]  
            Record_mgt = 39,
            [Mark("报警记录")]  
            Alarm_history = 40,
            [Mark("布撤防记录")]  
            Arming_disarming_history = 41,
            [Mark("开锁记录")]  
            Unlock_history = 42,
            [Mark("通话记录")]  
            Call_history = 43,
            [Mark("信息发送记录")]  
            Message_history = 44,
            [Mark("操作记录")]  
            Op_history = 19031001,
            #endregion

            #region 管理工具
            [Mark("管理工具")]  
            Tool_for_mgt = 45, 
            [Mark("Ping检测与查看版本")]  
            Ping_checkversions = 46,
            [Mark("远程校时")]  
            Remote_time_sync = 47, 
            [Mark("设备地址冲突检测")]  
            Address_conflict_check = 48,
            [Mark("紧急开锁")]  
            Unlock_all = 49,
            #endregion

            #region 数据库管理
            [Mark("数据库管理")]  
            Databank_mgt = 50,
            [Mark("数据库备份")]  
            Databank_backup = 51,
            [Mark("数据库恢复")]  
            Databank_recover = 52, 
            #endregion

            #region 远程操作
            [Mark("远程操作")]  
            Remotecontrol_device = 53,
            [Mark("设备远程升级")]  
            Remote_upgrade_device = 54,
            [Mark("设备LOGO设置")]  
            Device_LOGO_setting = 55,
            [Mark("设备背景图片设置")]  
            Device_Background_Pic_setting = 56,
            [Mark("设备屏保图片设置")]  
            Device_Screen_Pic_setting = 57,
            [Mark("广告资源推送")]  
            Device_Guanggao_Pic_setting = 19031201,
            #endregion
            #region 小区云对讲平台
            /// <summary>
            /// The Cloud_intercom entries are not listed in value order (6 comes before 4 and 5);
            /// only the values matter, not their order in the listing.
            /// </summary>
            [Mark("云对讲配置")]  
            Cloud_intercom = 18050800,
            [Mark("小区识别码配置")]  
            Cloud_intercom1 = 18050801,
            [Mark("开锁上报设置")]  
            Cloud_intercom6 = 18050806,
            [Mark("设备二维码")]  
            Cloud_intercom4 = 18050804,
            [Mark("绑定房屋")]  
            Cloud_intercom5 = 18050805,

            #endregion

            #region 逻辑地址设置
            [Mark("逻辑地址配置")]
            CornetMgt = 18081400, 
            [Mark("逻辑地址功能设置")]
            CornetSet = 18081401, 
            [Mark("逻辑地址导入")]
            CornetInput = 18081402,
            [Mark("逻辑地址读取与下载")]  
            CornetRW = 18081403,
            [Mark("逻辑地址查询")]  
            CornetFind =18081404,
            [Mark("逻辑地址操作记录")]  
            CornetOperateRecord = 18081405,
            #endregion

            #region 访客配置
            [Mark("访客配置")]  
            Fangke_intercom = 18092000,
            [Mark("访客机信息")]  
            Fangke_intercom1 = 18092001,
            [Mark("访客推送记录")]  
            Fangke_intercom2 = 18092002,
            [Mark("访客机上报记录")]  
            Fangke_intercom3 = 18092003,
            [Mark("访客信息")]  
            Fangke_intercom4 = 18092004,
            [Mark("开锁上报记录")]  
            Fangke_intercom5 = 18092005,
             [Mark("访客黑名单")] 
            Fangke_intercom6 = 18092006,
            #endregion

            #region 智能集成服务接口配置
           [Mark("智能集成服务接口配置")]  
            IntelligentConfig = 18101500,
            [Mark("智能集成服务接口设置")]  
            IntelligentSet = 18101501,
            [Mark("智能集成服务获取数据")]  
            IntelligentGetdate = 18101502,
            #endregion
        }
        /// <summary>
        /// Filled once, when the class is first touched, with one entry per Type member that maps
        /// its int value to its Mark text, e.g. 42 → 开锁记录. Every member has a Mark, so none is left
        /// out. If two members ever shared a value, Dictionary.Add would throw and the type
        /// initializer would fail. The field is public, static and writable, so all code shares it.
        /// </summary>
        public static Dictionary<int, string> AuMarkDc = EnumHelper<MarkAttribute>.GetDescriptionDictionary<Authority.Type>();
        /// <summary>
        /// Stores the given Type without checking it; a value cast from an int that no member has
        /// is accepted here and only fails later, in GetTypeAtt.
        /// </summary>
        public Authority(Authority.Type type)
        {
            _type = type;
        }
        /// <summary>
        /// Looks up the stored type's int value in AuMarkDc, e.g. Type.Call_history → AuMarkDc[43]
        /// → 通话记录; a value with no member throws KeyNotFoundException.
        /// </summary>
        public string GetTypeAtt()
        {
            return AuMarkDc[(int)_type];           
        }
        /// <summary>
        /// Set only by the constructor; Authority has no way to change it afterwards.
        /// </summary>
        Authority.Type _type;
        
    }
}
