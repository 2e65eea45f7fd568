namespace PrivaLor
{
    partial class Frm_Main
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Frm_Main));
            this.lbl_Local_IP = new System.Windows.Forms.Label();
            this.lbl_Destination_IP = new System.Windows.Forms.Label();
            this.cboLocalIP = new System.Windows.Forms.ComboBox();
            this.cboDestIP = new System.Windows.Forms.ComboBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnSearch = new System.Windows.Forms.Button();
            this.lbl_Check_Code = new System.Windows.Forms.Label();
            this.cboCheckCode = new System.Windows.Forms.ComboBox();
            this.btnReset = new System.Windows.Forms.Button();
            this.btnRecoverDefaultSetting = new System.Windows.Forms.Button();
            this.btnLeaveFactory = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.deviceDgv = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.GroupBox_Custom_order = new System.Windows.Forms.GroupBox();
            this.cbx_Auto_get_Custom_order_when_connected = new System.Windows.Forms.CheckBox();
            this.btnGetCustomCmd = new System.Windows.Forms.Button();
            this.btnExecuteCustomCmd = new System.Windows.Forms.Button();
            this.cboCustomCmd = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label_Format = new System.Windows.Forms.Label();
            this.btnWright_MAC = new System.Windows.Forms.Button();
            this.btnRead_MAC = new System.Windows.Forms.Button();
            this.btnWright_Version = new System.Windows.Forms.Button();
            this.btnRead_Version = new System.Windows.Forms.Button();
            this.label_Software_version = new System.Windows.Forms.Label();
            this.txtHardware = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label_Hardware_version = new System.Windows.Forms.Label();
            this.txtMac = new System.Windows.Forms.TextBox();
            this.label_MAC = new System.Windows.Forms.Label();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.帮助ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.更新说明ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.使用说明ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.关于ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.关于软件ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1_Single_mode = new System.Windows.Forms.TabPage();
            this.panel2 = new System.Windows.Forms.Panel();
            this.statusStrip1.SuspendLayout();
            this.GroupBox_Custom_order.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1_Single_mode.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbl_Local_IP
            // 
            this.lbl_Local_IP.Location = new System.Drawing.Point(0, 41);
            this.lbl_Local_IP.Name = "lbl_Local_IP";
            this.lbl_Local_IP.Size = new System.Drawing.Size(76, 12);
            this.lbl_Local_IP.TabIndex = 0;
            this.lbl_Local_IP.Text = "本地IP：";
            this.lbl_Local_IP.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbl_Destination_IP
            // 
            this.lbl_Destination_IP.Location = new System.Drawing.Point(0, 90);
            this.lbl_Destination_IP.Name = "lbl_Destination_IP";
            this.lbl_Destination_IP.Size = new System.Drawing.Size(76, 12);
            this.lbl_Destination_IP.TabIndex = 1;
            this.lbl_Destination_IP.Text = "目的IP：";
            this.lbl_Destination_IP.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboLocalIP
            // 
            this.cboLocalIP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLocalIP.FormattingEnabled = true;
            this.cboLocalIP.Location = new System.Drawing.Point(83, 39);
            this.cboLocalIP.Name = "cboLocalIP";
            this.cboLocalIP.Size = new System.Drawing.Size(121, 20);
            this.cboLocalIP.TabIndex = 2;
            this.cboLocalIP.DropDown += new System.EventHandler(this.cboLocalIP_DropDown);
            this.cboLocalIP.TextChanged += new System.EventHandler(this.cboLocalIP_TextChanged);
            // 
            // cboDestIP
            // 
            this.cboDestIP.FormattingEnabled = true;
            this.cboDestIP.Location = new System.Drawing.Point(83, 86);
            this.cboDestIP.Name = "cboDestIP";
            this.cboDestIP.Size = new System.Drawing.Size(121, 20);
            this.cboDestIP.TabIndex = 3;
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(217, 86);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(75, 23);
            this.btnConnect.TabIndex = 4;
            this.btnConnect.Text = "连接";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new System.Drawing.Point(217, 38);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(75, 23);
            this.btnSearch.TabIndex = 5;
            this.btnSearch.Text = "搜索";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // lbl_Check_Code
            // 
            this.lbl_Check_Code.Location = new System.Drawing.Point(0, 140);
            this.lbl_Check_Code.Name = "lbl_Check_Code";
            this.lbl_Check_Code.Size = new System.Drawing.Size(76, 12);
            this.lbl_Check_Code.TabIndex = 7;
            this.lbl_Check_Code.Text = "验证码：";
            this.lbl_Check_Code.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboCheckCode
            // 
            this.cboCheckCode.FormattingEnabled = true;
            this.cboCheckCode.Location = new System.Drawing.Point(83, 137);
            this.cboCheckCode.Name = "cboCheckCode";
            this.cboCheckCode.Size = new System.Drawing.Size(121, 20);
            this.cboCheckCode.TabIndex = 8;
            this.cboCheckCode.Text = "ALL";
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(4, 2);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(121, 35);
            this.btnReset.TabIndex = 22;
            this.btnReset.Text = "重启";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnRecoverDefaultSetting
            // 
            this.btnRecoverDefaultSetting.Location = new System.Drawing.Point(189, 2);
            this.btnRecoverDefaultSetting.Name = "btnRecoverDefaultSetting";
            this.btnRecoverDefaultSetting.Size = new System.Drawing.Size(121, 35);
            this.btnRecoverDefaultSetting.TabIndex = 23;
            this.btnRecoverDefaultSetting.Text = "恢复默认设置";
            this.btnRecoverDefaultSetting.UseVisualStyleBackColor = true;
            this.btnRecoverDefaultSetting.Click += new System.EventHandler(this.btnRecoverDefaultSetting_Click);
            // 
            // btnLeaveFactory
            // 
            this.btnLeaveFactory.Location = new System.Drawing.Point(367, 2);
            this.btnLeaveFactory.Name = "btnLeaveFactory";
            this.btnLeaveFactory.Size = new System.Drawing.Size(121, 35);
            this.btnLeaveFactory.TabIndex = 25;
            this.btnLeaveFactory.Text = "出厂预配置";
            this.btnLeaveFactory.UseVisualStyleBackColor = true;
            this.btnLeaveFactory.Click += new System.EventHandler(this.btnLeaveFactory_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2});
            this.statusStrip1.Location = new System.Drawing.Point(0, 720);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(628, 22);
            this.statusStrip1.TabIndex = 26;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(131, 17);
            this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(36, 17);
            this.toolStripStatusLabel2.Text = "       ";
            // 
            // deviceDgv
            // 
            this.deviceDgv.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.deviceDgv.FullRowSelect = true;
            this.deviceDgv.HideSelection = false;
            this.deviceDgv.Location = new System.Drawing.Point(303, 32);
            this.deviceDgv.MultiSelect = false;
            this.deviceDgv.Name = "deviceDgv";
            this.deviceDgv.Size = new System.Drawing.Size(313, 142);
            this.deviceDgv.TabIndex = 27;
            this.deviceDgv.UseCompatibleStateImageBehavior = false;
            this.deviceDgv.View = System.Windows.Forms.View.Details;
            this.deviceDgv.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            this.deviceDgv.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged_1);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "设备名";
            this.columnHeader1.Width = 165;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "ip地址   ";
            this.columnHeader2.Width = 125;
            // 
            // GroupBox_Custom_order
            // 
            this.GroupBox_Custom_order.Controls.Add(this.cbx_Auto_get_Custom_order_when_connected);
            this.GroupBox_Custom_order.Controls.Add(this.btnGetCustomCmd);
            this.GroupBox_Custom_order.Controls.Add(this.btnExecuteCustomCmd);
            this.GroupBox_Custom_order.Controls.Add(this.cboCustomCmd);
            this.GroupBox_Custom_order.Location = new System.Drawing.Point(27, 342);
            this.GroupBox_Custom_order.Name = "GroupBox_Custom_order";
            this.GroupBox_Custom_order.Size = new System.Drawing.Size(551, 93);
            this.GroupBox_Custom_order.TabIndex = 30;
            this.GroupBox_Custom_order.TabStop = false;
            this.GroupBox_Custom_order.Text = "自定义指令";
            // 
            // cbx_Auto_get_Custom_order_when_connected
            // 
            this.cbx_Auto_get_Custom_order_when_connected.AutoSize = true;
            this.cbx_Auto_get_Custom_order_when_connected.Checked = true;
            this.cbx_Auto_get_Custom_order_when_connected.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbx_Auto_get_Custom_order_when_connected.Location = new System.Drawing.Point(17, 31);
            this.cbx_Auto_get_Custom_order_when_connected.Name = "cbx_Auto_get_Custom_order_when_connected";
            this.cbx_Auto_get_Custom_order_when_connected.Size = new System.Drawing.Size(156, 16);
            this.cbx_Auto_get_Custom_order_when_connected.TabIndex = 33;
            this.cbx_Auto_get_Custom_order_when_connected.Text = "连接自动获取自定义指令";
            this.cbx_Auto_get_Custom_order_when_connected.UseVisualStyleBackColor = true;
            // 
            // btnGetCustomCmd
            // 
            this.btnGetCustomCmd.Location = new System.Drawing.Point(250, 55);
            this.btnGetCustomCmd.Name = "btnGetCustomCmd";
            this.btnGetCustomCmd.Size = new System.Drawing.Size(75, 23);
            this.btnGetCustomCmd.TabIndex = 2;
            this.btnGetCustomCmd.Text = "获取";
            this.btnGetCustomCmd.UseVisualStyleBackColor = true;
            this.btnGetCustomCmd.Click += new System.EventHandler(this.btnGetCustomCmd_Click);
            // 
            // btnExecuteCustomCmd
            // 
            this.btnExecuteCustomCmd.Location = new System.Drawing.Point(346, 55);
            this.btnExecuteCustomCmd.Name = "btnExecuteCustomCmd";
            this.btnExecuteCustomCmd.Size = new System.Drawing.Size(75, 23);
            this.btnExecuteCustomCmd.TabIndex = 1;
            this.btnExecuteCustomCmd.Text = "执行";
            this.btnExecuteCustomCmd.UseVisualStyleBackColor = true;
            this.btnExecuteCustomCmd.Click += new System.EventHandler(this.btnExecuteCustomCmd_Click);
            // 
            // cboCustomCmd
            // 
            this.cboCustomCmd.FormattingEnabled = true;
            this.cboCustomCmd.Location = new System.Drawing.Point(16, 58);
            this.cboCustomCmd.Name = "cboCustomCmd";
            this.cboCustomCmd.Size = new System.Drawing.Size(153, 20);
            this.cboCustomCmd.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.label_Format);
            this.groupBox2.Controls.Add(this.btnWright_MAC);
            this.groupBox2.Controls.Add(this.btnRead_MAC);
            this.groupBox2.Controls.Add(this.btnWright_Version);
            this.groupBox2.Controls.Add(this.btnRead_Version);
            this.groupBox2.Controls.Add(this.label_Software_version);
            this.groupBox2.Controls.Add(this.txtHardware);
            this.groupBox2.Controls.Add(this.textBox2);
            this.groupBox2.Controls.Add(this.label_Hardware_version);
            this.groupBox2.Controls.Add(this.txtMac);
            this.groupBox2.Controls.Add(this.label_MAC);
            this.groupBox2.Location = new System.Drawing.Point(27, 17);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(551, 286);
            this.groupBox2.TabIndex = 31;
            this.groupBox2.TabStop = false;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.ForeColor = System.Drawing.Color.Red;
            this.label8.Location = new System.Drawing.Point(54, 210);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(77, 12);
            this.label8.TabIndex = 41;
            this.label8.Text = "807A7F008AE4";
            // 
            // label_Format
            // 
            this.label_Format.AutoSize = true;
            this.label_Format.ForeColor = System.Drawing.Color.Red;
            this.label_Format.Location = new System.Drawing.Point(18, 191);
            this.label_Format.Name = "label_Format";
            this.label_Format.Size = new System.Drawing.Size(143, 12);
            this.label_Format.TabIndex = 40;
            this.label_Format.Text = "格式：80:7A:7F:00:8A:E4";
            // 
            // btnWright_MAC
            // 
            this.btnWright_MAC.Location = new System.Drawing.Point(354, 159);
            this.btnWright_MAC.Name = "btnWright_MAC";
            this.btnWright_MAC.Size = new System.Drawing.Size(75, 23);
            this.btnWright_MAC.TabIndex = 39;
            this.btnWright_MAC.Text = "写入";
            this.btnWright_MAC.UseVisualStyleBackColor = true;
            this.btnWright_MAC.Click += new System.EventHandler(this.btnWright_MAC_Click);
            // 
            // btnRead_MAC
            // 
            this.btnRead_MAC.Location = new System.Drawing.Point(258, 160);
            this.btnRead_MAC.Name = "btnRead_MAC";
            this.btnRead_MAC.Size = new System.Drawing.Size(75, 23);
            this.btnRead_MAC.TabIndex = 38;
            this.btnRead_MAC.Text = "读取";
            this.btnRead_MAC.UseVisualStyleBackColor = true;
            this.btnRead_MAC.Click += new System.EventHandler(this.btnRead_MAC_Click);
            // 
            // btnWright_Version
            // 
            this.btnWright_Version.Location = new System.Drawing.Point(354, 47);
            this.btnWright_Version.Name = "btnWright_Version";
            this.btnWright_Version.Size = new System.Drawing.Size(75, 23);
            this.btnWright_Version.TabIndex = 37;
            this.btnWright_Version.Text = "写入";
            this.btnWright_Version.UseVisualStyleBackColor = true;
            this.btnWright_Version.Click += new System.EventHandler(this.btnWright_Version_Click);
            // 
            // btnRead_Version
            // 
            this.btnRead_Version.Location = new System.Drawing.Point(258, 48);
            this.btnRead_Version.Name = "btnRead_Version";
            this.btnRead_Version.Size = new System.Drawing.Size(75, 23);
            this.btnRead_Version.TabIndex = 36;
            this.btnRead_Version.Text = "读取";
            this.btnRead_Version.UseVisualStyleBackColor = true;
            this.btnRead_Version.Click += new System.EventHandler(this.btnRead_Version_Click);
            // 
            // label_Software_version
            // 
            this.label_Software_version.AutoSize = true;
            this.label_Software_version.Location = new System.Drawing.Point(12, 24);
            this.label_Software_version.Name = "label_Software_version";
            this.label_Software_version.Size = new System.Drawing.Size(65, 12);
            this.label_Software_version.TabIndex = 35;
            this.label_Software_version.Text = "软件版本：";
            // 
            // txtHardware
            // 
            this.txtHardware.Location = new System.Drawing.Point(24, 104);
            this.txtHardware.Name = "txtHardware";
            this.txtHardware.Size = new System.Drawing.Size(219, 21);
            this.txtHardware.TabIndex = 34;
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(24, 48);
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            this.textBox2.Size = new System.Drawing.Size(219, 21);
            this.textBox2.TabIndex = 33;
            // 
            // label_Hardware_version
            // 
            this.label_Hardware_version.AutoSize = true;
            this.label_Hardware_version.Location = new System.Drawing.Point(15, 79);
            this.label_Hardware_version.Name = "label_Hardware_version";
            this.label_Hardware_version.Size = new System.Drawing.Size(65, 12);
            this.label_Hardware_version.TabIndex = 32;
            this.label_Hardware_version.Text = "硬件版本：";
            // 
            // txtMac
            // 
            this.txtMac.Location = new System.Drawing.Point(24, 162);
            this.txtMac.Name = "txtMac";
            this.txtMac.Size = new System.Drawing.Size(219, 21);
            this.txtMac.TabIndex = 31;
            // 
            // label_MAC
            // 
            this.label_MAC.AutoSize = true;
            this.label_MAC.Location = new System.Drawing.Point(18, 142);
            this.label_MAC.Name = "label_MAC";
            this.label_MAC.Size = new System.Drawing.Size(35, 12);
            this.label_MAC.TabIndex = 30;
            this.label_MAC.Text = "MAC：";
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.帮助ToolStripMenuItem,
            this.关于ToolStripMenuItem1});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(628, 25);
            this.menuStrip1.TabIndex = 32;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // 帮助ToolStripMenuItem
            // 
            this.帮助ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.更新说明ToolStripMenuItem,
            this.使用说明ToolStripMenuItem});
            this.帮助ToolStripMenuItem.Name = "帮助ToolStripMenuItem";
            this.帮助ToolStripMenuItem.Size = new System.Drawing.Size(44, 21);
            this.帮助ToolStripMenuItem.Text = "帮助";
            // 
            // 更新说明ToolStripMenuItem
            // 
            this.更新说明ToolStripMenuItem.Name = "更新说明ToolStripMenuItem";
            this.更新说明ToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.更新说明ToolStripMenuItem.Text = "更新说明";
            this.更新说明ToolStripMenuItem.Visible = false;
            this.更新说明ToolStripMenuItem.Click += new System.EventHandler(this.更新说明ToolStripMenuItem_Click);
            // 
            // 使用说明ToolStripMenuItem
            // 
            this.使用说明ToolStripMenuItem.Name = "使用说明ToolStripMenuItem";
            this.使用说明ToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.使用说明ToolStripMenuItem.Text = "使用说明";
            this.使用说明ToolStripMenuItem.Click += new System.EventHandler(this.关于ToolStripMenuItem_Click);
            // 
            // 关于ToolStripMenuItem1
            // 
            this.关于ToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.关于软件ToolStripMenuItem});
            this.关于ToolStripMenuItem1.Name = "关于ToolStripMenuItem1";
            this.关于ToolStripMenuItem1.Size = new System.Drawing.Size(44, 21);
            this.关于ToolStripMenuItem1.Text = "关于";
            // 
            // 关于软件ToolStripMenuItem
            // 
            this.关于软件ToolStripMenuItem.Name = "关于软件ToolStripMenuItem";
            this.关于软件ToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.关于软件ToolStripMenuItem.Text = "关于软件";
            this.关于软件ToolStripMenuItem.Visible = false;
            this.关于软件ToolStripMenuItem.Click += new System.EventHandler(this.关于软件ToolStripMenuItem_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1_Single_mode);
            this.tabControl1.Location = new System.Drawing.Point(24, 180);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(592, 519);
            this.tabControl1.TabIndex = 34;
            // 
            // tabPage1_Single_mode
            // 
            this.tabPage1_Single_mode.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabPage1_Single_mode.Controls.Add(this.panel2);
            this.tabPage1_Single_mode.Controls.Add(this.groupBox2);
            this.tabPage1_Single_mode.Controls.Add(this.GroupBox_Custom_order);
            this.tabPage1_Single_mode.Location = new System.Drawing.Point(4, 22);
            this.tabPage1_Single_mode.Name = "tabPage1_Single_mode";
            this.tabPage1_Single_mode.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1_Single_mode.Size = new System.Drawing.Size(584, 493);
            this.tabPage1_Single_mode.TabIndex = 0;
            this.tabPage1_Single_mode.Text = "单机模式";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnLeaveFactory);
            this.panel2.Controls.Add(this.btnRecoverDefaultSetting);
            this.panel2.Controls.Add(this.btnReset);
            this.panel2.Location = new System.Drawing.Point(6, 454);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(572, 37);
            this.panel2.TabIndex = 32;
            // 
            // Frm_Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(628, 742);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.deviceDgv);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.cboCheckCode);
            this.Controls.Add(this.lbl_Check_Code);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.cboDestIP);
            this.Controls.Add(this.cboLocalIP);
            this.Controls.Add(this.lbl_Destination_IP);
            this.Controls.Add(this.lbl_Local_IP);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Frm_Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "配置工具v1.54 by jdoe 2016/09/30(国庆纪念版)";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.GroupBox_Custom_order.ResumeLayout(false);
            this.GroupBox_Custom_order.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1_Single_mode.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbl_Local_IP;
        private System.Windows.Forms.Label lbl_Destination_IP;
        private System.Windows.Forms.ComboBox cboLocalIP;
        private System.Windows.Forms.ComboBox cboDestIP;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.Label lbl_Check_Code;
        private System.Windows.Forms.ComboBox cboCheckCode;
        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.Button btnRecoverDefaultSetting;
        private System.Windows.Forms.Button btnLeaveFactory;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ListView deviceDgv;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.GroupBox GroupBox_Custom_order;
        private System.Windows.Forms.Button btnExecuteCustomCmd;
        private System.Windows.Forms.ComboBox cboCustomCmd;
        private System.Windows.Forms.Button btnGetCustomCmd;
        private System.Windows.Forms.CheckBox cbx_Auto_get_Custom_order_when_connected;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label_Format;
        private System.Windows.Forms.Button btnWright_MAC;
        private System.Windows.Forms.Button btnRead_MAC;
        private System.Windows.Forms.Button btnWright_Version;
        private System.Windows.Forms.Button btnRead_Version;
        private System.Windows.Forms.Label label_Software_version;
        private System.Windows.Forms.TextBox txtHardware;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label_Hardware_version;
        private System.Windows.Forms.TextBox txtMac;
        private System.Windows.Forms.Label label_MAC;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 帮助ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 更新说明ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 使用说明ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 关于ToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem 关于软件ToolStripMenuItem;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1_Single_mode;
        private System.Windows.Forms.Panel panel2;
    }
}
