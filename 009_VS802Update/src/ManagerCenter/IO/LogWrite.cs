/*
 * Sends log lines to the console and to one of three file logs through LogManager, but only while
 * enableflag is true. Each call prints at once on the caller's thread and queues the file write to
 * the thread pool. The caller therefore does not wait on the file write, and writes from separate
 * calls may land out of order.
 */
using System;
using System.Threading;
using AppLibrary;
using Reasee.Common.IO;
namespace ManagerCenter.IO
{
    public class LogWrite
    {
        private static readonly Object obj_lock = new Object();

        /// <summary>
        /// False by default, so every Add_log_* call does nothing until it is set to true.
        /// </summary>
        public static Boolean enableflag = false;

        public static void Add_log_common(String log)
        {
            if (enableflag)
            {
                // Milliseconds are padded to three digits, so 7 ms prints as ".007".
                Console.WriteLine(DateTime.Now.ToString() + "." + DateTime.Now.Millisecond.ToString("D3") + " > " + log);//在调试期间
                // The log text goes in as the state argument, and the second argument to
                // LogManager.Add names the target log.
                ThreadPool.QueueUserWorkItem(delegate(Object state) { LogManager.Add(state.ToString(), "log\\log_common"); }, log);
            }
        }
        /*-------------------------------------------------------------*/
        public static void Add_log_upgrade(String log)
        {
            if (enableflag)
            {
                Console.WriteLine(DateTime.Now.ToString() + "." + DateTime.Now.Millisecond.ToString("D3") + " > " + log);//在调试期间
                ThreadPool.QueueUserWorkItem(delegate(Object state) { LogManager.Add(state.ToString(), "log\\log_upgrade"); }, log);
            }
        }
        /*-------------------------------------------------------------*/
        public static void Add_log_unusual(String log)
        {
            if (enableflag)
            {
                Console.WriteLine(DateTime.Now.ToString() + "." + DateTime.Now.Millisecond.ToString("D3") + " > " + log);//在调试期间
                ThreadPool.QueueUserWorkItem(delegate(Object state) { LogManager.Add(state.ToString(), "log\\log_unusual"); }, log);
            }
        }
    }
}
