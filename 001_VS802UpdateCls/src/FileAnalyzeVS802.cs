/*
 * Unpacks a device update image into files under the application's temp folder. Analyze_all_files
 * empties temp\loader and temp\files. For upgrade_type 1 it copies the image whole and sets
 * full_update_flag. For upgrade_type 0 it cuts fixed-offset regions into .bin files and passes the
 * partition table and the data after the first 4 MiB to Fat_analyze.dll. File_analyze initialises
 * that library and mounts the listed volumes, and Creat_folder and Creat_file recursively mirror
 * each volume's folders and files under temp\files. The native calls take no handles, so the
 * library keeps the open directory and file itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
//导入系统环境常用操作命名空间
using System.Runtime.InteropServices;
using System.IO;

namespace VS802_Update.Cls
{
    /// <summary>
    /// 升级文件分析类
    /// </summary>
    public class FileAnalyzeVS802
    {
        //管理是否全镜像升级的参数--全镜像升级： true, 否则为 false
        public bool full_update_flag = false;
        //使用第三方DLL
        #region Fatfs_File_analyze
        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]//数据应该是以cdecl方式压栈
        public extern static FRESULT Fatfs_Lib_Init(byte[] fatfs_sectors, uint len, byte[] partition_sector);

        /// <summary>
        /// No CharSet is given, so strings are marshalled with the default ANSI conversion. Paths
        /// are a volume name or a path built from one with '/' separators.
        /// </summary>
        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]//数据应该是以cdecl方式压栈
        public extern static FRESULT f_mount(string path);

        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]//数据应该是以cdecl方式压栈
        public extern static FRESULT f_opendir(string path);

        /// <summary>
        /// No handle comes back, so f_read and f_close act on the file most recently opened here.
        /// </summary>
        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]//数据应该是以cdecl方式压栈
        public extern static FRESULT f_open(string path);

        /// <summary>
        /// Fills buff with up to btr bytes and reports the number actually read in br; Creat_file
        /// requires br to equal the requested size.
        /// </summary>
        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]//数据应该是以cdecl方式压栈
        public extern static FRESULT f_read(byte[] buff, uint btr, ref uint br);

        /// <summary>
        /// Returns the next entry of the directory opened by f_opendir: the name bytes go into
        /// names with their count in name_len, a type byte into atr, and the size into file_len.
        /// Creat_folder treats type "1" as a folder and stops at the first non-OK result.
        /// </summary>
        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]//数据应该是以cdecl方式压栈
        public extern static FRESULT f_readdir_extern(byte[] names, byte[] atr, ref uint name_len, ref uint file_len);

        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]//数据应该是以cdecl方式压栈
        public extern static FRESULT f_closedir();

        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]//数据应该是以cdecl方式压栈
        public extern static FRESULT f_close();
        #endregion

        #region 分析升级文件
        /// <summary>
        /// 分析升级文件
        /// </summary>
        /// <param name="path">升级文件路径</param>
        /// <param name="bootloaderflag">是否升级 bootloader</param>
        /// <param name="recoveryflag">是否升级 recovery</param>
        /// <param name="upgrade_type">升级方式：0 增量升级，1 全镜像升级</param>
        /// <param name="error">错误消息</param>
        /// <returns></returns>
        public bool Analyze_all_files(string path, bool bootloaderflag, bool recoveryflag, int upgrade_type, out string error)
        {
            //操作temp文件夹 删除文件夹下所有文件
            DeleteFolder(baseDirectory + "temp\\loader");
            // Both folders must already exist, because Directory.GetFileSystemEntries throws on a
            // missing path. Emptying them first keeps output from an earlier run out of this one
            // and lets the File.Copy below succeed.
            DeleteFolder(baseDirectory + "temp\\files");

            //增量升级
            if (upgrade_type == 0)
            {
                //标志位置为 false
                full_update_flag = false;
                // FileMode.Open requires the image to exist. Nothing in this method catches
                // exceptions from opening or reading, so they reach the caller.
                using (FileStream origFileStream = new FileStream(path, FileMode.Open))
                {
                    //读取烧录信息文件到 byte数组
                    #region
                    if (bootloaderflag == true)
                    {
                        //解析 bootloader
                        byte[] bootloader = new byte[65536];
                        // The bootloader is the first 65536 bytes; a shorter image fails with
                        // strError1 before anything is written.
                        origFileStream.Seek(0, SeekOrigin.Begin);
                        int max_bl_len = origFileStream.Read(bootloader, 0, 65536);
                        if (max_bl_len < 65536)
                        {
                            origFileStream.Close();
                            error = strError1;
                            error = strError1;
                            return false;
                        }
                        //把 byte[] bootloader 写入文件 bootloader.bin
                        string strBootLoaderPath = baseDirectory + "temp\\loader\\bootloader.bin";
                        // FileMode.Create overwrites any existing file, and each extracted region
                        // below is written the same way.
                        FileStream BootLoaderFileStream = new FileStream(strBootLoaderPath, FileMode.Create);
                        BinaryWriter Bootloadermyfile = new BinaryWriter(BootLoaderFileStream);
                        Bootloadermyfile.Write(bootloader);
                        Bootloadermyfile.Close();
                        BootLoaderFileStream.Close();
                    }

                    if (recoveryflag == true)
                    {
                        //解析 recovery
                        origFileStream.Seek(65792, SeekOrigin.Begin);
                        // The file count is a 4-byte unsigned value at offset 65792, decoded by
                        // BitConverter in the machine's byte order.
                        byte[] bin_len = new byte[4];
                        int four_len = origFileStream.Read(bin_len, 0, 4);
                        if (four_len < 4)
                        {
                            origFileStream.Close();
                            error = strError1;
                            return false;
                        }
                        //分区表中的文件个数
                        UInt32 file_cont = BitConverter.ToUInt32(bin_len, 0);
                        Console.WriteLine("文件个数 ：  " + file_cont.ToString());
                        UInt32 recovery_size = 0;
                        //把分区表中的数据
                        origFileStream.Seek(65792 + 4, SeekOrigin.Begin);
                        // The entries follow the count at offset 65796, 32 bytes each, so a
                        // file_cont of 3 reads 96 bytes.
                        byte[] recover_link = new byte[32 * (int)file_cont];
                        if (origFileStream.Read(recover_link, 0, 32 * (int)file_cont) < 32 * file_cont)
                        {
                            origFileStream.Close();
                            error = strError1;
                            return false;
                        }
                        //找到得搭 recovery
                        for (int count = 0; count < file_cont; count++)
                        {
                            byte[] recover = new byte[16];
                            // In entry number count, bytes 0–3 hold a size and bytes 16–31 hold a
                            // NUL-padded name. For example, entry 2 has its size at 64 and its
                            // name at 80. The first entry named RECOVERY wins.
                            Array.Copy(recover_link, (16 + 32 * count), recover, 0, 16);
                            string recover_name = System.Text.Encoding.Default.GetString(recover);
                            if (recover_name.Trim(new char[] { '\0' }) == "RECOVERY")
                            {
                                byte[] recover_buf = new byte[4];
                                Array.Copy(recover_link, 32 * count, recover_buf, 0, 4);
                                recovery_size = BitConverter.ToUInt32(recover_buf, 0);
                                break;
                            }
                        }
                        // A missing RECOVERY entry and a size of 0 both end here with strError1.
                        if (recovery_size == 0)
                        {
                            origFileStream.Close();
                            error = strError1;
                            return false;
                        }
                        //进行 recovery 解析
                        byte[] recovery = new byte[recovery_size];
                        // The recovery bytes are always read from 65536 + 12288 = 77824, whichever
                        // entry matched; only the size comes from the table.
                        origFileStream.Seek(65536 + 12288, SeekOrigin.Begin);
                        int recover_len = origFileStream.Read(recovery, 0, (int)recovery_size);
                        if (recover_len < recovery_size)
                        {
                            origFileStream.Close();
                            error = strError1;
                            return false;
                        }
                        //把 recovery 写出到 recovery.bin文件
                        string strRecoveryPath = baseDirectory + "temp\\loader\\recovery.bin";
                        FileStream recoveryFileStream = new FileStream(strRecoveryPath, FileMode.Create);
                        BinaryWriter recoverymyfile = new BinaryWriter(recoveryFileStream);
                        recoverymyfile.Write(recovery);
                        recoverymyfile.Close();
                        recoveryFileStream.Close();
                    }
                    #endregion

                    //解析分区表
                    byte[] partition = new byte[1024 * 4];
                    // The partition table is the 4096 bytes at 4096 * 17 = 69632. This buffer is
                    // also passed to File_analyze below.
                    origFileStream.Seek(1024 * 4 * 17, SeekOrigin.Begin);
                    int len = origFileStream.Read(partition, 0, 1024 * 4);
                    if (len < 1024 * 4)
                    {
                        origFileStream.Close();
                        error = strError1;
                        return false;
                    }
                    //把 分区表 写到文件 partition_table.bin 中
                    string strPartitionPath = baseDirectory + "temp\\loader\\partition_table.bin";
                    FileStream PartitionFileStream = new FileStream(strPartitionPath, FileMode.Create);
                    BinaryWriter Partitionmyfile = new BinaryWriter(PartitionFileStream);
                    Partitionmyfile.Write(partition);
                    Partitionmyfile.Close();
                    PartitionFileStream.Close();

                    //解析 APP info
                    byte[] app_info = new byte[4096];
                    // App info is the 4096-byte block at (1 + 254) * 4096 = 1044480.
                    origFileStream.Seek(((1 + 254) * 4096), SeekOrigin.Begin);
                    int ai_len = origFileStream.Read(app_info, 0, 4096);
                    if (ai_len < 4096)
                    {
                        origFileStream.Close();
                        error = strError1;
                        return false;
                    }
                    //把文 APPINFO 写入文件 app_info.bin
                    string strAPPInfoPath = baseDirectory + "temp\\files\\app_info.bin";
                    FileStream APPInfoFileStream = new FileStream(strAPPInfoPath, FileMode.Create);
                    BinaryWriter APPInfomyfile = new BinaryWriter(APPInfoFileStream);
                    APPInfomyfile.Write(app_info);
                    APPInfomyfile.Close();
                    APPInfoFileStream.Close();

                    //解析 APP
                    //读取文件的长度
                    origFileStream.Seek(1 * 4096 + 254 * 4096, SeekOrigin.Begin);
                    byte[] bin = new byte[4];
                    int one_len = origFileStream.Read(bin, 0, 4);
                    if (one_len < 4)
                    {
                        origFileStream.Close();
                        error = strError1;
                        return false;
                    }
                    UInt32 file_len = BitConverter.ToUInt32(bin, 0);
                    //把APP文件读取到 byte数组
                    byte[] app = new byte[file_len];
                    // The app data starts at 256 * 4096 = 1048576, and its length is the value
                    // read just above.
                    origFileStream.Seek(1 * 4096 + 255 * 4096, SeekOrigin.Begin);
                    int app_len = origFileStream.Read(app, 0, (int)file_len);
                    if (app_len < file_len)
                    {
                        origFileStream.Close();
                        error = strError1;
                        return false;
                    }
                    //把 APP文件写出到 app.bin 文件
                    string strAPPPath = baseDirectory + "temp\\files\\app.bin";
                    FileStream APPFileStream = new FileStream(strAPPPath, FileMode.Create);
                    BinaryWriter APPmyfile = new BinaryWriter(APPFileStream);
                    APPmyfile.Write(app);
                    APPmyfile.Close();
                    APPFileStream.Close();

                    //进行 fatfs 的解析
                    FileInfo fi = new FileInfo(path);
                    // Everything after the first 4 MiB (4194304 bytes) is FAT data, so the image
                    // must be larger than that. For example, a 6 MiB image gives a 2 MiB buffer.
                    Int64 fatfs_size = fi.Length - 1024 * 1024 * 4;
                    byte[] fatfs = new byte[fatfs_size];
                    origFileStream.Seek(1024 * 1024 * 4, SeekOrigin.Begin);
                    int fatfs_len = origFileStream.Read(fatfs, 0, (int)fatfs_size);
                    if (fatfs_len < fatfs_size)
                    {
                        origFileStream.Close();
                        error = strError1;
                        return false;
                    }
                    // The image stream is closed before the native analysis, which works only from
                    // the in-memory partition and fatfs buffers.
                    origFileStream.Close();
                    //通过dll解析文件
                    if (!File_analyze(partition, fatfs, out error))
                    {
                        return false;
                    }
                }
            }
            //全镜像升级
            else if (upgrade_type == 1)
            {
                //升级文件不需要解析直接复制到准备发送的目录
                full_update_flag = true;
                // File.Copy without overwrite throws if the target exists; emptying temp\files at
                // the start avoids that.
                File.Copy(path, baseDirectory + "temp\\files\\VS802_Full_Update.bin");
            }
            // Any upgrade_type other than 0 or 1 also lands here, having only emptied the temp
            // folders, and reports success.
            error = string.Empty;
            return true;
        }

        #region fatfs_file 结构体申明
        //FDISK 结构体申明
        public struct FATFS
        {
            public Byte fs_type;
            public Byte drv;
            public Byte n_fats;
            public Byte wflag;
            public Byte fsi_flag;
            public UInt16 id;
            public UInt16 n_rootdir;
            public UInt16 csize;
            public UInt16 ssize;
            public UInt32 last_clst;
            public UInt32 free_clst;
            public UInt32 cdir;
            public UInt32 n_fatent;
            public UInt32 fsize;
            public UInt32 volbase;
            public UInt32 fatbase;
            public UInt32 dirbase;
            public UInt32 database;
            public UInt32 winsect;
            public Byte[] win;
        }

        //FatFs Function Common Result Code
        public enum FRESULT
        {
            /// <summary>
            /// FR_OK is 0, the value Creat_folder and Creat_file compare against when they test
            /// results as numbers.
            /// </summary>
            FR_OK = 0,				/* (0) Succeeded */
            FR_DISK_ERR,			/* (1) A hard error occurred in the low level disk I/O layer */
            FR_INT_ERR,				/* (2) Assertion failed */
            FR_NOT_READY,			/* (3) The physical drive cannot work */
            FR_NO_FILE,				/* (4) Could not find the file */
            FR_NO_PATH,				/* (5) Could not find the path */
            FR_INVALID_NAME,		/* (6) The path name format is invalid */
            FR_DENIED,				/* (7) Access denied due to prohibited access or directory full */
            FR_EXIST,				/* (8) Access denied due to prohibited access */
            FR_INVALID_OBJECT,		/* (9) The file/directory object is invalid */
            FR_WRITE_PROTECTED,		/* (10) The physical drive is write protected */
            FR_INVALID_DRIVE,		/* (11) The logical drive number is invalid */
            FR_NOT_ENABLED,			/* (12) The volume has no work area */
            FR_NO_FILESYSTEM,		/* (13) There is no valid FAT volume */
            FR_MKFS_ABORTED,		/* (14) The f_mkfs() aborted due to any parameter error */
            FR_TIMEOUT,				/* (15) Could not get a grant to access the volume within defined period */
            FR_LOCKED,				/* (16) The operation is rejected according to the file sharing policy */
            FR_NOT_ENOUGH_CORE,		/* (17) LFN working buffer could not be allocated */
            FR_TOO_MANY_OPEN_FILES,	/* (18) Number of open files > _FS_SHARE */
            FR_INVALID_PARAMETER	/* (19) Given parameter is invalid */
        }

        #endregion
        /// <summary>
        /// 递归删除文件夹和其下的文件
        /// </summary>
        /// <param name="dir"></param>
        public void DeleteFolder(string dir)
        {
            // Files are deleted and empty subfolders removed. Non-empty subfolders are emptied
            // recursively but left in place, and dir itself is never deleted.
            foreach (string d in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(d))
                {
                    FileInfo fi = new FileInfo(d);
                    // File.Delete refuses read-only files, so that attribute is cleared first. The
                    // test looks for the flag's name inside the attribute string.
                    if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        fi.Attributes = FileAttributes.Normal;
                    File.Delete(d);//直接删除其中的文件  

                }
                else
                {
                    DirectoryInfo d1 = new DirectoryInfo(d);
                    if (d1.GetFiles().Length == 0 && d1.GetDirectories().Length == 0)
                    {
                        Directory.Delete(d);
                    }
                    else
                    {
                        DeleteFolder(d1.FullName);//递归删除子文件夹
                    }
                }
            }
        }
        /// <summary>
        /// 调用第三方DLL 分析升级文件
        /// </summary>
        /// <param name="partition">分区表</param>
        /// <param name="fatfs">fatfs</param>
        /// <param name="error">错误信息</param>
        /// <returns></returns>
        public bool File_analyze(byte[] partition, byte[] fatfs, out string error)
        {
            // Only the first 396 bytes of the 4096-byte partition table go to Fatfs_Lib_Init,
            // together with the whole FAT data and its length.
            byte[] spartition = new byte[396];
            Array.Copy(partition, 0, spartition, 0, 396);
            try
            {
                // Both exceptions and a non-OK FRESULT stop the analysis.
                if (Fatfs_Lib_Init(fatfs, (uint)fatfs.Length, spartition) != FRESULT.FR_OK)
                {
                    error = strError2;
                    return false;
                }
            }
            catch
            {
                error = strError2;
                return false;
            }

            // The volume count is the byte at 17 + 34 = 51. Each volume's 2-byte name sits at 19 +
            // 34 + 34 * i, so at 53 for i = 0 and 87 for i = 1.
            int count = partition[17 + 34];
            string[] path = new string[count];
            byte[] name = new byte[2];
            for (int i = 0; i < count; i++)
            {
                try
                {
                    Array.Copy(partition, (19 + 34 + 34 * i), name, 0, 2);
                    // The name is decoded with Encoding.Default. The next line strips colons and
                    // turns slashes into backslashes to make the matching folder under temp\files.
                    path[i] = System.Text.Encoding.Default.GetString(name);
                    //创建文件存储路径
                    Directory.CreateDirectory(baseDirectory + "temp\\files\\" + path[i].Replace(":", "").Replace("/", "\\"));
                    // The mount result is ignored; a failed mount shows up later when the directory is opened.
                    FRESULT mountResult = f_mount(path[i]);
                    // Walks the mounted volume from its root name. Volumes are handled one after
                    // another, and the first failure stops the loop with Creat_folder's message.
                    if(!Creat_folder(path[i], out error))
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // e.ToString() gives the exception type, message and stack trace.
                    error = e.ToString();
                    return false;
                }
            }
            error = string.Empty;
            return true;
        }
        /// <summary>
        /// DLL的辅助方法--打开文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool Creat_folder(string path, out string error)
        {
            // The path is either a volume name from File_analyze or, from the recursion below, a
            // parent path plus "/" and a folder name.
            FRESULT result = f_opendir(path);
            if (result != FRESULT.FR_OK)
            {
                error = path + "打开出错";
                return false;
            }
            byte[] name = new byte[256];
            byte[] name_type = new byte[2];
            UInt32 name_len = 0;
            UInt32 file_len = 0;
            // A priming read comes before the loop, which collects entries until the native call
            // returns a non-OK code. For each entry it keeps name_len bytes of the name, the first
            // type byte and the size.
            result = f_readdir_extern(name, name_type, ref name_len, ref file_len);
            List<string> all_name = new List<string>();
            List<string> all_type = new List<string>();
            List<UInt32> all_len = new List<UInt32>();
            int count = 0;
            while (result == 0)
            {
                if (count == 0)
                {
                    string entry_name = System.Text.Encoding.Default.GetString(name, 0, (int)name_len);
                    string entry_type = System.Text.Encoding.Default.GetString(name_type, 0, 1);
                    all_name.Add(entry_name);
                    all_type.Add(entry_type);
                    all_len.Add(file_len);
                }
                else
                {
                    string entry_name = System.Text.Encoding.Default.GetString(name, 0, (int)name_len);
                    string entry_type = System.Text.Encoding.Default.GetString(name_type, 0, 1);
                    all_name.Add(entry_name);
                    all_type.Add(entry_type);
                    all_len.Add(file_len);
                }
                result = f_readdir_extern(name, name_type, ref name_len, ref file_len);
                count++;
            }
            // The listing is complete and the directory closed before any recursion or file read,
            // so each native call sequence finishes before the next begins.
            f_closedir();
            for (int i = 0; i < all_name.Count; i++)
            {
                if (all_type[i].Equals("1"))
                {
                    // Mirrors the folder layout made in File_analyze: baseDirectory, then
                    // temp\files, then the volume path with colons removed and slashes turned into
                    // backslashes.
                    string new_path = local_path + "\\" + path + "\\" + all_name[i];
                    string dir_path = baseDirectory + new_path.Replace(":", "").Replace("/", "\\");
                    // An entry whose resolved path falls outside baseDirectory + temp\files ends
                    // the walk. For example, a name of ".." at the top of a volume resolves to
                    // temp\files itself, which lacks the root's trailing backslash and is refused.
                    if (!IsInsideLocalPath(dir_path))
                    {
                        error = path + @"/" + all_name[i] + "路径无效";
                        return false;
                    }
                    Directory.CreateDirectory(dir_path);
                    // Recursion is depth-first and stops at the first failing subfolder or file,
                    // returning its error unchanged.
                    if (!Creat_folder(path + @"/" + all_name[i], out error))
                    {
                        return false;
                    }
                }
                else
                {
                    /*创建文件*/
                    string new_file = path + @"/" + all_name[i];
                    // The size from the directory listing becomes the exact number of bytes
                    // Creat_file must read.
                    if (!Creat_file(new_file, all_len[i], out error))
                    {
                        return false;
                    }
                }
            }
            error = string.Empty;
            return true;
        }
        /// <summary>
        /// dll辅助方法创建文件
        /// </summary>
        /// <param name="file_name"></param>
        /// <param name="file_size"></param>
        /// <returns></returns>
        private bool Creat_file(string file_name, UInt32 file_size, out string error)
        {
            // Both start as non-OK, so nothing counts as opened unless f_open returns normally.
            FRESULT exe_file = FRESULT.FR_DISK_ERR;
            FRESULT close_file = FRESULT.FR_DISK_ERR;
            try
            {
                exe_file = f_open(file_name);
            }
            catch (Exception e)
            {
                // f_close is called on every failure path as well as after a successful write, so
                // no file stays open in the library when the walk moves on.
                f_close();
                error = e.ToString();
                return false;
            }

            if (exe_file == 0)//成功打开文件
            {
                try
                {
                    // The whole file is read in one call into a buffer of the listed size. Reading
                    // fewer bytes fails with a message that gives both counts.
                    byte[] all_file = new byte[file_size];
                    UInt32 B_exe = 0;
                    try
                    {
                        exe_file = f_read(all_file, file_size, ref B_exe);
                    }
                    catch
                    {
                        f_close();
                        error = strError2;
                        return false;
                    }
                    if (exe_file == 0 && B_exe == file_size)
                    {
                        string new_file = local_path + "\\" + file_name;
                        // The output path uses the same mapping and containment check as
                        // Creat_folder, so the file lands in the folder already created for its
                        // parent.
                        string out_path = baseDirectory + new_file.Replace(":", "").Replace(":", "").Replace("/", "\\");
                        if (!IsInsideLocalPath(out_path))
                        {
                            f_close();
                            error = file_name + "路径无效";
                            return false;
                        }
                        // FileMode.Create overwrites any file of the same name.
                        FileStream hexFileStream = new FileStream(out_path, FileMode.Create);
                        BinaryWriter mybinary = new BinaryWriter(hexFileStream);
                        mybinary.Write(all_file, 0, (int)file_size);
                        mybinary.Close();
                        hexFileStream.Close();
                        close_file = f_close();
                    }
                    else
                    {
                        f_close();
                        error = file_name + "读取出错 read_len ：" + B_exe.ToString() + " file_size" + file_size.ToString();
                        return false;
                    }
                }
                catch (Exception e)
                {
                    f_close();
                    error = e.ToString();
                    return false;
                }
            }
            else
            {
                f_close();
                error = file_name + "打开出错";
                return false;
            }
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// 判断路径是否位于分析结果存放目录之内
        /// </summary>
        /// <param name="target">目标路径</param>
        /// <returns></returns>
        private bool IsInsideLocalPath(string target)
        {
            // The root gets exactly one trailing backslash, so a sibling such as temp\files2
            // cannot pass as a prefix. Case is ignored, as in Windows paths.
            string root = Path.GetFullPath(baseDirectory + local_path).TrimEnd('\\') + "\\";
            string full = Path.GetFullPath(target);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        //文件分析错误信息
        private string strError1 = "解析错误！";
        /// <summary>
        /// strError1 reports failures reading the image in Analyze_all_files; strError2 reports a
        /// native library failure in File_analyze or Creat_file.
        /// </summary>
        private string strError2 = "解析文件失败！";

        //分析完成升级文件文件存放准备工作
        //分析完保存的地方
        public string local_path = "temp\\files";
        //程序执行文件路径
        public String baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
    }
}
