/*
 * Provides the same static field checks as IpDeviceUserInfoCheckService, with a Check that
 * validates and normalizes a user record holding two names and a physical address. Check trims the
 * names and requires every card number to pass isCorrectCardNum and the physical address to be all
 * digits. It then fits the physical address to INT_ADDRESS_SIZE and the logic address to 8
 * characters, and appends the record. Fields change in place, so a rejected record may already be
 * trimmed.
 */
using System;
using System.Windows;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using PrivaLor.Dravevio.Tool.Common;

namespace PrivaLor.Service
{
    public class UserInfoCheckService
    {
        /// <summary>
        /// 检查卡号是否有非法字符；
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool isCorrectCardNum(string str)
        {
            // Null or empty passes. Each comma-separated part must have at most 10 characters, and
            // its strTolong value must be nonzero and below 4294967295. In "12,99999999999" the
            // second part has 11 characters and fails.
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
            // Null throws on ToCharArray, while an empty string returns true, which matters in
            // Check because an empty physical address therefore passes. Char.IsDigit also accepts
            // non-ASCII decimal digits.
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
            // Only ASCII digits and lowercase a to z pass, so "a1" is valid and "A1" is not. Null
            // or empty is valid.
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
            // Allows digits and commas in any arrangement, so "1,,2" and "," both pass.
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
            int INT_ADDRESS_SIZE = 5;

            // A null UserName1 or UserName2 throws on Length, and nothing here catches it.
            if (userInfo.UserName1.Length > 42)
            {
                userInfo.UserName1 = userInfo.UserName1.Substring(0, 42);
            }
            if (userInfo.UserName2.Length > 42)
            {
                userInfo.UserName2 = userInfo.UserName2.Substring(0, 42);
            }


            // Card numbers are checked before the physical address, so a bad card string returns
            // false with the address untouched.
            if (!isCorrectCardNum(userInfo.CardNumStr))
            {
                return false;
            }

            // A physical address containing a non-digit is cleared to empty before returning
            // false, so the caller's record loses the bad value.
            if (!isNumeric(userInfo.PhysicalAddress))
            {
                userInfo.PhysicalAddress = "";
                return false;
            }

            if (AllStructs.SystemConfigPara.PUB_NOW_PROTOCOL == 1)
            {
                INT_ADDRESS_SIZE = 5;
            }

            // With size 5, "1234567" becomes "12345". Shorter non-empty values go through the
            // right-align helper with target length 5.
            if (userInfo.PhysicalAddress.Length > INT_ADDRESS_SIZE)
            {
                userInfo.PhysicalAddress = userInfo.PhysicalAddress.Substring(0, INT_ADDRESS_SIZE);
            }
            else
            {
                if (!String.IsNullOrEmpty(userInfo.PhysicalAddress))
                {
                    byte[] bInArr = System.Text.Encoding.ASCII.GetBytes(userInfo.PhysicalAddress);       //获取传入的字符串ASCII值数组。
                    byte[] bOutArr = GlobalUtil.fnSetStrAlignRight(bInArr, bInArr.Length, INT_ADDRESS_SIZE);  //对ASCII数组进行处理强制右对齐
                    userInfo.PhysicalAddress = Encoding.ASCII.GetString(bOutArr);
                }
            }
            if (userInfo.UserName1.Length > 42)
            {
                userInfo.UserName1 = userInfo.UserName1.Substring(0, 42);
            }
            if (userInfo.UserName2.Length > 42)
            {
                userInfo.UserName2 = userInfo.UserName2.Substring(0, 42);
            }
            // The logic address gets the same treatment with length 8.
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

            Byte[] addrInArr = System.Text.Encoding.ASCII.GetBytes(userInfo.PhysicalAddress);       //获取传入的字符串ASCII值数组。
            Byte[] addrOutArr = GlobalUtil.fnSetStrAlignRight(addrInArr, addrInArr.Length, INT_ADDRESS_SIZE);  //对ASCII数组进行处理强制右对齐

            int[] isReturn = GlobalUtil.fnConverStr2Int(addrOutArr, INT_ADDRESS_SIZE);//整数转换，失败返回空。

            // Reaching this point means the card and physical address checks both passed, and only
            // then does the record join the list.
            list.Add(userInfo);

            return true;
        }
    }
}
