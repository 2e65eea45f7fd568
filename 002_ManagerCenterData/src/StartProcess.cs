using System;
using System.Diagnostics;

namespace ManagerCenter.Data
{
    /// <summary>
    /// Runs an external program and relays each standard output line through OutputDataReceived.
    /// </summary>
    public class StartProcess
    {
        private string filename;//文件名
        private string[] args;//参数
        private Process myprocess;
        public bool _State;//启动应用程序状态

        /// 获取进程
        public Process Process
        {
            get { return this.myprocess; }
        }

        /// 获取启动应用状态
        public bool State
        {
            get { return this._State; }
        }

        /// 输出处理事件
        public event DataReceivedEventHandler OutputDataReceived;//输出

        /// 构造函数，初始化成员
        public StartProcess(string filename, string[] args)
        {
            try
            {
                string strargs = "";
                // Spaces inside each argument become "&nbsp" so that the single space can separate
                // arguments; the program being run must reverse this. A null args array throws
                // here, which sets _State to false.
                foreach (string arg in args)//把空格转为&nbsp作为分隔符
                {
                    strargs = strargs + arg.Replace(" ", "&nbsp") + " ";
                }
                strargs = strargs.Trim();
                myprocess = new Process();
                ProcessStartInfo start = new ProcessStartInfo(filename, strargs);//启动类
                myprocess.StartInfo = start;
                myprocess.StartInfo.UseShellExecute = false;
                myprocess.StartInfo.RedirectStandardOutput = true;
                this._State = true;
            }
            catch (Exception e)
            {
                // On failure myprocess may still be null, so calling Start would then throw. Check
                // State first.
                this._State = false;
                Console.WriteLine("启动应用程序时出错！原因：" + e.Message);
            }
        }

        /// 开始进程
        public void Start()
        {
            // BeginOutputReadLine needs the process started with stdout redirected, which the
            // constructor sets up.
            // The handler is attached before reading begins, so no line is lost.
            myprocess.OutputDataReceived += new DataReceivedEventHandler(this.myprocess_OutputDataReceived);
            myprocess.Start();
            myprocess.BeginOutputReadLine();
        }
        /// 输出处理事件
        private void myprocess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (this.OutputDataReceived != null)
            {
                this.OutputDataReceived(sender, e);
            }
        }
        /// 等待退出函数，退出后进行事件处理
        public void WaitForExit()
        {
            myprocess.WaitForExit();
        }
        /// 定义退出代码 
        public int ExitCode
        {
            //获取退出代码
            get { return myprocess.ExitCode; }
        }
    }
}
