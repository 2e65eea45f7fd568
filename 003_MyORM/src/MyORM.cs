/*
 * Maps classes marked with TableAttribute and ColumnAttribute to rows of a MySQL database. Each
 * read path builds or accepts a SELECT statement or a stored-procedure call, maps result columns
 * to the bound properties by name, and returns one new object per row. The insert, update and
 * delete paths build positional "?" statements from the bound property values, one statement per
 * object. GetBindInfo turns a type's attributes into a TableBindInfo and caches it in a static
 * table keyed by type. That cache is shared by every MyORM instance and every thread, so the
 * per-field column indexes set during a read are guarded by a lock on the cached object.
 */
namespace MyORM
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Reflection;
    using System.Text;

    using MySql.Data.MySqlClient;

    /// <summary>
    /// Wraps one DbConnection supplied by the caller. Most work goes through GetBindInfo, whose
    /// cached TableBindInfo objects carry both the static mapping (table name, fields, properties)
    /// and mutable per-read state (each field's FieldIndex).
    /// </summary>
    public class MyORM
    {
        /// <summary>
        /// 获取指定类型的绑定信息对象
        /// </summary>
        /// <param name="ObjectType">类型</param>
        /// <returns>绑定信息对象</returns>		
        private TableBindInfo GetBindInfo(Type ObjectType)
        {
            if (ObjectType == null)
            {
                throw new ArgumentNullException("OjbectType");
            }

            // 是否存在缓冲对象
            TableBindInfo myBufferedInfoObj;
            // A cache hit returns the same TableBindInfo instance every time, which is what lets
            // the read methods lock on it and share its FieldIndex values.
            myBufferedInfoObj = (TableBindInfo)myBufferedInfos[ObjectType];
            if (myBufferedInfoObj != null)
            {
                return myBufferedInfoObj;
            }

            // 测试是否能读取类型特性
            TableAttribute myTableAttribute;
            myTableAttribute = (TableAttribute)Attribute.GetCustomAttribute(ObjectType, typeof(TableAttribute));
            if (myTableAttribute == null)
            {
                // Types without TableAttribute are not cached, so every call for such a type
                // repeats the attribute lookup and returns null again.
                return null;
            }

            // 测试是否制定表名
            if (myTableAttribute.Name == null)
            {
                // The attribute's Name is filled in with the class name, so a class Order marked
                // with a nameless TableAttribute maps to table Order.
                myTableAttribute.Name = ObjectType.Name;
            }

            // 创建实例并填充
            TableBindInfo myNewBindInfo = new TableBindInfo();
            myNewBindInfo.ObjectType = ObjectType;
            myNewBindInfo.Attribute = myTableAttribute;
            myNewBindInfo.TableName = myTableAttribute.Name;
            // A name of only spaces also falls back to the class name; an explicit null was
            // already replaced just above.
            if (myNewBindInfo.TableName == null || myNewBindInfo.TableName.Trim().Length == 0)
            {
                myNewBindInfo.TableName = ObjectType.Name;
            }

            StringBuilder sbCols = new StringBuilder();

            ArrayList arrFields;
            arrFields = new ArrayList();

            // Only public instance properties that carry ColumnAttribute become fields, in the
            // order reflection returns them, and that order is also the order of FieldNameList and
            // of the INSERT and UPDATE columns.
            foreach (PropertyInfo prop in ObjectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // 检测是否可能的绑定属性
                ColumnAttribute myColumnAttribute;
                myColumnAttribute = (ColumnAttribute)Attribute.GetCustomAttribute(prop, typeof(ColumnAttribute));
                if (myColumnAttribute == null)
                {
                    continue;
                }

                // As with the table, a nameless ColumnAttribute takes the property name, so
                // property UserName maps to column UserName.
                if (myColumnAttribute.Name == null)
                {
                    myColumnAttribute.Name = prop.Name;
                }

                FieldBindInfo myNewFieldBindInfo;
                myNewFieldBindInfo = new FieldBindInfo();
                myNewFieldBindInfo.Attribute = myColumnAttribute;
                myNewFieldBindInfo.FieldName = myColumnAttribute.Name;
                if (myNewFieldBindInfo.FieldName == null || myNewFieldBindInfo.FieldName.Trim().Length == 0)
                {
                    myNewFieldBindInfo.FieldName = prop.Name;
                }

                // Builds the comma-joined column list without spaces: properties Id and Name give
                // "Id,Name".
                if (sbCols.Length > 0)
                {
                    sbCols.Append(",");
                }

                sbCols.Append(FixFieldName(myNewFieldBindInfo.FieldName));

                myNewFieldBindInfo.Property = prop;
                myNewFieldBindInfo.ValueType = prop.PropertyType;
                // Every field gets the empty string returned by GetDefaultValue, whatever the
                // property type.
                myNewFieldBindInfo.DefaultValue = GetDefaultValue(prop);

                arrFields.Add(myNewFieldBindInfo);
            }

            // The fields are copied into a typed array once here; the read and write methods only
            // iterate this array.
            myNewBindInfo.Fields = (FieldBindInfo[])arrFields.ToArray(typeof(FieldBindInfo));
            myNewBindInfo.FieldNameList = sbCols.ToString();

            // Stored only after the bind info is fully built, so another caller never finds a
            // half-filled entry in the cache. Two threads building the same type at once each
            // store their own copy, and the later one stays in the cache.
            myBufferedInfos[ObjectType] = myNewBindInfo;

            return myNewBindInfo;
        }


        /// <summary>
        /// 获取指定属性的默认值
        /// </summary>
        /// <param name="p">绑定属性信息</param>
        /// <returns>默认值</returns>		
        private object GetDefaultValue(PropertyInfo p)
        {
            // Returns the empty string for every property, whatever its type.
            return "";
        }


        /// <summary>
        /// 创建一个新的指定类型的实例，并填充对象中的有关属性值
        /// </summary>
        /// <param name="ObjectType">指定的类型</param>
        /// <param name="MaxObjectCount">指定读取最大行数(0表示无限)</param>
        /// <returns>与指定类型实例同类型的对象的数组</returns>
        public object[] ReadObjects(Type ObjectType, int MaxObjectCount)
        {
            // 测试是否能读取类型特性
            TableAttribute myTableAttribute;
            // Returns null for a type with no TableAttribute, before any SQL is built or run.
            myTableAttribute = (TableAttribute)Attribute.GetCustomAttribute(ObjectType, typeof(TableAttribute));
            if (myTableAttribute == null)
            {
                return null;
            }
            // 测试是否制定表名
            if (myTableAttribute.Name == null)
            {
                myTableAttribute.Name = ObjectType.Name;
            }
            string strSQL;
            // For a type mapped to table users this runs "select * from users", and the row limit
            // is applied by the overload that reads the rows.
            strSQL = string.Format("select * from {0}", myTableAttribute.Name);
            return ReadObjects(strSQL, ObjectType, MaxObjectCount);
        }
        /// <summary>
        /// 创建一个新的指定类型的实例，并填充对象中的有关属性值
        /// </summary>
        /// <param name="ObjectType">指定的类型</param>
        /// <param name="MaxObjectCount">指定读取最大行数(0表示无限)</param>
        /// <param name="sql">执行读取记录的SQL语句</param>
        /// <returns>与指定类型实例同类型的对象的数组</returns>
        public object[] ReadObjectsBySql(Type ObjectType, int MaxObjectCount, string sql)
        {
            // 测试是否能读取类型特性
            TableAttribute myTableAttribute;
            // The attribute check only decides whether null is returned; the caller's SQL text is
            // run as given and is not tied to the mapped table.
            myTableAttribute = (TableAttribute)Attribute.GetCustomAttribute(ObjectType, typeof(TableAttribute));
            if (myTableAttribute == null)
            {
                return null;
            }
            // 测试是否制定表名
            if (myTableAttribute.Name == null)
            {
                myTableAttribute.Name = ObjectType.Name;
            }
            string strSQL;
            strSQL = sql;
            return ReadObjects(strSQL, ObjectType, MaxObjectCount);
        }
        /// <summary>
        /// 调用存储过程 的方法，该方法用来填充 指定类型的数组，并返回该数组。
        /// </summary>
        /// <param name="ObjectType">指定的类型</param>
        /// <param name="proc">存储过程的名字</param>
        /// <param name="MaxObjectCount">指定读取最大行数(0表示无限)</param>
        /// <param name="commandParameters">数据库服务器存储过程的参数列表</param>
        /// <returns>与指定类型实例同类型的对象的数组</returns>
        /// <remarks>这里命令参数组中，都是无明确参数的含义，调用时要 特别注意 参数顺序。</remarks>
        public object[] ReadObjectsByProc(Type ObjectType, string proc, int MaxObjectCount, params DbParameter[] commandParameters)
        {
            // 测试是否能读取类型特性
            TableAttribute myTableAttribute;
            // Checks the attribute and then forwards to the overload that takes the procedure name
            // first. The argument order differs between the two overloads.
            myTableAttribute = (TableAttribute)Attribute.GetCustomAttribute(ObjectType, typeof(TableAttribute));
            if (myTableAttribute == null)
            {
                return null;
            }
            // 测试是否制定表名
            if (myTableAttribute.Name == null)
            {
                myTableAttribute.Name = ObjectType.Name;
            }
            return ReadObjectsByProc(proc, ObjectType, MaxObjectCount, commandParameters);
        }
        /// <summary>
        /// 创建一个新的指定类型的实例，并填充对象中的有关属性值
        /// </summary>
        /// <param name="strStoredProcedure">存储过程的名字</param>
        /// <param name="ObjectType">指定的类型</param>
        /// <param name="MaxObjectCount">指定读取最大行数(0表示无限)</param>
        /// <param name="commandParameters">DbParameter参数数组</param>
        /// <returns>与指定类型实例同类型的对象的数组</returns>
        public object[] ReadObjectsByProc(string strStoredProcedure, Type ObjectType, int MaxObjectCount, params DbParameter[] commandParameters)
        {
            // Any exception inside this method, including the argument checks just below, is
            // caught at the end and turned into a null result rather than rethrown.
            try
            {
                if (strStoredProcedure == null)
                {
                    throw new ArgumentNullException("strSQL");
                }
                if (ObjectType == null)
                {
                    throw new ArgumentNullException("ObjectType");
                }

                CheckBindInfo(ObjectType, false);
                CheckConnetion();

                //创建一个MySqlDataAdapter适配器并通过存储过程初始化
                MySqlDataAdapter oAdapter = new MySqlDataAdapter(strStoredProcedure, (MySqlConnection)this.myConnection);
                oAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                //添加参数到存储过程
                foreach (IDataParameter commandParameter in commandParameters)
                {
                    // Null entries in the params array are skipped, so passing null placeholders
                    // does not shift the parameters that follow.
                    if (commandParameter == null)
                    {
                        continue;
                    }
                    // Input and InputOutput parameters whose Value is null get DBNull.Value, so
                    // the provider sends SQL NULL. This changes the caller's parameter objects in
                    // place.
                    if ((commandParameter.Direction == ParameterDirection.InputOutput ||
                        commandParameter.Direction == ParameterDirection.Input) &&
                        (commandParameter.Value == null))
                    {
                        commandParameter.Value = DBNull.Value;
                    }
                    oAdapter.SelectCommand.Parameters.Add(commandParameter);

                }
                //创建一个DataSet对象。
                DataSet ods = new DataSet();

                // Records whether this method opened the connection, so it closes it again only in
                // that case and leaves a connection the caller opened still open.
                bool CloseConnection = false;

                if (myConnection.State != ConnectionState.Open)
                {
                    myConnection.Open();
                    CloseConnection = true;
                }

                //使用DataAdapter填充DataSet。
                oAdapter.Fill(ods, "MyTable");
                //从这个DataSet里获取数据填充数据对象生成器。
                DataTable myDataTable = ods.Tables["MyTable"];

                //关闭由本方法打开的连接
                if (CloseConnection)
                {
                    myConnection.Close();
                }

                // All rows are already buffered in the DataTable, so the objects are built after
                // the connection has been closed.
                ArrayList myRetArray;
                myRetArray = new ArrayList();

                //添加自已的处理
                lock (this.GetBindInfo(ObjectType))
                {
                    {
                        // Runs under a lock on the cached TableBindInfo because FieldIndex lives
                        // on the shared field objects; two concurrent reads of the same type with
                        // different column layouts would otherwise overwrite each other's indexes.
                        TableBindInfo info;
                        info = this.GetBindInfo(ObjectType);

                        foreach (FieldBindInfo infoItem in info.Fields)
                        {
                            // Resetting to -1 first clears indexes left over from an earlier read
                            // of this type. Any field that no column matches stays at -1 and is
                            // skipped when values are read.
                            infoItem.FieldIndex = -1;
                        }

                        int iColOrdinal;
                        iColOrdinal = 0;
                        foreach (DataColumn column in myDataTable.Columns)
                        {
                            string colName;
                            colName = column.ColumnName;

                            foreach (FieldBindInfo infoItem in info.Fields)
                            {
                                if (EqualsFieldName(colName, infoItem.FieldName))
                                {
                                    // Matching ignores case. If two columns match one field, the
                                    // later column wins: columns ID, Name, name give field Name
                                    // the index 2.
                                    infoItem.FieldIndex = iColOrdinal;
                                }
                            }
                            iColOrdinal++;
                        }
                    }

                    foreach (DataRow row in myDataTable.Rows)
                    {
                        object myRowObject;
                        // Needs a public parameterless constructor on the type; Activator throws
                        // otherwise, and the outer catch then returns null.
                        myRowObject = System.Activator.CreateInstance(ObjectType);
                        // An object is kept only if at least one property was assigned, so rows
                        // where no column matched produce no object.
                        if (this.InnerReadValues(myRowObject, this.GetBindInfo(ObjectType), row) > 0)
                        {
                            myRetArray.Add(myRowObject);
                        }

                        // The limit counts kept objects rather than rows: with MaxObjectCount 2,
                        // if the first row sets no property, rows two and three fill the result. A
                        // value of 0 or less reads every row.
                        if (MaxObjectCount > 0 && myRetArray.Count == MaxObjectCount)
                        {
                            break;
                        }
                    }
                }

                return myRetArray.ToArray();
            }
            catch (System.Exception)
            {
                // Hides the cause of the failure; a caller sees only null, the same result as for
                // a type without TableAttribute.
                return null;
            }
        }
        /// <summary>
        /// 创建一个新的指定类型的实例，并填充对象中的有关属性值
        /// </summary>
        /// <param name="ObjectType">指定的类型</param>
        /// <param name="MaxObjectCount">指定读取最大行数(0表示无限)</param>
        /// <param name="param">附加运算。例如 Where U_Name = “NameText”</param>
        /// <returns>与指定类型实例同类型的对象的数组</returns>
        public object[] ReadObjects(Type ObjectType, int MaxObjectCount, string param)
        {
            // 测试是否能读取类型特性
            TableAttribute myTableAttribute;
            myTableAttribute = (TableAttribute)Attribute.GetCustomAttribute(ObjectType, typeof(TableAttribute));
            if (myTableAttribute == null)
            {
                return null;
            }
            // 测试是否制定表名
            if (myTableAttribute.Name == null)
            {
                myTableAttribute.Name = ObjectType.Name;
            }
            string strSQL;
            // Param is inserted after "where" exactly as written, so "U_Name = 'Tom'" gives
            // "select * from users where U_Name = 'Tom'".
            strSQL = string.Format("select * from {0} where {1}", myTableAttribute.Name, param);
            return ReadObjects(strSQL, ObjectType, MaxObjectCount);
        }
        /// <summary>
        /// 创建一个新的指定类型的实例，并填充对象中的有关属性值
        /// </summary>
        /// <param name="ObjectType">指定的类型</param>
        /// <param name="MaxObjectCount">指定读取最大行数(0表示无限)</param>
        /// <param name="sql">附加运算。例如 select * from test limit 1,1</param>
        /// <returns>与指定类型实例同类型的对象的数组</returns>
        public object[] ReadObjectsBySQL(Type ObjectType, int MaxObjectCount, string sql)
        {
            string strSQL;
            // Unlike ReadObjectsBySql, this variant does not check for TableAttribute and passes
            // the statement straight to the reader overload.
            strSQL = sql;
            return ReadObjects(strSQL, ObjectType, MaxObjectCount);
        }
        /// <summary>
        /// 创建一个新的指定类型的实例，并填充对象中的有关属性值
        /// </summary>
        /// <param name="ObjectType">指定的类型</param>
        /// <param name="MaxObjectCount">指定读取最大行数(0表示无限)</param>
        /// <param name="param">附加运算。例如 "group by a"</param>
        /// <returns>与指定类型实例同类型的对象的数组</returns>
        public object[] ReadObjectsNoWhere(Type ObjectType, int MaxObjectCount, string param)
        {
            // 测试是否能读取类型特性
            TableAttribute myTableAttribute;
            myTableAttribute = (TableAttribute)Attribute.GetCustomAttribute(ObjectType, typeof(TableAttribute));
            if (myTableAttribute == null)
            {
                return null;
            }
            // 测试是否制定表名
            if (myTableAttribute.Name == null)
            {
                myTableAttribute.Name = ObjectType.Name;
            }
            string strSQL;
            // Param follows the table name with no keyword added, so "group by a" gives "select *
            // from users group by a", and an empty param gives a plain select.
            strSQL = string.Format("select * from {0} {1}", myTableAttribute.Name, param);
            return ReadObjects(strSQL, ObjectType, MaxObjectCount);
        }


        /// <summary>
        /// 创建一个新的指定类型的实例，并填充对象中的有关属性值
        /// </summary>
        /// <param name="strSQL">执行读取记录的SQL语句</param>
        /// <param name="ObjectType">指定的类型</param>
        /// <param name="MaxObjectCount">指定读取最大行数(0表示无限)</param>
        /// <returns>与指定类型实例同类型的对象的数组</returns>
        public object[] ReadObjects(string strSQL, Type ObjectType, int MaxObjectCount)
        {
            // Unlike ReadObjectsByProc, argument errors here are thrown to the caller, as are any
            // errors from running the query.
            if (strSQL == null)
            {
                throw new ArgumentNullException("strSQL");
            }

            if (ObjectType == null)
            {
                throw new ArgumentNullException("ObjectType");
            }

            this.CheckBindInfo(ObjectType, false);
            this.CheckConnetion();

            // The command is created on the stored connection without opening it, so the
            // connection must already be open before this method runs the query.
            using (IDbCommand mySqlCommand = myConnection.CreateCommand())
            {
                mySqlCommand.CommandText = strSQL;
                IDataReader myDataReader;
                // With a limit of exactly 1 the reader is asked for a single row; any other limit
                // only asks for the first result set, and the loop below stops at the limit.
                myDataReader = mySqlCommand.ExecuteReader(MaxObjectCount == 1 ? CommandBehavior.SingleRow : CommandBehavior.SingleResult);

                System.Collections.ArrayList myRetArray;
                myRetArray = new System.Collections.ArrayList();

                // 添加自已的处理
                lock (this.GetBindInfo(ObjectType))
                {
                    {
                        TableBindInfo info;
                        info = this.GetBindInfo(ObjectType);

                        // Same reset as in the procedure path: stale indexes from an earlier read
                        // of this type are cleared before the new column names are mapped.
                        foreach (FieldBindInfo infoItem in info.Fields)
                        {
                            infoItem.FieldIndex = -1;
                        }

                        for (int i = 0; i < myDataReader.FieldCount; i++)
                        {
                            string name;
                            name = myDataReader.GetName(i);
                            foreach (FieldBindInfo infoItem in info.Fields)
                            {
                                if (EqualsFieldName(name, infoItem.FieldName))
                                {
                                    // The reader ordinal is stored directly, so InnerReadValues
                                    // reads each field with reader.GetValue at that position.
                                    infoItem.FieldIndex = i;
                                }
                            }
                        }
                    }

                    while (myDataReader.Read())
                    {
                        object myRowObject = System.Activator.CreateInstance(ObjectType);
                        // Rows that set no property are dropped, and MaxObjectCount counts only
                        // the objects kept.
                        if (this.InnerReadValues(myRowObject, this.GetBindInfo(ObjectType), myDataReader) > 0)
                        {
                            myRetArray.Add(myRowObject);
                        }
                        // Breaking out leaves unread rows in the reader; Close below discards
                        // them.
                        if (MaxObjectCount > 0 && myRetArray.Count == MaxObjectCount)
                        {
                            break;
                        }

                    }

                }
                // The reader is closed only on the normal path; an exception during reading leaves
                // it to the disposal of the command when the using block ends.
                myDataReader.Close();
                return myRetArray.ToArray();
            }
        }

        /// <summary>
        /// Ordinal, case-insensitive comparison: "USER_ID" matches "user_id", and two nulls also
        /// compare equal.
        /// </summary>
        private bool EqualsFieldName(string name, string p)
        {
            return string.Equals(name, p, StringComparison.OrdinalIgnoreCase);
        }

        private void CheckBindInfo(Type ObjectType, bool p)
        {

        }

        /// <summary>
        /// 根据指定的绑定信息将读取的数据填充到指定的实例中
        /// </summary>
        /// <param name="ObjInstance">包含要填充的属性的一个实例例</param>
        /// <param name="info">绑定信息，其中包含了字段和属性对应信息以及属性类型</param>
        /// <param name="reader">数据源的一个读取器</param>
        /// <returns>执行成功赋值的次数</returns>		
        private int InnerReadValues(object ObjInstance, TableBindInfo info, IDataReader reader)
        {
            // Returns how many properties were assigned, and the callers use a result of 0 to drop
            // the row's object.
            if (ObjInstance == null)
            {
                throw new ArgumentNullException("ObjectInstance");
            }

            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            int iRetCount;
            iRetCount = 0;

            // 赋值给所有字段
            foreach (FieldBindInfo eachFixedField in info.Fields)
            {
                // Read-only properties and fields with no matching column (FieldIndex -1) are
                // skipped and not counted.
                if (eachFixedField.Property.CanWrite == false)
                {
                    continue;
                }

                if (eachFixedField.FieldIndex < 0)
                {
                    continue;
                }

                object oReadValue;
                oReadValue = reader.GetValue(eachFixedField.FieldIndex);
                // The raw column value, which may be DBNull, passes through the field's
                // FromDataBase before it is assigned.
                oReadValue = eachFixedField.FromDataBase(oReadValue);

                try
                {
                    // PropertyInfo.SetValue throws ArgumentException when the value's type does
                    // not fit the property, for example a string into an int property.
                    eachFixedField.Property.SetValue(ObjInstance, oReadValue, null);
                }
                catch (System.ArgumentException)
                {
                    // An empty string that does not fit is retried as null and still counted; any
                    // other value that does not fit leaves the property unset and is not counted.
                    if ("".Equals(oReadValue))
                    {
                        eachFixedField.Property.SetValue(ObjInstance, null, null);
                    }
                    else
                    {
                        continue;
                    }
                }

                // Only reached after an assignment succeeded, including the null retry above.
                ++iRetCount;
            }
            return iRetCount;
        }
        /// <summary>
        /// 根据指定的绑定信息将读取的数据填充到指定的实例中
        /// </summary>
        /// <param name="ObjInstance">包含要填充的属性的一个实例例</param>
        /// <param name="info">绑定信息，其中包含了字段和属性对应信息以及属性类型</param>
        /// <param name="row">数据源的一行</param>
        /// <returns>执行成功赋值的次数</returns>		
        private int InnerReadValues(object ObjInstance, TableBindInfo info, DataRow row)
        {
            if (ObjInstance == null)
            {
                throw new ArgumentNullException("ObjectInstance");
            }

            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            int iRetCount;
            iRetCount = 0;

            // 赋值给所有字段
            foreach (FieldBindInfo eachFixedField in info.Fields)
            {
                if (eachFixedField.Property.CanWrite == false)
                {
                    continue;
                }

                if (eachFixedField.FieldIndex < 0)
                {
                    continue;
                }

                object oReadValue;
                // Reads by column position, using the index set while the DataTable's columns were
                // mapped.
                oReadValue = row[eachFixedField.FieldIndex];
                oReadValue = eachFixedField.FromDataBase(oReadValue);

                // No ArgumentException handling here, unlike the reader version; a type mismatch
                // throws out of this method and ReadObjectsByProc then returns null.
                eachFixedField.Property.SetValue(ObjInstance, oReadValue, null);
                ++iRetCount;
            }
            return iRetCount;
        }

        /// <summary>
        /// 建立对象并指定Connection
        /// </summary>
        /// <param name="myConnection">与数据库之间的连接对象</param>
        public MyORM(DbConnection myConnection)
        {
            // The connection is only stored here; this class never disposes it.
            this.myConnection = myConnection;
        }

        /// <summary>
        /// 与数据库建立的连接对象
        /// </summary>
        private DbConnection myConnection;

        #region InsertObjects
        /// <summary>
        /// 将指定对象集中的数据插入到指定的表之中
        /// </summary>
        /// <param name="Objects">对象集</param>
        /// <param name="TableName">表名，如果为 null 使用对象指定的表</param>
        /// <returns>返回插入的记录数</returns>
        public int InsertObjects(System.Collections.IEnumerable Objects, string TableName)
        {
            // Objects must not be null, but its items are read one by one and each is mapped by
            // its own runtime type.
            if (Objects == null)
            {
                throw new ArgumentNullException("Objects");
            }

            this.CheckBindInfo(Objects, false);

            ArrayList objArray;
            objArray = new ArrayList();

            // Copies the sequence first so it is enumerated only once and an empty sequence can
            // return 0 before a command is created.
            foreach (object obj in Objects)
            {
                objArray.Add(obj);
            }

            if (objArray.Count == 0)
            {
                return 0;
            }

            this.CheckConnetion();

            IDbCommand mySqlCommand;
            // One command is reused for every object and is disposed in the finally block below,
            // even if an insert throws.
            mySqlCommand = myConnection.CreateCommand();

            string oldSql;
            oldSql = null;

            int result;
            result = 0;
            try
            {
                foreach (object obj in objArray)
                {
                    TableBindInfo info;
                    // Bind info is looked up per object, so a mixed collection inserts each object
                    // into its own type's table.
                    info = this.GetBindInfo(obj.GetType());

                    string strTable;
                    strTable = TableName;
                    // A null or blank TableName falls back to the mapped table; a non-blank one
                    // overrides it for every object in the call.
                    if (strTable == null || TableName.Trim().Length == 0)
                    {
                        strTable = info.TableName;
                    }
                    ArrayList arrValuse;
                    arrValuse = new ArrayList();

                    StringBuilder sbValues;
                    sbValues = new StringBuilder();

                    StringBuilder sbFields;
                    sbFields = new StringBuilder();

                    List<FieldBindInfo> arrayFields = new List<FieldBindInfo>();

                    FieldBindInfo autoIncrementField;
                    autoIncrementField = null;

                    // The column list is built separately for each object, so objects of one type
                    // can produce different INSERT statements.
                    foreach (FieldBindInfo eachField in info.Fields)
                    {
                        // 检测是否自动增量
                        if (eachField.Attribute.IsDbGenerated)
                        {
                            // Database-generated fields are left out of the INSERT. Only the last
                            // such field in field order is kept for the write-back of the new id
                            // after the insert.
                            autoIncrementField = eachField;
                            continue;
                        }

                        if (eachField.Property.CanRead == false)
                        {
                            // Any property that cannot be read stops the whole call with this
                            // exception.
                            throw new Exception("属性 " + eachField.Property.Name + " 是不可写的");
                        }

                        object oPropValue;
                        oPropValue = eachField.Property.GetValue(obj, null);
                        // Null and DBNull properties are left out, so the database default applies
                        // to those columns: with Name "a" and Age null, only Name is inserted.
                        if (oPropValue == null || oPropValue == DBNull.Value)
                        {
                            continue;
                        }

                        // Values, fields and "?" placeholders are appended in the same order,
                        // which keeps positional parameter i bound to column i.
                        arrValuse.Add(eachField.ToDataBase(oPropValue));//转换数据库类型

                        arrayFields.Add(eachField);

                        if (sbValues.Length > 0)
                        {
                            sbValues.Append(" , ");
                            sbFields.Append(" , ");
                        }
                        sbValues.Append(" ? ");
                        sbFields.Append(FixFieldName(eachField.FieldName));
                    }

                    // For table users with fields Name and Age this gives "Insert Into users (
                    // Name , Age ) Values ( ? , ? )" apart from extra spaces.
                    sbValues.Insert(0, "Insert Into " + FixTableName(strTable) + " ( " + sbFields.ToString() + " ) Values ( ");
                    sbValues.Append(" ) ");

                    string strSql;
                    strSql = sbValues.ToString();

                    // The parameter list is rebuilt only when the SQL text changes; consecutive
                    // objects with the same non-null columns reuse the same parameter objects and
                    // only get new values.
                    if (strSql != oldSql)
                    {
                        oldSql = strSql;

                        // Clearing before adding keeps the parameter count equal to the number of
                        // "?" marks in the new text.
                        mySqlCommand.Parameters.Clear();
                        mySqlCommand.CommandText = strSql;
                        
                        // Parameters are created without names or types and are matched to the "?"
                        // marks by position alone.
                        for (int index = 0; index < arrValuse.Count; index++)
                        {
                            var item = mySqlCommand.CreateParameter();
                            mySqlCommand.Parameters.Add(item);
                        }
                    }

                    //设置参数
                    for (int index = 0; index < arrValuse.Count; index++)
                    {
                        ((IDbDataParameter)mySqlCommand.Parameters[index]).Value = arrValuse[index];
                    }

                    //执行语句
                    result += mySqlCommand.ExecuteNonQuery();
                    //获取并赋予该对象的自动增量字段
                    if (autoIncrementField != null)
                    {
                        // The new id is written back only for a MySqlCommand. For any other
                        // command type the generated field on the object is left unchanged.
                        if (mySqlCommand is MySqlCommand)
                        {
                            long retId;
                            retId = (mySqlCommand as MySqlCommand).LastInsertedId;
                            // A LastInsertedId of -1 leaves the property unchanged.
                            if (retId != -1)
                            {
                                // The id is converted to the property's type, unwrapping Nullable
                                // first: a long? property receives a long, and an int property
                                // receives 42 for id 42.
                                autoIncrementField.Property.SetValue(obj, Convert.ChangeType(retId, Nullable.GetUnderlyingType(autoIncrementField.Property.PropertyType) ?? autoIncrementField.Property.PropertyType), null);
                            }
                        }
                    }
                }
            }
            finally
            {
                {
                    // This method opens no transaction, so an exception midway leaves the rows
                    // already inserted in place.
                    mySqlCommand.Dispose();
                }
            }
            return result;
        }

        // 表名不能使用参数，因为参数只能代表数据
        /// <summary>
        /// 将指定对象集中的数据插入到指定的表之中(不抛异常)
        /// </summary>
        /// <param name="Objects">对象集</param>
        /// <param name="TableName">表名，如果为 null 使用对象指定的表</param>
        /// <returns>返回插入的记录数</returns>
        public int InsertObjectsNoEx(System.Collections.IEnumerable Objects, string TableName)
        {
            // Builds its statements like InsertObjects, but each object is handled in its own try,
            // so a failing object is skipped and the rest are still inserted.
            if (Objects == null)
            {
                throw new ArgumentNullException("Objects");
            }

            this.CheckBindInfo(Objects, false);

            ArrayList objArray;
            objArray = new ArrayList();

            foreach (object obj in Objects)
            {
                objArray.Add(obj);
            }

            if (objArray.Count == 0)
            {
                return 0;
            }

            this.CheckConnetion();

            IDbCommand mySqlCommand;
            mySqlCommand = myConnection.CreateCommand();

            string oldSql;
            oldSql = null;

            int result;
            result = 0;
            try
            {
                foreach (object obj in objArray)
                {
                    try
                    {
                        TableBindInfo info;
                        info = this.GetBindInfo(obj.GetType());

                        string strTable;
                        strTable = TableName;
                        if (strTable == null || TableName.Trim().Length == 0)
                        {
                            strTable = info.TableName;
                        }
                        ArrayList arrValuse;
                        arrValuse = new ArrayList();

                        StringBuilder sbValues;
                        sbValues = new StringBuilder();

                        StringBuilder sbFields;
                        sbFields = new StringBuilder();

                        List<FieldBindInfo> arrayFields = new List<FieldBindInfo>();

                        FieldBindInfo autoIncrementField;
                        autoIncrementField = null;

                        foreach (FieldBindInfo eachField in info.Fields)
                        {
                            // 检测是否自动增量
                            if (eachField.Attribute.IsDbGenerated)
                            {
                                autoIncrementField = eachField;
                                continue;
                            }

                            if (eachField.Property.CanRead == false)
                            {
                                throw new Exception("属性 " + eachField.Property.Name + " 是不可写的");
                            }

                            object oPropValue;
                            oPropValue = eachField.Property.GetValue(obj, null);
                            if (oPropValue == null || oPropValue == DBNull.Value)
                            {
                                continue;
                            }

                            arrValuse.Add(eachField.ToDataBase(oPropValue));//转换数据库类型

                            arrayFields.Add(eachField);

                            if (sbValues.Length > 0)
                            {
                                sbValues.Append(" , ");
                                sbFields.Append(" , ");
                            }
                            sbValues.Append(" ? ");
                            sbFields.Append(FixFieldName(eachField.FieldName));
                        }

                        sbValues.Insert(0, "Insert Into " + FixTableName(strTable) + " ( " + sbFields.ToString() + " ) Values ( ");
                        sbValues.Append(" ) ");

                        string strSql;
                        strSql = sbValues.ToString();

                        if (strSql != oldSql)
                        {
                            oldSql = strSql;

                            mySqlCommand.Parameters.Clear();
                            mySqlCommand.CommandText = strSql;

                            for (int index = 0; index < arrValuse.Count; index++)
                            {
                                var item = mySqlCommand.CreateParameter();
                                mySqlCommand.Parameters.Add(item);
                            }
                        }

                        //设置参数
                        for (int index = 0; index < arrValuse.Count; index++)
                        {
                            ((IDbDataParameter)mySqlCommand.Parameters[index]).Value = arrValuse[index];
                        }

                        //执行语句
                        result += mySqlCommand.ExecuteNonQuery();
                        //获取并赋予该对象的自动增量字段
                        if (autoIncrementField != null)
                        {
                            if (mySqlCommand is MySqlCommand)
                            {
                                long retId;
                                retId = (mySqlCommand as MySqlCommand).LastInsertedId;
                                if (retId != -1)
                                {
                                    // Here the id is cast to int, so a generated property of any
                                    // type that int cannot be assigned to fails, and the catch
                                    // below swallows that failure.
                                    autoIncrementField.Property.SetValue(obj, (int)retId, null);
                                }
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        // Swallowed errors leave no trace; the return value is the only sign that
                        // fewer rows were inserted than objects given.
                        ;
                    }
                }
            }
            finally
            {
                {
                    mySqlCommand.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts each object like InsertObjects and returns the summed affected-row count, but
        /// never reads back generated ids, so database-generated properties keep the values they
        /// had before the call. Any exception ends the call after the rows already inserted.
        /// </summary>
        public int InsertObjectsNew(System.Collections.IEnumerable Objects, string TableName)
        {
            if (Objects == null)
            {
                throw new ArgumentNullException("Objects");
            }

            this.CheckBindInfo(Objects, false);

            ArrayList objArray;
            objArray = new ArrayList();

            foreach (object obj in Objects)
            {
                objArray.Add(obj);
            }

            if (objArray.Count == 0)
            {
                return 0;
            }

            this.CheckConnetion();

            IDbCommand mySqlCommand;
            mySqlCommand = myConnection.CreateCommand();

            string oldSql;
            oldSql = null;

            int result;
            result = 0;
            try
            {
                foreach (object obj in objArray)
                {
                    TableBindInfo info;
                    info = this.GetBindInfo(obj.GetType());

                    string strTable;
                    strTable = TableName;
                    if (strTable == null || TableName.Trim().Length == 0)
                    {
                        strTable = info.TableName;
                    }
                    ArrayList arrValuse;
                    arrValuse = new ArrayList();

                    StringBuilder sbValues;
                    sbValues = new StringBuilder();

                    StringBuilder sbFields;
                    sbFields = new StringBuilder();

                    List<FieldBindInfo> arrayFields = new List<FieldBindInfo>();

                    foreach (FieldBindInfo eachField in info.Fields)
                    {
                        // 检测是否自动增量
                        if (eachField.Attribute.IsDbGenerated)
                        {
                            // Database-generated fields are skipped without being remembered,
                            // since this method does no write-back.
                            continue;
                        }

                        if (eachField.Property.CanRead == false)
                        {
                            throw new Exception("属性 " + eachField.Property.Name + " 是不可写的");
                        }

                        object oPropValue;
                        oPropValue = eachField.Property.GetValue(obj, null);
                        if (oPropValue == null || oPropValue == DBNull.Value)
                        {
                            continue;
                        }

                        arrValuse.Add(eachField.ToDataBase(oPropValue));//转换数据库类型

                        arrayFields.Add(eachField);

                        if (sbValues.Length > 0)
                        {
                            sbValues.Append(" , ");
                            sbFields.Append(" , ");
                        }
                        sbValues.Append(" ? ");
                        sbFields.Append(FixFieldName(eachField.FieldName));
                    }

                    // Produces the same prefix text as the concatenation in InsertObjects, so the
                    // oldSql comparison behaves the same way.
                    sbValues.Insert(0, string.Format(
                        "{0}{1}{2}{3}{4}"
                        , "Insert Into ", FixTableName(strTable), " ( ", sbFields.ToString(), " ) Values ( "));

                    sbValues.Append(" ) ");

                    string strSql;
                    strSql = sbValues.ToString();

                    if (strSql != oldSql)
                    {
                        oldSql = strSql;

                        mySqlCommand.Parameters.Clear();
                        mySqlCommand.CommandText = strSql;
                        for (int index = 0; index < arrValuse.Count; index++)
                        {
                            var item = mySqlCommand.CreateParameter();
                            mySqlCommand.Parameters.Add(item);
                        }
                    }

                    //设置参数
                    for (int index = 0; index < arrValuse.Count; index++)
                    {
                        ((IDbDataParameter)mySqlCommand.Parameters[index]).Value = arrValuse[index];
                    }

                    //执行语句
                    result += mySqlCommand.ExecuteNonQuery();
                }
            }
            finally
            {
                {
                    mySqlCommand.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// 从ValueType类型推导出FieldType类型( 类似于 GetSqlDbType(Type dataType) )
        /// </summary>
        /// <param name="type">ValueType类型</param>
        /// <returns>FieldType类型如 Int NVarChar DateTime等</returns>		
        private MySqlDbType GetFieldType(System.Type type)
        {
            // Maps a CLR type to a MySqlDbType by exact type comparison, so int? or long do not
            // match any branch.
            if (type == typeof(int))
            {
                return MySqlDbType.Int32;
            }
            if (type == typeof(string))
            {
                return MySqlDbType.VarChar;
            }
            if (type == typeof(DateTime))
            {
                // DateTime is mapped to VarChar, the same as string.
                return MySqlDbType.VarChar;
            }
            // Any type other than int, string or DateTime throws with the type's name in the
            // message.
            throw new System.ArgumentException(string.Format("{0}类型未知", type.ToString()));
        }



        /// <summary>
        /// 数据库特有的默认模式方法
        /// </summary>
        /// <param name="TableName2"></param>
        /// <returns></returns>
        private string FixTableName(string TableName2)
        {
            // Returns the name unchanged, so table names reach the SQL text exactly as given in
            // TableAttribute or by the caller.
            return TableName2;
        }

        /// <summary>
        /// 数据库特有的默认格式方法
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string FixFieldName(string p)
        {
            // Returns the name unchanged, so column names reach the SQL text and FieldNameList
            // exactly as given in ColumnAttribute.
            return p;
        }

        protected virtual void CheckBindInfo(System.Collections.IEnumerable Objects, bool p)
        {
        }


        #region 内部方法

        private void CheckConnetion()
        {
        }


        #endregion

        #region UpdateObjects
        /// <summary>
        /// 将指定对象集中的数据更新到数据库中				
        /// </summary>
        /// <param name="Objects">对象集</param>
        /// <returns>影响记录条数</returns>
        /// <remarks>以主键作为更新条件</remarks>		
        public int UpdateObjects(System.Collections.IEnumerable Objects)
        {
            // Each object produces one UPDATE that sets every bound field and is filtered by its
            // primary-key fields.
            if (Objects == null)
            {
                throw new ArgumentNullException("Objects");
            }

            // 检测类型绑定信息
            this.CheckBindInfo(Objects, true);
            this.CheckConnetion();

            int iRetCount;
            iRetCount = 0;

            // 创建命令
            using (IDbCommand mySqlCommand = myConnection.CreateCommand())
            {
                // Unlike the insert methods, the sequence is enumerated directly, so an empty
                // sequence simply returns 0.
                foreach (object obj in Objects)
                {
                    TableBindInfo info;
                    info = this.GetBindInfo(obj.GetType());

                    System.Collections.ArrayList arrValuse;
                    arrValuse = new System.Collections.ArrayList();

                    System.Text.StringBuilder sbValues;
                    sbValues = new System.Text.StringBuilder();

                    // Every bound field is written, including primary-key and database-generated
                    // fields and properties whose value is null.
                    foreach (FieldBindInfo eachField in info.Fields)
                    {
                        object oPropValue;
                        oPropValue = eachField.Property.GetValue(obj, null);

                        // The separator includes a line break, which is only whitespace in the SQL
                        // text.
                        if (sbValues.Length > 0)
                        {
                            sbValues.Append(" , " + Environment.NewLine);
                        }

                        sbValues.Append(FixFieldName(eachField.FieldName) + " = ? ");
                        arrValuse.Add(eachField.ToDataBase(oPropValue));
                    }

                    // With fields Id (primary key) and Name on table users this gives "Update
                    // users Set Id = ? , Name = ? Where Id = ?" apart from spacing.
                    sbValues.Insert(0, "Update " + FixTableName(info.TableName) + " Set ");

                    // 获取 Where 子句
                    string strKeysCondition;
                    // BuildCondition appends the key values after the SET values in the same list,
                    // so the values line up with the "?" marks: for the example above they are Id,
                    // Name, Id.
                    strKeysCondition = this.BuildCondition(obj, arrValuse);
                    sbValues.Append(" Where " + strKeysCondition);

                    string strSql;
                    strSql = sbValues.ToString();

                    // 重置命令
                    mySqlCommand.Parameters.Clear();
                    // Parameters are rebuilt for every object because each UPDATE carries a fresh
                    // value list.
                    mySqlCommand.CommandText = strSql;

                    // Each parameter is added before its value is set; only the order of addition
                    // matters for the positional "?" marks.
                    foreach (object eachParameter in arrValuse)
                    {
                        IDbDataParameter mySqlParameter;
                        mySqlParameter = mySqlCommand.CreateParameter();

                        mySqlCommand.Parameters.Add(mySqlParameter);
                        mySqlParameter.Value = eachParameter;

                    }

                    // Sums the rows the database reports for each statement, so an object whose
                    // key matches no row adds 0.
                    iRetCount += mySqlCommand.ExecuteNonQuery();
                }
            }
            return iRetCount;
        }

        /// <summary>
        /// 从指定的对象实例中打包出所有标记为主键的字段的值，</br>
        /// 将其加入 values 并返回一个用来描述 Where 子句的字符串
        /// </summary>
        /// <param name="obj">包含数据特征的实例</param>
        /// <param name="values">赋值字段和值的集合(精确对应)</param>
        /// <returns>描述 Where 子句的字符串</returns>
        private string BuildCondition(object obj, System.Collections.ArrayList values)
        {
            // Used by UpdateObjects and DeleteObjects. It appends to the caller's values list
            // rather than a new list, which is what keeps the key values after any values the
            // caller has already added.
            TableBindInfo info;
            info = this.GetBindInfo(obj.GetType());

            System.Text.StringBuilder sb;
            sb = new System.Text.StringBuilder();

            foreach (FieldBindInfo eachField in info.Fields)
            {
                // Only fields whose ColumnAttribute has IsPrimaryKey set take part in the
                // condition.
                if (eachField.Attribute.IsPrimaryKey == false)
                {
                    continue;
                }

                object oPropValue;
                oPropValue = eachField.Property.GetValue(obj, null);
                // A null or DBNull key value throws, so an UPDATE or DELETE is never built with a
                // missing key.
                if (oPropValue == null || DBNull.Value.Equals(oPropValue))
                {
                    throw new Exception("关键字段属性 " + eachField.Property.Name + " 未指定值");
                }

                if (sb.Length > 0)
                {
                    sb.Append(" And ");
                }

                sb.Append(FixFieldName(eachField.FieldName));
                sb.Append(" = ? ");
                // Key values go through ToDataBase just like the SET values, so both sides of the
                // statement use the same conversion.
                values.Add(eachField.ToDataBase(oPropValue));

            }

            // 沒有定義任何字段
            if (sb.Length == 0)
            {
                // A type with no primary-key field throws here, so it cannot be updated or deleted
                // through this class.
                throw new Exception("类型 " + obj.GetType().FullName + " 未能生成查询条件");
            }

            return sb.ToString();
        }
        #endregion

        #region DeleteObjects

        /// <summary>
        /// 将指定对象集对应的记录从数据库中删除				
        /// </summary>
        /// <param name="Objects">对象集</param>
        /// <returns>影响记录条数</returns>
        /// <remarks>以定义为 PrimaryKey 的字段作为删除条件</remarks>		
        public int DeleteObjects(System.Collections.IEnumerable Objects)
        {
            if (Objects == null)
            {
                throw new ArgumentNullException("Objects");
            }

            this.CheckBindInfo(Objects, true);
            this.CheckConnetion();

            int iRetCount;
            iRetCount = 0;

            // 创建命令
            using (IDbCommand mySqlCommand = myConnection.CreateCommand())
            {
                // Deletes each object by its key alone; the other properties are not read.
                foreach (object obj in Objects)
                {
                    TableBindInfo info;
                    info = this.GetBindInfo(obj.GetType());

                    System.Collections.ArrayList arrValuse;
                    arrValuse = new System.Collections.ArrayList();

                    string strClause;
                    // The values list starts empty, so it holds only the key values, in field
                    // order.
                    strClause = this.BuildCondition(obj, arrValuse);

                    // For table users with key Id this gives "Delete From users Where Id = ?", and
                    // two keys give "... Where A = ? And B = ?".
                    strClause = "Delete From " + FixTableName(info.TableName) + " Where " + strClause;

                    // 重置命令
                    mySqlCommand.Parameters.Clear();
                    mySqlCommand.CommandText = strClause;

                    foreach (object eachValue in arrValuse)
                    {
                        IDbDataParameter command_parameter;
                        command_parameter = mySqlCommand.CreateParameter();

                        command_parameter.Value = eachValue;

                        mySqlCommand.Parameters.Add(command_parameter);

                    }
                    iRetCount += mySqlCommand.ExecuteNonQuery();
                }
            }
            return iRetCount;
        }

        #endregion

        #endregion

        /// <summary>
        /// Static, so every MyORM instance and thread shares one cache of bind info per type, and
        /// the code shown never removes an entry.
        /// </summary>
        private static System.Collections.Hashtable myBufferedInfos = new System.Collections.Hashtable();
    }
}
