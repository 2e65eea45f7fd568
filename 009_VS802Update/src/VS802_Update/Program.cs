using System;
using System.Collections.Generic;
using System.Windows;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace VS802_Update
{
    static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            ManagerCenter.Config.RootPath = AppDomain.CurrentDomain.BaseDirectory + @"\";
            ManagerCenter.IO.LogWrite.enableflag = false;
            // Any argument at all switches to command-line update mode. args[0] through args[4]
            // are then read unconditionally, so at least five arguments are required.
            if (args.Length > 0)
            {
                ManagerCenter.IO.LogWrite.Add_log_upgrade(string.Format("AppDomain.CurrentDomain.BaseDirectory={0}", AppDomain.CurrentDomain.BaseDirectory));
                int i = 0;
                foreach (string arg in args)
                {
                    ManagerCenter.IO.LogWrite.Add_log_upgrade(string.Format("args[{0}]={1}", i++, arg));
                }
                ManagerCenter.Config.PCUpdateFlag = true;
                // Each argument has the text &nbsp turned into a space, so a value with spaces can
                // travel as one token; for example C:\Program&nbspFiles becomes C:\Program Files.
                // The order is fixed: path, version file, upgrade type, local IP, language type.
                // int.Parse throws on a non-numeric type.
                ManagerCenter.Config.UpadateFilePath = args[0].Replace("&nbsp", " ");
                ManagerCenter.Config.UpadateVersion_file = args[1].Replace("&nbsp", " ");
                ManagerCenter.Config.UpadateUpgrade_type = int.Parse(args[2].Replace("&nbsp", " "));
                ManagerCenter.Config.localIp = args[3].Replace("&nbsp", " ");
                ManagerCenter.Config.UpadateLanguage_type = int.Parse(args[4].Replace("&nbsp", " "));
                ManagerCenter.IO.LogWrite.Add_log_upgrade(string.Format("ManagerCenter.Config.UpadateFilePath={0}", ManagerCenter.Config.UpadateFilePath));
                ManagerCenter.IO.LogWrite.Add_log_upgrade(string.Format("ManagerCenter.Config.UpadateVersion_file={0}", ManagerCenter.Config.UpadateVersion_file));
                ManagerCenter.IO.LogWrite.Add_log_upgrade(string.Format("ManagerCenter.Config.UpadateUpgrade_type={0}", ManagerCenter.Config.UpadateUpgrade_type));
                // Only deserialization errors are caught and logged here. Opening the file happens
                // outside the try, so a missing updatelist.bin throws out of Main.
                using (System.IO.FileStream fs = new System.IO.FileStream(AppDomain.CurrentDomain.BaseDirectory + @"data\" + "updatelist.bin"
                    , System.IO.FileMode.Open))
                {
                    try
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        // The file must hold a serialized List<Equipment>. Any other content fails
                        // here and leaves Config.Updatelist unset.
                        List<VS802_Update.Cls.Equipment> list = (List<VS802_Update.Cls.Equipment>)bin.Deserialize(fs);
                        ManagerCenter.Config.Updatelist = list;
                        ManagerCenter.IO.LogWrite.Add_log_upgrade("list.Count=" + list.Count.ToString());
                    }
                    catch (Exception ex)
                    {
                        ManagerCenter.IO.LogWrite.Add_log_upgrade(ex.ToString());
                    }
                    fs.Close();
                }

                string name = Dns.GetHostName();
                IPAddress[] ipadrlist = Dns.GetHostAddresses(name);
                bool ipMatched = false;
                foreach (IPAddress ipa in ipadrlist)
                {
                    if (string.Compare(ipa.ToString(), ManagerCenter.Config.localIp, true) == 0)
                    {
                        ipMatched = true;
                        break;
                    }
                }
                if (!ipMatched)
                {
                    // When no address matches, the error is reported and the process exits with
                    // code 0 before any window opens.
                    VS802_Update.Cls.Common.PrintUpdateErrorByIP();
                    Environment.Exit(0);
                    Process.GetCurrentProcess().Kill();
                }
            }

            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }

    class ResourceCulture
    {
        public static System.Globalization.CultureInfo cultureInfo;
        /// <summary>
        /// 设置当前culture
        /// </summary>
        /// <param name="name">culture名</param>
        public static void SetCurrentCulture(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = "zh-CN";   //默认取中文
            }
            //根据Culture名创建CultureInfo对象 
            cultureInfo = new CultureInfo(name);
        }
        /// <summary>
        /// Builds a ResourceManager for VS802_Update.Resource on every call and looks up id in
        /// cultureInfo. While cultureInfo is still null, the current UI culture is used. The
        /// placeholder text is returned only when the lookup throws.
        /// </summary>
        public static string GetString(string id)
        {
            string str = "";
            try
            {
                ResourceManager rm = new ResourceManager("VS802_Update.Resource",
                                                 Assembly.GetExecutingAssembly());
                str = rm.GetString(id, cultureInfo);
            }
            catch
            {
                str = "No id:" + id + ", please add.";
            }
            return str;
        }
    }
}
