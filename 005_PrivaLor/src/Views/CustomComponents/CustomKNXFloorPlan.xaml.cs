/*
 * Lets the user pick an image and push it to the current device as either a KNX background picture
 * or a floor plan, depending on the entry selected in CombResourceFloor. The picker only fills
 * ResourcePath and the push reads that text box, so a typed-in path is pushed as well.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ManagerCenter.Data;
using ManagerCenter.Cls;
using PrivaLor.Update;
using PrivaLor.Server;

namespace PrivaLor.Views.CustomComponents
{
    /// <summary>
    /// CustomKNXFloorPlan.xaml 的交注逻辑
    /// </summary>
    public partial class CustomKNXFloorPlan : UserControl
    {
        public CustomKNXFloorPlan()
        {
            InitializeComponent();

            // The three HOME entries have keys 1–3. The floor entries follow with keys 0–19, so "1
            // F" has key 0 and "20 F" has key 19.
            List<KeyValuePair<int, string>> items = new List<KeyValuePair<int, string>>();
            for (int i = 1; i <= 3; i++)
            {
                items.Add(new KeyValuePair<int, string>(i, "HOME " + i.ToString()));
            }
            for (int i = 4; i <= 23; i++)
            {
                items.Add(new KeyValuePair<int, string>(i - 4, ((i - 3).ToString()) + " F"));
            }
            CombResourceFloor.ItemsSource = items;
        }

        private void ResourcePathBut_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Filter = "(*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png";
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            string filePath = dialog.FileName;//文件路径
            ResourcePath.Text = filePath;
        }

        private void PushResource_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainFrame.f == null || MainFrame.CurrentDevice == null)
                    return;

                // Resets the shared HttpService request counter before a new push starts.
                HttpService.RequestCount = 0;
                string filePath = ResourcePath.Text;
                string remoteIp = MainFrame.CurrentDevice.IP;
                if (String.IsNullOrEmpty(filePath))
                {
                    MessageBox.Show(Lang.ReadResxBystrKey("2023121907"));
                    return;
                }
                Send_Message msg = Send_Message.CreateInstance();
                var resource = new BribeliaPushResorce();
                RemoteFileType remoteFileType = RemoteFileType.Floor;
                // The first three list positions are the HOME entries and go out as
                // KnxBackgroundPic. Every floor entry goes out as Floor with its key, so "1 F"
                // sends "0".
                if(CombResourceFloor.SelectedIndex < 3)
                {
                    remoteFileType = RemoteFileType.KnxBackgroundPic;
                }

                var result = resource.PublishResource(filePath, remoteFileType, remoteIp, CombResourceFloor.SelectedValue.ToString());
            }
            catch(Exception e2)
            {
                // Any failure ends here with its message shown. This includes pushing with nothing
                // selected, where SelectedIndex is -1 and SelectedValue is null.
                MessageBox.Show(e2.Message);
            }
        }
    }
}
