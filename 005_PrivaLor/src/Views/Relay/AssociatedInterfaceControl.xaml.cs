/*
 * User control that sets two lock times, each from 0 to 600. The click handler asks for
 * confirmation and checks that a current device exists. It then validates both fields and sends a
 * LockTime command whose AssociateMode depends on the main view model's outdoor association. The
 * text-changed handler removes a just-typed character that makes the field non-numeric or pushes
 * it above 600.
 */
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System;

namespace PrivaLor.Views.Relay
{
    /// <summary> 
    /// Config.xaml 的交互逻辑
    /// </summary>
    public partial class AssociatedInterfaceControl : UserControl
    {
        public AssociatedInterfaceControl()
        {
            InitializeComponent();
            this.Loaded += AssociatedInterfaceLoadView;
        }

        private void AssociatedInterfaceLoadView(object sender, RoutedEventArgs e)
        {
            if (MainFrame.f == null) return;
            DataContext = MainFrame.f.deviceViewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult dr = MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (MessageBoxResult.Yes != dr) return;
            var dev = MainFrame.CurrentDevice;
            if (dev == null)
            {
                MessageBox.Show(Lang.ReadResxBystrKey("43"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Each field must be non-blank, contain a digit, parse as an integer and lie between 0
            // and 600. For example, "600" passes, while "601" and "-1" fail.
            if (string.IsNullOrEmpty(Interface1.Text.Trim()) || string.IsNullOrEmpty(Interface2.Text.Trim()) || !Regex.IsMatch(Interface1.Text, "[0-9]") || !Regex.IsMatch(Interface2.Text, "[0-9]")
                || !int.TryParse(Interface1.Text.Trim(), out int lock1Time) || !int.TryParse(Interface2.Text.Trim(), out int lock2Time)
                || lock1Time < 0 || lock1Time > 600 || lock2Time < 0 || lock2Time > 600)
            {
                MessageBox.Show(string.Format(Lang.ReadResxBystrKey("2023092601"),0,600), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // AssociateMode is 2 when IsAssociatedOutdoor converts to byte 0, and 3 otherwise.
            int associateMode = (byte)MainFrame.f.MainVM.IsAssociatedOutdoor == 0 ? 2 : 3;
            // For example, times 5 and 10 with mode 2 send
            // LockTime:{"AssociateMode":2,"Lock1Time":5,"Lock2Time":10}.
            MainFrame.f.do_custom_cmd(dev, MainFrame.port, $"LockTime:{{\"AssociateMode\":{associateMode},\"Lock1Time\":{lock1Time},\"Lock2Time\":{lock2Time}}}");
        }

        private void Interface_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = sender as TextBox;
            var input = e.Source as TextBox;
            if (string.IsNullOrEmpty(input?.Text)) return;
            var regex = new Regex("^[0-9]+(\\.[0-9]+)?$");
            // Text such as "5a" fails the pattern, and the last character is dropped to leave "5".
            // Setting Text raises TextChanged again, and the repeat call finds valid text.
            if (!regex.IsMatch(input.Text))
            {
                e.Handled = true;
                text.Text = text.Text.Remove(text.Text.Length - 1);
            }
            else if (text != null && !char.IsDigit(input.Text, input.Text.Length - 1))
            {
                e.Handled = true;
            }
            else if (int.TryParse(text.Text, out int num) && num > 600) { text.Text = text.Text.Remove(text.Text.Length - 1); e.Handled = true; }
        }
    }
}
