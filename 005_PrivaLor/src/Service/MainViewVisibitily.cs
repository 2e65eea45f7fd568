/*
 * Maps a device model name to the UI sections that are shown. The DEV_INFO overload resets its
 * section flags to Collapsed, shows the device building section, then turns on the sections for
 * the matched OtherName. The MainVM overload does the same for the main view's tabs and also picks
 * the selected tab index. Names that match no branch get only the reset state.
 */
using PrivaLor.Model;
using PrivaLor.ViewModel;
using System;
using System.Linq;
using System.Windows;

namespace PrivaLor.Service
{
    public class MainViewVisibitily
    {
        /// <summary>
        /// Resetting first means none of the nine reset flags carries over from an earlier model.
        /// IsUnitDeviceAndNo5 is not part of the reset, so it keeps its previous value unless one
        /// of the last three branches collapses it.
        /// </summary>
        public static void IsVisibitily(DEV_INFO dev)
        {
            dev.IsBuildingInfo = Visibility.Collapsed;
            dev.IsUnlockSetting = Visibility.Collapsed;
            dev.IsOutdoorStation = Visibility.Collapsed;
            dev.IsDoorToDoorIntercom = Visibility.Collapsed;
            dev.IsDeviceType = Visibility.Collapsed;
            dev.IsHouseType = Visibility.Collapsed;
            dev.IsNetDevice = Visibility.Collapsed;
            dev.IsUnitDevice = Visibility.Collapsed;
            dev.IsRelay = Visibility.Collapsed;

            dev.IsDeviceBuilding = Visibility.Visible;
            //门口机
            if (dev.OtherName == "VIIP-RELAY")
            {
                dev.IsUnitDevice = Visibility.Visible;

                // The relay section appears only when CompareVersion holds text. An empty or null
                // value keeps it collapsed while the unit section still shows.
                if (!string.IsNullOrEmpty(dev.CompareVersion))
                {
                    dev.IsRelay = Visibility.Visible;
                }
            }
            else if (dev.OtherName == "VIIP-PE")
            {
                dev.IsUnitDevice = Visibility.Visible;
                dev.IsBuildingInfo = Visibility.Visible;
                dev.IsDeviceType = Visibility.Visible;
                dev.IsOutdoorStation = Visibility.Visible;
            }
            else if (dev.OtherName == "VIIP-PE7T")
            {
                dev.IsUnitDevice = Visibility.Visible;
                dev.IsBuildingInfo = Visibility.Visible;
                dev.IsDeviceType = Visibility.Visible;
            }
            else if (dev.OtherName == "VIIP-PICAB")
            {
                dev.IsUnitDevice = Visibility.Visible;
                dev.IsHouseType = Visibility.Visible;
                dev.IsBuildingInfo = Visibility.Visible;
                dev.IsDoorToDoorIntercom = Visibility.Visible;
            }
            else if (dev.OtherName == "VIIP-PIT4B")
            {
                dev.IsUnitDevice = Visibility.Visible;
                dev.IsHouseType = Visibility.Visible;
                dev.IsBuildingInfo = Visibility.Visible;
            }
            else if (dev.OtherName == "TS-SMART7" || dev.OtherName == "TS-SMART10" || dev.OtherName == "TS-SMART18")
            {
                dev.IsUnitDevice = Visibility.Visible;
                dev.IsHouseType = Visibility.Visible;
                dev.IsBuildingInfo = Visibility.Visible;
            }
            else if (dev.OtherName == "USB")
            {
                // USB devices show the unlock section and no unit device section.
                dev.IsUnitDevice = Visibility.Collapsed;
                dev.IsUnlockSetting = Visibility.Visible;
            }
            else if (dev.OtherName == "VIIP-GUARD")
            {
                // GUARD, PIT5WF and PIT7WF show unit and building info. They also hide the device
                // building section that the reset made visible, and collapse IsUnitDeviceAndNo5.
                dev.IsUnitDevice = Visibility.Visible;
                dev.IsBuildingInfo = Visibility.Visible;
                dev.IsDeviceBuilding = Visibility.Collapsed;
                dev.IsUnitDeviceAndNo5 = Visibility.Collapsed;
            }
            else if (dev.OtherName == "VI2F-PIT5WF")
            {
                dev.IsUnitDevice = Visibility.Visible;
                dev.IsBuildingInfo = Visibility.Visible;
                dev.IsDeviceBuilding = Visibility.Collapsed;
                dev.IsUnitDeviceAndNo5 = Visibility.Collapsed;
            }
            else if (dev.OtherName.Contains("VI2F-PIT7WF"))
            {
                // This branch uses Contains instead of equality, so any name holding VI2F-PIT7WF
                // matches, including one with a suffix. A null OtherName gets here only after
                // every equality test fails, and then throws.
                dev.IsUnitDevice = Visibility.Visible;
                dev.IsBuildingInfo = Visibility.Visible;
                dev.IsDeviceBuilding = Visibility.Collapsed;
                dev.IsUnitDeviceAndNo5 = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Tab indexes: RELAY selects 2, PE and USB select 0, PE7T selects 1, and the indoor group
        /// selects 5. For a name that matches no branch, the tab control stays collapsed and
        /// ViewTabControlTabItem keeps its previous value.
        /// </summary>
        public static void IsVisibitily(string name, PrivaLor.ViewModel.MainVM mainVM)
        {
            mainVM.IsRelay = Visibility.Collapsed;
            mainVM.IsOutdoorStation = Visibility.Collapsed;
            mainVM.IsKeyConfigruation = Visibility.Collapsed;
            mainVM.IsCardConfigruation = Visibility.Collapsed;
            mainVM.IsTabControlTabItem = Visibility.Collapsed;
            mainVM.IsRelatedRelay = Visibility.Collapsed;
            mainVM.IsResource = Visibility.Collapsed;
            mainVM.IsIpCamera = Visibility.Collapsed;
            mainVM.IsFloorImage = Visibility.Collapsed;

            if (name == "VIIP-RELAY")
            {
                mainVM.IsTabControlTabItem = Visibility.Visible;
                mainVM.IsRelay = Visibility.Visible;
                mainVM.ViewTabControlTabItem = 2;
            }
            else if (name == "VIIP-PE")
            {
                mainVM.ViewTabControlTabItem = 0;
                mainVM.IsTabControlTabItem = Visibility.Visible;
                mainVM.IsOutdoorStation = Visibility.Visible;
                mainVM.IsKeyConfigruation = Visibility.Visible;
                mainVM.IsCardConfigruation = Visibility.Visible;
            }
            else if (name == "USB")
            {
                // USB gets the same tab and sections as VIIP-PE here, although the DEV_INFO
                // overload treats the two differently.
                mainVM.ViewTabControlTabItem = 0;
                mainVM.IsTabControlTabItem = Visibility.Visible;
                mainVM.IsOutdoorStation = Visibility.Visible;
                mainVM.IsKeyConfigruation = Visibility.Visible;
                mainVM.IsCardConfigruation = Visibility.Visible;
            }
            else if (name == "VIIP-PE7T")
            {
                mainVM.ViewTabControlTabItem = 1;
                mainVM.IsTabControlTabItem = Visibility.Visible;
                mainVM.IsCardConfigruation = Visibility.Visible;
                mainVM.IsResource = Visibility.Visible;
            }
            else if (name == "TS-SMART10" || name == "TS-SMART7" || name == "TS-SMART18" || name == "VIIP-PICAB" || name == "VIIP-PIT4B" || name == "VI2F-PIT7WF" || name == "VI2F-PIT5WF" || name == "VIIP-GUARD")
            {
                mainVM.ViewTabControlTabItem = 5;
                mainVM.IsTabControlTabItem = Visibility.Visible;
                mainVM.IsIpCamera = Visibility.Visible;
                // Within the group, only TS-SMART10 and TS-SMART18 add the floor image section.
                // For example, TS-SMART7 gets tab 5 and the IP camera section but no floor image.
                if (name == "TS-SMART10" || name == "TS-SMART18")
                {
                    mainVM.IsFloorImage = Visibility.Visible;
                }
            }
        }
    }
}
