/*
 * Lists the devices of one type in a grid, each row with a check box. On OK, each checked row is
 * turned into a DEVICE_INFO in MainWindow.dev_info_list. The constructor builds the rows,
 * Window_Loaded binds them and sets the localized texts, and Button_Click reads the check marks
 * back. MainWindow.select_device_ok is false from construction and becomes true only after OK, so
 * closing the window any other way reports no selection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VS802_Update.Cls;

namespace VS802_Update
{
    /// <summary>
    /// Select_device.xaml 的交互逻辑
    /// </summary>
    public partial class Select_device : Window
    {
        private DataTable dt_sr = new DataTable();
        public Select_device(VS802_Update.Cls.Dev.DEV_TYPE type)
        {
            InitializeComponent();
            string dev_type;
            // The enum value becomes two uppercase hex digits, for example 10 gives 0A. That text
            // is the type filter for the equipment list.
            dev_type = ((int)type).ToString("X2");

            MainWindow.select_device_ok = false;
            List<Equipment> list = new EquipmenAgency().GetListByEquip_type(dev_type);

            dt_sr.Columns.Add("select_index", typeof(string));
            dt_sr.Columns.Add("IsChecked", typeof(bool));
            dt_sr.Columns.Add("equip_number", typeof(string));
            dt_sr.Columns.Add("software_version", typeof(string));

            for (int i = 0; i < list.Count; i++)
            {
                DataRow dr = dt_sr.NewRow();
                // select_index is 1-based, for display only.
                dr["select_index"] = (i + 1).ToString();
                dr["IsChecked"] = false;
                dr["equip_number"] = list[i].equip_number;
                dr["software_version"] = list[i].software_version;
                dt_sr.Rows.Add(dr);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            datagrid1.ItemsSource = dt_sr.DefaultView;
            ok.Content = ResourceCulture.GetString("OK");

            this.Title = ResourceCulture.GetString("sel_dev_window_content");
            int i = 0;
            // Headers are assigned by position, so they must follow the grid's column order.
            datagrid1.Columns[i++].Header = ResourceCulture.GetString("serial_number");
            datagrid1.Columns[i++].Header = ResourceCulture.GetString("select");
            datagrid1.Columns[i++].Header = ResourceCulture.GetString("equip_list_datagrid_header1");
            datagrid1.Columns[i++].Header = ResourceCulture.GetString("equip_list_datagrid_header3");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Reads the table behind the grid, so check marks set in the grid are seen here.
            DataTable table = (datagrid1.ItemsSource as DataView).Table;
            MainWindow.dev_info_list.Clear();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                bool IsChecked = (bool)(table.Rows[i]["IsChecked"]);
                if (IsChecked == true)
                {
                    // Only the first equipment returned for this number is used, so at least one
                    // must exist.
                    List<Equipment> list_tmp = new EquipmenAgency().GetListByEquip_number(table.Rows[i]["equip_number"].ToString());

                    DEVICE_INFO dev_info = new DEVICE_INFO();
                    dev_info.dest_addr = new byte[6];
                    Equipment equip = list_tmp[0];
                    // dest_addr is six bytes: byte 0 is the first byte converted from equip_type,
                    // and bytes 1 to 5 are the first five from equip_number. equip_number must
                    // therefore give at least five bytes, or Array.Copy throws.
                    byte[] equip_type = MainWindow.strToToHexByte(equip.equip_type.ToString());
                    byte[] equip_number = MainWindow.strToToHexByte(equip.equip_number);
                    dev_info.dest_addr[0] = equip_type[0];
                    Array.Copy(equip_number, 0, dev_info.dest_addr, 1, 5);
                    dev_info.dest_ip = list_tmp[0].IP;
                    dev_info.sec_code = equip.sec_code;
                    dev_info.dev_model = equip.equip_xinghao;
                    dev_info.protocol = equip.protocol;
                    dev_info.software_version = equip.software_version;
                    MainWindow.dev_info_list.Add(dev_info);
                }
            }

            // Set before Close, so code that runs once the window has closed sees it as true.
            MainWindow.select_device_ok = true;
            Close();

        }

        /// <summary>
        /// Acts only on an editable cell that is not already being edited. It focuses the cell,
        /// then selects the cell itself or, in full-row selection mode, its row.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                DataGrid dataGrid = FindVisualParent<DataGrid>(cell);
                if (dataGrid != null)
                {
                    if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                            cell.IsSelected = true;
                    }
                    else
                    {
                        DataGridRow row = FindVisualParent<DataGridRow>(cell);
                        if (row != null && !row.IsSelected)
                        {
                            row.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree starting with element itself, so it returns element when that
        /// is already a T. It returns null once a parent is missing or is not a UIElement.
        /// </summary>
        static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

    }
}
