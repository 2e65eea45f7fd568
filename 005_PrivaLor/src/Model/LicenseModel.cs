/*
 * Row classes for the MyORM layer: in each class one property carries ColumnKey as the primary key
 * and every stored property carries Column. MacRecordModel is keyed by a MAC string with a counter
 * and last time, LicenseModel by an integer code, and VersonModel by a software code.
 */
using MyORM.Attribute;
using System;

namespace PrivaLor.Model
{
    public class MacRecordModel
    {
        /// <summary>
        /// 主键，mac地址
        /// </summary>
        [ColumnKey]
        [Column]
        public string Mac { get; set; }
        [Column]
        public int Counter { get; set; }

        [Column]
        public DateTime LastTime { get; set; }

    }
    /// <summary>
    /// IsActive is stored as an int, so callers test it as a number rather than as a bool.
    /// </summary>
    public class LicenseModel
    {
        /// <summary>
        /// 主键
        /// </summary>
        [ColumnKey]
        [Column]
        public int Code { get; set; }
        /// <summary>
        /// 是否激活
        /// </summary>
        [Column]
        public int IsActive { get; set; }
        /// <summary>
        /// mac地址
        /// </summary>
        [Column]
        public string Mac { get; set; }
        /// <summary>
        /// 过期时间
        /// </summary>
        [Column]
        public DateTime ExpireTime { get; set; }


        [Column]
        public int LicenseNum { get; set; }

        [Column]
        public string Type { get; set; }

    }
    /// <summary>
    /// The class name is spelled VersonModel; VersionServer looks rows up by the Software column
    /// rather than by the Code key.
    /// </summary>
    public class VersonModel
    {
        /// <summary>
        /// 主键，软件唯一代码
        /// </summary>
        /// 
        [ColumnKey]
        [Column]
        public int Code { get; set; }
        /// <summary>
        /// 用于序号
        /// </summary>
        /// 
        [Column]
        public int VersionNum { get; set; }
        /// <summary>
        /// 软件应用名称
        /// </summary>
        /// 
        [Column]
        public string Software { get; set; }
        [Column]
        public string Name { get; set; }

    }
}
