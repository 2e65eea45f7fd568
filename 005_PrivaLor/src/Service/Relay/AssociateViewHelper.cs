/*
 * Sets which association panels of the main view model are visible for the current relay device.
 * It does nothing unless the view model exists and its relay section is already visible. It then
 * collapses all four panels and reopens some of them by association mode.
 */
using PrivaLor;
using PrivaLor.Model;
using System.Windows.Controls;

namespace PrivaLor.Service.Relay
{
    public class AssociateViewHelper
    {
        public static void RelayAssociatedView(object sender)
        {
            var mainVM = MainFrame.f.MainVM;
            if (mainVM == null) return;

            if (mainVM.IsRelay != System.Windows.Visibility.Visible) return;
            mainVM.IsRelay = System.Windows.Visibility.Visible;

            mainVM.IsAssociatedIndoor = System.Windows.Visibility.Collapsed;
            mainVM.IsAssociatedOutdoor = System.Windows.Visibility.Collapsed;
            mainVM.IsAssociatedRelay = System.Windows.Visibility.Collapsed;
            mainVM.IsUnlockSetting = System.Windows.Visibility.Collapsed;

            // With an empty CompareVersion the mode is not consulted: the outdoor and unlock
            // panels are shown regardless.
            if (string.IsNullOrEmpty(MainFrame.CurrentDevice.CompareVersion))
            {
                mainVM.IsAssociatedOutdoor = System.Windows.Visibility.Visible;
                mainVM.IsUnlockSetting = System.Windows.Visibility.Visible;
                return;
            }

            RadioButton rbtn = sender as RadioButton;

            // strMode is typed object. It is the RadioButton's Tag when sender is a RadioButton
            // with a non-null Tag, and AssociateMode as text otherwise. The cases are string
            // constants, so a non-string Tag matches none and leaves every panel collapsed, as
            // mode "0" does.
            var strMode = rbtn?.Tag ?? MainFrame.CurrentDevice.AssociateMode.ToString();
            switch (strMode)
            {
                case "0":
                    break;
                case "1":
                    mainVM.IsAssociatedIndoor = System.Windows.Visibility.Visible;
                    break;
                case "2":
                    mainVM.IsAssociatedOutdoor = System.Windows.Visibility.Visible;
                    mainVM.IsUnlockSetting = System.Windows.Visibility.Visible;
                    break;
                case "3":
                    mainVM.IsAssociatedRelay = System.Windows.Visibility.Visible;
                    mainVM.IsUnlockSetting = System.Windows.Visibility.Visible;
                    break;
                default:
                    break;
            }

        }
    }
}
