/*
 * Extends a device record with two commands that forward to the MainFrame, which is passed as the
 * command parameter, and hand over this record so that a device number can be written to it.
 */
using System;
using System.Linq;
using System.Windows;
using PrivaLor.Model;
using PrivaLor.ComEnum;
using Common;


namespace PrivaLor.ViewModel
{
    public class DeviceViewModel : DEV_INFO
    {
        public DeviceViewModel() : base()
        {
            // The confirmation box appears before the parameter is checked, so answering Yes with
            // a parameter that is not a MainFrame does nothing. CanExecute only requires a
            // MainFrame.
            SendWriteDeviceNumCommand = new RelayCommand(
            (o) =>
            {
                MessageBoxResult result = MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    if (!(o is MainFrame model)) return;
                    model.btnWriteUnitDeviceNum_Version_Click(this);
                }
            },
            (o) =>
            {
                if (!(o is MainFrame model)) { return false; }

                return true;
            }
            );
            SendWriteNetDeviceNumCommand = new RelayCommand(
            (o) =>
            {
                if (!(o is MainFrame model)) return;
                model.btnWriteNetDeviceNum_Version_Click(this);
            },
            (o) =>
            {
                if (!(o is MainFrame model)) { return false; }
                // Enabled only when Custom_cmd_list is non-null and contains "ID(xx):". The empty
                // if branch lets a found label fall through to true.
                var temp = model.Custom_cmd_list;
                if (temp != null && (temp.Contains("ID(xx):")))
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
        public RelayCommand SendWriteDeviceNumCommand { get; set; }
        public RelayCommand SendWriteNetDeviceNumCommand { get; set; }
    }
}
