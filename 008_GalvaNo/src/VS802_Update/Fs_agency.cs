/*
 * Keeps whole files in memory, keyed by name, so data requests are answered by copying from a byte
 * array. Entries are loaded from disk by path, or wrap a caller's buffer under a generated GUID
 * name. They are found by exact string comparison, sliced by get_file_data, and removed by name or
 * all at once. Every method takes the same static lock, and because the lock is re-entrant,
 * methods that call get_file_buff_note inside it do not block themselves.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Sockets;


namespace VS802_Update
{
    class Fs_agency  //定于一个单例类，用于处理文件流和管理文件路径
    {
        /// <summary>
        /// The private constructor leaves the static members as the only way to use the cache.
        /// </summary>
        private Fs_agency() { }

        public class File_Buff_Note
        {
            public string file_name;
            public byte[] buff;
            public UInt32 file_len;
        }
        /// <summary>
        /// Names do not repeat in this list, because each method that adds an entry first checks
        /// get_file_buff_note.
        /// </summary>
        static List<File_Buff_Note> file_buff_list = new List<File_Buff_Note>();
        static object file_buff_lock = new object();
        /// <summary>
        /// Loads each path that is not yet cached. The first failure returns false and leaves the
        /// files loaded before it in the cache.
        /// </summary>
        public static bool creat_file_buff_list(List<string> file_names_list)
        {

            lock (file_buff_lock)
            {
                for (int i = 0; i < file_names_list.Count; i++)
                {
                    if (get_file_buff_note(file_names_list[i]) != null)
                        continue;
                    File_Buff_Note tmp = new File_Buff_Note();
                    try
                    {
                        tmp.file_name = file_names_list[i];
                        FileInfo _file = new FileInfo(tmp.file_name);
                        // The length comes from FileInfo before the read and becomes the bound
                        // that get_file_data checks.
                        tmp.file_len = (uint)_file.Length;
                        tmp.buff = new byte[(int)tmp.file_len];
                        FileStream fs = new FileStream(tmp.file_name, FileMode.Open, FileAccess.Read);
                        fs.Read(tmp.buff, 0, (int)tmp.file_len);
                        fs.Close();
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("creat_file_buff_list erro, " + file_names_list[i]);
                        return false;
                    }
                    file_buff_list.Add(tmp);
                }
                Console.WriteLine("file buff list count:" + file_buff_list.Count);
                return true;
            }
        }

        /// <summary>
        /// Single-path form. A name that is already cached counts as success, and the file is not
        /// read again.
        /// </summary>
        public static bool creat_file_buff(string file_names)
        {
            lock (file_buff_lock)
            {
                if (get_file_buff_note(file_names) != null)
                    return true;
                File_Buff_Note tmp = new File_Buff_Note();
                try
                {
                    tmp.file_name = file_names;
                    FileInfo _file = new FileInfo(tmp.file_name);
                    tmp.file_len = (uint)_file.Length;
                    tmp.buff = new byte[(int)tmp.file_len];
                    FileStream fs = new FileStream(tmp.file_name, FileMode.Open, FileAccess.Read);
                    fs.Read(tmp.buff, 0, (int)tmp.file_len);
                    fs.Close();
                }
                catch (Exception)
                {
                    Console.WriteLine("creat_file_buff_list erro, " + file_names);
                    return false;
                }
                file_buff_list.Add(tmp);
                Console.WriteLine("file buff list count:" + file_buff_list.Count);
                return true;
            }
        }

        static public string Get_file_name()
        {
            return System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Wraps an in-memory buffer under a new GUID name ending in ".stream" and returns that
        /// name, which can serve as local_file_name. The array is stored by reference, and len
        /// becomes the bound get_file_data checks. Null or zero length adds nothing and returns "".
        /// </summary>
        static public string creat_file_buff(byte[] buff, uint len)
        {
            lock (file_buff_lock)
            {
                if (buff == null || len == 0)
                    return "";
                File_Buff_Note tmp = new File_Buff_Note();
                tmp.file_name = Get_file_name() + ".stream";
                // Draws new GUIDs until the name is not in use.
                while (get_file_buff_note(tmp.file_name) != null)
                    tmp.file_name = Get_file_name() + ".stream";
                Console.WriteLine("......................"+tmp.file_name);
                tmp.buff = buff;
                tmp.file_len = len;
                file_buff_list.Add(tmp);
                Console.WriteLine("file buff list count:" + file_buff_list.Count);
                return tmp.file_name;
            }
        }
       
        public static File_Buff_Note get_file_buff_note(string file_name)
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

        public static void remove_file_buff_list(List<string> file_names_list)
        {
            lock (file_buff_lock)
            {
                for (int i = 0; i < file_names_list.Count; i++)
                {
                    File_Buff_Note tmp = get_file_buff_note(file_names_list[i]);
                    if (tmp != null)
                    {
                        file_buff_list.Remove(tmp);
                    }
                }
                Console.WriteLine("file buff list count:" + file_buff_list.Count);
            }
        }

        public static void remove_file_buff(string file_name)
        {
            lock (file_buff_lock)
            {
                File_Buff_Note tmp = get_file_buff_note(file_name);
                if (tmp != null)
                {
                    file_buff_list.Remove(tmp);
                }
                Console.WriteLine("file buff list count:" + file_buff_list.Count);
            }
        }

        public static void file_buff_clear()
        {
            lock (file_buff_lock)
            {
                file_buff_list.Clear();
            }
        }

        /// <summary>
        /// Copies len bytes from offset into a new array, so callers cannot change the cache. For
        /// example, file_len 2500, offset 2048 and len 452 fits exactly, while len 453 or an
        /// unknown name returns null.
        /// </summary>
        public static byte[] get_file_data(string file_name, UInt32 offset, UInt32 len)
        {
            lock (file_buff_lock)
            {
                for (int i = 0; i < file_buff_list.Count; i++)
                {
                    if (file_buff_list[i].file_name.Equals(file_name))
                    {
                        if (offset + len > file_buff_list[i].file_len)
                        {
                            return null;
                        }
                        byte[] tmp = new byte[len];
                        Array.Copy(file_buff_list[i].buff, (long)offset, tmp, 0, (long)len);
                        return tmp;
                    }
                }
                return null;
            }
        }

    }
}
