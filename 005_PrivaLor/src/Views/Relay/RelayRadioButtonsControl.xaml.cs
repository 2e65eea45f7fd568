/*
 * Shows the device's association mode as radio buttons and passes any checked button to
 * AssociateViewHelper.RelayAssociatedView.
 */
using PrivaLor.Service.Relay;
using ManagerCenter.Data;
using System.Windows;
using System.Windows.Controls;

namespace PrivaLor.Views.Relay
{
    public partial class RelayRadioButtonsControl : UserControl
    {
        public RelayRadioButtonsControl()
        {
            InitializeComponent();
            this.Loaded += RelayRadioButtonsLoadView;
        }

        private void RelayRadioButtonsLoadView(object sender, RoutedEventArgs e)
        {
            if (MainFrame.f == null || MainFrame.CurrentDevice == null)
                return;
            // The DataContext is set only once both the main frame and a current device exist.
            this.DataContext = MainFrame.f.deviceViewModel;
        }

        /// <summary>
        /// Syncs the radios from CurrentDevice.AssociateMode: modes 1 to 3 check Radio1 to Radio3,
        /// and any other value leaves the current checks unchanged. Radio1 is re-enabled on every
        /// call.
        /// </summary>
        private void SelectionChanged(object sender, TextChangedEventArgs e)
        {
            if (MainFrame.CurrentDevice == null)
                return;

            this.Radio1.IsEnabled = true;
            switch (MainFrame.CurrentDevice.AssociateMode) {
                case 1: this.Radio1.IsChecked = true; break;
                case 2: this.Radio2.IsChecked = true; break;
                case 3: this.Radio3.IsChecked = true; break;
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            AssociateViewHelper.RelayAssociatedView(sender);
        }
    }
}
