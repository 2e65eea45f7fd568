/*
 * Borderless WPF progress window with its own minimize, close and cancel buttons. The
 * five-argument constructor sets the bar's range and fills the view model that the XAML binds to.
 * Callers then push values through setProgress, setNote and SetTitle, and poll isCanceled. Closing
 * through either button first raises CloseEvent so the owner can stop its work.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace PrivaLor
{
    /// <summary>
    /// ProgressMonitor.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressMonitor : Window
    {
        ProgressMonitor root;
        MainFrame parentComponent;
        string note;
        Object message;
        object[] cancelOption = null;
        int millisToDecideToPopup = 500;
        int millisToPopup = 2000;

        private long T0;
        private int min;
        private int max;
        private bool isCancel = false;
        /// <summary>
        /// Created with the window and exposed read-only, so the instance that callers and the
        /// bindings share is never replaced.
        /// </summary>
        private ViewModel.ProgressMonitorViewModel viewModel = new ViewModel.ProgressMonitorViewModel();
        public ViewModel.ProgressMonitorViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
        }


        /// <summary>
        /// Raised before the window closes; its bool result is ignored.
        /// </summary>
        public event Func<bool> CloseEvent;
        /// <summary>
        /// Sets no range, title or note, so callers must fill the view model themselves.
        /// </summary>
        public ProgressMonitor()
        {
            this.InitializeComponent();

        }

        public ProgressMonitor(MainFrame parentComponent, Object message, string note, int min, int max)
        {
            this.InitializeComponent();
            this.min = min;
            this.max = max;
            this.parentComponent = parentComponent;
            cancelOption = new object[1];
            this.message = message;
            this.note = note;
            this.progress1.Maximum = max;
            this.progress1.Minimum = min;

            // ToString is called on message, so a null message throws NullReferenceException here.
            viewModel.Title = message.ToString();
            viewModel.Note = note;
            viewModel.ProgressMaximum = max;

            // Set last, so the bindings first read values that are already filled in.
            this.DataContext = viewModel;
        }

        #region 加载图片
        /// <summary>
        /// 加载图片
        /// </summary>
        private BitmapImage Load_pic(string pic_path)
        {
            // Reads the whole file into memory and closes the reader, so the returned image does
            // not hold the file open.
            BinaryReader br = new BinaryReader(File.Open(pic_path, FileMode.Open));
            FileInfo fi = new FileInfo(pic_path);
            Byte[] pic = br.ReadBytes((int)fi.Length);
            br.Close();

            BitmapImage srcbmp = new BitmapImage();
            srcbmp.BeginInit();
            srcbmp.StreamSource = new MemoryStream(pic);
            srcbmp.EndInit();
            return srcbmp;
        }
        #endregion

        #region 窗体移动
        private void window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        #endregion

        #region 取消按钮
        private void Button_Click(object sender, RoutedEventArgs e)
        {


            if (this.CloseEvent != null)
            {
                // The handler's result is discarded; the window closes whatever it returns.
                bool x = this.CloseEvent();
            }

            // Only the Cancel button sets this flag. Closing through clo_Click runs CloseEvent but
            // leaves isCanceled false.
            isCancel = true;
            this.Close();


        }
        #endregion

        #region 最小化、关闭按钮
        private void min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void clo_Click(object sender, RoutedEventArgs e)
        {
            if (this.CloseEvent != null)
            {
                bool x = this.CloseEvent();
            }

            this.Close();
        }

        private void min_MouseEnter(object sender, MouseEventArgs e)
        {
            // Each mouse handler swaps the button's template for a named resource. The as-cast
            // leaves the template null if no matching ControlTemplate is found.
            this.btnMin.Template = this.FindResource("min_enter") as ControlTemplate;
        }

        private void min_MouseLeave(object sender, MouseEventArgs e)
        {
            this.btnMin.Template = this.FindResource("min_leave") as ControlTemplate;
        }

        private void min_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.btnMin.Template = this.FindResource("min_down") as ControlTemplate;
        }

        private void clo_MouseEnter(object sender, MouseEventArgs e)
        {
            this.clo.Template = this.FindResource("clo_enter") as ControlTemplate;
        }

        private void clo_MouseLeave(object sender, MouseEventArgs e)
        {
            this.clo.Template = this.FindResource("clo_leave") as ControlTemplate;
        }

        private void clo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.clo.Template = this.FindResource("clo_down") as ControlTemplate;
        }
        #endregion

        public void setMillisToDecideToPopup(int v)
        {
            this.millisToDecideToPopup = v;
        }

        public void setProgress(int v)
        {
            // Converts a raw value into a percentage of ProgressMaximum. For example, v = 30 with
            // a maximum of 60 gives 3000 / 60 = 50.
            this.viewModel.Progress = (v * 100) / this.viewModel.ProgressMaximum;
        }

        public void setProgressMaximum(int max)
        {
            // Changes only the view model. progress1's Minimum and Maximum keep the values set in
            // the constructor.
            this.viewModel.ProgressMaximum = max;
        }

        public void SetTitle(String str)
        {
            this.viewModel.Title = str;
        }

        public void setNote(String str)
        {
            this.viewModel.Note = str;
        }

        public bool isCanceled()
        {
            return isCancel;
        }
    }
}
