/*
 * Builds and shows a custom modal message form with an icon, the message text and a set of
 * buttons, and returns the chosen DialogResult from static Show overloads. Each Show call draws a
 * key from 1 to 99 that is not already in use and records it. It then builds the form, storing the
 * key in the Tag of the form and of every button, adds the form to a static list and shows it
 * modally. A button click sets the shared static result, uses its own Tag to find the form,
 * removes both the key and the form from the lists, and closes or disposes the form; a box closed
 * any other way is removed through FormClosed. Each list is guarded by its own lock object, while
 * all boxes share the single result field.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
namespace ManagerCenter
{
    public class CYMessageBox : System.Windows.Forms.Form
    {
        /// <summary>
        /// Guards CYMessageBox_list; every read and change of that list takes this lock.
        /// </summary>
        public static Object CYMessageBox_list_lock = new Object();
        /// <summary>
        /// Guards Random_key_list in the same way.
        /// </summary>
        public static Object Random_key_list_lock = new Object();
        public CYMessageBox()
        {
        }
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        extern static bool MessageBeep(uint type);
        [DllImport("user32.dll")]
        extern static bool DestroyIcon(IntPtr hIcon);
        #region 定义属性

        /// <summary>
        /// Open boxes, each found by the integer key stored in its Tag.
        /// </summary>
        private static List<CYMessageBox> CYMessageBox_list = new List<CYMessageBox>();

        /// <summary>
        /// Keys from 1 to 99 currently given to open boxes; a key leaves this list when its box is
        /// closed by a button or through FormClosed.
        /// </summary>
        private static List<int> Random_key_list = new List<int>();

        /// <summary>
        /// 设置返回值
        /// </summary>
        private static DialogResult CYReturnButton = DialogResult.Cancel;


        #region Enums

        /// <summary>
        /// 定义按钮
        /// </summary>
        public enum CYButtons
        {
            /// <summary>
            /// 中止，重试，忽略
            /// </summary>
            AbortRetryIgnore,
            /// <summary>
            /// 确定
            /// </summary>
            OK,
            /// <summary>
            /// 确定，取消
            /// </summary>
            OKCancel,
            /// <summary>
            /// 重试，取消
            /// </summary>
            RetryCancel,
            /// <summary>
            /// 是，否
            /// </summary>
            YesNo,
            /// <summary>
            /// 是，否，退出
            /// </summary>
            YesNoCancel
        }

        /// <summary>
        /// 定义消息窗体图标
        /// </summary>
        public enum CYIcon
        {
            Error,
            Explorer,
            Find,
            Information,
            Mail,
            Media,
            Print,
            Question,
            RecycleBinEmpty,
            RecycleBinFull,
            Stop,
            User,
            Warning
        }
        #endregion
        #endregion

        #region 导入图标
        /// <summary>
        /// Shared by all calls and filled anew by every BuildMessageBox call with up to 250 icon
        /// handles read from shell32.dll.
        /// </summary>
        private static IntPtr[] largeIcon; 
        private static IntPtr[] smallIcon; 
        [DllImport("Shell32.dll")]
        public static extern int ExtractIconEx(string libName, int iconIndex, IntPtr[] largeIcon, IntPtr[] smallIcon, int nIcons);
        #endregion

        #region 声明方法

        /// <summary>
        /// Assembles the form in three rows (title, icon plus message, buttons), wires Paint and
        /// FormClosed, and stamps RandKey on the form and its buttons so the click handlers can
        /// find the form again; it does not show the form.
        /// </summary>
        private static CYMessageBox BuildMessageBox(string title, int w,int h, string Message, CYIcon MIcon, CYButtons MButtons , int RandKey)
        {
            /*
            * Min Form
            */
            CYMessageBox newMessageBox = new CYMessageBox();
            newMessageBox.Size = new Size(w, h);
            newMessageBox.StartPosition = FormStartPosition.CenterScreen;
            newMessageBox.FormBorderStyle = FormBorderStyle.FixedSingle;
            newMessageBox.Paint += new PaintEventHandler(newMessageBox_Paint);
            newMessageBox.FormClosed += new FormClosedEventHandler(newMessageBox_FormClosed);
            newMessageBox.BackColor = Color.White;
            newMessageBox.MinimizeBox = false;
            newMessageBox.MaximizeBox = false;

            /*
            *First Form Panel
            */
            TableLayoutPanel fpMain = new TableLayoutPanel();
            // Rows are a fixed 22 px for the title, the remaining height for the message area and
            // a fixed 50 px for the buttons; the controls added later fill them in that order.
            fpMain.RowCount = 3;
            fpMain.ColumnCount = 0;
            fpMain.Dock = DockStyle.Fill;
            fpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 22));
            fpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            fpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 50));
            fpMain.BackColor = Color.Transparent;
            fpMain.Padding = new Padding(2, 5, 2, 2);
            /*
            *UC Title Label
            */
            Label ucTitle = new Label();
            ucTitle.Dock = DockStyle.Fill;
            ucTitle.BackColor = Color.Transparent;
            ucTitle.ForeColor = Color.Black;
            ucTitle.Font = new Font("Tahoma", 9, FontStyle.Bold);
            ucTitle.Text = title;

            /*
             *UC Message Label
             */
            Label ucMessage = new Label();
            ucMessage.Dock = DockStyle.Fill;
            ucMessage.BackColor = Color.White;
            ucMessage.Font = new Font("Tahoma", 9, FontStyle.Regular);
            ucMessage.Text = Message;

            /* 
             * icon 
             */
            largeIcon = new IntPtr[250];
            smallIcon = new IntPtr[250];
            PictureBox pbIcon = new PictureBox();
            // Extraction starts at index 0; slots past the number of icons the file holds keep
            // their initial IntPtr.Zero.
            ExtractIconEx("shell32.dll", 0, largeIcon, smallIcon, 250);
            Icon myicon = null;
            
            // MIcon must be one of the CYIcon members, because for any other value myicon stays
            // null and ToBitmap below throws. Error and Warning pass 0x1E to MessageBeep, and
            // every other member passes 0.
            if(MIcon == CYIcon.Error)
            {
                MessageBeep(0x0000001E);
                myicon = SystemIcons.Error;
            }
            if(MIcon == CYIcon.Explorer)
            {
                MessageBeep(0x00000000);
                myicon = Icon.FromHandle(largeIcon[220]);
            }
            if(MIcon == CYIcon.Find)
            {
                MessageBeep(0x00000000);
                myicon = Icon.FromHandle(largeIcon[22]);
            }
            if(MIcon == CYIcon.Information)
            {
                MessageBeep(0x00000000);
                myicon = SystemIcons.Information;
            }
            if(MIcon == CYIcon.Mail)
            {
                MessageBeep(0x00000000);
                myicon = Icon.FromHandle(largeIcon[156]);
            }
            if(MIcon == CYIcon.Media)
            {
                MessageBeep(0x00000000);
                myicon = Icon.FromHandle(largeIcon[116]);
            }
            if(MIcon == CYIcon.Print)
            {
                MessageBeep(0x00000000);
                myicon = Icon.FromHandle(largeIcon[136]);
            }
            if(MIcon == CYIcon.Question)
            {
                MessageBeep(0x00000000);
                myicon = SystemIcons.Question;
            }
            if(MIcon == CYIcon.RecycleBinEmpty)
            {
                MessageBeep(0x00000000);
                myicon = Icon.FromHandle(largeIcon[31]);
            }
            if(MIcon == CYIcon.RecycleBinFull)
            {
                MessageBeep(0x00000000);
                myicon = Icon.FromHandle(largeIcon[32]);
            }
            if(MIcon == CYIcon.Stop)
            {
                MessageBeep(0x00000000);
                myicon = Icon.FromHandle(largeIcon[27]);
            }
            if(MIcon == CYIcon.User)
            {
                MessageBeep(0x00000000);
                myicon = Icon.FromHandle(largeIcon[170]);
            }
            if (MIcon == CYIcon.Warning)
            {
                MessageBeep(0x0000001E);
                myicon = SystemIcons.Warning;
            }

                

            //用于调整Bitmap图像显示大小   
            Image img = new Bitmap(myicon.ToBitmap(), 38, 38);
            pbIcon.Image = img;
            // Every non-zero handle in both arrays is released, including the ones that were never
            // used.
            foreach (IntPtr hIcon in largeIcon)
                if (hIcon != IntPtr.Zero) DestroyIcon(hIcon);
            foreach (IntPtr hIcon in smallIcon)
                if (hIcon != IntPtr.Zero) DestroyIcon(hIcon);

            /**
             *Second Form Panel Buttons Panel
             */
            FlowLayoutPanel flpButtons = new FlowLayoutPanel();
            // Right-to-left flow puts the first button added at the far right, and
            // ButtonStatements relies on this by adding buttons in reverse reading order.
            flpButtons.FlowDirection = FlowDirection.RightToLeft;
            flpButtons.Padding = new Padding(0,5,5,0);
            flpButtons.Dock = DockStyle.Fill;
            flpButtons.BackColor = Color.FromArgb(240, 240, 240);
            
            //Second Form Panel
            TableLayoutPanel SecondForm = new TableLayoutPanel();
            SecondForm.BackColor = Color.White;
            SecondForm.Dock = DockStyle.Fill;
            SecondForm.ColumnCount = 2;
            SecondForm.RowCount = 0;
            SecondForm.Padding = new Padding(4,5,4,4);
            // The first column is a fixed 50 px for the icon and the second takes the remaining
            // width for the message; pbIcon and ucMessage fill them in the order they are added.
            SecondForm.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50));
            SecondForm.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            SecondForm.Controls.Add(pbIcon);
            SecondForm.Controls.Add(ucMessage);
            fpMain.Controls.Add(ucTitle);
            fpMain.Controls.Add(SecondForm);
            fpMain.Controls.Add(flpButtons);
            newMessageBox.Controls.Add(fpMain);
            // Each button gets the same RandKey as its Tag, which is how the static click handlers
            // map a click back to this form.
            ButtonStatements(MButtons, flpButtons, RandKey);
            /*
             *此处绑定唯一的Tag
             */
            newMessageBox.Tag = RandKey;

            // Resets the shared result, so a box closed without any button press, for example with
            // the title-bar close box, reports Cancel.
            CYReturnButton = DialogResult.Cancel;
            return newMessageBox;
        }

        /// <summary>
        /// Shows an OK box with a Warning icon, an empty title and the given size; the other
        /// overloads follow the same steps with different fixed values.
        /// </summary>
        public static DialogResult Show(string Message,int w, int h)
        {
            System.Random rand = new Random();
            // Next(1, 100) returns 1 to 99, and the loop redraws until it gets a key that no open
            // box holds, so while all 99 are taken it keeps drawing.
            int Random_key = rand.Next(1, 100);
            while (Random_key_is_exit(Random_key) == true)
            {
                Random_key = rand.Next(1, 100);
            }

            // The key is recorded before the box is built, so Show calls made later skip it.
            lock (Random_key_list_lock)
            {
                Random_key_list.Add(Random_key);
            }

            CYIcon MyIcon = CYIcon.Warning;
            CYButtons MButtons = CYButtons.OK;

            CYMessageBox customMsg = CYMessageBox.BuildMessageBox("", w, h, Message, MyIcon, MButtons, Random_key);
            /*
             * 加入于List
             */
            lock (CYMessageBox_list_lock)
                CYMessageBox_list.Add(customMsg);
            customMsg.TopMost = true;

            // ShowDialog blocks until the form closes, and only then is the shared result read.
            customMsg.ShowDialog();

            // Returns the static result as it stands after the form closes: either the value set
            // by the clicked button's handler or the Cancel left by BuildMessageBox.
            return CYReturnButton;
        }

        /// <summary>
        /// Same as the sized overload, but always 300x200.
        /// </summary>
        public static DialogResult Show(string Message)
        {
            System.Random rand = new Random();
            int Random_key = rand.Next(1, 100);
            while (Random_key_is_exit(Random_key) == true)
            {
                Random_key = rand.Next(1, 100);
            }

            lock (Random_key_list_lock)
            {
                Random_key_list.Add(Random_key);
            }

            CYIcon MyIcon = CYIcon.Warning;
            CYButtons MButtons = CYButtons.OK;
            //BuildCustomMessage Method
            CYMessageBox customMsg = CYMessageBox.BuildMessageBox("", 300, 200, Message, MyIcon, MButtons, Random_key);
            /*
             * 加入于List
             */
            lock (CYMessageBox_list_lock)
                CYMessageBox_list.Add(customMsg);
            customMsg.TopMost = true;
            //Show Message Box
            customMsg.ShowDialog();

            return CYReturnButton;
        }

        /// <summary>
        /// Adds a caller-supplied title to the sized OK box.
        /// </summary>
        public static DialogResult Show(string Message, string Title, int w, int h)
        {
            System.Random rand = new Random();
            int Random_key = rand.Next(1, 100);
            while (Random_key_is_exit(Random_key) == true)
            {
                Random_key = rand.Next(1, 100);
            }

            lock (Random_key_list_lock)
            { 
                Random_key_list.Add(Random_key);
            }

            CYIcon MyIcon = CYIcon.Warning;
            CYButtons MButtons = CYButtons.OK;

            //BuildCustomMessage Method
            CYMessageBox customMsg = CYMessageBox.BuildMessageBox(Title, w, h, Message, MyIcon, MButtons, Random_key);
            /*
             * 加入于List
             */
            lock (CYMessageBox_list_lock)
                CYMessageBox_list.Add(customMsg);
            customMsg.TopMost = true;
            //Show Message Box
            customMsg.ShowDialog();

            return CYReturnButton;
        }

        /// <summary>
        /// Lets the caller choose the buttons, while the icon stays Warning.
        /// </summary>
        public static DialogResult Show(string Message, string Title, CYButtons MButtons, int w, int h)
        {
            System.Random rand = new Random();
            int Random_key = rand.Next(1, 100);
            while (Random_key_is_exit(Random_key) == true)
            {
                Random_key = rand.Next(1, 100);
            }

            lock (Random_key_list_lock)
            {
                Random_key_list.Add(Random_key);
            }

            CYIcon MyIcon = CYIcon.Warning;

            //BuildCustomMessage Method
            CYMessageBox customMsg = CYMessageBox.BuildMessageBox(Title, w, h, Message, MyIcon, MButtons, Random_key);
            /*
             * 加入于List
             */
            lock (CYMessageBox_list_lock)
                CYMessageBox_list.Add(customMsg);
            customMsg.TopMost = true;
            //Show Message Box
            customMsg.ShowDialog();

            return CYReturnButton;
        }
        /// <summary>
        /// The caller supplies the title, buttons, icon and size.
        /// </summary>
        public static DialogResult Show(string Message, string Title, CYButtons MButtons, CYIcon MIcon, int w, int h)
        {
            System.Random rand = new Random();
            int Random_key = rand.Next(1, 100);
            while (Random_key_is_exit(Random_key) == true)
            {
                Random_key = rand.Next(1, 100);
            }

            lock (Random_key_list_lock)
            {
                Random_key_list.Add(Random_key);
            }

            CYMessageBox customMsg = CYMessageBox.BuildMessageBox(Title, w, h, Message, MIcon, MButtons, Random_key);
            /*
             * 加入于List
             */
            lock (CYMessageBox_list_lock)
                CYMessageBox_list.Add(customMsg);
            customMsg.TopMost = true;
            customMsg.ShowDialog();

            return CYReturnButton;
        }
        /// <summary>
        /// Works out the size from the message length instead of taking it as arguments.
        /// </summary>
        public static DialogResult Show(string Message, string Title, CYButtons MButtons, CYIcon MIcon)
        {
            System.Random rand = new Random();
            int Random_key = rand.Next(1, 100);
            while (Random_key_is_exit(Random_key) == true)
            {
                Random_key = rand.Next(1, 100);
            }

            lock (Random_key_list_lock)
            {
                Random_key_list.Add(Random_key);
            }

            CYMessageBox customMsg = null;
            // A message over 30 characters gets width 400 plus 9 px of height for each full 38
            // characters: 100 characters give 100 / 38 = 2, so the height is 200 + 18 = 218.
            // Shorter messages get 230x200, and a null Message throws here.
            if (Message.Length > 30)
            {
                customMsg = CYMessageBox.BuildMessageBox(Title, 400, 200 + Message.Length / 38 * 9, Message, MIcon, MButtons, Random_key);
            }
            else
            {
                customMsg = CYMessageBox.BuildMessageBox(Title, 230, 200, Message, MIcon, MButtons, Random_key);
            }
            

            /*
             * 加入于List
             */
            lock(CYMessageBox_list_lock)
                CYMessageBox_list.Add(customMsg);
            customMsg.TopMost = true;
            customMsg.ShowDialog();

            return CYReturnButton;
        }
        #endregion

        #region 按钮事件
        /// <summary>
        /// Linear scan under the list lock that returns the first box whose Tag converts to
        /// rand_key, or null when none matches.
        /// </summary>
        public static CYMessageBox Search_CYMessageBox(int rand_key)
        {
            lock (CYMessageBox_list_lock)
            {
                for (int i = 0; i < CYMessageBox_list.Count; i++)
                {
                    if (rand_key == Convert.ToInt32(CYMessageBox_list[i].Tag))
                    {
                        return CYMessageBox_list[i];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// True when the key is already given to a box; the Show overloads use this to keep keys
        /// unique.
        /// </summary>
        public static bool Random_key_is_exit(int key)
        {
            lock (Random_key_list_lock)
            {
                for (int i = 0; i < Random_key_list.Count; i++)
                {
                    if (key == Random_key_list[i])
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes only the first occurrence, and a missing value leaves the list unchanged.
        /// </summary>
        public static void remove_Random_key_element(int value)
        {
            lock (Random_key_list_lock)
            {
                for (int i = 0; i < Random_key_list.Count; i++)
                {
                    if (value == Random_key_list[i])
                    {
                        Random_key_list.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same rule for the box list, matching against each form's Tag.
        /// </summary>
        public static void remove_CYMessageBox_element(int value)
        {
            lock (CYMessageBox_list_lock)
            {
                for (int i = 0; i < CYMessageBox_list.Count; i++)
                {
                    if (value == Convert.ToInt32(CYMessageBox_list[i].Tag))
                    {
                        CYMessageBox_list.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the shared result first, then uses the key in the button's Tag to find its form,
        /// drops the key and the form from both lists, and closes the form, which lets the waiting
        /// ShowDialog return.
        /// </summary>
        private static void btnOK_Click(object sender, EventArgs e)
        {
            
            CYReturnButton = DialogResult.OK;
            Button btn = sender as Button;

            CYMessageBox findout = Search_CYMessageBox(Convert.ToInt32(btn.Tag));

            // If the form is no longer listed, the click does nothing beyond setting the result.
            if (findout != null)
            {
                remove_Random_key_element(Convert.ToInt32(btn.Tag));
                remove_CYMessageBox_element(Convert.ToInt32(btn.Tag));
                /* 执行程序 */
                findout.Close();
            }
        }
        /// <summary>
        /// Follows the OK handler but ends the form with Dispose instead of Close; the retry,
        /// ignore, cancel, yes and no handlers below differ from this one only in the result they
        /// store.
        /// </summary>
        private static void btnAbort_Click(object sender, EventArgs e)
        {
            CYReturnButton = DialogResult.Abort;
            Button btn = sender as Button;

            CYMessageBox findout = Search_CYMessageBox(Convert.ToInt32(btn.Tag));

            if (findout != null)
            {
                remove_Random_key_element(Convert.ToInt32(btn.Tag));
                remove_CYMessageBox_element(Convert.ToInt32(btn.Tag));
                /* 执行程序 */
                findout.Dispose();
            }
           
        }
        private static void btnRetry_Click(object sender, EventArgs e)
        {
            CYReturnButton = DialogResult.Retry;
            Button btn = sender as Button;

            CYMessageBox findout = Search_CYMessageBox(Convert.ToInt32(btn.Tag));

            if (findout != null)
            {
                remove_Random_key_element(Convert.ToInt32(btn.Tag));
                remove_CYMessageBox_element(Convert.ToInt32(btn.Tag));
                /* 执行程序 */
                findout.Dispose();
            }
        }
        private static void btnIgnore_Click(object sender, EventArgs e)
        {
            CYReturnButton = DialogResult.Ignore;
            Button btn = sender as Button;

            CYMessageBox findout = Search_CYMessageBox(Convert.ToInt32(btn.Tag));

            if (findout != null)
            {
                remove_Random_key_element(Convert.ToInt32(btn.Tag));
                remove_CYMessageBox_element(Convert.ToInt32(btn.Tag));
                /* 执行程序 */
                findout.Dispose();
            }
        }
        private static void btnCancel_Click(object sender, EventArgs e)
        {
            CYReturnButton = DialogResult.Cancel;
            Button btn = sender as Button;

            CYMessageBox findout = Search_CYMessageBox(Convert.ToInt32(btn.Tag));

            if (findout != null)
            {
                remove_Random_key_element(Convert.ToInt32(btn.Tag));
                remove_CYMessageBox_element(Convert.ToInt32(btn.Tag));
                /* 执行程序 */
                findout.Dispose();
            }
        }
        private static void btnYes_Click(object sender, EventArgs e)
        {
            CYReturnButton = DialogResult.Yes;
            Button btn = sender as Button;

            CYMessageBox findout = Search_CYMessageBox(Convert.ToInt32(btn.Tag));

            if (findout != null)
            {
                remove_Random_key_element(Convert.ToInt32(btn.Tag));
                remove_CYMessageBox_element(Convert.ToInt32(btn.Tag));
                /* 执行程序 */
                findout.Dispose();
            }
        }
        private static void btnNo_Click(object sender, EventArgs e)
        {
            CYReturnButton = DialogResult.No;
            Button btn = sender as Button;

            CYMessageBox findout = Search_CYMessageBox(Convert.ToInt32(btn.Tag));

            if (findout != null)
            {
                remove_Random_key_element(Convert.ToInt32(btn.Tag));
                remove_CYMessageBox_element(Convert.ToInt32(btn.Tag));
                /* 执行程序 */
                findout.Dispose();
            }
        }

        #endregion

        #region 按钮判定

        /// <summary>
        /// Each Show*Button helper makes an 80x25 button, gets its caption by passing the Chinese
        /// label to ReadResxBystrCommentOfCN, hooks up its click handler and tags it with RandKey;
        /// the OK button keeps the default colour and font, unlike the others.
        /// </summary>
        private static void ShowOKButton(FlowLayoutPanel flpButtons, int RandKey)
        {
            Button btnOK = new Button();
            btnOK.Text = ResxEdit.Lang.ReadResxBystrCommentOfCN("确定");
            btnOK.Size = new Size(80, 25);
            btnOK.Click += new EventHandler(btnOK_Click);
            flpButtons.Controls.Add(btnOK);
            btnOK.Tag = RandKey;
        }
        private static void ShowAbortButton(FlowLayoutPanel flpButtons, int RandKey)
        {
            Button btnAbort = new Button();
            btnAbort.Text = ResxEdit.Lang.ReadResxBystrCommentOfCN("中止");;
            btnAbort.Size = new Size(80, 25);
            btnAbort.BackColor = Color.FromArgb(255, 255, 255);
            btnAbort.Font = new Font("Tahoma", 8, FontStyle.Regular);
            btnAbort.Click += new EventHandler(btnAbort_Click);
            flpButtons.Controls.Add(btnAbort);
            btnAbort.Tag = RandKey;
        }
        private static void ShowRetryButton(FlowLayoutPanel flpButtons, int RandKey)
        {
            Button btnRetry = new Button();

            btnRetry.Text = ResxEdit.Lang.ReadResxBystrCommentOfCN("重试");;
            btnRetry.Size = new Size(80, 25);
            btnRetry.BackColor = Color.FromArgb(255, 255, 255);
            btnRetry.Font = new Font("Tahoma", 8, FontStyle.Regular);
            btnRetry.Click += new EventHandler(btnRetry_Click);
            flpButtons.Controls.Add(btnRetry);
            btnRetry.Tag = RandKey;
        }
        private static void ShowIgnoreButton(FlowLayoutPanel flpButtons, int RandKey)
        {
            Button btnIgnore = new Button();

            btnIgnore.Text = ResxEdit.Lang.ReadResxBystrCommentOfCN("忽略");;
            btnIgnore.Size = new Size(80, 25);
            btnIgnore.BackColor = Color.FromArgb(255, 255, 255);
            btnIgnore.Font = new Font("Tahoma", 8, FontStyle.Regular);
            btnIgnore.Click += new EventHandler(btnIgnore_Click);
            flpButtons.Controls.Add(btnIgnore);
            btnIgnore.Tag = RandKey;
        }
        private static void ShowCancelButton(FlowLayoutPanel flpButtons, int RandKey)
        {
            Button btnCancel = new Button();

            btnCancel.Text = ResxEdit.Lang.ReadResxBystrCommentOfCN("取消");
            btnCancel.Size = new Size(80, 25);
            btnCancel.BackColor = Color.FromArgb(255, 255, 255);
            btnCancel.Font = new Font("Tahoma", 8, FontStyle.Regular);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            flpButtons.Controls.Add(btnCancel);
            btnCancel.Tag = RandKey;
        }
        private static void ShowYesButton(FlowLayoutPanel flpButtons, int RandKey)
        {
            Button btnYes = new Button();

            btnYes.Text = ResxEdit.Lang.ReadResxBystrCommentOfCN("是");;
            btnYes.Size = new Size(80, 25);
            btnYes.BackColor = Color.FromArgb(255, 255, 255);
            btnYes.Font = new Font("Tahoma", 8, FontStyle.Regular);
            btnYes.Click += new EventHandler(btnYes_Click);
            flpButtons.Controls.Add(btnYes);
            btnYes.Tag = RandKey;
        }
        private static void ShowNoButton(FlowLayoutPanel flpButtons, int RandKey)
        {
            Button btnNo = new Button();

            btnNo.Text = ResxEdit.Lang.ReadResxBystrCommentOfCN("否");;
            btnNo.Size = new Size(80, 25);
            btnNo.BackColor = Color.FromArgb(255, 255, 255);
            btnNo.Font = new Font("Tahoma", 8, FontStyle.Regular);
            btnNo.Click += new EventHandler(btnNo_Click);
            flpButtons.Controls.Add(btnNo);
            btnNo.Tag = RandKey;
        }
        /// <summary>
        /// Buttons are added in reverse of their on-screen order because the panel flows right to
        /// left: for AbortRetryIgnore, Ignore goes in first and ends up rightmost, giving Abort,
        /// Retry, Ignore from left to right. Only one branch matches a given value, and a value not
        /// listed here adds no buttons.
        /// </summary>
        private static void ButtonStatements(CYButtons MButtons , FlowLayoutPanel flpButtons,int RandKey)
        {
            if(MButtons == CYButtons.AbortRetryIgnore)
            {
                ShowIgnoreButton(flpButtons, RandKey);
                ShowRetryButton(flpButtons, RandKey);
                ShowAbortButton(flpButtons, RandKey);
            }
            if(MButtons == CYButtons.OK)
            {
                ShowOKButton(flpButtons, RandKey);
            }
            if(MButtons == CYButtons.OKCancel)
            {
                ShowCancelButton(flpButtons, RandKey);
                ShowOKButton(flpButtons, RandKey);
            }
            if(MButtons == CYButtons.RetryCancel)
            {
                ShowCancelButton(flpButtons, RandKey);
                ShowRetryButton(flpButtons, RandKey);
            }
            if(MButtons == CYButtons.YesNo)
            {
                ShowNoButton(flpButtons, RandKey);
                ShowYesButton(flpButtons, RandKey);
            }
            if(MButtons == CYButtons.YesNoCancel)
            {
                ShowCancelButton(flpButtons, RandKey);
                ShowNoButton(flpButtons, RandKey);
                ShowYesButton(flpButtons, RandKey);
            }
        }
        #endregion

        #region CustomMessageBox
        private static void newMessageBox_Paint(object sender, PaintEventArgs e)
        {
            CYMessageBox canvas = sender as CYMessageBox;
            Graphics graphics = e.Graphics;

            // Subtracting one from the width and height keeps the right and bottom edges of the 1
            // px border inside the form.
            Rectangle rec = new Rectangle(0, 0, canvas.Width - 1, canvas.Height - 1);
            Pen p = new Pen(Color.FromArgb(63, 119, 143), 1);
            graphics.DrawRectangle(p, rec);
        }

        /// <summary>
        /// Runs whenever a box closes. Remove returns false if a click handler already took the box
        /// out, so the key is removed only once, either here or in that handler.
        /// </summary>
        private static void newMessageBox_FormClosed(object sender, FormClosedEventArgs e)
        {
            CYMessageBox box = sender as CYMessageBox;
            bool removed;
            lock (CYMessageBox_list_lock)
                removed = CYMessageBox_list.Remove(box);
            if (removed)
                remove_Random_key_element(Convert.ToInt32(box.Tag));
        }
        #endregion

        #region Windows Form InitializeComponent
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Sets designer defaults and subscribes CYMessageBox_FormClosing; the empty constructor
        /// does not call it, so forms made by BuildMessageBox get their settings there instead.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CYMessageBox
            // 
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CYMessageBox";
            this.Text = "Indication";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CYMessageBox_FormClosing);
            this.ResumeLayout(false);
        }

        private void CYMessageBox_FormClosing(object sender, FormClosingEventArgs e)
        {
            CYReturnButton = DialogResult.Cancel;
        }
        /// <summary>
        /// Disposes components only when present, then lets Form release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
