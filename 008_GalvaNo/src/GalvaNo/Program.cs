using ZalraTec;
using GalvaNo.Data;
using GalvaNo.UpdateProtocol;
using ManagerCenter;
using ManagerCenter.IO;
using ResxEdit;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Windows.Forms;
using VS802_Update.Cls;

namespace GalvaNo
{
    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>

        [STAThread]
        public static void Main(string[] args)
        {
            Config.RootPath = AppDomain.CurrentDomain.BaseDirectory;
            LogWrite.enableflag = true;

            #region app配置文件操作
            // A missing or malformed "head" setting makes DealHeadMethod return null, so
            // Header.PublicHead keeps its existing value.
            string tmpstring = ConfigurationManager.AppSettings["head"];
            byte[] temphead = DealHeadMethod(tmpstring);
            if(temphead!=null)
                Header.PublicHead = temphead;
            ResxEdit.Lang.Init();
            string temp = ConfigurationManager.AppSettings["LanguageSelect"];
            // A missing or non-numeric LanguageSelect leaves Lang.languageflag untouched.
            if (!string.IsNullOrEmpty(temp))
            {
                int tempflag = 0;
                if (Int32.TryParse(temp, out tempflag))
                {
                    ResxEdit.Lang.languageflag = tempflag;
                }
            }
          
            #endregion

            #region 命令行程序操作
            // Any argument selects update mode, which then reads args[0] to args[4]. Fewer than
            // five arguments throw IndexOutOfRangeException. A non-numeric args[2] or args[4]
            // throws FormatException. Nothing here catches either exception.
            if (args.Length > 0)
            {
                #region 打出log
                {
                    LogWrite.Add_log_upgrade(String.Format("AppDomain.CurrentDomain.BaseDirectory={0}", AppDomain.CurrentDomain.BaseDirectory));

                    int i = 0;
                    foreach (string str in args)
                    {
                        LogWrite.Add_log_upgrade(String.Format("args[{0}]={1}", i++, str));
                    }
                }
                #endregion
                #region 将参数转换成升级格式


                Config.PCUpdateFlag = true;
                // Each "&nbsp" becomes a space, so a value with spaces can arrive as one token:
                // "C:\My&nbspFiles" turns into "C:\My Files". Because the pattern has no
                // semicolon, "&nbsp;" would leave a stray ";".
                Config.UpadateFilePath = args[0].Replace("&nbsp", " ");
                Config.UpadateVersion_file = args[1].Replace("&nbsp", " ");
                Config.UpadateUpgrade_type = Int32.Parse(args[2].Replace("&nbsp", " "));
                Config.localIp = args[3].Replace("&nbsp", " ");
                Config.UpadateLanguage_type = int.Parse(args[4].Replace("&nbsp", " "));




                LogWrite.Add_log_upgrade(String.Format("ManagerCenter.Config.UpadateFilePath={0}", Config.UpadateFilePath));
                LogWrite.Add_log_upgrade(String.Format("ManagerCenter.Config.UpadateVersion_file={0}", Config.UpadateVersion_file));
                LogWrite.Add_log_upgrade(String.Format("ManagerCenter.Config.UpadateUpgrade_type={0}", Config.UpadateUpgrade_type));

                //注册设备信息列表
                FileStream fs = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "data\\updatelist.bin", FileMode.Open);
                // The FileStream is opened before this try, so a missing file throws out of Main.
                // A deserialization failure is only logged, which leaves Config.Updatelist
                // unchanged, and the stream is closed in finally either way.
                try
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    List<Equipment> _list = (List<Equipment>)bf.Deserialize(fs);
                    Config.Updatelist = _list;
                    LogWrite.Add_log_upgrade("list.Count=" + _list.Count);
                }
                catch (Exception ex)
                {
                    LogWrite.Add_log_upgrade(ex.ToString());
                }
                finally
                {
                    fs.Close();
                }



                #endregion
                #region 检测IP地址是否无效
                string myHost = System.Net.Dns.GetHostName(); 
                IPAddress[] myEn = System.Net.Dns.GetHostAddresses(myHost);

                bool ipFound = false;
                foreach (IPAddress tmp in myEn)
                {
                    // The string form of each host address is compared case-insensitively with
                    // args[3]. If none matches, "UpdateError:1" is written to the console and the
                    // process ends with exit code 0 before any window opens.
                    if (string.Compare(tmp.ToString(), Config.localIp, true) == 0)
                    {
                        ipFound = true;
                        break;
                    }
                }
                if (!ipFound)
                {
                    Console.Write("UpdateError:1");
                    Environment.Exit(0);
                    Process.GetCurrentProcess().Kill();
                }
                #endregion
            }
            #endregion
            // Both normal and update launches reach MainForm. Only update launches have set
            // Config.PCUpdateFlag and the other update fields.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        /// <summary>
        /// 32320401,6,3,8,3,13,14,19,18,17
        /// </summary>
        public static byte[] DealHeadMethod(string head)
        {
            // Spaces are stripped first, then exactly ten comma-separated tokens are required. A
            // token containing 0x or 0X is parsed as hex, any other token as decimal, and each
            // must fit a byte. For example, "0x0A, 255" gives the first two bytes 10 and 255.
            // Empty input, any count other than ten, or a token like "256" returns null.
            try
            {
                if (string.IsNullOrEmpty(head))
                    return null;
                head = head.Replace(" ", "");
                string[] words = head.Split(',');
                if (words.Length != 10)
                {
                    return null;
                }
                byte[] ret = new byte[10];
                int i = 0;
                foreach (string word in words)
                {
                    if (word.Contains("0x")||word.Contains("0X"))
                    {
                        ret[i++] = Byte.Parse(word.Replace("0x", "").Replace("0X", ""), System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        ret[i++] = Byte.Parse(word); ;
                    }
                }
                return ret;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
