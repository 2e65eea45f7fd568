/*
 * Reads and writes single string settings in the "user" section of Config.cfg under
 * Config.RootPath, opening a fresh XmlConfig for each call and disposing it afterwards.
 */
using System;
using AppLibrary;
using Reasee.Common;
using Reasee.Common.IO;
using ResxEdit;
using System.Windows.Forms;
namespace ManagerCenter
{
    public class Common
    {
        private static String ConfigFileName = "Config.cfg";

        /// <summary>
        /// 保存配置
        /// </summary>
        public static void SaveXmlConfig(string ConfigName, string ConfigValue)
        {
            // The path is RootPath followed directly by the file name with no separator added, so
            // RootPath must end with one; while RootPath is empty, the file is resolved against
            // the current directory.
            using (XmlConfig xml = XmlConfig.Instance(Config.RootPath + ConfigFileName))
            {
                xml.Write("user", ConfigName, ConfigValue);
                xml.Dispose();
            }
        }

        //config文件节点的内容：采用默认的section，名字为“user”。
        public static string ReadXmlConfig(string ConfigName)
        {
            string ConfigValue = "";
            using (XmlConfig xml = XmlConfig.Instance(Config.RootPath + ConfigFileName))
            {
                object configvalue = xml.Read("user", ConfigName);

                // A missing setting comes back as an empty string rather than null.
                ConfigValue = configvalue == null ? "" : configvalue.ToString();
                xml.Dispose();
            }
            return ConfigValue;
        }
    }
}
