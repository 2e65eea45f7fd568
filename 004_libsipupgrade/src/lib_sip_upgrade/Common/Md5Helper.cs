/*
 * Turns the MD5 digest of a byte array into a 32-character hex string in upper or lower case, and
 * returns an empty string for a null array.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace lib_sip_upgrade.Common
{
    public class Md5Helper
    {
        /// <summary>
        /// 计算md5值
        /// </summary>
        /// <param name="buff"></param>
        /// <returns></returns>
        public static string ComputeHash(byte[] buff, bool toUpper)
        {
            if (null == buff)
                return string.Empty;
            StringBuilder stringBuilder = new StringBuilder();
            using (MD5 mD = new MD5CryptoServiceProvider())
            {
                byte[] array = mD.ComputeHash(buff);
                // toUpper picks format X2 or x2, so a digest byte 0xAB becomes "AB" or "ab"; both
                // pad single digits to two characters.
                if (toUpper)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        stringBuilder.Append(array[i].ToString("X2"));
                    }
                }
                else
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        stringBuilder.Append(array[i].ToString("x2"));
                    }
                }
            }
            return stringBuilder.ToString();
        }
    }
}
