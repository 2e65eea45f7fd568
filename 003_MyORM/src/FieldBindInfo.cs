using System;
using System.Globalization;
using System.Reflection;

namespace MyORM
{
    /// <summary>
    /// 属性和字段的绑定信息, 以及读写数据库时的值转换
    /// </summary>
    public class FieldBindInfo
    {
        public string FieldName = null;
        public int FieldIndex = -1;
        public PropertyInfo Property = null;
        public Type ValueType = null;
        public object DefaultValue = null;
        public ColumnAttribute Attribute = null;

        /// <summary>
        /// 数据库的值转为属性的值: 空值给默认值, 有 ReadFormat 时按格式解析
        /// </summary>
        public object FromDataBase(object v)
        {
            if (v == null || DBNull.Value.Equals(v))
            {
                return DefaultValue;
            }
            if (ValueType.IsInstanceOfType(v))
            {
                return v;
            }
            string format = Attribute.ReadFormat;
            if (format != null && ValueType == typeof(DateTime))
            {
                return DateTime.ParseExact(Convert.ToString(v), format, CultureInfo.InvariantCulture);
            }
            if (format != null && v is IFormattable)
            {
                v = ((IFormattable)v).ToString(format, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(v, ValueType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 属性的值转为数据库的值: null 为 DBNull, 有 WriteFormat 时按格式输出
        /// </summary>
        public object ToDataBase(object v)
        {
            if (v == null)
            {
                return DBNull.Value;
            }
            if (Attribute.WriteFormat != null && v is IFormattable)
            {
                return ((IFormattable)v).ToString(Attribute.WriteFormat, CultureInfo.InvariantCulture);
            }
            return v;
        }
    }
}
