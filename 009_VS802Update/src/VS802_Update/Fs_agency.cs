/*
 * Caches whole files in memory so that byte ranges can be fetched without rereading the disk.
 * CreateInstance hands out one shared instance, and creat_file_buff_list loads each named file
 * once. get_file_data copies a slice out of a cached file, and remove_file_buff drops an entry.
 * One static lock guards the list. Methods that call get_file_buff_note take that lock again,
 * which C# monitors allow on the same thread.
 */
using ManagerCenter.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace VS802_Update
{
    /// <summary>
    /// One cached file: the name exactly as passed in, which is the lookup key, its bytes and its
    /// length.
    /// </summary>
    public class File_Buff_Note
    { 
        public string file_name;
        public byte[] buff;
        public uint file_len;
    }

    internal class Fs_agency : IDisposable
    {
        #region 成员属性


        /// <summary>
        /// Holds the instance returned by CreateInstance; the public setter can also replace it.
        /// </summary>
        public static Fs_agency Fs_agencySingle { get; set; }

        public override string ToString()
        {
            string text = string.Empty;
            text += string.Format("file_buff_list.Count={0} ", file_buff_list.Count);
            return text;
        }

        public int File_buff_list_Count { get { return file_buff_list.Count; } }

        #endregion

        #region 私有变量
        private static object file_buff_lock = new object();
        List<File_Buff_Note> file_buff_list = new List<File_Buff_Note>();
        #endregion

        #region 创造文件代理系统
        private Fs_agency() { }

        public static Fs_agency CreateInstance()
        {
            if (Fs_agencySingle == null)
            {
                Fs_agencySingle = new Fs_agency();
            }
            return Fs_agencySingle;
        }
        #endregion
        #region 读取文件
        /// <summary>
        /// 把传入的文件名列表加入缓存,同一个文件名不会备份多次
        /// </summary>
        public bool creat_file_buff_list(List<string> file_names_list)
        {
            // On the first file that fails to load it logs the name and returns false; files
            // loaded before it stay cached.
            lock (file_buff_lock)
            {
                for (int i = 0; i < file_names_list.Count; i++)
                {
                    if (get_file_buff_note(file_names_list[i]) != null)
                    { continue; }
                    File_Buff_Note buff = new File_Buff_Note();
                    try
                    {
                        buff.file_name = file_names_list[i];
 
                        FileInfo fileinfo = new FileInfo(buff.file_name);
                        // The buffer is sized from the file's length on disk at this moment.
                        buff.file_len = (uint)fileinfo.Length;

                        buff.buff = new byte[buff.file_len];
                        using (FileStream fs = new FileStream(buff.file_name, FileMode.Open, FileAccess.Read))
                        {
                            fs.Read(buff.buff, 0, (int)buff.file_len);
                            fs.Close();
                        }

                    }
                    catch (Exception)
                    {
                        string logText = string.Format("creat_file_buff_list erro, {0}", file_names_list[i]);
                        Console.WriteLine(logText);
                        LogWrite.Add_log_unusual(logText);
                        return false;
                    }
                    file_buff_list.Add(buff);

                }
                Console.WriteLine("file buff list count:" + file_buff_list.Count.ToString());
                return true;
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name; returns null when the name is absent.
        /// </summary>
        private File_Buff_Note get_file_buff_note(string file_name)
        {
            lock (file_buff_lock)
            {
                for (int i = 0; i < file_buff_list.Count; i++)
                {
                    if (file_buff_list[i].file_name == file_name)
                    {
                        return file_buff_list[i];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Drops the byte array reference as well as the entry; an unknown name is ignored.
        /// </summary>
        public void remove_file_buff(string file_name)
        {
            lock (file_buff_lock)
            {
                File_Buff_Note buff = get_file_buff_note(file_name);
                if (buff != null)
                {
                    buff.buff = null;
                    file_buff_list.Remove(buff);
                }
                Console.WriteLine("file buff list count:" + file_buff_list.Count.ToString());
            }
        }
        /// <summary>
        /// @brief  快速获取文件内的数据
        /// </summary>
        public void get_file_data(string file_name, uint offset, uint len, out byte[] buff)
        {
            lock (file_buff_lock)
            {
                for (int i = 0; i < file_buff_list.Count; i++)
                {
                    //本地已备份
                    if (file_buff_list[i].file_name.Equals(file_name))
                    {
                        // For a 100-byte file, offset 90 with len 10 is allowed, while offset 91
                        // with len 10 returns null.
                        if ((offset + len) > file_buff_list[i].file_len)//超出文件定义的范围
                        {
                            buff = null;
                            return;
                        }
			            byte[] buff_r = new byte[len];
                        Array.Copy(file_buff_list[i].buff, offset, buff_r, 0, len);
                        buff = buff_r;
                        return;
                    }
                }
                // An unknown name also yields null, so callers must check buff before using it.
                buff = null;
            }
        }
        #endregion
        #region dispose
        /// <summary>
        /// Releases nothing; cached buffers are freed only through remove_file_buff.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion

    }
}
