/*
 * User control that changes a device's IP address and subnet mask. After confirmation and a
 * current-device check, both fields are checked for dotted-quad shape. A NetworkConfig command is
 * then sent that reuses the device's existing gateway. AssociateMode 3 is added to the command
 * when the device has a non-empty CompareVersion.
 */
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace PrivaLor.Views.Relay
{
    /// <summary>
    /// Config.xaml 的交互逻辑
    /// </summary>
    public partial class AssociatedIpControl : UserControl
    {
        public AssociatedIpControl()
        {
            InitializeComponent();
            this.Loaded += AssociatedIpLoadView;
        }

        private void AssociatedIpLoadView(object sender, RoutedEventArgs e)
        {
            if (MainFrame.f == null) return;
            DataContext = MainFrame.f.deviceViewModel;
        }

        private void btnIpConfig_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult dr = MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (MessageBoxResult.Yes != dr) return;

            var dev = MainFrame.CurrentDevice;
            if (dev == null)
            {
                MessageBox.Show(Lang.ReadResxBystrKey("43"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // ip正则
            if (!Regex.IsMatch(RelayIp.Text.Trim(), @"^(?:\d{1,3}\.){3}\d{1,3}$"))
            {
                MessageBox.Show(string.Format(Lang.ReadResxBystrKey("2023092602")), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // 子网掩码正则
            if (!Regex.IsMatch(RelayNetmask.Text.Trim(), @"^(?:\d{1,3}\.){3}\d{1,3}$"))
            {
                MessageBox.Show(string.Format(Lang.ReadResxBystrKey("2023092603")), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // With an empty CompareVersion the command has no AssociateMode field, and otherwise
            // it carries AssociateMode 3.
            if (string.IsNullOrEmpty(MainFrame.CurrentDevice.CompareVersion))
            {
                // The gateway is not editable here; the device's current value is sent unchanged.
                MainFrame.f.do_custom_cmd(dev, MainFrame.port, $"NetworkConfig:{{\"ipaddr\":\"{RelayIp.Text}\",\"netmask\":\"{RelayNetmask.Text}\",\"gateway\":\"{dev.Gateway}\"}}");
            }
            else
                MainFrame.f.do_custom_cmd(dev, MainFrame.port, $"NetworkConfig:{{\"AssociateMode\":3,\"ipaddr\":\"{RelayIp.Text}\",\"netmask\":\"{RelayNetmask.Text}\",\"gateway\":\"{dev.Gateway}\"}}");
        }
    }
}
