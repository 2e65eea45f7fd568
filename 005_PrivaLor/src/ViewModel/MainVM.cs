/*
 * Holds the main window's bindable state: the language and connection-type menu lists, the current
 * connection type and language, a visibility flag for each configuration panel or header tab, and
 * the selected tab index. Each command takes the MainFrame as its parameter and forwards Execute
 * to a MainFrame handler. CanExecute depends on the connection type, the selected device, the card
 * grid's contents, or whether Custom_cmd_list holds a given label while MainModel has a value set.
 * The visibility and tab properties raise PropertyChanged only when their value changes, while the
 * two enum properties raise it on every set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using System.Collections.ObjectModel;
using System.Windows;
using PrivaLor.Model;
using PrivaLor.ComEnum;
using System.ComponentModel;
using Common;
using GalvaNo.Data;

namespace PrivaLor.ViewModel
{
    public class MainVM : WPFDevelopers.BasicControls.ViewModelBase
    {
        /// <summary>
        /// Neither menu-list setter raises a change notification, so bindings see edits through the
        /// ObservableCollection's own events, not through replacing the list.
        /// </summary>
        private ObservableCollection<KeyValuePair<int, string>> _LanguageMenuModelList;

        public ObservableCollection<KeyValuePair<int, string>> LanguageMenuModelList
        {
            get => _LanguageMenuModelList;
            set
            {
                _LanguageMenuModelList = value;

            }
        }

        private ObservableCollection<KeyValuePair<int, string>> _connectTypeMenuModelList;
        public ObservableCollection<KeyValuePair<int, string>> ConnectTypeMenuModelList
        {
            get => _connectTypeMenuModelList;
            set
            {
                _connectTypeMenuModelList = value;

            }
        }
        public MainVM()
        {
            // Only Chinese and English are offered, whatever else LanguageTypeEnum defines. The
            // indexer throws KeyNotFoundException if the dictionary lacks either key.
            Dictionary<int, string> alllanguage = EnumHelper<DescriptionAttribute>.GetDescriptionDictionary<LanguageTypeEnum>();
            LanguageMenuModelList = new ObservableCollection<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>((int)LanguageTypeEnum.ZH_CN,alllanguage[(int)LanguageTypeEnum.ZH_CN]),
                new KeyValuePair<int, string>((int)LanguageTypeEnum.EN_US,alllanguage[(int)LanguageTypeEnum.EN_US])
            };

            Dictionary<int, string> connectTypeEnums = EnumHelper<DescriptionAttribute>.GetDescriptionDictionary<ConnectTypeEnum>();
            // Each description is used as a resource key and replaced by its localized text. That
            // text is read once here and does not change afterwards, and the order follows the
            // dictionary's enumeration.
            List<KeyValuePair<int, string>> temp = connectTypeEnums.Select(d => new KeyValuePair<int, string>(d.Key, Lang.ReadResxBystrKey(d.Value))).ToList();
            ConnectTypeMenuModelList = new ObservableCollection<KeyValuePair<int, string>>();

            foreach (var item in temp)
            {
                ConnectTypeMenuModelList.Add(item);
            }

            // Import is enabled for any MainFrame parameter. The handler receives a null sender
            // and null event args, so it must not rely on them.
            SendImportButtonFileCommand = new RelayCommand(
               (o) =>
               {
                   if (!(o is MainFrame model)) return;
                   model.btnImportButtonFile_Click(null, null);
               },
               (o) =>
               {
                   if (!(o is MainFrame model)) return false;
                   return true;
               }
           );

            // Execute starts the async handler without awaiting it, so the command returns while
            // the download is still running. Over Wire the command is always enabled; any other
            // connection type also needs a selected COM port.
            SendButtonConfigCommand = new RelayCommand(
                (o) =>
                {
                    if (!(o is MainFrame model)) return;
                    model.btnDownButtonFile_ClickAsync(null, null);
                },
                (o) =>
                {
                    if (!(o is MainFrame model)) return false;
                    if (CurrentConnectTypeEnum != ConnectTypeEnum.Wire)
                    {
                        if (!model.CheckIsSelectComPort())
                        {
                            return false;
                        }
                    }

                    return true; ;
                }
            );

            // Same gating as SendButtonConfigCommand, used for reading the button configuration
            // back from the device.
            ReadButtonConfigCommand = new RelayCommand(
                (o) =>
                {
                    if (!(o is MainFrame model)) return;
                    model.btnUpButtonFile_ClickAsync(null, null);
                },
                (o) =>
                {
                    if (!(o is MainFrame model)) return false;
                    if (CurrentConnectTypeEnum != ConnectTypeEnum.Wire)
                    {
                        if (!model.CheckIsSelectComPort())
                        {
                            return false;
                        }
                    }
                    return true;
                }
            );

            // Over Wire, a selected device of either virtual type disables the card download,
            // while a null device passes. For every connection type, the card grid must hold an
            // ObservableCollection<UserInfo> with at least one row. Any other ItemsSource type
            // reads as null and disables the command.
            SendDownCardFileCommand = new RelayCommand(
            (o) =>
            {
                if (!(o is MainFrame model)) return;
                model.btnDownCardFile_ClickAsync(null, null);
            },
            (o) =>
            {
                if (!(o is MainFrame model)) return false;
                if (CurrentConnectTypeEnum == ConnectTypeEnum.Wire)
                {
                    var temp = model.udpCurrentDevice;
                    if (temp != null && (temp.Equip.EType == ManagerCenter.Cls.Equipment.Equipment_Type.VIIP_VIRTUAL ||
                        temp.Equip.EType == ManagerCenter.Cls.Equipment.Equipment_Type.VIIP_VIRTUAL_INDOOR))
                    {
                        return false;
                    }
                }

                var temp1 = model.cardDataGrid.ItemsSource as ObservableCollection<UserInfo>;

                if (temp1 == null || temp1.Count == 0)
                {

                    return false;
                }

                return true; ;
            }
            );
            // Execute picks the name-list upload for a device whose OtherName is exactly
            // "VIIP-PE7T"; a null device or any other name goes to the card upload. CanExecute
            // uses the same virtual-device test as the download but has no grid check.
            SendUpCardFileCommand = new RelayCommand(
            (o) =>
            {
                if (!(o is MainFrame model)) return;
                if (model.udpCurrentDevice?.OtherName == "VIIP-PE7T")
                {
                    model.btnUpNameListFile_ClickAsync(null, null);
                }
                else
                {
                    model.btnUpCardFile_ClickAsync(null, null);
                }

            },
            (o) =>
            {
                if (!(o is MainFrame model)) return false;
                if (CurrentConnectTypeEnum == ConnectTypeEnum.Wire)
                {
                    var temp = model.udpCurrentDevice;
                    if (temp != null && (temp.Equip.EType == ManagerCenter.Cls.Equipment.Equipment_Type.VIIP_VIRTUAL ||
                        temp.Equip.EType == ManagerCenter.Cls.Equipment.Equipment_Type.VIIP_VIRTUAL_INDOOR))
                    {
                        return false;
                    }
                }
                return true;
            }
            );

            // The four write commands below share one pattern. Each is enabled only when its
            // MainModel value is set and Custom_cmd_list contains the exact label text, here
            // "Mode(x :1=OS/2=GS):". The empty if branch lets a found label fall through to true.
            // The handler receives the MainFrame itself as its argument.
            SendWriteDeviceTypeCommand = new RelayCommand(
            (o) =>
            {
                if (!(o is MainFrame model)) return;
                model.btnWriteDeviceType_Click(model);

            },
            (o) =>
            {
                if (!(o is MainFrame model)) return false;
                if (!model.MainModel.WriteDeviceType.HasValue) return false;
                var temp = model.Custom_cmd_list;
                if (temp != null && (temp.Contains("Mode(x :1=OS/2=GS):")))
                {
                }
                else
                {
                    return false;
                }

                return true;
            }
            );

            // Needs MainModel.UnlockTime and the label "Unlock2 timer(01-30s):". The range written
            // in the label is not checked here.
            SendWriteDeviceUnlockTimeCommand = new RelayCommand(
             (o) =>
             {
                 if (!(o is MainFrame model)) return;
                 model.btnWriteDeviceUnlockTime_Click(model);

             },
             (o) =>
             {
                 if (!(o is MainFrame model)) return false;
                 if (!model.MainModel.UnlockTime.HasValue) return false;
                 var temp = model.Custom_cmd_list;
                 if (temp != null && (temp.Contains("Unlock2 timer(01-30s):")))
                 {
                 }
                 else
                 {
                     return false;
                 }

                 return true;
             }
             );
            // Needs MainModel.CallVolume and the label "Call volume(0~2):".
            SendWriteDeviceCallVolumeCommand = new RelayCommand(
                (o) =>
                {
                    if (!(o is MainFrame model)) return;
                    model.btnWriteDeviceCallVolume_Click(model);

                },
                (o) =>
                {
                    if (!(o is MainFrame model)) return false;
                    if (!model.MainModel.CallVolume.HasValue) return false;
                    var temp = model.Custom_cmd_list;
                    if (temp != null && (temp.Contains("Call volume(0~2):")))
                    {
                    }
                    else
                    {
                        return false;
                    }

                    return true;
                }
                );
            // Needs MainModel.RingingVolume and the label "Ringback volume(0~2):".
            SendWriteDeviceRingingVolumeCommand = new RelayCommand(
                (o) =>
                {
                    if (!(o is MainFrame model)) return;
                    model.btnWriteDeviceRingingVolume_Click(model);

                },
                (o) =>
                {
                    if (!(o is MainFrame model)) return false;
                    if (!model.MainModel.RingingVolume.HasValue) return false;
                    var temp = model.Custom_cmd_list;
                    if (temp != null && (temp.Contains("Ringback volume(0~2):")))
                    {
                    }
                    else
                    {
                        return false;
                    }

                    return true;
                }
                );
        }
        public RelayCommand SendImportButtonFileCommand { get; set; }
        public RelayCommand SendButtonConfigCommand { get; set; }
        public RelayCommand ReadButtonConfigCommand { get; set; }
        public RelayCommand SendDownCardFileCommand { get; set; }
        public RelayCommand SendUpCardFileCommand { get; set; }
        public RelayCommand SendWriteDeviceTypeCommand { get; set; }
        public RelayCommand SendWriteDeviceUnlockTimeCommand { get; set; }
        public RelayCommand SendWriteDeviceCallVolumeCommand { get; set; }
        public RelayCommand SendWriteDeviceRingingVolumeCommand { get; set; }

        /// <summary>
        /// Starts as Wire. Under Wire the button commands need no COM port, and the card commands
        /// check for virtual devices. The setter notifies even when the value is unchanged, which
        /// prompts bindings to read it again.
        /// </summary>
        private ConnectTypeEnum currentConnectTypeEnum = ConnectTypeEnum.Wire;
        public ConnectTypeEnum CurrentConnectTypeEnum
        {
            get
            {
                return currentConnectTypeEnum;
            }
            set
            {
                currentConnectTypeEnum = value;
                NotifyPropertyChange("CurrentConnectTypeEnum");
            }
        }
        /// <summary>
        /// Nullable and starts as English. The setter notifies on every assignment, including null.
        /// </summary>
        private LanguageTypeEnum? currentLanguageTypeEnum = LanguageTypeEnum.EN_US;
        public LanguageTypeEnum? CurrentLanguageTypeEnum
        {
            get
            {
                return currentLanguageTypeEnum;
            }
            set
            {
                currentLanguageTypeEnum = value;
                NotifyPropertyChange("CurrentLanguageTypeEnum");
            }
        }

        /// <summary>
        /// Each flag in this section starts either Hidden, which keeps the element's layout space,
        /// or Collapsed, which removes it. Each setter skips the notification when the value is
        /// unchanged.
        /// </summary>
        private Visibility isRelay = Visibility.Hidden;
        //门口机是否为开门按键界面
        public Visibility IsRelay
        {
            get { return isRelay; }
            set
            {
                if (value != isRelay)
                {
                    isRelay = value;
                    NotifyPropertyChange("IsRelay");
                }
            }
        }
        private Visibility isAssociatedIndoor = Visibility.Collapsed;
        //门口机是否为室内机级联界面
        public Visibility IsAssociatedIndoor
        {
            get { return isAssociatedIndoor; }
            set
            {
                if (value != isAssociatedIndoor)
                {
                    isAssociatedIndoor = value;
                    NotifyPropertyChange("IsAssociatedIndoor");
                }
            }
        }

        private Visibility isAssociatedOutdoor = Visibility.Collapsed;
        //门口机是否为门口机级联界面
        public Visibility IsAssociatedOutdoor
        {
            get { return isAssociatedOutdoor; }
            set
            {
                if (value != isAssociatedOutdoor)
                {
                    isAssociatedOutdoor = value;
                    NotifyPropertyChange("IsAssociatedOutdoor");
                }
            }
        }
        //门口机是否为控制模块级联界面
        private Visibility isAssociatedRelay = Visibility.Collapsed;
        public Visibility IsAssociatedRelay
        {
            get { return isAssociatedRelay; }
            set
            {
                if (value != isAssociatedRelay)
                {
                    isAssociatedRelay = value;
                    NotifyPropertyChange("IsAssociatedRelay");
                }
            }
        }
        //设备是否为解锁参数设置界面
        private Visibility isUnlockSetting = Visibility.Collapsed;
        public Visibility IsUnlockSetting
        {
            get { return isUnlockSetting; }
            set
            {
                if (value != isUnlockSetting)
                {
                    isUnlockSetting = value;
                    NotifyPropertyChange("IsUnlockSetting");
                }
            }
        }
        //门口机摄像头的配置界面
        private Visibility isOutdoorStation = Visibility.Hidden;
        public Visibility IsOutdoorStation
        {
            get { return isOutdoorStation; }
            set
            {
                if (value != isOutdoorStation)
                {
                    isOutdoorStation = value;
                    NotifyPropertyChange("IsOutdoorStation");
                }
            }
        }
        //应急按键按键配置
        private Visibility isKeyConfigruation = Visibility.Hidden;
        public Visibility IsKeyConfigruation
        {
            get { return isKeyConfigruation; }
            set
            {
                if (value != isKeyConfigruation)
                {
                    isKeyConfigruation = value;
                    NotifyPropertyChange("IsKeyConfigruation");
                }
            }
        }
        //应急卡配置
        private Visibility isCardConfigruation = Visibility.Hidden;
        public Visibility IsCardConfigruation
        {
            get { return isCardConfigruation; }
            set
            {
                if (value != isCardConfigruation)
                {
                    isCardConfigruation = value;
                    NotifyPropertyChange("IsCardConfigruation");
                }
            }
        }

        /// <summary>
        /// Index of the selected tab, starting at the first tab. It is notified only when it
        /// changes.
        /// </summary>
        private int viewTabControlTabItem = 0;
        public int ViewTabControlTabItem
        {
            get { return viewTabControlTabItem; }
            set
            {
                if (value != viewTabControlTabItem)
                {
                    viewTabControlTabItem = value;
                    NotifyPropertyChange("ViewTabControlTabItem");
                }
            }
        }

        //抬头--应急按键的显示 目前门口机
        private Visibility isTabControlTabItem = Visibility.Hidden;
        /// <summary>
        /// This header-tab flag and the four below it all start Hidden and follow the same
        /// change-only notification.
        /// </summary>
        public Visibility IsTabControlTabItem
        {
            get { return isTabControlTabItem; }
            set
            {
                if (value != isTabControlTabItem)
                {
                    isTabControlTabItem = value;
                    NotifyPropertyChange("IsTabControlTabItem");
                }
            }
        }

        //抬头--连接继电器的显示 目前室内机
        private Visibility isRelatedRelay = Visibility.Hidden;
        public Visibility IsRelatedRelay
        {
            get { return isRelatedRelay; }
            set
            {
                if (value != isRelatedRelay)
                {
                    isRelatedRelay = value;
                    NotifyPropertyChange("IsRelatedRelay");
                }
            }
        }

        //抬头--资源
        private Visibility isResource = Visibility.Hidden;
        public Visibility IsResource
        {
            get { return isResource; }
            set
            {
                if (value != isResource)
                {
                    isResource = value;
                    NotifyPropertyChange("IsResource");
                }
            }
        }

        //抬头--ip摄像头
        private Visibility isIpCamera = Visibility.Hidden;
        public Visibility IsIpCamera
        {
            get { return isIpCamera; }
            set
            {
                if (value != isIpCamera)
                {
                    isIpCamera = value;
                    NotifyPropertyChange("IsIpCamera");
                }
            }
        }

        //抬头--平面图片
        private Visibility isFloorImage = Visibility.Hidden;
        public Visibility IsFloorImage
        {
            get { return isFloorImage; }
            set
            {
                if (value != isFloorImage)
                {
                    isFloorImage = value;
                    NotifyPropertyChange("IsFloorImage");
                }
            }
        }
    }
}
