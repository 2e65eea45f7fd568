/*
 * Splits an imported firmware image into separate parts under the application's temp folder. In
 * the single-image mode it also unpacks the FAT filesystem region through native calls. Aanalyze
 * first clears temp\loader and temp\files. It then either copies the input unchanged (mode 1), or
 * reads fixed offsets of the input to write bootloader.bin, recovery.bin, partition_table.bin,
 * app_info.bin and app.bin, and passes the partition block and every byte past 0x400000 to
 * File_analyze. File_analyze starts the native library and mounts each listed partition;
 * Creat_folder walks its directories recursively and Creat_file copies each file out. Every path
 * built from names inside the image is checked by Is_inside_local_path before anything is created.
 */
using ManagerCenter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace VS802_Update
{
    /// <summary>
    /// Base for importers: the caller sets the input path fields and then calls Aanalyze, which
    /// reports success as a bool.
    /// </summary>
    public abstract class FileAnalyze
    {
        /// <summary>
        /// Full path of the input image; FileAnalyzeVS802 opens it and, in mode 1, copies it.
        /// </summary>
        public string import_file_name;
        public string import_safefile_name;

        public abstract bool Aanalyze();
    }

    /// <summary>
    /// Importer for the VS802 image layout; the static option fields below must be set before
    /// Aanalyze runs.
    /// </summary>
    public class FileAnalyzeVS802 : FileAnalyze
    {
        /// <summary>
        /// Status codes returned by every native call below. Only FR_OK (0) counts as success, and
        /// Creat_file compares the raw value against 0.
        /// </summary>
        public enum FRESULT
        {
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
            FR_TOO_MANY_OPEN_FILES,	/* (18) Number of open files > _FS_LOCK */
            FR_INVALID_PARAMETER	/* (19) Given parameter is invalid */
        }

        /*------------------------------外部函数引用---------------------------------------*/
        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT Fatfs_Lib_Init(byte[] fatfs_bytes, uint fatfs_len, byte[] partition_bytes);
        /// <summary>
        /// None of these native calls takes a file or directory handle, so the mounted volume, the
        /// open directory and the open file are held inside the library. Callers must open, use and
        /// close them one at a time, in that order.
        /// </summary>
        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_mount(string path);
        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_opendir(string path);

        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_open(string path);

        /// <summary>
        /// Reads up to btr bytes of the open file into buff and reports the count in br; Creat_file
        /// treats any count short of the full size as an error.
        /// </summary>
        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_read(byte[] buff, uint btr, ref uint br);

        /// <summary>
        /// Returns the next entry of the open directory: up to 256 name bytes with their length, an
        /// attribute byte whose character "1" marks a directory, and the file length. Creat_folder
        /// keeps calling until this returns anything other than FR_OK.
        /// </summary>
        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_readdir_extern(byte[] names, byte[] atr, ref uint name_len, ref uint file_len);

        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_closedir();

        [DllImport("Fat_analyze.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_close();


        /*----------------------------------------------------------------------------------*/

        public string local_path = "temp\\files";


        /// <summary>
        /// Set by Aanalyze: false after splitting a single image, true after copying the input as
        /// VS802_Full_Update.bin. It is static, so every instance shares it.
        /// </summary>
        public static bool full_update_flag = false;
        /// <summary>
        /// When set, Aanalyze also writes the first 64 KiB of the image as bootloader.bin.
        /// </summary>
        public static bool bootloader_check;
        /// <summary>
        /// When set, Aanalyze also locates the RECOVERY entry in the header table and writes its
        /// data as recovery.bin.
        /// </summary>
        public static bool recovery_check;
        /// <summary>
        /// 0 selects splitting one image and 1 copies the input as a full-update file; any other
        /// value only clears the temp folders and returns true.
        /// </summary>
        public static int upgrade_type_combo = 0;

        /// <summary>
        /// Returns false after showing a message on the first short read or failed unpack. Parts
        /// written before the failure stay on disk until the next call clears them.
        /// </summary>
        public override bool Aanalyze()
        {

            // Clears earlier output so files from a previous import don't mix with this one;
            // DeleteFolder removes the files inside each folder and any empty subfolders.
            FileDeal.DeleteFolder(AppDomain.CurrentDomain.BaseDirectory + "temp\\loader");
            FileDeal.DeleteFolder(AppDomain.CurrentDomain.BaseDirectory + "temp\\files");
            if (upgrade_type_combo == 0)
            {
                //解析单文件，将loader和文件系统分离出来
                full_update_flag = false;
                // The stream is closed by hand on each early return below and before File_analyze
                // runs.
                FileStream fr = new FileStream(import_file_name, FileMode.Open);

                //读取loader数据
                if (bootloader_check)
                {
                    // The first 64 KiB of the image is the bootloader block. A shorter input is
                    // rejected, so a partial loader is never written.
                    byte[] loader_bytes = new byte[64 * 1024];
                    fr.Seek(00, System.IO.SeekOrigin.Begin);

                    int loader_len = fr.Read(loader_bytes, 0, 64 * 1024);
                    if (loader_len < 64 * 1024)
                    {
                        fr.Close();
                        CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                        return false;
                    }
                    string loader_path = AppDomain.CurrentDomain.BaseDirectory + "temp\\loader\\bootloader.bin";
                    FileStream fs_loader = new FileStream(loader_path, FileMode.Create);
                    BinaryWriter bw_loader = new BinaryWriter(fs_loader); 
                    bw_loader.Write(loader_bytes);
                    bw_loader.Close();
                    fs_loader.Close();
                }
                if (recovery_check)
                {
                    // The header table starts at 0x10100 (64 KiB + 0x100). It begins with a 4-byte
                    // count read by BitConverter, followed by count entries of 32 bytes each from
                    // 0x10104.
                    fr.Seek(64 * 1024 + 0x100, System.IO.SeekOrigin.Begin);
                    byte[] len_bytes = new byte[4];
                    int len_bytes_len = fr.Read(len_bytes, 0, 4);
                    if (len_bytes_len < 4)
                    {
                        fr.Close();
                        CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                        return false;
                    }
                    uint header_count = BitConverter.ToUInt32(len_bytes, 0);
                    Console.WriteLine("文件个数 ：  " + header_count.ToString());
                    uint file_size = 0;
                    fr.Seek(64 * 1024 + 0x104, System.IO.SeekOrigin.Begin);
                    // The table size is 32 × count, so a count of 3 reads 96 bytes. A count of 0
                    // reads nothing, leaves file_size at 0 and is rejected below.
                    byte[] header_bytes = new byte[32 * header_count];
                    if (fr.Read(header_bytes, 0, (int)(32 * header_count)) < 32 * header_count)
                    {
                        fr.Close();
                        CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                        return false;
                    }


                    // Each 32-byte entry holds a 4-byte length at offset 0 and a 16-byte
                    // NUL-padded name at offset 16. For entry i = 2 the length is at
                    // header_bytes[64] and the name at header_bytes[80..95]. The first entry named
                    // RECOVERY supplies the length.
                    for (int i = 0; i < header_count; i++)
                    {
                        byte[] header_name_bytes = new byte[16];
                        Array.Copy(header_bytes, 16 + 32 * i, header_name_bytes, 0, 16);
                        string header_name = Encoding.Default.GetString(header_name_bytes);

                        //直接用文件名表示可以不用管文件的先后顺序
                        if (header_name.Trim(new char[] { '\0' }) == "RECOVERY")
                        {
                            byte[] header_len_bytes = new byte[4];
                            Array.Copy(header_bytes, 0 + 32 * i, header_len_bytes, 0, 4);
                            file_size = BitConverter.ToUInt32(header_len_bytes, 0);
                            break;
                        }
                    }

                    // The recovery data is read from the fixed offset 0x13000 (64 KiB + 0x3000)
                    // whichever entry gave its length. If no entry matched, file_size stays 0 and
                    // the check below rejects the image.
                    byte[] recovery_bytes = new byte[file_size];
                    fr.Seek(64 * 1024 + 0x3000, System.IO.SeekOrigin.Begin);
                    int recovery_bytes_len = fr.Read(recovery_bytes, 0, (int)file_size);
                    if (file_size == 0 || recovery_bytes_len < file_size)
                    {
                        fr.Close();
                        CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                        return false;
                    }
                    string recovery_path = AppDomain.CurrentDomain.BaseDirectory + "temp\\loader\\recovery.bin";
                    FileStream fs_recovery = new FileStream(recovery_path, FileMode.Create);
                    BinaryWriter bw_recovery = new BinaryWriter(fs_recovery);
                    bw_recovery.Write(recovery_bytes);
                    bw_recovery.Close();
                    fs_recovery.Close();
                }


                // The 4 KiB partition block at 0x11000 (64 KiB + 0x1000) is saved as
                // partition_table.bin and is also kept in memory for File_analyze. That method
                // reads the library init data, the partition count and the partition names from
                // it.
                byte[] partition_bytes = new byte[1024 * 4];
                fr.Seek(64 * 1024 + 0x1000, System.IO.SeekOrigin.Begin);

                int partition_bytes_len = fr.Read(partition_bytes, 0, 1024 * 4);
                if (partition_bytes_len < 1024 * 4)
                {
                    fr.Close();
                    CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                    return false;
                }
                string partition_path = AppDomain.CurrentDomain.BaseDirectory + "temp\\loader\\partition_table.bin";
                FileStream fs_partition = new FileStream(partition_path, FileMode.Create);
                BinaryWriter bw_partition = new BinaryWriter(fs_partition);
                bw_partition.Write(partition_bytes);
                bw_partition.Close();
                fs_partition.Close();
                // The 4 KiB block at 0xFF000 is saved whole as app_info.bin; its first 4 bytes are
                // read again below as the application length.
                byte[] app_bytes = new byte[1024 * 4];
                fr.Seek(0XFF000, System.IO.SeekOrigin.Begin);
                int app_bytes_len = fr.Read(app_bytes, 0, 1024 * 4);
                if (app_bytes_len < 1024 * 4)
                {
                    fr.Close();
                    CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                    return false;
                }
                string app_info_path = AppDomain.CurrentDomain.BaseDirectory + "temp\\files\\app_info.bin";
                FileStream fs_app_info = new FileStream(app_info_path, FileMode.Create);
                BinaryWriter bw_app_info = new BinaryWriter(fs_app_info);
                bw_app_info.Write(app_bytes);
                bw_app_info.Close();
                fs_app_info.Close();

                // Seeks back, because reading the info block moved the position 4 KiB past its
                // start.
                fr.Seek(0XFF000, System.IO.SeekOrigin.Begin);
                byte[] app_len_bytes = new byte[4];
                int app_len_bytes_len = fr.Read(app_len_bytes, 0, 4);
                if (app_len_bytes_len < 4)
                {
                    fr.Close();
                    CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                    return false;
                }
                // The application body starts at 0x100000, right after the info block. A stored
                // length of 0x20000 covers 0x100000 to 0x11FFFF, and any shorter read rejects the
                // image.
                uint app_file_len = BitConverter.ToUInt32(app_len_bytes, 0);
                byte[] app_file_bytes = new byte[app_file_len];
                fr.Seek(0X100000, System.IO.SeekOrigin.Begin);
                int app_file_bytes_len = fr.Read(app_file_bytes, 0, (int)app_file_len);
                if (app_file_bytes_len < app_file_len)
                {
                    fr.Close();
                    CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                    return false;
                }
                string app_path = AppDomain.CurrentDomain.BaseDirectory + "temp\\files\\app.bin";
                FileStream fs_app = new FileStream(app_path, FileMode.Create);
                BinaryWriter bw_app = new BinaryWriter(fs_app);
                bw_app.Write(app_file_bytes);
                bw_app.Close();
                fs_app.Close();
                FileInfo fileinfo = new FileInfo(import_file_name);
                // Everything from 0x400000 to the end of the input is the filesystem image, so an
                // input under 4 MiB is rejected. A 6 MiB input yields 0x200000 bytes of
                // filesystem.
                long fatfs_len = fileinfo.Length - 0X400000;
                if (fatfs_len < 0)
                {
                    fr.Close();
                    CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                    return false;
                }
                byte[] fatfs_bytes = new byte[fatfs_len];
                fr.Seek(0X400000, System.IO.SeekOrigin.Begin);
                int fatfs_bytes_len1 = fr.Read(fatfs_bytes, 0, (int)fatfs_len);
                if (fatfs_bytes_len1 < fatfs_len)
                {
                    fr.Close();
                    CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                    return false;
                }
                // All the bytes the native unpacking needs are already in memory at this point, so
                // the input stream can be closed first.
                fr.Close();
                if (!File_analyze(partition_bytes, fatfs_bytes))
                {
                    //解析出错
                    return false;
                }
            }
            else if (upgrade_type_combo == 1)
            {
                //解析双文件
                full_update_flag = true;
                // File.Copy without overwrite throws if the target exists, so it depends on
                // temp\files having been emptied above.
                File.Copy(import_file_name, AppDomain.CurrentDomain.BaseDirectory + "temp\\files\\VS802_Full_Update.bin");


            }
            return true;
        }


        /// <summary>
        /// Loads the filesystem image into the native library and extracts every partition listed
        /// in the partition block. The first 396 bytes of the block are the library's init data.
        /// Byte 51 gives the partition count, and each partition has a 34-byte record starting at
        /// byte 53 whose first 2 bytes are its name.
        /// </summary>
        public bool File_analyze(byte[] partition, byte[] fatfs)
        {
            byte[] fatfs_init = new byte[396];
            Array.Copy(partition, 0, fatfs_init, 0, 396);

            try
            {
                // An exception from the native call, such as a missing DLL, is reported the same
                // way as a non-FR_OK result.
                if (Fatfs_Lib_Init(fatfs, (uint)fatfs.Length, fatfs_init) != FRESULT.FR_OK)
                {
                    CYMessageBox.Show(ResourceCulture.GetString("unzip_file_fail"));
                    return false;
                }
            }
            catch 
            {
                CYMessageBox.Show(ResourceCulture.GetString("unzip_file_fail"));
                return false;
            }

            // For partition i = 1 the name comes from bytes 87 and 88 (53 + 34).
            int partition_count = partition[51];
            string[] partition_name_array = new string[partition_count];
            byte[] partition_buff = new byte[2];
            for (int i = 0; i < partition_count; ++i)
            {
                try
                {
                    Array.Copy(partition, 53 + 34 * i, partition_buff, 0, 2);
                    partition_name_array[i] = Encoding.Default.GetString(partition_buff);
                    // Colons are dropped and slashes become backslashes, so a name like "A:" maps
                    // to temp\files\A.
                    string partition_folder = AppDomain.CurrentDomain.BaseDirectory + "temp\\files\\" + partition_name_array[i].Replace(":", "").Replace("/", "\\");
                    if (!Is_inside_local_path(partition_folder))
                    {
                        CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                        return false;
                    }
                    Directory.CreateDirectory(partition_folder);
                    // Creat_folder starts from the raw partition name, so paths passed to the
                    // library keep their original form, such as "A:" and then "A:/dir".
                    FRESULT result = f_mount(partition_name_array[i]);
                    if (!Creat_folder(partition_name_array[i]))
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    CYMessageBox.Show(ex.ToString());
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Copies one directory of the mounted filesystem, and everything beneath it, into the
        /// local tree. It reads the whole listing into lists and calls f_closedir before
        /// descending, because the directory calls share one library-held state. Directory entries
        /// become local folders and recurse with path + "/" + name. File entries go to Creat_file
        /// with the length reported in the listing.
        /// </summary>
        private bool Creat_folder(string path)
        {
            FRESULT fr = f_opendir(path);
            if (fr != FRESULT.FR_OK)
            {
                CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                return false;
            }
            byte[] name = new byte[256];
            byte[] atr = new byte[2];
            uint name_len = 0;
            uint file_len = 0;
            fr = f_readdir_extern(name, atr, ref name_len, ref file_len);
            List<string> name_list = new List<string>();
            List<string> atr_list = new List<string>();
            List<uint> file_len_list = new List<uint>();
            int j = 0;
            // Each call overwrites the same buffers, so the name is decoded with the returned
            // length before the next call; both branches record the same data.
            while (fr == FRESULT.FR_OK)
            {
                if (j == 0)
                {
                    string name_1 = Encoding.Default.GetString(name, 0, (int)name_len);
                    string atr_1 = Encoding.Default.GetString(atr, 0, 1);

                    name_list.Add(name_1);
                    atr_list.Add(atr_1);
                    file_len_list.Add(file_len);

                }
                else
                {
                    string name_2 = Encoding.Default.GetString(name, 0, (int)name_len);
                    string atr_2 = Encoding.Default.GetString(atr, 0, 1);

                    name_list.Add(name_2);
                    atr_list.Add(atr_2);
                    file_len_list.Add(file_len);
                }
                fr = f_readdir_extern(name, atr, ref name_len, ref file_len);
                j++;
            }
            f_closedir();
            for (int i = 0; i < name_list.Count; ++i)
            {
                if (atr_list[i].Equals("1"))//目录
                {
                    // For path "A:" and entry "dir" this gives temp\files\A:\dir, which becomes
                    // temp\files\A\dir after the colon is removed.
                    string folder_path = local_path + "\\" + path + "\\" + name_list[i];
                    string full_folder_path = AppDomain.CurrentDomain.BaseDirectory + folder_path.Replace(":", "").Replace("/", "\\");
                    // Rejects entry names, such as "..", that would resolve outside temp\files.
                    if (!Is_inside_local_path(full_folder_path))
                    {
                        CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                        return false;
                    }
                    Directory.CreateDirectory(full_folder_path);
                    if (!Creat_folder(path + "/" + name_list[i]))
                    {
                        return false;
                    }
                }
                else//文件
                {
                    string file_path = path + "/" + name_list[i];
                    if (!Creat_file(file_path, file_len_list[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves both paths to absolute form and tests, ignoring case, whether the candidate
        /// starts with the temp\files folder plus a trailing backslash. The added backslash stops a
        /// sibling such as temp\files2 from matching. The base folder itself does not pass, but any
        /// folder under it does.
        /// </summary>
        private bool Is_inside_local_path(string full_path)
        {
            string base_path = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + local_path);
            if (!base_path.EndsWith("\\"))
            {
                base_path += "\\";
            }
            return Path.GetFullPath(full_path).StartsWith(base_path, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens file_name in the library, reads exactly file_size bytes into memory and writes
        /// them to the matching path under temp\files. An open failure, a short read, a path
        /// outside temp\files or an exception calls f_close, shows a message and returns false.
        /// </summary>
        private bool Creat_file(string file_name,uint file_size)
        {
            // Both start as errors, so only an FR_OK actually returned by a call counts as
            // success.
            FRESULT f_open_result = FRESULT.FR_DISK_ERR;
            FRESULT f_close_result = FRESULT.FR_DISK_ERR;
            try
            {
                f_open_result = f_open(file_name);
            }
            catch (Exception ex)
            {
                f_close();
                CYMessageBox.Show(ex.ToString());
                return false;
            }
            if (f_open_result == FRESULT.FR_OK)
            {
                try
                {
                    byte[] file = new byte[file_size];
                    uint read_len = 0;
                    try
                    {
                        f_open_result = f_read(file, file_size, ref read_len);
                    }
                    catch
                    {
                        f_close();
                         CYMessageBox.Show(ResourceCulture.GetString("unzip_file_fail"));
                        return false;
                    }
                    // 0 is FR_OK. A read that returns fewer bytes than the listing reported is
                    // treated as a failure.
                    if ((f_open_result == 0) && (read_len == file_size))
                    {
                        string folder_file_path = local_path + "\\" + file_name;
                        // "A:/dir/f.bin" becomes temp\files\A\dir\f.bin under the application's
                        // base directory.
                        string full_file_path = AppDomain.CurrentDomain.BaseDirectory + folder_file_path.Replace(":", "").Replace(":", "").Replace("/", "\\");
                        if (!Is_inside_local_path(full_file_path))
                        {
                            f_close();
                            CYMessageBox.Show(ResourceCulture.GetString("unzip_file_error"));
                            return false;
                        }
                        FileStream fs = new FileStream(full_file_path, FileMode.Create);
                        BinaryWriter bw = new BinaryWriter(fs);
                        bw.Write(file, 0, (int)file_size);
                        bw.Close();
                        fs.Close();
                        f_close_result = f_close();
                    }
                    else
                    {
                        f_close();
                        CYMessageBox.Show(file_name + "读取出错"  + " read_len ：" + read_len.ToString() + " file_size" + file_size.ToString());
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    f_close();
                    CYMessageBox.Show(ex.ToString());
                    return false;
                }
            }
            else
            {
                f_close();
                CYMessageBox.Show(file_name + "打开出错");
                return false;
            }
            return true;
        }
    }
}
