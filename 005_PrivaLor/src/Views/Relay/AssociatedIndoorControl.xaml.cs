/*
 * User control for setting an indoor unit's address as a house type (building or villa), building
 * number and apartment number. The initial values come from MainFrame.CurrentDevice. The building
 * list, apartment list and selections are rebuilt when the control loads, when the house type
 * changes and when the text-changed handler runs. BuildUnit 0 is read as villa. Devices with a
 * non-empty CompareVersion and an AssociateMode other than 1 have their values reset to 1. The
 * button sends the chosen values as a NewSetID command through MainFrame.
 */
using PrivaLor;
using PrivaLor.ComEnum;
using PrivaLor.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PrivaLor.Common;
using System.Security.Policy;

namespace PrivaLor.Views.Relay
{
    /// <summary>
    /// Config.xaml 的交互逻辑
    /// </summary>
    public partial class AssociatedIndoorControl : UserControl
    {
        public List<KeyValuePair<int, string>> Items { get; set; }
        /// <summary>
        /// Option lists are filled for 1 to limit-1. A villa therefore offers apartments 1 to 999,
        /// buildings 1 to 999, and a building's apartments 1 to 1900.
        /// </summary>
        int villaAp = 1000; // 别墅默认
        int buildingNo = 1000; // 楼栋最大
        int buildingAp = 1901; // 单元默认设置最大
        int defValue = 1; // 最小起始值
        public AssociatedIndoorControl()
        {
            InitializeComponent();
            this.Loaded += AssociatedIndoorLoadView;
            // The house type items are key/value pairs whose key is the RelayTypeEnum that the
            // handlers cast SelectedValue back to.
            HouseTypeComb.Items.Add(new KeyValuePair<RelayTypeEnum, string>(RelayTypeEnum.Building, Lang.ReadResxBystrKey("lblDeviceInfoBuilding")));
            HouseTypeComb.Items.Add(new KeyValuePair<RelayTypeEnum, string>(RelayTypeEnum.Villa, Lang.ReadResxBystrKey("2022081704")));
        }

        private void AssociatedIndoorLoadView(object sender, RoutedEventArgs e)
        {
            // With no main frame or no current device, the lists stay unfilled and no DataContext
            // is set.
            if (MainFrame.f == null || MainFrame.CurrentDevice == null) return;
            DataContext = MainFrame.f.deviceViewModel;
            Items = new List<KeyValuePair<int, string>>();
            for (int i = 1; i < buildingNo; i++)
            {
                Items.Add(new KeyValuePair<int, string>(i, i.ToString()));
            }
            BuildingComb.ItemsSource = Items;
            SetBuildingCombValue();
            // On load the apartment list always uses the building range, 1 to 1900, whatever the
            // house type.
            SetApartmentValue(buildingAp);
        }

        // 设置单元数
        private void SetBuildingCombValue()
        {
            BuildingComb.SelectedValue = MainFrame.CurrentDevice.BuildUnit;
            // 不是第二版，不是组网，则不需要数据
            if (!string.IsNullOrEmpty(MainFrame.CurrentDevice.CompareVersion) && MainFrame.CurrentDevice.AssociateMode != 1)
            {
                BuildingComb.SelectedValue = defValue;
            }
            RelayTypeEnum houseType = (RelayTypeEnum)HouseTypeComb.SelectedValue;
            // If the selected type differs from the device's stored type, the stored numbers
            // belong to the other type, so both combos reset to 1.
            if (houseType != (MainFrame.CurrentDevice.BuildUnit == 0 ? RelayTypeEnum.Villa : RelayTypeEnum.Building))
            {
                BuildingComb.SelectedValue = defValue;
                ApartmentComb.SelectedValue = defValue;
            }
        }

        private void SelectionChanged(object sender, TextChangedEventArgs e)
        {
            if (MainFrame.CurrentDevice == null) return;
            // The house type is derived from the device. BuildUnit 0 means villa, and any other
            // value means building.
            RelayTypeEnum relayType = MainFrame.CurrentDevice.BuildUnit == 0 ? RelayTypeEnum.Villa : RelayTypeEnum.Building;
            HouseTypeComb.SelectedValue = relayType;
            // 不是第二版，不是组网，则不需要数据
            if (!string.IsNullOrEmpty(MainFrame.CurrentDevice.CompareVersion) && MainFrame.CurrentDevice.AssociateMode != 1)
            {
                HouseTypeComb.SelectedValue = RelayTypeEnum.Building;
                relayType = RelayTypeEnum.Building;
            }
            SetBuildingCombValue();
            // A villa has no building number, so the building panel is hidden and the apartment
            // range changes to 1 to 999.
            if (relayType == RelayTypeEnum.Villa)
            {
                BuildingPanel.Visibility = Visibility.Collapsed;
                SetApartmentValue(villaAp);
            }
            else
            {
                BuildingPanel.Visibility = Visibility.Visible;
                SetApartmentValue(buildingAp);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (MainFrame.f?.deviceViewModel == null || HouseTypeComb.SelectedValue == null) return;
            // A villa sends building "0", which matches the BuildUnit 0 rule above. Without a
            // building selection nothing is sent.
            string building = (RelayTypeEnum)HouseTypeComb.SelectedValue == RelayTypeEnum.Villa ? "0" : BuildingComb.SelectedValue?.ToString();
            if (string.IsNullOrEmpty(building)) return;
            // For example, building 3 and apartment 12 send
            // NewSetID:{"SettingType":n,"AssociateMode":1,"Building":3,"Apartment":12}, where n is
            // the enum's integer value.
            MainFrame.f.do_custom_cmd(MainFrame.CurrentDevice, MainFrame.port, $"NewSetID:{{\"SettingType\":{(int)HouseTypeComb.SelectedValue},\"AssociateMode\":1,\"Building\":{building},\"Apartment\":{ApartmentComb.SelectedValue}}}");
        }

        private void HouseTypeComb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (HouseTypeComb.SelectedValue == null || MainFrame.CurrentDevice == null) return;
            int num = villaAp;
            BuildingPanel.Visibility = Visibility.Collapsed;
            if ((RelayTypeEnum)HouseTypeComb.SelectedValue == RelayTypeEnum.Building)
            {
                BuildingPanel.Visibility = Visibility.Visible;
                num = buildingAp;
            }
            SetBuildingCombValue();
            SetApartmentValue(num);
        }

        // 设置室内机房号下拉选择值
        private void SetApartmentValue(int num)
        {
            // This replaces the Items property with the apartment list. BuildingComb keeps its own
            // reference to the earlier building list.
            Items = new List<KeyValuePair<int, string>>();
            for (int i = 1; i < num; i++)
            {
                Items.Add(new KeyValuePair<int, string>(i, i.ToString()));
            }
            ApartmentComb.ItemsSource = Items;
            ApartmentComb.SelectedValue = MainFrame.CurrentDevice.Num;
            // If the device number gives no selection, the value falls back to 1.
            if (string.IsNullOrEmpty(ApartmentComb.SelectedValue?.ToString())) ApartmentComb.SelectedValue = defValue;
            // 不是第二版，不是组网，则不需要数据
            if (!string.IsNullOrEmpty(MainFrame.CurrentDevice.CompareVersion) && MainFrame.CurrentDevice.AssociateMode != 1)
            {
                ApartmentComb.SelectedValue = defValue;
            }
        }
    }
}
