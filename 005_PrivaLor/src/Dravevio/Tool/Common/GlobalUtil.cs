/*
 * Static helpers that convert between strings, numbers and the byte arrays used in protocol
 * fields. The parsing and formatting methods catch every exception and return "" or 0 instead, so
 * a caller cannot tell a failed conversion from a real empty string or zero. The byte helpers
 * build big-endian integers, fixed-width ASCII digit strings and zero-padded decimal text. The
 * only shared state is the static uflag, which starts true and is not read here.
 */
namespace PrivaLor.Dravevio.Tool.Common
{
    using System;

    /// <summary>
    /// func:通用型方法
    /// </summary>
    public class GlobalUtil
    {
        /// <summary>
        /// substring
        /// </summary>
        /// <param name="scr">源字符串</param>
        /// <param name="beginIndex">开始index</param>
        /// <returns>新字符串</returns>
        public static string substring(string scr, int beginIndex)
        {
            string rtStr = "";
            try
            {
                // Returns the tail from beginIndex on; a null string or an index past the end
                // gives "".
                rtStr = scr.Substring(beginIndex);
            }
            catch
            {
                rtStr = "";
            }

            return rtStr;
        }

        /// <summary>
        /// substring
        /// </summary>
        /// <param name="scr">源字符串</param>
        /// <param name="beginIndex">开始index</param>
        /// <param name="endIndex">结束index</param>
        /// <returns>新字符串</returns>
        public static string substring(string scr, int beginIndex, int endIndex)
        {
            string rtStr = "";
            try
            {
                // The end index is exclusive: substring("ABCDEF", 1, 3) gives "BC". A null string
                // or an out-of-range value gives "".
                rtStr = scr.Substring(beginIndex, endIndex - beginIndex);
            }
            catch (Exception)
            {
                rtStr = "";
            }

            return rtStr;
        }

        /// <summary>
        /// intTostr
        /// </summary>
        /// <param name="src">int</param>
        /// <param name="radix">radix</param>
        /// <returns>string</returns>
        public static string intTostr(int src, int radix)
        {
            string rtStr = "";
            try
            {
                // Convert.ToString accepts only radix 2, 8, 10 or 16, so any other radix ends in
                // "". Negative values in base 16 come out as two's complement in lowercase: -1
                // gives "ffffffff".
                rtStr = Convert.ToString(src, radix);
            }
            catch (Exception)
            {
                rtStr = "";
            }

            return rtStr;
        }

        /// <summary>
        /// strToint
        /// </summary>
        /// <param name="src">src</param>
        /// <returns>int</returns>
        public static int strToint(string src)
        {
            int rtint = 0;
            try
            {
                // Parsing through float accepts decimal text, and Convert.ToInt32 rounds half to
                // even: "2.5" gives 2 and "3.5" gives 4. Float keeps about seven significant
                // digits, so "16777217" gives 16777216. float.Parse uses the current culture's
                // decimal separator.
                rtint = Convert.ToInt32(float.Parse(src));
            }
            catch (Exception)
            {
                rtint = 0;
            }

            return rtint;
        }

        /// <summary>
        /// strTolong
        /// </summary>
        /// <param name="src">src</param>
        /// <returns>long</returns>
        public static long strTolong(string src)
        {
            long rtlong = 0;
            try
            {
                // Accepts only whole numbers; "1.5", null or overflowing text gives 0.
                rtlong = long.Parse(src);
            }
            catch (Exception)
            {
                rtlong = 0;
            }

            return rtlong;
        }

        /// <summary>
        /// strToint
        /// </summary>
        /// <param name="src">src</param>
        /// <param name="radix">radix</param>
        /// <returns>int</returns>
        public static int strToint(string src, int radix)
        {
            int rtint = 0;

            try
            {
                // With radix 16, "FF" gives 255 and "FFFFFFFF" gives -1, since the digits fill all
                // 32 bits.
                rtint = Convert.ToInt32(src, radix);
            }
            catch (Exception)
            {
                rtint = 0;
            }

            return rtint;
        }

        /// <summary>
        /// 整数转字节串
        /// </summary>
        /// <param name="intValue">整型值</param>
        /// <returns>字节串</returns>
        public static byte[] integer2Bytes(int intValue)
        {
            // Big-endian, most significant byte first: 0x12345678 gives {0x12, 0x34, 0x56, 0x78}
            // and 258 gives {0, 0, 1, 2}.
            byte[] tempByte = new byte[4];
            tempByte[0] = (byte)((intValue & 0xFF000000) >> 24);
            tempByte[1] = (byte)((intValue & 0xFF0000) >> 16);
            tempByte[2] = (byte)((intValue & 0xFF00) >> 8);
            tempByte[3] = (byte)(intValue & 0xFF);
            return tempByte;
        }

        /// <summary>
        /// 字节串转16进制字符串
        /// </summary>
        /// <param name="b">输入的字节数组</param>
        /// <returns>转换后的字符串</returns>
        public static string bytes2HexString(byte[] b)
        {
            string ret = "";
            for (int i = 0; i < b.Length; i++)
            {
                // Two uppercase hex digits per byte with no separator: {0x0A, 0xFF} gives "0AFF";
                // an empty array gives "".
                string hex = string.Format("{0:X2}", b[i]);
                ret += hex.ToUpper();
            }

            return ret;
        }

        /// <summary>
        /// 字符串转字节串
        /// </summary>
        /// <param name="str">待转换的字节数组</param>
        /// <param name="len">原字符串长度</param>
        /// <param name="j">生成的字符串长度</param>
        /// <returns>转换后的字节数组</returns>
        public static byte[] fnSetStrAlignRight(byte[] str, int len, int j)
        {
            // The work buffer holds 16 bytes, so len must stay within 16 for the copy loop.
            byte[] b = new byte[16];
            byte[] c = new byte[j];
            int i = 0;

            for (i = 0; i < len; i++)
            {
                b[i] = str[i];
            }

            // Zero bytes inside the first len bytes become the ASCII digit '0'.
            for (i = 0; i < len; i++)
            {
                if (b[i] == 0)
                {
                    b[i] = Convert.ToByte('0');
                }
            }

            if (j > 16 || len > 16)
            {
                for (i = 0; i < j; i++)
                {
                    c[i] = b[i];
                }

                return c;
            }

            // When the source is at least as long as the target, the left j bytes are kept:
            // "123456" with len 6 and j 4 gives "1234".
            if (len >= j)
            {
                for (i = 0; i < j; i++)
                {
                    c[i] = b[i];
                }

                return c;
            }

            // When shorter, the source is shifted right and the gap filled with '0': "12" with len
            // 2 and j 5 gives "00012".
            if (len < j)
            {
                for (i = 0; i < len; i++)
                {
                    b[j - len + i] = str[i];
                }

                for (i = 0; i < j - len; i++)
                {
                    b[i] = Convert.ToByte('0');
                }

                b[j] = 0;
            }

            for (i = 0; i < j; i++)
            {
                c[i] = b[i];
            }

            return c;
        }

        /// <summary>
        /// 转换字符串到整型
        /// </summary>
        /// <param name="str">待转换的字节数组</param>
        /// <param name="j">字符串长度</param>
        /// <returns>转换后的整型</returns>
        public static int[] fnConverStr2Int(byte[] str, int j)
        {
            int[] b = new int[2];
            int f1 = 0;
            int f2 = 0;
            byte[] s = new byte[16];

            for (int i = 0; i < j; i++)
            {
                s[i] = str[i];
            }

            // Bytes are taken as ASCII digits with no check; the first two form f1: "01234" gives
            // f1 = 1.
            f1 += (s[0] - 0x30) * 10;
            f1 += s[1] - 0x30;

            // The remaining digits form f2, their count chosen by j. With j 5, "01234" gives {1,
            // 234}; any j other than 3 or 4 reads three digits the same way, so s needs at least
            // five bytes.
            if (j == 5)
            {
                f2 += (s[2] - 0x30) * 100;
                f2 += (s[3] - 0x30) * 10;
                f2 += s[4] - 0x30;
            }
            else if (j == 3)
            {
                // With j 3 the single remaining digit is scaled to hundreds: "125" gives {12,
                // 500}.
                f2 += (s[2] - 0x30) * 100;
            }
            else if (j == 4)
            {
                // With j 4 two digits remain: "0107" gives {1, 7}.
                f2 += (s[2] - 0x30) * 10;
                f2 += s[3] - 0x30;
            }
            else
            {
                f2 += (s[2] - 0x30) * 100;
                f2 += (s[3] - 0x30) * 10;
                f2 += s[4] - 0x30;
            }

            b[0] = f1;
            b[1] = f2;

            return b;
        }

        /// <summary>
        /// fnPhyAddToString
        /// </summary>
        /// <param name="str">str</param>
        /// <returns>string</returns>
        public static string fnPhyAddToString(byte[] str)
        {
            string rtstr = null;

            // The first byte is padded to two decimal digits and the second to three: {3, 45}
            // gives "03045". These are minimum widths, so {200, 255} gives "200255".
            rtstr = string.Format("{0:D2}", str[0] & 0xff) + string.Format("{0:D3}", str[1] & 0xff);

            return rtstr;
        }

        /// <summary>
        /// fnPhyAddBCDToString
        /// </summary>
        /// <param name="str">str</param>
        /// <returns>string</returns>
        public static string fnPhyAddBCDToString(byte[] str)
        {
            string rtstr = null;

            // Each byte goes through ipid.BCDToInt, is masked to its low eight bits and padded to
            // two decimal digits, and the two parts are joined.
            rtstr = string.Format("{0:D2}", ipid.BCDToInt(str[0]) & 0xff) + string.Format("{0:D2}", ipid.BCDToInt(str[1]) & 0xff);

            return rtstr;
        }

        /// <summary>
        /// u版本标志
        /// </summary>
        public static bool uflag = true;
    }
}
