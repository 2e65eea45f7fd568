/*
 * Holds one process-wide string setting, starting as "unuse", through a static property; instances
 * carry no state of their own.
 */
using System.Windows;

namespace PrivaLor.Dravevio.Tool.Protocol
{
    public class ConfigUserList
    {
        static string comUserdInConfig = "unuse";
        public static string ComUserdInConfig
        {
            get { return comUserdInConfig; }
            set { comUserdInConfig = value; }
        }
        public ConfigUserList() { }
    }
}
