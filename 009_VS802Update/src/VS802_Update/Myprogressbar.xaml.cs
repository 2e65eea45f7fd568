/*
 * A WPF window for showing progress that the user can drag, minimize or close. Closing by either
 * button sets the static MainWindow.abort flag before closing the window. The minimize and close
 * buttons change their look on hover, leave and press by swapping in ControlTemplates looked up by
 * key from the window's resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;

namespace VS802_Update
{
    /// <summary>
    /// Myprogressbar.xaml 的交互逻辑
    /// </summary>
    public partial class Myprogressbar : Window
    {
        public Myprogressbar()
        {
            InitializeComponent();
        }
        //读取图片
        private System.Windows.Media.Imaging.BitmapImage Load_pic(string pic_path)
        {
            // Reads the whole file into memory and closes the reader before decoding, so the file
            // is not left open. The bitmap decodes from an in-memory copy instead. File.Open
            // throws if the path does not exist.
            BinaryReader br = new BinaryReader(File.Open(pic_path, FileMode.Open));
            FileInfo fi = new FileInfo(pic_path);
            Byte[] bytes = br.ReadBytes((int)fi.Length);
            br.Close();

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = new MemoryStream(bytes);
            bitmap.EndInit();
            return bitmap;
        }
        //拖动进度窗口
        private void window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held, which this left-button-down
            // handler ensures.
            this.DragMove();
        }
        //退出
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The flag is raised before Close, the same as in clo_Click, so both exit paths leave
            // the same state.
            MainWindow.abort=true;
            this.Close();
        }
        //最小化
        private void min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        //关闭
        private void clo_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.abort = true;
            this.Close();
        }
        //最小化按钮鼠标悬停
        private void min_MouseEnter(object sender, MouseEventArgs e)
        {
            // FindResource throws if the key is missing. The as-cast yields null if the resource
            // is not a ControlTemplate.
            min.Template = this.FindResource("min_enter") as ControlTemplate;
        }
        //离开最小化按钮
        private void min_MouseLeave(object sender, MouseEventArgs e)
        {
            min.Template = this.FindResource("min_leave") as ControlTemplate;
        }
        //最小化按钮按下
        private void min_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            min.Template = this.FindResource("min_down") as ControlTemplate;
        }
        //关闭按钮鼠标悬停
        private void clo_MouseEnter(object sender, MouseEventArgs e)
        {
            clo.Template = this.FindResource("clo_enter") as ControlTemplate;
        }
        //离开关闭按钮
        private void clo_MouseLeave(object sender, MouseEventArgs e)
        {
            clo.Template = this.FindResource("clo_leave") as ControlTemplate;
        }
        //关闭按钮按下
        private void clo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            clo.Template = this.FindResource("clo_down") as ControlTemplate;
        }
    }
}
