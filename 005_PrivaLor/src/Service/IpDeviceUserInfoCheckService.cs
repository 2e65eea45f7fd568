/*
 * Static character and range checks for user fields, plus Check, which normalizes one user record
 * in place and appends it to the list when its card number string passes. Check trims UserName1 to
 * 42 characters and fits LogicAddress to 8. It then requires only that the card string consist of
 * digits and commas, without the isCorrectCardNum range test.
 */
using System;
using System.Windows;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using PrivaLor.Dravevio.Tool.Common;

namespace PrivaLor.Service
{
    public class IpDeviceUserInfoCheckService
    {
        /// <summary>
        /// 检查卡号是否有非法字符；
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool isCorrectCardNum(string str)
        {
            // Null or empty input counts as valid. Otherwise each comma-separated part must be at
            // most 10 characters and convert to a nonzero value below 4294967295, the largest
            // 32-bit unsigned value. The first failing part ends the scan.
            bool returnBool = true;
            if (string.IsNullOrEmpty(str))
            {
                return returnBool;
            }
            string[] arrayStr = str.Split(',');
            for (int x = 0; x < arrayStr.Count(); x++)
            {
                if (arrayStr[x].Length > 10)
                {
                    returnBool = false;
                    break;
                }
                long lngCardNum;
                lngCardNum = GlobalUtil.strTolong(arrayStr[x]);
                if (lngCardNum == 0 || lngCardNum >= 4294967295)
                {
                    returnBool = false;
                    break;
                }

            }

            return returnBool;
        }

        /// <summary>
        /// 确认是否为数字组合；
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool isNumeric(string str)
        {
            // Null input throws on ToCharArray, while an empty string returns true. Char.IsDigit
            // accepts any Unicode decimal digit, not only ASCII 0 to 9.
            char[] charArr = str.ToCharArray();

            //确认str是一个数字字符串;	
            //将字符串进行分拆		  
            int j = str.Length;
            while ((--j) >= 0)	//从最后一位开始，一次判断是否为数字字符。
            {
                if (!Char.IsDigit(charArr[j])) //如果不是数字，返回False。
                {
                    return false;
                }
            }
            return true;	//如果全部判断了都是数字，返回True。

        }

        /// <summary>
        /// 数字和字母组成
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool isNumericAndChar(string str)
        {
            // Null or empty passes. Otherwise only ASCII digits and lowercase a to z are allowed,
            // so "ab12" passes and "Ab12" fails.
            if (string.IsNullOrEmpty(str))
            {
                return true;
            }
            int j = str.Length;
            while ((--j) >= 0)	//从最后一位开始，一次判断是否为数字字符
            {
                bool nob = false;
                if (str[j] >= '0' && str[j] <= '9')
                {
                    nob = true;
                }
                bool beb = false;
                if (str[j] >= 'a' && str[j] <= 'z')
                {
                    beb = true;
                }
                if (!beb && !nob)
                {
                    return false;
                }
            }
            return true;	//如果全部判断了都是数字或小写字母，返回True。
        }

        public static bool isNumericAndSatement(string str)
        {
            // Null or empty is valid; otherwise only digits and commas are allowed. "12,,3" passes
            // but "12 3" fails, and segment lengths and values are not checked.
            if (string.IsNullOrEmpty(str))
            {
                return true;
            }
            int j = str.Length;
            while ((--j) >= 0)	//从最后一位开始，一次判断是否为数字字符
            {
                if (!Char.IsDigit(str[j]) && (str[j] != ','))
                {
                    return false;
                }
            }
            return true;	//如果全部判断了都是数字,逗号，返回True。
        }


        /// <summary>
        /// 检查是否合法的数据；
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool Check(PrivaLor.Model.UserInfo userInfo, ObservableCollection<PrivaLor.Model.UserInfo> list)
        {
            // Fields are changed in place before the card check, so a rejected record still comes
            // back trimmed and aligned. A null UserName1 or LogicAddress throws on Length, and
            // nothing here catches it.
            if (userInfo.UserName1.Length > 42)
            {
                userInfo.UserName1 = userInfo.UserName1.Substring(0, 42);
            }

            if (userInfo.UserName1.Length > 42)
            {
                userInfo.UserName1 = userInfo.UserName1.Substring(0, 42);
            }
            // A longer address keeps its first 8 characters. A shorter non-empty one goes through
            // the right-align helper with a target of 8, and an empty one is left as it is.
            if (userInfo.LogicAddress.Length > 8)
            {
                userInfo.LogicAddress = userInfo.LogicAddress.Substring(0, 8);
            }
            else
            {
                if (!String.IsNullOrEmpty(userInfo.LogicAddress))
                {
                    byte[] bInArr = System.Text.Encoding.ASCII.GetBytes(userInfo.LogicAddress);       //获取传入的字符串ASCII值数组。
                    byte[] bOutArr = GlobalUtil.fnSetStrAlignRight(bInArr, bInArr.Length, 8);  //对ASCII数组进行处理强制右对齐
                    userInfo.LogicAddress = Encoding.ASCII.GetString(bOutArr);
                }
            }


            //检查卡号
            if (!isNumericAndSatement(userInfo.CardNumStr))
            {
                return false;
            }

            // The record is added only after the card check passes, so a record that returned
            // false never reaches the list.
            list.Add(userInfo);

            return true;
        }
    }

}
