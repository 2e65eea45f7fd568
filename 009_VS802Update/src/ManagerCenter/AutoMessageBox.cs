/*
 * Shows a standard message box on the default desktop and hands back the user's choice through
 * static Show overloads. Each overload creates a throwaway instance whose constructor blocks until
 * the box closes. Before showing, the constructor looks for a top-level window whose title equals
 * the caption and posts it a close message, so an earlier box with the same caption is asked to go
 * away. A Windows Forms timer path can repeat that close after the timeout and then stop itself.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Windows;

namespace ManagerCenter
{
    public class AutoMessageBox
    {
        /// <summary>
        /// Timer interval in milliseconds for StartKiller, so 3000 is three seconds.
        /// </summary>
        private int timeout = 3000;
        private string text;
        private string caption;
        private MessageBoxButtons buttons;
        private MessageBoxIcon icon;
        private DialogResult dialogresult;

        public AutoMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            this.text = text;
            this.caption = caption;
            this.buttons = buttons;
            this.icon = icon;
            // Runs before the new box exists, so only a window that already carries this caption
            // can be matched.
            KillMessageBox();
            // 显示MessageBox
            dialogresult = System.Windows.Forms.MessageBox.Show(this.text, this.caption, this.buttons, this.icon, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
        }
        public const int WM_CLOSE = 0x10;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /* 模块内调用 */
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            AutoMessageBox tempClass = new AutoMessageBox(text, caption, buttons, icon);
            // The constructor returns only after the box closes, so dialogresult already holds the
            // user's choice here.
            return tempClass.dialogresult;
        }
        /* 模块外调用 */
        public static DialogResult Show(string text)
        {
            AutoMessageBox tempClass = new AutoMessageBox(text, "MessageBox", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return tempClass.dialogresult;
        }

        private void StartKiller()
        {
            System.Windows.Forms.Timer time = new System.Windows.Forms.Timer();
            time.Interval = timeout;
            time.Tick += new EventHandler(Timer_Tick);
            time.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            KillMessageBox();
            ((System.Windows.Forms.Timer)sender).Stop();
        }

        private void KillMessageBox()
        {
            // A null class name matches any top-level window whose title is exactly the caption,
            // and only the first window found is closed.
            IntPtr ptr = FindWindow(null, caption);
            if (ptr != IntPtr.Zero)
            {
                PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
