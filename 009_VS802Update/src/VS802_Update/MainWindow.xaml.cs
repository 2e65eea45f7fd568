/*
 * A settings dialog for how many devices transfer at once and which UI language is used. The
 * caller sets transfer_max_devices before showing it. Window_Loaded fills in localized texts,
 * builds the language list from config and preselects MainWindow.language_flag. Button_Click
 * checks the count against 1 to MainWindow.transfer_limit_devices, then stores the count and the
 * selected language's Tag and closes. Closing the window any other way leaves both properties
 * unchanged.
 */
using ManagerCenter;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO.Ports;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VS802_Update
{
    /// <summary>
    /// Concurrency_count_set.xaml 的交互逻辑
    /// </summary>
    public partial class Concurrency_count_set : Window
    {
        /// <summary>
        /// Filled in by Window_Loaded, so they are empty before the window loads.
        /// </summary>
        public string please_input_count = "";
        public string out_of_range = "";
        public Concurrency_count_set()
        {
            InitializeComponent();
            // Shows the allowed range, such as "(1-8)" when the limit is 8.
            range_label.Content = string.Format("({0}-{1})", 1, MainWindow.transfer_limit_devices);

        }
        public int transfer_max_devices { set; get; }
        public int language_flag { set; get; }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            if (send_count.Text.ToString().Trim().Length == 0)
            {
                CYMessageBox.Show(please_input_count);
                return;
            }
            else
            {
                int count;
                // Parsing and the range check are one test: "0", "abc" or a value above the limit
                // all show out_of_range and keep the window open.
                if (!int.TryParse(send_count.Text.ToString(), out count) || count < 1 || count > MainWindow.transfer_limit_devices)
                {
                    CYMessageBox.Show(out_of_range);
                }
                else
                {
                    // Parsed again from the trimmed text; int.TryParse above already accepts
                    // surrounding whitespace, so both parses give the same number.
                    this.transfer_max_devices = Convert.ToInt32(send_count.Text.ToString().Trim());
                    // The Tag holds "0" to "4" as set in Window_Loaded, so language_flag receives
                    // the config slot number rather than a language name.
                    this.language_flag = Convert.ToInt32(((ComboBoxItem)language_combobox.SelectedItem).Tag);
                    this.Close();
                }
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.please_input_count = ResourceCulture.GetString("please_input_count");
            this.out_of_range = ResourceCulture.GetString("out_of_range");
            this.Title = ResourceCulture.GetString("system_set");
            this.ok_button.Content = ResourceCulture.GetString("OK");
            //初始化语言选择框数据

            string item1_name = System.Configuration.ConfigurationManager.AppSettings["language_item1_Name"];
            // Each of the five config keys adds an item only when it is set, and its Tag is its
            // slot number, so a blank slot does not shift the others. With only item1 and item3
            // set, the list holds tags "0" and "2".
            if (!String.IsNullOrWhiteSpace(item1_name))
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = ResourceCulture.GetString(item1_name);
                comboBoxItem.Tag = "0";
                this.language_combobox.Items.Add(comboBoxItem);
            }
            string item2_name = System.Configuration.ConfigurationManager.AppSettings["language_item2_Name"];
            if (!String.IsNullOrWhiteSpace(item2_name))
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = ResourceCulture.GetString(item2_name);
                comboBoxItem.Tag = "1";
                this.language_combobox.Items.Add(comboBoxItem);
            }
            string item3_name = System.Configuration.ConfigurationManager.AppSettings["language_item3_Name"];
            if (!String.IsNullOrWhiteSpace(item3_name))
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = ResourceCulture.GetString(item3_name);
                comboBoxItem.Tag = "2";
                this.language_combobox.Items.Add(comboBoxItem);
            }
            string item4_name = System.Configuration.ConfigurationManager.AppSettings["language_item4_Name"];
            if (!String.IsNullOrWhiteSpace(item4_name))
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = ResourceCulture.GetString(item4_name);
                comboBoxItem.Tag = "3";
                this.language_combobox.Items.Add(comboBoxItem);
            }
            string item5_name = System.Configuration.ConfigurationManager.AppSettings["language_item5_Name"];
            if (!String.IsNullOrWhiteSpace(item5_name))
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = ResourceCulture.GetString(item5_name);
                comboBoxItem.Tag = "4";
                this.language_combobox.Items.Add(comboBoxItem);
            }

            // Selects the item whose Tag matches the global language flag; if no tag matches,
            // nothing is selected.
            foreach (ComboBoxItem item in this.language_combobox.Items)
            {
                if (item.Tag.Equals(MainWindow.language_flag.ToString()))
                {
                    this.language_combobox.SelectedItem = item;
                }
            }

            geshu.Content = ResourceCulture.GetString("concurrency_count");
            language_label.Content= ResourceCulture.GetString("language");
            // Shows the count the caller assigned before opening the window, or 0 if it was never
            // set.
            send_count.Text = transfer_max_devices.ToString();
        }
    }
}
