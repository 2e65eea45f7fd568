/*
 * Holds one resx file in memory as a list of Language entries and offers linear lookups within and
 * across such tables. Entries come from the file, through the path constructor or Init, or from
 * imported rows through SetData; AddResx edits the list, and savedatatofile rewrites the whole
 * file from it. The static helpers cross-reference tables by key: a value matched in the first
 * table leads to the same key's values in the others.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Resources;
using System.Reflection;

namespace ResxEdit
{
	/// <summary>
	/// 资源文件类，也是库表类，只是读了数据到ArrayList里了
	/// 没用数据库
	/// </summary>
	public class ResxDemo
	{
		/// <summary>
		/// Full path, AppPath plus a backslash plus the name; both reading and saving use it.
		/// </summary>
		private string filename;
		/// <summary>
		/// Must be set before the path constructor or Init runs, as both prepend it.
		/// </summary>
		public static string AppPath;

        public string Resx_filename { get; set; }
        public string Resx_fileheader { get; set; }
        
        /// <summary>
        /// Holds only Language objects in file order; every lookup scans it and takes the first
        /// match.
        /// </summary>
        public ArrayList resxlist = new ArrayList();

        public ResxDemo(string str)
		{
            filename = AppPath + "\\" + str;
			readfiletodata();
		}

		/// <summary>
		/// Leaves filename unset; set Resx_filename and call Init to load the file, which saving
		/// also needs.
		/// </summary>
		public ResxDemo ()
		{
		}


        /// <summary>
        /// 支持无参初始化
        /// </summary>
        public void Init()
        {
            // readfiletodata appends without clearing, so calling Init twice leaves each entry
            // listed twice.
            filename = AppPath + "\\" + Resx_filename;
            readfiletodata();
        }

        /// <summary>
        /// 将导出的数据集合转换成资源文件类、写入内存数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="index"></param>
        public void SetData(List<DaoruObj> list,int index)
        { 
            // Replaces all entries; index picks the language column, for example index 1 takes
            // Lang[1] and Note[1] from every row, so each row needs that many items.
            resxlist.Clear();
            foreach (DaoruObj temp in list)
            {
                Language lg=new Language();
                lg.strKey =temp.ID;
                lg.strValue = temp.Lang[index];
                lg.strComment = temp.Note[index];
                resxlist.Add(lg);
            }
            
        }
			
        /// <summary>
        /// 将资源文件中数据读入内存数据
        /// </summary>
		private void readfiletodata()
		{

            // Passed to GetValue so that typed nodes can resolve their types against the
            // assemblies this one references.
            AssemblyName[] assemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();  //勿动
			ResXResourceReader reader = new ResXResourceReader(filename);
			// Makes each entry a ResXDataNode, which exposes the comment as well as the value.
			reader.UseResXDataNodes = true;
			IDictionaryEnumerator enums = reader.GetEnumerator();
			while (enums.MoveNext())
			{
				DictionaryEntry entry = (DictionaryEntry)enums.Current;
				ResXDataNode node = (ResXDataNode)entry.Value;
				Language lg = new Language();
				lg.strKey = node.Name;
                // The cast needs a string resource; any other value type throws here.
                lg.strValue = (string)node.GetValue(assemblies);
				lg.strComment = node.Comment;
				resxlist.Add(lg);
			}

		}
		

		
		
		/// <summary>
		/// 根据键拿数据
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public Language ReadResx(string id)
		{
		
			foreach (Language lang in resxlist)
			{
                if (lang.strKey == id)
                {
                    return lang;
                }
			}
			return null;
		}
		
		/// <summary>
		/// 申加内存里的数据，不更新文件
		/// </summary>
		/// <param name="lg"></param>
		public void AddResx(Language lg)
		{
			// Replacing an entry moves it to the end of the list; the return right after the
			// change stops the loop before the modified list is enumerated again.
			foreach (Language language in resxlist)
			{
				if (language.strKey == lg.strKey)
				{
					resxlist.Remove(language);
					resxlist.Add(lg);
					return;
				}
			}
			resxlist.Add(lg);
		}

        /// <summary>
        /// 写到文件里的
        /// </summary>
        /// <returns></returns>
		public bool savedatatofile()
		{
			bool bFlag = false;
			// Overwrites the file with exactly the current list, in list order.
			ResXResourceWriter writer = new ResXResourceWriter(filename);
			try
			{
				
				foreach (Language lg in resxlist)
				{
					ResXDataNode node = new ResXDataNode(lg.strKey, lg.strValue);
					node.Comment = lg.strComment;
					writer.AddResource(node);
				}
				writer.Generate();
				writer.Close();
				
				return true;
			}
			catch(Exception e)
			{
				// Any failure while writing gives false; the finally block still closes the
				// writer.
				return false;
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}
			}
		}

		/// <summary>
		/// 通过一个资源对象 和一个字符串。得到另一个中和英文的对象
		/// </summary>
		/// <param name="resx1"></param>
		/// <param name="resx2"></param>
		/// <param name="content"></param>
		/// <returns></returns>
		public static string ReadResxBystrComment(ResxDemo resx1, ResxDemo resx2, string content)
		{
			// Matches the input against resx1 values, not comments; if a matched key is absent
			// from resx2, the scan goes on to later resx1 entries.
			foreach (Language language in resx1.resxlist)
			{
				if (language.strValue == content)
				{
					foreach (Language lg in resx2.resxlist)
					{
						if (lg.strKey == language.strKey)
						{
							return lg.strValue;
						}
					}
				}
			}
			// Returned only when no resx1 value matches, or when no matching key exists in resx2.
			return "not find content";
		}

        public static List<string> ReadCurrentListBystrComment(ResxDemo resx1, ResxDemo resx2, string content)
        {
            // Collects every hit, not just the first, keeping the order found and dropping
            // repeated values.
            List<string> texts = new List<string>();
            foreach (Language language in resx1.resxlist)
            {
                if (language.strValue == content)
                {
                    foreach (Language lg in resx2.resxlist)
                    {
                        if (lg.strKey == language.strKey)
                        {
                            if (!texts.Contains(lg.strValue))
                            {
                                texts.Add(lg.strValue);
                            }
                        }
                    }
                }
            }

            return texts;
        }
        /// <summary>
        /// 通过该语言的某一解析，得到3种语言的List
        /// </summary>
        public static List<string> ReadResxBystrComment(ResxDemo resx1, ResxDemo resx2,ResxDemo resx3, string content)
		{
			// For example, if "X" is the value of keys A and B in resx1, texts gets "X", then
			// resx2[A], resx3[A], resx2[B] and resx3[B], with repeats dropped.
			List<string> texts = new List<string>();
		    
			foreach (Language language in resx1.resxlist)
			{
				if (language.strValue == content)
				{
					if (!texts.Contains(language.strValue))
					{
						texts.Add(language.strValue);
					}

					AddByLanguageMethod(resx2, texts, language);
					AddByLanguageMethod(resx3, texts, language);
					
				}
			}
			return texts;
		}

		private static void AddByLanguageMethod(ResxDemo resx, List<string> s, Language language)
		{
			// Scans the whole table rather than stopping at the first key match, so duplicate keys
			// all contribute.
			foreach (Language lg in resx.resxlist)
			{
				if (lg.strKey == language.strKey)
				{
					if (!string.IsNullOrEmpty(lg.strValue) && !s.Contains(lg.strValue))	//某些词语少，需要跳过空参数。
					{
						s.Add(lg.strValue);// 不添加空参数
					}
					 
				}
			}
		}
	}
}
