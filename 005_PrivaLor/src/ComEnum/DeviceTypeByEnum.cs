/*
 * Converts a raw integer into a DeviceTypeEnum member by scanning the enum's defined values, and
 * throws ArgumentException when no member has that number.
 */
using System;

namespace PrivaLor.ComEnum
{
    public class DeviceTypeByEnum
    {
        #region 静态方法
        /// <summary>
        /// 获取设备类型
        /// </summary>
        /// <param name="itype">整数类型</param>
        /// <returns></returns>
        public static DeviceTypeEnum GetDeviceType(int itype)
        {
            // Any defined value is accepted, including one reached through an alias name; an
            // undefined number falls through to the throw.
            foreach (DeviceTypeEnum t in Enum.GetValues(typeof(DeviceTypeEnum)))
            {
                if (itype == (int)t)
                {
                    return t;
                }
            }
            throw new ArgumentException("Invalid parameter!");
        }
        #endregion
    }
}
