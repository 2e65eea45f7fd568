/*
 * Plain data holders: a six-byte device address with a search version, and a file task paired with
 * its finish and progress callbacks.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;

namespace VS802_Update
{
    public class DEVICE_ADDR
    {
        public int search_version;
        public byte[] addr = new byte[6];
    }

    public class FILE_TASK_INFO
    {
        public FileTask task;
        public FileTask.FileTask_Finish_CallBack finish_callback;
        public FileTask.FileTask_Progress_CallBack progress_callback;
    }

}
