/*
 * Loads up to six resx tables named in config.txt beside the executable and serves text from
 * whichever table the language flag makes current. Init must run first, reading the names and then
 * building the tables; languageflag should be assigned after it, since that is what sets the
 * current table. Wording lookups find an input among file1 values and return the same key's value
 * in the current table, while key lookups go straight to the current table. Both kinds of result
 * are cached, each cache under its own lock, and both caches are cleared on every language change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Resources;

namespace ResxEdit
{
	/// <summary>
	/// 取resx配置的类,用以处理多语言程序,小心更换修改配置文件 顺序
	/// </summary>
	public class Lang
	{
		/// <summary>
		/// Tables follow config.txt line order: file1 comes from line one, file2 from line two, and
		/// so on; file1 is always the source table that wording lookups search.
		/// </summary>
		private static ResxDemo resx_file1= null;
		private static ResxDemo resx_file2 = null;
        private static ResxDemo resx_file3 = null;
        private static ResxDemo resx_file4 = null;
        private static ResxDemo resx_file5 = null;
        private static ResxDemo resx_file6 = null;

        private static string resx_file1name = null;
        private static string resx_file2name = null;
        private static string resx_file3name = null;
        private static string resx_file4name = null;
        private static string resx_file5name = null;
        private static string resx_file6name = null;
       
        /// <summary>
        /// Text before the slash on each config line.
        /// </summary>
        private static string resx_file1header = null;
        private static string resx_file2header = null;
        private static string resx_file3header = null;
        private static string resx_file4header = null;
        private static string resx_file5header = null;
        private static string resx_file6header = null;
        private static int _languageflag = 0;
        public static int languageflag
        {
            get { return _languageflag; }
            set
            {
                _languageflag = value;
                // Any flag other than 1 to 5, including the default 0, leaves file2 current; for
                // example, flag 3 ends on file4.
                resx_current = resx_file2;//默认取第二个resx

                //如果_languageflag为1，语言选择为中文
                if (_languageflag == 1)
                {
                    resx_current = resx_file1;//中文
                }
                if (_languageflag == 2)
                {
                    resx_current = resx_file3;
                }
                if (_languageflag == 3)
                {
                    resx_current = resx_file4;
                }
                if (_languageflag == 4)
                {
                    resx_current = resx_file5;
                }
                if (_languageflag == 5)
                {
                    resx_current = resx_file6;
                }



                //切换语言，将所有已有缓存清空
                lock (KeyLock)
                {
                    // Cached strings belong to the old table, so both caches are emptied or they
                    // would keep returning the previous language.
                    DcBykey.Clear();
                }
                lock (CnLock)
                {
                    DcByCn.Clear();
                }

            }
        }
        /// <summary>
        /// Stays null until languageflag is assigned, even after Init, and every lookup through it
        /// needs it set.
        /// </summary>
        private static ResxDemo resx_current;

		/// <summary>
		/// 初始化
		/// </summary>
		public static void Init()
		{
			// Must precede the constructors below, which build each full path from AppPath.
			ResxDemo.AppPath = System.Windows.Forms.Application.StartupPath;//取的程序所在目录
			// Names must be read before the tables are built from them; a table whose config line
			// is missing keeps a null name.
			getresxfilename();
			resx_file1 = new ResxDemo(resx_file1name);
			resx_file2 = new ResxDemo(resx_file2name);
			resx_file3 = new ResxDemo(resx_file3name);
			resx_file4 = new ResxDemo(resx_file4name);
			resx_file5 = new ResxDemo(resx_file5name);
			resx_file6 = new ResxDemo(resx_file6name);
		}

        /// <summary>
        /// 取配置的resx文件名
        /// </summary>
		private static void getresxfilename()
		{
			// Each line is expected as "header/filename"; the file is opened read-only and read to
			// its end.
			string path=System.Windows.Forms.Application.StartupPath + "\\config.txt";
			FileStream r_stream = new FileStream(path, FileMode.Open,FileAccess.Read);
			StreamReader sr = new StreamReader(r_stream, Encoding.Default);
			string strLine;
			int flag = 0;
			while((strLine = sr.ReadLine())!=null)
			{
				// For example, a line "A/b.resx" gives header "A" and name "b.resx"; a line with
				// no slash makes tmpstr[1] throw.
				string[] tmpstr = strLine.Split('/');
				if (flag == 0)
				{
					resx_file1header = tmpstr[0];
					resx_file1name = tmpstr[1];
				}
				if (flag == 1)
				{
					resx_file2header = tmpstr[0];
					resx_file2name = tmpstr[1];
				}
				if (flag == 2)
				{
				    resx_file3header = tmpstr[0];
				    resx_file3name = tmpstr[1];
				}
				if (flag == 3)
				{
				    resx_file4header = tmpstr[0];
				    resx_file4name = tmpstr[1];
				}
				if (flag == 4)
				{
				    resx_file5header = tmpstr[0];
				    resx_file5name = tmpstr[1];
				}
				if (flag == 5)
				{
				    resx_file6header = tmpstr[0];
				    resx_file6name = tmpstr[1];
				}
				// Counts lines, so a seventh or later line is read but stored nowhere.
				flag++;
			}
			r_stream.Close();
			sr.Close();
		}

        /// <summary>
        /// 按键缓存的当前语言结果
        /// </summary>
        public static Dictionary<string, string> DcBykey = new Dictionary<string, string>();

	    /// <summary>
        /// 类资源全局线程锁
        /// </summary>
        public static readonly object CnLock = new object();

        /// <summary>
        /// Guards DcBykey; kept apart from CnLock so the key cache and the wording cache lock
        /// independently.
        /// </summary>
        public static readonly object KeyLock = new object();

        /// <summary>
        /// 按中文内容缓存的当前语言结果
        /// </summary>
        public static Dictionary<string, string> DcByCn = new Dictionary<string, string>();

        /// <summary>
        /// 根据当前语言传入内容范围返回中-英结果
        /// </summary>
        public static string ReadResxBystrCommentOfCN(string strComment)
        {
            // The cache is read and filled under CnLock, as a Dictionary read during an Add on
            // another thread can fail or hang.
            //线程锁加锁操作
            lock (CnLock)
            {
                // On a miss, the lookup scans the tables once; later calls with the same wording
                // are answered from the cache.
                if (!DcByCn.ContainsKey(strComment))
                {
                    // For example, if file1 has key K = "确定" and the current table has K = "OK",
                    // input "确定" yields "OK"; the "not find content" fallback is cached the same
                    // way.
                    string stemp = ResxDemo.ReadResxBystrComment(resx_file1, resx_current, strComment);
                    DcByCn.Add(strComment, stemp);
                }

                return DcByCn[strComment];
            }
        }

        /// <summary>
        /// 根据当前当前语言传入内容范围返回当前语言结果List
        /// </summary>
        public static List<string> ReadCurrentListBystrCommentOfCN(string strComment)
        {
            // Not cached: this scans the tables on every call and returns each distinct
            // current-table value for every file1 key whose value equals the input.
            return ResxDemo.ReadCurrentListBystrComment(resx_file1, resx_current, strComment);
        }

        /// <summary>
        /// 传入当前语言的strcoment返回 中-英文 3种语言的list
        /// </summary>
        public static List<string> ReadListBystrCommentOfCN(string strComment)
        {
            // Uses file1, file2 and file3 whatever the language flag is, so the result does not
            // change on switching.
            return ResxDemo.ReadResxBystrComment(resx_file1, resx_file2, resx_file3, strComment);
        }


        public static string ReadResxBystrKey(string strKey)
        {
            // This reads and fills its cache under its own lock, as the wording lookup does.
            //线程锁加锁操作
            lock (KeyLock)
            {
                if (!DcBykey.ContainsKey(strKey))
                {
                    Language lanresult = resx_current.ReadResx(strKey);
                    // A missing key caches the text "not find strKey=…", which is then returned
                    // until the next language switch.
                    string stemp2 = lanresult == null ? string.Format("not find strKey={0}", strKey) : lanresult.strValue;
                    DcBykey.Add(strKey, stemp2);
                }

                return DcBykey[strKey];
            }
        }
	}


	/// <summary>
	/// One resx entry: resource name, string value and comment.
	/// </summary>
	public class Language
	{
		public string strKey;
		public string strValue;
		public string strComment;
	}
}
