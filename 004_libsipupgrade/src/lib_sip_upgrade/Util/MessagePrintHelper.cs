/*
 * Static relay that lets any code raise log, result and progress messages without knowing who
 * listens.
 */
using System;

namespace lib_sip_upgrade.Util
{
    public class MessagePrintHelper
    {
        public delegate void LogEventHandler(string message);
        public static event LogEventHandler WriteLog;
        public static void Log(string message)
        {
            WriteLog?.Invoke(message);
        }

        /// <summary>
        /// Result and Progress carry the device IP along with the message; all three raisers do
        /// nothing when no handler is attached.
        /// </summary>
        public delegate void ResultEventHandler(string message, string ip);
        public static event ResultEventHandler ResultEvent;
        public static void Result(string message, string ip)
        {
            ResultEvent?.Invoke(message, ip);
        }

        public delegate void ProgressEventHandler(string message, string ip);
        public static event ProgressEventHandler ProgressEvent;
        public static void Progress(string message, string ip)
        {
            ProgressEvent?.Invoke(message, ip);
        }
    }
}
