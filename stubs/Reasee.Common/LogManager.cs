// Stand-in for the maker's utility library (Reasee.Common.IO.LogManager), which no registry serves.
// Written from its callers (005 LogWrite, 009 ManagerCenter.IO.LogWrite): Add(text, relPath) appends a
// timestamped line to the dated log file <program folder>/<relPath>_<yyyyMMdd>.log.
using System;
using System.IO;

namespace Reasee.Common.IO
{
    public static class LogManager
    {
        private static readonly object sync = new object();

        public static void Add(string text, string relPath)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                relPath.Replace('\\', Path.DirectorySeparatorChar)) + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
            }
        }
    }
}
