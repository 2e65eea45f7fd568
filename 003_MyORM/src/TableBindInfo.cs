/*
 * Holds how one object type maps to a table: its name, attribute, field bindings and field-name
 * list, each null until assigned.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace MyORM
{
    /// <summary>
    /// 对象和数据库关系
    /// </summary>
    public class TableBindInfo
    {
        public string TableName = null;
        public Type ObjectType = null;
        public TableAttribute Attribute = null;
        public FieldBindInfo[] Fields = null;
        public string FieldNameList = null;

    }
}
