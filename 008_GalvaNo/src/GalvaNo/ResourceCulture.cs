/*
 * Keeps one process-wide CultureInfo built from a culture name, using "zh-CN" when the name is
 * null or empty. GetString does not consult that culture; it passes the key straight to
 * Lang.ReadResxBystrKey.
 */
using System.Globalization;
using ManagerCenter;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using ManagerCenter.IO;
using ResxEdit;

namespace GalvaNo
{
    internal class ResourceCulture
    {
        public static System.Globalization.CultureInfo cultureInfo;
        public static void SetCurrentCulture(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = "zh-CN";
            }

            cultureInfo = new CultureInfo(name);
        }

        public static string GetString(string id)
        {
            return Lang.ReadResxBystrKey(id);
        }
    }
}
