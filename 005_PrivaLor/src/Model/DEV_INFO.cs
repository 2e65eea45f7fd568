/*
 * A WPF-bindable view model for one device: raw strings such as IP, name, software, hardware and
 * MAC sit beside an Equipment record that holds the numbering and type fields. Assigning Equip or
 * IP resolves that Equipment, recomputes the unit/net visibility fields and then calls
 * NotifyEquipPerpertyChange so bindings re-read every equip-derived property. Those derived
 * properties (DeviceNumberStr, BuildUnit, Num, No5, DeviceName, TypeNameStr and others) are
 * computed on each read from equip, AssociateMode, SettingType and BuildNum. Their setters only
 * store a backing value and raise the event. LicenseModel, below, is a plain row type mapped to
 * the License table through MyORM attributes.
 */
using PrivaLor.Data;
using PrivaLor.Service;
using ManagerCenter.Cls;
using NPOI.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace PrivaLor.Model
{
    public class DEV_INFO : INotifyPropertyChanged
    {
        //CRC缓存id
        public int CID { get; set; }


        #region 通用性及不通用性界面控制
        /// <summary>
        /// These three are written together only by the Equip and IP setters. After either setter,
        /// isUnitDevice and isNetDevice are opposite. isUnitDeviceAndNo5 is Visible only for a unit
        /// device whose type is second door station or indoor phone.
        /// </summary>
        Visibility isUnitDevice = Visibility.Hidden;
        Visibility isUnitDeviceAndNo5 = Visibility.Hidden;
        Visibility isNetDevice = Visibility.Hidden;

        /// <summary>
        /// Section visibilities start Hidden. Their properties raise the event only when the value
        /// actually changes.
        /// </summary>
        Visibility isBuildingInfo = Visibility.Hidden;
        Visibility isUnlockSetting = Visibility.Hidden;
        Visibility isRelay = Visibility.Hidden;
        Visibility isOutdoorStation = Visibility.Hidden;
        Visibility isDoorToDoorIntercom = Visibility.Hidden;

        /// <summary>
        /// Unlike the Hidden fields above, these start Collapsed, so in WPF they take no layout
        /// space until shown.
        /// </summary>
        Visibility isDeviceType = Visibility.Collapsed;
        Visibility isDeviceBuilding = Visibility.Collapsed;
        Visibility isHouseType = Visibility.Hidden;
        #endregion


        /// <summary>
        /// The getter returns null without equip. Otherwise it picks the room-number label for
        /// indoor phones and second door stations among unit devices, and the generic number label
        /// for every other device. Each read overwrites numNoteShowStr, so a value given to the
        /// setter lasts only until the next get.
        /// </summary>
        public string NumNoteShowStr
        {
            get
            {
                if (equip == null)
                    return null;

                // The Device object is built from the type code only to ask whether this is a unit
                // device.
                Device device = new Device(equip.Type);
                if (device.IsUnitDevice())
                {
                    if (equip.Type == Device.DEV_INDOORPHONE || equip.Type == Device.DEV_SECONDOORSTATION)
                    {
                        numNoteShowStr = Lang.ReadResxBystrKey("lblDeviceInfoRoomNum");
                    }
                    else
                    {
                        numNoteShowStr = Lang.ReadResxBystrKey("lblLikeOsDeviceInfoNumber");
                    }
                }
                else
                {
                    numNoteShowStr = Lang.ReadResxBystrKey("lblLikeOsDeviceInfoNumber");
                }
                return numNoteShowStr;
            }
            set
            {
                numNoteShowStr = value;
                OnPropertyChanged(new PropertyChangedEventArgs("NumNoteShowStr"));
            }
        }

        /// <summary>
        /// Stays null until Equip or IP is assigned; every equip-derived getter returns null (or
        /// empty) while it is null.
        /// </summary>
        Equipment equip = null;
        public Equipment Equip
        {
            get
            {
                return equip;
            }
            // Expects a non-null Equipment, because equip.Type is read right after it is stored.
            set
            {
                equip = value;
                Device device = new Device(equip.Type);
                if (device.IsUnitDevice())
                {
                    isUnitDevice = Visibility.Visible;
                    isNetDevice = Visibility.Hidden;
                    if(device.type == Device.Type.DEV_SECONDOORSTATION || device.type == Device.Type.DEV_INDOORPHONE)
                    {
                        isUnitDeviceAndNo5 = Visibility.Visible;
                    }
                    else
                    {
                        isUnitDeviceAndNo5 = Visibility.Hidden;
                    }


                }
                else
                {
                    isUnitDevice = Visibility.Hidden;
                    isNetDevice = Visibility.Visible;
                    isUnitDeviceAndNo5 = Visibility.Hidden;
                }
                // Runs after the local visibility fields are set and before the notifications, so
                // bindings refreshed next see the final state. The IP setter does not make this
                // call.
                MainViewVisibitily.IsVisibitily(this);
                // Required because the visibility fields were written directly rather than through
                // their notifying properties.
                NotifyEquipPerpertyChange();
            }
        }

        /// <summary>
        /// Tells bindings to re-read all the equip-derived properties. A new property computed from
        /// equip, AssociateMode or SettingType must be added here, or its binding keeps showing the
        /// old value after a change.
        /// </summary>
        public void NotifyEquipPerpertyChange()
        {

            OnPropertyChanged(new PropertyChangedEventArgs("BuildUnit"));
            OnPropertyChanged(new PropertyChangedEventArgs("Build"));
            OnPropertyChanged(new PropertyChangedEventArgs("Unit"));
            OnPropertyChanged(new PropertyChangedEventArgs("Num"));
            OnPropertyChanged(new PropertyChangedEventArgs("No"));
            OnPropertyChanged(new PropertyChangedEventArgs("No5"));
            OnPropertyChanged(new PropertyChangedEventArgs("DeviceBUTypeStr"));
            OnPropertyChanged(new PropertyChangedEventArgs("TypeNameStr"));
            OnPropertyChanged(new PropertyChangedEventArgs("DeviceNumberStr"));
            OnPropertyChanged(new PropertyChangedEventArgs("NumNoteShowStr"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsUnitDevice"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsNetDevice"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsUnitDeviceAndNo5"));
            OnPropertyChanged(new PropertyChangedEventArgs("DeviceName"));
        }


        string ip = null;
        /// <summary>
        /// The setter stores and announces the IP first, then replaces equip with the result of
        /// Header.header.Change_IPToEquip. After that it applies the same visibility rules as the
        /// Equip setter.
        /// </summary>
        public string IP
        {
            get
            {
                return ip;
            }
            set
            {
                ip = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IP"));

                // If the lookup throws, or returns null so that equip.Type throws, the exception
                // is caught and logged. The visibility fields and derived notifications are then
                // left unchanged, although equip may already hold the returned value.
                try
                {
                    equip = Header.header.Change_IPToEquip(ip);
                    Device device = new Device(equip.Type);
                    if (device.IsUnitDevice())
                    {
                        isUnitDevice = Visibility.Visible;
                        isNetDevice = Visibility.Hidden;
                        if (device.type == Device.Type.DEV_SECONDOORSTATION || device.type == Device.Type.DEV_INDOORPHONE)
                        {
                            isUnitDeviceAndNo5 = Visibility.Visible;
                        }
                        else
                        {
                            isUnitDeviceAndNo5 = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        isUnitDevice = Visibility.Hidden;
                        isNetDevice = Visibility.Visible;
                        isUnitDeviceAndNo5 = Visibility.Hidden;

                    }
                    NotifyEquipPerpertyChange();
                }
                catch (Exception ex)
                {
                    LogWrite.Add_log_unusual("IP转换成设备失败:" + ex.Message + ex.ToString());
                }
            }
        }

        public string DeviceId { get; set; }

        string name = null;
        /// <summary>
        /// The setter copies value into both name and otherName. For a non-empty name it then
        /// searches MainFrame.DeviceNameReplaceDc and replaces OtherName with the whole value of
        /// the first entry whose key occurs anywhere in the name. For example, a key "X" with value
        /// "Y" turns name "AX-1" into OtherName "Y".
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                otherName = value;
                if (!string.IsNullOrEmpty(value))
                {
                    foreach (KeyValuePair<string, string> item in MainFrame.DeviceNameReplaceDc)
                    {
                        if (name.Contains(item.Key))
                        {
                            OtherName = item.Value;
                            break;
                        }
                    }
                }
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
                OnPropertyChanged(new PropertyChangedEventArgs("OtherName"));
            }
        }

        string otherName = null;
        public string OtherName
        {
            get
            {
                return otherName;
            }
            set
            {
                otherName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("OtherName"));
            }
        }

        string buildNum = null;
        /// <summary>
        /// Has no change notification. TypeNameStr reads it, so a change shows only when
        /// TypeNameStr is re-read for another reason.
        /// </summary>
        public string BuildNum
        {
            get
            {
                return buildNum;
            }
            set
            {
                buildNum = value;
            }
        }

        string software = null;
        /// <summary>
        /// Like Name, but the key must be a prefix and only that text is substituted. Replace swaps
        /// every occurrence of the key, for example key "AB" with value "CD" turns "AB_v1" into
        /// "CD_v1". The unmodified string stays in Software.
        /// </summary>
        public string Software
        {
            get
            {
                return software;
            }
            set
            {
                software = value;
                otherSoftware = value;
                if (!string.IsNullOrEmpty(value))
                {
                    foreach (KeyValuePair<string, string> item in MainFrame.DeviceNameReplaceDc)
                    {
                        if (software.StartsWith(item.Key))
                        {
                            OtherSoftware = value.Replace(item.Key, item.Value);
                            break;
                        }
                    }
                }
                OnPropertyChanged(new PropertyChangedEventArgs("Software"));
                OnPropertyChanged(new PropertyChangedEventArgs("OtherSoftware"));
            }
        }

        string otherSoftware = null;
        public string OtherSoftware
        {
            get
            {
                return otherSoftware;
            }
            set
            {
                otherSoftware = value;
                OnPropertyChanged(new PropertyChangedEventArgs("OtherSoftware"));
            }
        }

        string applicationId = null;
        public string ApplicationId
        {
            get
            {
                return applicationId;
            }
            set
            {
                applicationId = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ApplicationId"));
            }
        }

        string hardware = null;
        /// <summary>
        /// Unlike Software, the substitution overwrites hardware itself, so the getter returns the
        /// replaced text and the text originally assigned is not kept.
        /// </summary>
        public string Hardware
        {
            get
            {
                return hardware;
            }
            set
            {
                hardware = value;
                if (!string.IsNullOrEmpty(value))
                {
                    foreach (KeyValuePair<string, string> item in MainFrame.DeviceNameReplaceDc)
                    {
                        if (hardware.StartsWith(item.Key))
                        {
                            hardware = value.Replace(item.Key, item.Value);
                            break;
                        }
                    }
                }
                OnPropertyChanged(new PropertyChangedEventArgs("Hardware"));
            }
        }

        string mac = null;
        public string Mac
        {
            get
            {
                return mac;
            }
            set
            {
                mac = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Mac"));
            }
        }


        string equipNo = null;
        public string EquipNo
        {
            get
            {
                return equipNo;
            }
            set
            {
                equipNo = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EquipNo"));
            }
        }


        string mcu = null;
        public string Mcu
        {
            get
            {
                return mcu;
            }
            set
            {
                mcu = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Mcu"));
            }
        }


        /// <summary>
        /// For unit devices, Build 0 with Unit 0 yields the label under key "2022081704", the same
        /// key GetType maps to RelayTypeEnum.Villa. Build or Unit of -1 returns the previously
        /// cached string unchanged, and any other pair yields the building label. Non-unit devices
        /// return whatever the backing field last held.
        /// </summary>
        string deviceBUTypeStr = null;
        public string DeviceBUTypeStr
        {
            get
            {
                if (equip == null)
                    return null;

                Device device = new Device(equip.Type);
                if (device.IsUnitDevice())
                {
                    if (equip.Build == 0 && equip.Unit == 0)
                    {
                        deviceBUTypeStr = Lang.ReadResxBystrKey("2022081704");
                    }
                    else 
                    {
                        if ((equip.Build == -1 || equip.Unit == -1))
                        {
                            return deviceBUTypeStr;
                        }

                        deviceBUTypeStr = Lang.ReadResxBystrKey("lblDeviceInfoBuilding");
                    }
                }
                return deviceBUTypeStr;
            }
            set
            {
                deviceBUTypeStr = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DeviceBUTypeStr"));
            }
        }

        /// <summary>
        /// These three setters notify on every assignment, while the section visibilities below
        /// compare first.
        /// </summary>
        public Visibility IsUnitDevice
        {
            get
            {
                return isUnitDevice;
            }
            set
            {
                isUnitDevice = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsUnitDevice"));
            }
        }

        public Visibility IsUnitDeviceAndNo5
        {
            get
            {
                return isUnitDeviceAndNo5;
            }
            set
            {
                isUnitDeviceAndNo5 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsUnitDeviceAndNo5"));
            }
        }

        public Visibility IsNetDevice
        {
            get
            {
                return isNetDevice;
            }
            set
            {
                isNetDevice = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsNetDevice"));
            }
        }
        public Visibility IsBuildingInfo
        {
            get
            {
                return isBuildingInfo;
            }
            set
            {

                // The comparison suppresses the event when the value is unchanged.
                if (value != isBuildingInfo)
                {
                    isBuildingInfo = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsBuildingInfo"));
                }
            }
        }

        public Visibility IsUnlockSetting
        {
            get
            {
                return isUnlockSetting;
            }
            set
            {
                if (value != isUnlockSetting)
                {
                    isUnlockSetting = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsUnlockSetting"));
                }
            }
        }

        public Visibility IsRelay
        {
            get
            {
                return isRelay;
            }
            set
            {
                if (value != isRelay)
                {
                    isRelay = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsRelay"));
                }
            }
        }

        public Visibility IsOutdoorStation
        {
            get
            {
                return isOutdoorStation;
            }
            set
            {
                if (value != isOutdoorStation)
                {
                    isOutdoorStation = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsOutdoorStation"));
                }
            }
        }
        public Visibility IsDoorToDoorIntercom
        {
            get
            {
                return isDoorToDoorIntercom;
            }
            set
            {
                if (value != isDoorToDoorIntercom)
                {
                    isDoorToDoorIntercom = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsDoorToDoorIntercom"));
                }
            }
        }

        public Visibility IsDeviceType
        {
            get
            {
                return isDeviceType;
            }
            set
            {
                if (value != isDeviceType)
                {
                    isDeviceType = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsDeviceType"));
                }
            }
        }

        public Visibility IsDeviceBuilding
        {
            get
            {
                return isDeviceBuilding;
            }
            set
            {
                if (value != isDeviceBuilding)
                {
                    isDeviceBuilding = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsDeviceBuilding"));
                }
            }
        }



        public Visibility IsHouseType
        {
            get
            {
                return isHouseType;
            }
            set
            {
                if (value != isHouseType)
                {
                    isHouseType = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsHouseType"));
                }
            }
        }

        string typeNameStr = null;

        /// <summary>
        /// The name comes from GetType(int) on equip.Type. Type 53 is switched to GetType(99) when
        /// BuildNum is empty or exactly "1000", while any other BuildNum such as "0203" keeps
        /// GetType(53).
        /// </summary>
        public string TypeNameStr
        {
            get
            {
                if (equip == null)
                    return null;
                typeNameStr = GetType(equip.Type);

                if (equip.Type == 53 && string.IsNullOrEmpty(buildNum))
                {

                    typeNameStr = GetType(99);
                }
                if (equip.Type == 53 && !string.IsNullOrEmpty(buildNum) && buildNum == "1000")
                {
                    typeNameStr = GetType(99);
                }

                return typeNameStr;
            }
            set
            {
                typeNameStr = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TypeNameStr"));
            }
        }



        string deviceName = null;
        /// <summary>
        /// In AssociateMode 3 this returns "" even before the equip check. For type 53 the name is
        /// chosen from BuildUnit, and a non-empty SettingType then overrides it by parsing to an
        /// int and casting to RelayTypeEnum.
        /// </summary>
        public string DeviceName
        {
            get
            {
                if (AssociateMode == 3) return "";

                if (equip == null)
                    return null;

                deviceName = GetType(equip.Type);
                if (equip.Type == 53)
                {
                    // Lifted comparison means a null BuildUnit also counts as non-zero and yields
                    // GetType(50). BuildUnit is 0 only when Build and Unit are both 0, or when
                    // digits 2–5 of EQUIP_NUMBER_ALL read 1000.
                    if (BuildUnit != 0)
                    {
                        deviceName = GetType(50);
                    }
                    else
                    {
                        deviceName = GetType(19);
                    }
                    if(!string.IsNullOrEmpty(SettingType))
                    {
                        // SettingType must hold integer text here, or int.Parse throws
                        // FormatException. Values outside the four handled enum members give "".
                        deviceName = GetType((ComEnum.RelayTypeEnum)(int.Parse(SettingType)));
                    }
                }
                return deviceName;
            }
            set
            {
                deviceName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DeviceName"));
            }
        }
        /// <summary>
        /// An overload of GetType(int) that names the relay setting types. Enum values other than
        /// the four listed map to an empty string.
        /// </summary>
        private string GetType(ComEnum.RelayTypeEnum relayType)
        {

            switch (relayType)
            {
                case ComEnum.RelayTypeEnum.Building: return Lang.ReadResxBystrKey("lblDeviceInfoBuilding");
                case ComEnum.RelayTypeEnum.Villa: return Lang.ReadResxBystrKey("2022081704");
                case ComEnum.RelayTypeEnum.OutDoor: return Lang.ReadResxBystrCommentOfCN("门口机");
                case ComEnum.RelayTypeEnum.GateStation: return Lang.ReadResxBystrCommentOfCN("围墙机");
                default: return "";
            }
        }
        /// <summary>
        /// Maps numeric device type codes to localized names. Most are looked up by the resource's
        /// Chinese comment text, and 99 by resource key. Only codes 18, 19, 20, 22, 50, 52, 53, 54,
        /// 97, 98 and 99 have entries, and any other code falls to the unknown entry.
        /// </summary>
        public string GetType(int type)
        {
            switch (type)
            {
                case 19: return Lang.ReadResxBystrCommentOfCN("围墙机");
                case 50: return Lang.ReadResxBystrCommentOfCN("门口机");
                case 97: return Lang.ReadResxBystrCommentOfCN("室内机");
                case 18://STYPE_DIV_SDM:
                    return Lang.ReadResxBystrCommentOfCN("管理机");
                case 98://STYPE_DIV_SUB:
                    {
                        return Lang.ReadResxBystrCommentOfCN("小门口机");
                    }
                case 54: return Lang.ReadResxBystrCommentOfCN("单元电源");

                case 53:return Lang.ReadResxBystrCommentOfCN("电梯联动模块");
                case 99: return Lang.ReadResxBystrKey("2023092701");

                case 52: return Lang.ReadResxBystrCommentOfCN("单元刷卡头");
                case 20: return Lang.ReadResxBystrCommentOfCN("联网刷卡头");
                case 22: return Lang.ReadResxBystrCommentOfCN("联网电源");

                default: return Lang.ReadResxBystrCommentOfCN("未知");
            }
        }




        string numNoteShowStr = null;

        string deviceNumberStr = null;
        /// <summary>
        /// Unit devices get "{Build:D2}{Unit}-{Num}", and types 97 and 98 also append "-{No5}". For
        /// example, Build 3, Unit 1, Num 502 and No5 2 on type 97 give "031-502-2". Non-unit
        /// devices show only Num.
        /// </summary>
        public string DeviceNumberStr
        {
            get
            {
                if (equip == null)
                    return null;

                // 如果是单元机
                Device device = new Device(equip.Type);
                if (device.IsUnitDevice())
                {
                    switch (equip.Type)
                    {
                        case 97://STYPE_DIV_UM:
                        case 98://STYPE_DIV_SUB:
                            {
                                deviceNumberStr = string.Format("{0}{1}-{2}-{3}", equip.Build.ToString("D2"), equip.Unit, Num, equip.No5);
                                break;
                            }
                        default:
                            {
                                deviceNumberStr = string.Format("{0}{1}-{2}", equip.Build.ToString("D2"), equip.Unit, Num);
                                break;
                            }
                    }
                }
                else
                {
                    deviceNumberStr = string.Format("{0}", Num);
                }
                // EQUIP_NUMBER_ALL must be at least six characters long with digits at positions
                // 2–5, or Substring or int.Parse throws. When those digits read 1000, the result
                // is just Num, returned before the AssociateMode check.
                if (int.Parse(equip.EQUIP_NUMBER_ALL.Substring(2, 4)) == 1000)
                {
                    deviceNumberStr = string.Format("{0}", Num);
                    return deviceNumberStr;
                }
                if (AssociateMode == 3) return "";

                return deviceNumberStr;
            }
            set
            {
                deviceNumberStr = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DeviceNumberStr"));
            }
        }

        public int ID { get; set; }

        int? _BuildUnit = null;
        /// <summary>
        /// Returns null in AssociateMode 3 or when Build or Unit is -1, and 0 when digits 2–5 of
        /// EQUIP_NUMBER_ALL read 1000. Otherwise it joins the decimal texts and parses them: Build
        /// 12 and Unit 3 give "123", which becomes 123, and Build 0 with Unit 0 gives 0.
        /// </summary>
        public int? BuildUnit
        {
            get
            {
                if (AssociateMode == 3) return null;
                if (equip != null)
                {
                    if (equip.Build == -1 || equip.Unit == -1) {
                        return null;
                    }
                    if (int.Parse(equip.EQUIP_NUMBER_ALL.Substring(2, 4)) == 1000)
                    {
                        return 0;
                    }

                    string buildUnit = equip.Build.ToString() + equip.Unit.ToString();
                    return int.Parse(buildUnit);
                }
                return null;
            }
            set
            {
                _BuildUnit = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BuildUnit"));
            }
        }

        int? _Build = null;
        /// <summary>
        /// Build, Unit and No pass straight through from equip. The setter stores a private field
        /// the getter never reads, so the value shown always comes from equip.
        /// </summary>
        public int? Build
        {
            get
            {
                if (equip != null)
                {
                    return equip.Build;
                }
                return null;
            }
            set
            {
                _Build = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Build"));
            }
        }

        int? _Unit = null;
        public int? Unit
        {
            get
            {
                if (equip != null)
                {
                    return equip.Unit;
                }
                return null;
            }
            set
            {
                _Unit = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Unit"));
            }
        }

        int? _Num = null;
        /// <summary>
        /// Num and No5 return null in AssociateMode 3 or when Build or Unit is -1, which blanks
        /// them in DeviceNumberStr's formatting.
        /// </summary>
        public int? Num
        {
            get
            {
                if (AssociateMode == 3) return null;
                if (equip != null)
                {
                    if (equip.Build == -1 || equip.Unit == -1)
                    {
                        return null;
                    }
                    return equip.Num;
                }
                return null;
            }
            set
            {
                _Num = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Num"));
            }
        }

        int? _No = null;
        public int? No
        {
            get
            {
                if (equip != null)
                {
                    return equip.No;
                }
                return null;
            }
            set
            {
                _No = value;
                OnPropertyChanged(new PropertyChangedEventArgs("No"));
            }
        }

        int? _No5 = null;
        public int? No5
        {
            get
            {
                if (AssociateMode == 3) return null;
                if (equip != null)
                {
                    if (equip.Build == -1 || equip.Unit == -1)
                    {
                        return null;
                    }
                    return equip.No5;
                }
                return null;
            }
            set
            {
                _No5 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("No5"));
            }
        }
        public string Intercom { get; set; }

        string lock1Time = null;
        public string Lock1Time
        {
            get { return lock1Time; }
            set { lock1Time = value; OnPropertyChanged(new PropertyChangedEventArgs("Lock1Time")); }
        }

        string lock2Time = null;
        public string Lock2Time
        {
            get { return lock2Time; }
            set { lock2Time = value; OnPropertyChanged(new PropertyChangedEventArgs("Lock2Time")); }
        }


        // 业主发起呼叫前设置的比较版本号
        public string CompareVersion
        {
            get => compareVersion; set
            {
                compareVersion = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CompareVersion"));
            }
        }
        /// <summary>
        /// 0：多住户；1：单住户（门口机和小区机选择单住户时此字段为真）,2:单住户没有IP地址匹配，3：刷卡头
        /// </summary>
        public int AssociateMode
        {
            // Only AssociateMode is announced. DeviceName, DeviceNumberStr, BuildUnit, Num and No5
            // depend on it, so call NotifyEquipPerpertyChange after changing the mode to refresh
            // them.
            get => associateMode; set
            {
                associateMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AssociateMode"));
            }
        }
        /// <summary>
        /// 呼叫类型，在和围墙机联动中、使用
        /// 值对应于<see cref="ComEnum.RelayTypeEnum"/> 值
        /// </summary>
        public string SettingType { get => settingType; set 
            {
                // DeviceName reads this but is not re-announced here. When it is non-empty, it
                // must be integer text matching a RelayTypeEnum value.
                settingType = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SettingType"));
            } }


        string netMask = null;
        public string NetMask
        {
            get
            {
                return netMask;
            }
            set
            {
                netMask = value;
                OnPropertyChanged(new PropertyChangedEventArgs("NetMask"));
            }
        }

        string gateway = null;
        public string Gateway
        {
            get
            {
                return gateway;
            }
            set
            {
                gateway = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Gateway"));
            }
        }


        /// <summary>
        /// These auto-properties raise no change event, so a binding does not see later
        /// assignments.
        /// </summary>
        public string Relay1 { get; set; }
        public string Relay2 { get; set; }
        public string TipVol { get; set; }
        public string TalkVol { get; set; }
        public string DoorOpenTime2 { get; set; }


        public string Key { get; set; }
        string compareVersion;
        int associateMode = 0;
        private string settingType;

        #region  INotifyPropertyChanged 数据更新通知
        // 声明属性发生改变时执行的委托对象
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 委托当在model中属性值发生了变化 传发生变化的属性给 PropertyChangedEventArgs 类型的e
        /// </summary>
        /// <param name="e">需要做出更改的属性</param>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)//判断用户是否登记属性改变时执行的委托
            {
                //若有注册，则说明该属性已发生改变，利用注册的委托给用户返回改变的数据。
                PropertyChanged(this, e);
            }
        }
        #endregion
    }


    /// <summary>
    /// 授权记录表
    /// </summary>
    [MyORM.Table(Name = "License")]
    public class LicenseModel
    {
        /// <summary>
        /// 授权ID  唯一
        /// </summary>
        [MyORM.Column(IsPrimaryKey = true, CanBeNull = false)]
        public string License_ID { get; set; }
        /// <summary>
        /// 授权key
        /// </summary>
        [MyORM.Column(CanBeNull = false)]
        public string License_Key { get; set; }
        /// <summary>
        /// 授权ip
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string IP { get; set; }
        /// <summary>
        /// 授权软件版本号
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string Software { get; set; }
        /// <summary>
        /// 授权硬件版本号
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string Hardware { get; set; }
        /// <summary>
        /// 是否分配过
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string IsAllot { get; set; }

        /// <summary>
        /// Mac地址
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string Mac { get; set; }
        /// <summary>
        /// 授权操作时间
        /// </summary>
        [MyORM.Column()]
        public DateTime OperateTime { get; set; }

        /// <summary>
        /// 授权制作时间
        /// </summary>
        [MyORM.Column()]
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 授权是否被使用过Mac地址
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string IsMacAllot { get; set; }

    }
}
