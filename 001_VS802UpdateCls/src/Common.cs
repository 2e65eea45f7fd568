/*
 * Static helpers that write update results to the console and format bytes as hexadecimal. Each
 * Print method builds a status string and writes it with Console.Write, which adds no newline. It
 * then returns the same string, so a caller can both show it and reuse it. The two hex helpers
 * only return text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VS802_Update.Cls
{
    /// <summary>
    /// 升级模块公共方法类
    /// </summary>
    public class Common
    {
        #region 控制台打印
        /// <summary>
        /// 打印升级结果--成功
        /// </summary>
        /// <param name="dev_info_list"></param>
        public static string PrintVS802UpdateResult(List<DEVICE_INFO> dev_info_list)
        {
            // Only devices whose result flag is true are appended, each followed by a semicolon.
            // For example, IPs a (true) and b (false) give "UpdateSuccess:a;", and an empty list
            // gives "UpdateSuccess:".
            string Updating = "UpdateSuccess:";
            foreach (DEVICE_INFO one_info in dev_info_list)
            {
                if (one_info.result)
                {
                    Updating = Updating + one_info.dest_ip + ";";
                }
            }
            Console.Write(Updating);
            return Updating;
        }
        public static string PrintVS802UpdateResult(List<DEVICE_BASE_INFO> dev_base_info_list)
        {
            string Updating = "UpdateSuccess:";
            foreach (DEVICE_BASE_INFO one_info in dev_base_info_list)
            {
                // Unlike the DEVICE_INFO overload, every entry is listed, because DEVICE_BASE_INFO
                // carries no result flag.
                Updating = Updating + one_info.dest_ip+ ";";
            }
            Console.Write(Updating);
            return Updating;
        }
        /// <summary>
        /// 打印升级出错
        /// </summary>
        public static string PrintUpdateErrorByIP()
        {
            // The three numbered error printers differ only in the digit after the colon;
            // PrintUpdateError has neither colon nor digit.
            string Updating = "UpdateError:1";
            Console.Write(Updating);
            return Updating;
        }
        public static string PrintUpdateErrorByPort()
        {
            string Updating = "UpdateError:2";
            Console.Write(Updating);
            return Updating;
        }
        public static string PrintUpdateErrorByCancel()
        {
            string Updating = "UpdateError:3";
            Console.Write(Updating);
            return Updating;
        }
        public static string PrintUpdateError()
        {
            string Updating = "UpdateError";
            Console.Write(Updating);
            return Updating;
        }
        #endregion

        #region 方法
        /// <summary>
        /// 遍历出Byte数组中的每一位---十六进制
        /// 使用方法Console.WriteLine("receiveBytes是: " + Common.ByteToString(receiveBytes, receiveBytes.Length));
        /// </summary>
        /// <param name="InBytes">Byte数组</param>
        /// <param name="len">数组长度</param>
        /// <returns></returns>
        public static string ByteToString(byte[] InBytes,int len)
        {
            string OutString = "";
            // Each byte becomes two uppercase hex digits plus a trailing space, so {0x0A, 0xFF}
            // with len 2 gives "0A FF ". len must not exceed the array length.
            for (int i = 0; i < len; i++)
            {
                OutString += string.Format("{0:X2} ", InBytes[i]);
            }
            return OutString;
        }

        /// <summary>
        /// 转行成十六进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHexString2(byte[] bytes, int offset, int len)
        {
            String hexStr = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();
                // Reads bytes[offset] through bytes[offset + len - 1] with no separators, so
                // {0x01, 0xAB, 0x0C} with offset 1 and len 2 gives "AB0C". A null array returns an
                // empty string.
                for (int i = 0; i < len; i++)
                {
                    strB.Append(bytes[i + offset].ToString("X2"));
                }
                hexStr = strB.ToString();
            }
            return hexStr;
        }
        #endregion
    }
}
