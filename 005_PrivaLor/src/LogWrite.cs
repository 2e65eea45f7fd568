/*
 * Static logging front end that writes each message to a category-specific file under the relative
 * folder "log", such as common, upgrade, mqtt, tcp, face or unusual. Every method follows the same
 * pattern: it checks the shared enable flag, takes the shared lock, and passes the text and file
 * path to LogManager.Add. Because one lock serves all categories, writes to different files are
 * serialized against each other as well.
 */
using Reasee.Common.IO;
using System.Runtime.CompilerServices;

namespace PrivaLor
{
    public class LogWrite
    {
        /// <summary>
        /// A public switch: setting it to false silences every category at once. It is read outside
        /// the lock, so a change takes effect on the next call.
        /// </summary>
        public static bool enableflag = true;
        /// <summary>
        /// A single lock object is shared by all methods, so only one log write runs at a time
        /// across the whole process.
        /// </summary>
        private static readonly object lock_obj = new object();
        public static void Add_log_common(string log)
        {
            if (enableflag)
            {
                lock(lock_obj)
                {
                    LogManager.Add(log, "log\\log_common");
                }
            }
        }

        public static void Add_log_upgrade(string log)
        {
            if (enableflag)
            {
                lock(lock_obj)
                {
                    LogManager.Add(log, "log\\log_upgrade");
                }
            }
        }

        public static void Add_log_mqtt(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    LogManager.Add(log, "log\\log_mqtt");
                }
            }
        }

        public static void Add_log_MultiUdp(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    LogManager.Add(log, "log\\log_MultiUdp");
                }
            }
        }

        public static void Add_log_unusual(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    LogManager.Add(log, "log\\log_unusual");
                }
            }
        }

        public static void Add_log_tcp(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    LogManager.Add(log, "log\\log_tcp");
                }
            }
        }

        public static void Add_log_agbox(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    LogManager.Add(log, "log\\log_agbox");
                }
            }
        }

        public static void Add_log_Face(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {

                    LogManager.Add(log, "log\\log_face");
                }
            }
        }
        public static void Add_log_Face_Ex(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {

                    LogManager.Add(log, "log\\log_faceEx");
                }
            }
        }

        public static void Add_log_Shouhuan(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {

                    LogManager.Add(log, "log\\log_shouhuan");
                }
            }
        }
        public static void Add_log_Shouhuan_Ex(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {

                    LogManager.Add(log, "log\\log_shouhuanEx");
                }
            }
        }
    }
}
