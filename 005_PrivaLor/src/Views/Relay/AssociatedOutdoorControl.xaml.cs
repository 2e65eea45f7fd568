/*
 * Edits which building and apartment a relay device is associated with: an outdoor station uses
 * building plus apartment, and a gate station uses apartment only with building fixed at 1000.
 * Loading, the TextChanged handler and a type change all fill the combos from
 * MainFrame.CurrentDevice through SetBuildingCombValue and then SetApartmentValue. The apartment
 * range depends on the type and on whether CompareVersion is empty. Devices with an empty
 * CompareVersion get the legacy "ID(xxxx-xx):BBBB-AA" command, and the others get a NewSetID JSON
 * command.
 */
using System.Collections.Generic;
using ManagerCenter.Confige;
using ManagerCenter.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PrivaLor.ComEnum;
using System.Windows.Controls;
using PrivaLor.ViewModel;
using PrivaLor.Service.Relay;

namespace PrivaLor.Views.Relay
{
    public partial class AssociatedOutdoorControl : UserControl
    {
        /// <summary>
        /// The apartment list gets num - 1 entries, so 33 gives 32 outdoor apartments and 65 gives
        /// 64 gate apartments. With an empty CompareVersion these become (33-1)/2+1 = 17 and
        /// (65-1)/2+1 = 33, which is 16 and 32 entries. Buildings run from 1 to 999, and defValue 1
        /// is the fallback selection.
        /// </summary>
        int buildingAp = 33;
        int buildingNo = 1000;
        int gateAp = 65;
        int defValue = 1;

        /// <summary>
        /// First holds the building list, then SetApartmentValue replaces it with the apartment
        /// list. BuildingComb keeps the list it was given.
        /// </summary>
        public List<KeyValuePair<int, string>> Items { get; set; }
        public AssociatedOutdoorControl()
        {
            InitializeComponent();
            this.Loaded += AssociatedOutdoorLoadView;
            var item1 = new KeyValuePair<RelayTypeEnum, string>(RelayTypeEnum.OutDoor, Lang.ReadResxBystrKey("RemoteManage_devicetypecomboB_columns2"));
            var item2= new KeyValuePair<RelayTypeEnum, string>(RelayTypeEnum.GateStation, Lang.ReadResxBystrKey("RemoteManage_devicetypecomboB_columns1"));
            DeviceTypeComb.Items.Add(item1);
            DeviceTypeComb.Items.Add(item2);
        }
        private void AssociatedOutdoorLoadView(object sender, RoutedEventArgs e)
        {
            if (MainFrame.f == null || MainFrame.CurrentDevice == null)
                return;
            this.DataContext = MainFrame.f.deviceViewModel;

            Items = new List<KeyValuePair<int, string>>();
            for(int i = 1;i< buildingNo; i++)
            {
                Items.Add(new KeyValuePair<int, string>(i, i.ToString()));
            }
            BuildingComb.ItemsSource = Items;

            int apNum = (RelayTypeEnum)DeviceTypeComb.SelectedValue == RelayTypeEnum.OutDoor ? buildingAp : gateAp;
            string version = MainFrame.CurrentDevice.CompareVersion;
            if (string.IsNullOrEmpty(version))
            {
                apNum = (apNum - 1) / 2 + 1;
            }

            SetBuildingCombValue();
            SetApartmentValue(apNum, version);
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            if (MainFrame.CurrentDevice == null)
                return;

            // Detached while the type is set from device data, so the selection handler does not
            // fire; on legacy devices that handler can prompt and send an ID command. It is
            // reattached afterwards.
            DeviceTypeComb.SelectionChanged -= DeviceTypeComb_SelectionChanged;

            // BuildUnit 0 means outdoor and anything else means gate station. With AssociateMode 0
            // this is inverted: BuildUnit 0 gives gate station and 5 gives outdoor. With a
            // non-empty CompareVersion, any mode other than 0 or 2 forces outdoor.
            RelayTypeEnum build = (MainFrame.CurrentDevice.BuildUnit == 0) ? RelayTypeEnum.OutDoor : RelayTypeEnum.GateStation;
            DeviceTypeComb.SelectedValue = build;
            if (MainFrame.CurrentDevice.AssociateMode == 0)
            {
                DeviceTypeComb.SelectedValue = RelayTypeEnum.OutDoor;
                build = RelayTypeEnum.OutDoor;
                if (MainFrame.CurrentDevice.BuildUnit == 0)
                {
                    DeviceTypeComb.SelectedValue = RelayTypeEnum.GateStation;
                    build = RelayTypeEnum.GateStation;
                }
            }
            else 
            {
                if (!string.IsNullOrEmpty(MainFrame.CurrentDevice.CompareVersion) && MainFrame.CurrentDevice.AssociateMode != 2)
                {
                    DeviceTypeComb.SelectedValue = RelayTypeEnum.OutDoor;
                    build = RelayTypeEnum.OutDoor;
                }
            }

            DeviceTypeComb.SelectionChanged += DeviceTypeComb_SelectionChanged;

            int apNum = gateAp;
            if (build == RelayTypeEnum.GateStation)
            {
                BuildingPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                BuildingPanel.Visibility = Visibility.Visible;
                apNum = buildingAp;
            }

            string version = MainFrame.CurrentDevice.CompareVersion;
            if (string.IsNullOrEmpty(version))
            {
                apNum = (apNum - 1) / 2 + 1;
            }

            SetBuildingCombValue();
            SetApartmentValue(apNum, version);
        }

        private void SetBuildingCombValue()
        {
            BuildingComb.SelectedValue = MainFrame.CurrentDevice.BuildUnit;

            // BuildUnit 0 matches no building key, because the list starts at 1, so the selection
            // falls back to defValue.
            if (string.IsNullOrEmpty(BuildingComb.SelectedValue?.ToString()))
            {
                BuildingComb.SelectedValue = defValue;
            }

            // Unless the device already reports AssociateMode 2, new-protocol devices start from
            // building 1 instead of their stored value.
            if (!string.IsNullOrEmpty(MainFrame.CurrentDevice.CompareVersion))
            {
                if(MainFrame.CurrentDevice.AssociateMode != 2) BuildingComb.SelectedValue = defValue;
            }

            // When the chosen type differs from the one BuildUnit implies (0 means outdoor), both
            // selections are reset to 1.
            if((RelayTypeEnum)DeviceTypeComb.SelectedValue != (MainFrame.CurrentDevice.BuildUnit == 0 ? RelayTypeEnum.OutDoor : RelayTypeEnum.GateStation))
            {
                BuildingComb.SelectedValue = defValue;
                ApartmentComb.SelectedValue = defValue;
            }
        }

        private void SetApartmentValue(int num, string version)
        {
            Items = new List<KeyValuePair<int, string>>();
            int ind = 0;
            // Keys run from 1 to num - 1. For new-protocol devices, ind rises on odd keys, so keys
            // 1 and 2 show "1 - <text> 3-4" and "1 - <text> 5-6", keys 3 and 4 show 2, and so on.
            // Legacy devices just show the key.
            for (int i = 1; i < num; i++)
            {
                string context = "";
                if (i % 2 != 0) {
                    ind++;
                }
                context += ind.ToString();
                context += " - ";
                context += Lang.ReadResxBystrKey("2024041601");
                context += (i % 2 != 0) ? " 3-4" : " 5-6";

                if (string.IsNullOrEmpty(version))
                {
                    Items.Add(new KeyValuePair<int, string>(i, i.ToString()));
                }
                else
                {
                    Items.Add(new KeyValuePair<int, string>(i, context));
                }
            }

            ApartmentComb.ItemsSource = Items;
            // Preselects the device's stored apartment number and falls back to 1 when it is
            // outside the list. New-protocol devices not in AssociateMode 2 always start at 1.
            ApartmentComb.SelectedValue = MainFrame.CurrentDevice.Num;

            if (string.IsNullOrEmpty(ApartmentComb.SelectedValue?.ToString()))
                ApartmentComb.SelectedValue = defValue;

            if (!string.IsNullOrEmpty(MainFrame.CurrentDevice.CompareVersion))
            {
                if(MainFrame.CurrentDevice.AssociateMode != 2) ApartmentComb.SelectedValue = defValue;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (MainFrame.f?.deviceViewModel == null)
                return;

            MessageBoxResult result = MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            
            if (result == MessageBoxResult.Yes)
            {
                string info;

                // The apartment is zero-padded to two digits and the building to four. Outdoor
                // building 12, apartment 5 sends "ID(xxxx-xx):0012-05", and a gate station with
                // apartment 7 sends "ID(xxxx-xx):1000-07".
                if (string.IsNullOrEmpty(MainFrame.CurrentDevice.CompareVersion))
                {
                    int b = 1000;
                    string a = int.Parse(ApartmentComb.SelectedValue.ToString()).ToString("D2");
                    string cmd = "ID(xxxx-xx):" + b.ToString("D4") + "-" + a;
                    if ((RelayTypeEnum)DeviceTypeComb.SelectedValue == RelayTypeEnum.OutDoor)
                    {
                        b = int.Parse(BuildingComb.SelectedValue.ToString());
                        cmd = "ID(xxxx-xx):" + b.ToString("D4") + "-" + a;
                    }
                    MainFrame.f.do_custom_cmd(MainFrame.CurrentDevice, MainFrame.port, cmd);
                }
                else
                {
                    // Sends the enum value as SettingType with AssociateMode 2, which is the mode
                    // under which later fills keep the stored building and apartment. Gate
                    // stations send building 1000.
                    info = (RelayTypeEnum)DeviceTypeComb.SelectedValue == RelayTypeEnum.GateStation? "1000": BuildingComb.SelectedValue?.ToString();
                    MainFrame.f.do_custom_cmd(MainFrame.CurrentDevice, MainFrame.port, $"NewSetID:{{\"SettingType\":{(int)DeviceTypeComb.SelectedValue},\"AssociateMode\":2,\"Building\":{info},\"Apartment\":{ApartmentComb.SelectedValue}}}");
                }
            }
        }

        private void DeviceTypeComb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DeviceTypeComb.SelectedValue == null)
                return;
            if (MainFrame.f?.deviceViewModel == null)
                return;

            RelayTypeEnum device = (RelayTypeEnum)DeviceTypeComb.SelectedValue;
            RelayTypeEnum build = (MainFrame.CurrentDevice.BuildUnit == 0) ? RelayTypeEnum.OutDoor : RelayTypeEnum.GateStation;

            BuildingPanel.Visibility = Visibility.Collapsed;

            int apNum = gateAp;

            if (device == RelayTypeEnum.OutDoor)
            {
                BuildingPanel.Visibility = Visibility.Visible;
                apNum = buildingAp;
            }

            string version = MainFrame.CurrentDevice.CompareVersion;
            if (string.IsNullOrEmpty(version))
            {
                apNum = (apNum - 1) / 2 + 1;
            }

            SetBuildingCombValue();
            SetApartmentValue(apNum, version);

            // New-protocol devices send only from the apply button. Only legacy devices go on to
            // the immediate command below.
            if (!string.IsNullOrEmpty(MainFrame.CurrentDevice.CompareVersion))
                return;

            // Compares enum names. SetBuildingCombValue has just reset the building to 1 for a
            // mismatched type, so switching a legacy device to outdoor sends
            // "ID(xxxx-xx):0001-AA", where AA is the preselected apartment. Switching to gate
            // station sends building 1000.
            if (device.ToString() != build.ToString())
            {
                MessageBoxResult result = MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                    return;
                int b = 1000;
                string a = ApartmentComb.SelectedValue?.ToString();
                if ((RelayTypeEnum)DeviceTypeComb.SelectedValue == RelayTypeEnum.OutDoor)
                {
                    string value = (this.BuildingComb.SelectedValue == null) ?
                        defValue.ToString() : this.BuildingComb.SelectedValue.ToString();
                    b = int.Parse(value);
                }
                string cmd = "ID(xxxx-xx):" + b.ToString("D4") + "-" + int.Parse(a).ToString("D2");
                MainFrame.f.do_custom_cmd(MainFrame.CurrentDevice, MainFrame.port, cmd);
            }
        }
    }
}
