/*
 * Lists alarm kinds 0 to 21, each described by three attributes: a MarkAttribute with the kind's
 * label, an AgAlarmEventAttribute with a numeric event code, and an AgAlarmEventName with that
 * code's category label. The order of the attributes on a member varies but does not matter, since
 * each is looked up by its own type, e.g. through EnumHelper<AgAlarmEventAttribute>.
 */
namespace ManagerCenter.Data
{
    /// <summary>
    /// Codes in use are 3, 5, 7, 12, 13, 16, 17 and 18, and members that share a code also share a
    /// category name, e.g. Type05 (门铃) → "18" and 其它告警信息. All three attributes derive from
    /// DescriptionAttribute, so the non-generic EnumHelper finds more than one and returns an empty
    /// string for these members.
    /// </summary>
    public enum EnumAlarm
    {
        [Mark("红外")]
        [AgAlarmEvent(3)]
        [AgAlarmEventName("入侵报警")]
        Type00 = 0,
        [Mark("门磁")]
        [AgAlarmEvent(3)]
        [AgAlarmEventName("入侵报警")]
        Type01 = 1,
        [Mark("窗磁")]
        [AgAlarmEvent(3)]
        [AgAlarmEventName("入侵报警")]
        Type02 = 2,

        [AgAlarmEvent(5)]
        [Mark("瓦斯")]
        [AgAlarmEventName("紧急报警")]
        Type03 = 3,//瓦斯传感器
        [Mark("烟感")]
        [AgAlarmEvent(5)]
        [AgAlarmEventName("紧急报警")]
        Type04 = 4,//烟雾传感器
        [Mark("门铃")]
        [AgAlarmEvent(18)] 
        [AgAlarmEventName("其它告警信息")]
        Type05 = 5,//门铃
        [Mark("手报按钮")]
        [AgAlarmEventName("紧急报警")]
        [AgAlarmEvent(5)]  
        Type06 = 6,//手动报警按钮
        [AgAlarmEvent(3)]
        [Mark("红外门磁")]
        [AgAlarmEventName("入侵报警")]
        Type07 = 7,//红外+门磁一体的报警传感器
        [Mark("手报门磁")]
        [AgAlarmEvent(18)]
        [AgAlarmEventName("其它告警信息")]
        Type08 = 8,//手动报警+门磁报警一体的传感器
        [AgAlarmEvent(18)]
        [Mark("振动")]
        [AgAlarmEventName("其它告警信息")]
        Type09 = 9,//振动传感器
        [Mark("气压")]
        [AgAlarmEvent(18)] 
        [AgAlarmEventName("其它告警信息")]
        Type0a = 10,//气压传感器
        [AgAlarmEvent(18)] 
        [Mark("其他")]
        [AgAlarmEventName("其它告警信息")]
        Type0b = 11,//其他

        [AgAlarmEvent(3)]
        [AgAlarmEventName("入侵报警")]
        [Mark("门开报警")]
        Type0c = 12, //门开报警
        [Mark("市电掉电")]
        [AgAlarmEvent(12)]
        [AgAlarmEventName("设备故障")]
        Type0d = 13, //市电掉电,系统检测掉电就报警

        [AgAlarmEvent(3)]
        [AgAlarmEventName("入侵报警")]
        [Mark("挟持报警")]
        Type0e = 14, //挟持报警
        [AgAlarmEventName("设备故障")]
        [AgAlarmEvent(12)]
        [Mark("故障报警")]
        Type0f = 15,  //控制器故障报警

        [AgAlarmEvent(3)]
        [AgAlarmEventName("入侵报警")]
        [Mark("防拆报警")]
        Type10 = 16, //防拆报警

        [AgAlarmEvent(18)]
        [AgAlarmEventName("其它告警信息")]
        [Mark("卡键报警")]
        Type11 = 17, //卡键报警
        [AgAlarmEventName("住户紧急报警")]
        [AgAlarmEvent(7)]
        [Mark("SOS报警")]
        Type12 = 18, //SOS报警
         [AgAlarmEvent(16)]
        [AgAlarmEventName("电池欠压告警")]
        [Mark("欠压报警")]

        Type13 = 19, //电池电压低并且为放电状态
        [AgAlarmEventName("设备故障消除")]
        [Mark("掉电恢复")]
        [AgAlarmEvent(13)]
        Type14 = 20, //电源恢复正常
        [AgAlarmEventName("电池欠压告警消除")]
        [AgAlarmEvent(17)]
        [Mark("欠压恢复")]
        Type15 = 21,//电池电压恢复正常
       
        

       
        /*     
            * 5 -ALARM_STATUS_EMERGENCY 紧急报警
            * 3-ALARM_STATUS_DEFENCE 防盗报警 入侵报警
            * 7-ALARM_STATUS_CALLHELP 呼救报警
            * 12-ALARM_STATUS_FAULT 联网故障报警
            * 13-ALARM_STATUS_AC_POWERFAIL  电源掉电
            * 16--ALARM_STATUS_LOW_POWERCAPACITY   控制器电池电量低
            * 17--ALARM_STATUS_LOW_POWERCAPACITY_RESTORE  控制器电池电量恢复
            * 18--EVENT_ALARM_EXT_STORAGE 9其它报警
         */
    }
}
