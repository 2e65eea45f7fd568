/*
 * Runs the same kind of MySQL operations as Operate, but from an instance bound to a connection
 * string given to its constructor instead of a shared static one. Each method opens its own
 * MySqlConnection from that string, makes one MyORM call, and disposes the connection when the
 * using block ends, even if the call throws. Read methods copy MyORM's object array into a
 * List<T>, or return null when the array is null. Unlike Operate, it adds SelectMethodNoWhere,
 * reads raw SQL through ReadObjectsBySql, and its InsertMethod returns the int that InsertObjects
 * gives back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using System.Linq;

namespace MyORM
{
    /// <summary>
    /// ORM框架操作类
    /// </summary>
    public class OperateWithCon
    {
        /// <summary>
        /// Private and assigned only in the constructor, so an instance always uses the same
        /// connection string. Separate instances can point at different databases side by side.
        /// </summary>
        private string con;
        /// <summary>
        /// The string is stored without any check; a null or malformed value shows up only when a
        /// method builds or opens a connection.
        /// </summary>
        public OperateWithCon(string con)
        {
            this.con = con;
        }

        /// <summary>
        /// 这个方法能完成数据库的查询，查询所有数据并且返回一个对象集合
        /// </summary>
        /// <returns>对象集合</returns>
        public List<T> SelectMethod<T>() where T : class
        {
            using (DbConnection connection = new MySqlConnection(con)) //建立数据库连接
            {
                MyORM orm = new MyORM(connection); //建立类的对象，帮助我们完成数据库的查询
                // Open must come before ReadObjects, which is the first call here that uses the
                // connection.
                connection.Open();
                object[] objs = orm.ReadObjects(typeof(T), 16777215); //这里的ReadObjects能将查询所有的数据并返回对象集合
                // A null array comes back as a null list, so callers have to check for null as
                // well as for an empty list.
                if (objs != null)
                {
                    List<T> result = new List<T>();
                    foreach (var item in objs)
                    {
                        // "as T" never throws: an element that is not a T is added as null, so the
                        // list keeps the array's length and order.
                        result.Add(item as T);
                    }
                    return result;
                }
                return null;
            }
        }
        /// <summary>
        /// 这个方法能完成数据库的查询，执行指定的SQL语句并且返回一个对象集合
        /// </summary>
        /// <returns>对象集合</returns>
        public List<T> SelectMethodBySql<T>(string sql) where T : class
        {
            using (DbConnection connection = new MySqlConnection(con)) //建立数据库连接
            {
                MyORM orm = new MyORM(connection); //建立类的对象，帮助我们完成数据库的查询
                connection.Open();
                // This calls ReadObjectsBySql, while Operate.SelectMethodBySQL calls
                // ReadObjectsBySQL. The method names also differ in case, so code that switches
                // between the two classes must change the name it calls.
                object[] objs = orm.ReadObjectsBySql(typeof(T), 16777215, sql); //这里的ReadObjectsBySql能执行SQL语句并返回对象集合
                if (objs != null)
                {
                    List<T> result = new List<T>();
                    foreach (var item in objs)
                    {
                        result.Add(item as T);
                    }
                    return result;
                }
                return null;
            }
        }


        /// <summary>
        /// 这个方法能完成数据库的查询，查询指定条件的数据并且返回一个对象集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="param">查询语句后面的参数，比如 where id=1</param>
        /// <returns></returns>
        public List<T> SelectMethod<T>(string param) where T : class
        {
            using (DbConnection connection = new MySqlConnection(con))
            {
                MyORM orm = new MyORM(connection);
                connection.Open();
                // Same path as the parameterless overload, except that param goes to ReadObjects
                // as a third argument.
                object[] objs = orm.ReadObjects(typeof(T), 16777215, param);
                if (objs != null)
                {
                    List<T> result = new List<T>();
                    foreach (var item in objs)
                    {
                        result.Add(item as T);
                    }
                    return result;
                }
                return null;
            }
        }

        /// <summary>
        /// 这个方法能完成数据库的查询，查询指定条件的数据并且返回一个对象集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="param">查询语句后面的参数</param>
        /// <returns></returns>
        public List<T> SelectMethodNoWhere<T>(string param) where T : class
        {
            using (DbConnection connection = new MySqlConnection(con))
            {
                MyORM orm = new MyORM(connection);
                connection.Open();
                // Same arguments as SelectMethod(string); the two differ only in that this one
                // sends param to ReadObjectsNoWhere instead of ReadObjects.
                object[] objs = orm.ReadObjectsNoWhere(typeof(T), 16777215, param);
                if (objs != null)
                {
                    List<T> result = new List<T>();
                    foreach (var item in objs)
                    {
                        result.Add(item as T);
                    }
                    return result;
                }
                return null;
            }
        }

        /// <summary>
        /// 这个方法能通过存储过程完成数据库的查询，并且返回一个对象集合
        /// </summary>
        /// <returns>对象集合</returns>
        public List<T> SelectMethodByProc<T>(string proc, params DbParameter[] commandParameters) where T : class
        {
            using (DbConnection connection = new MySqlConnection(con))
            {
                MyORM orm = new MyORM(connection);
                connection.Open();
                // ReadObjectsByProc takes the procedure name before the numeric argument, 65535
                // here instead of the 16777215 the plain readers pass. The caller's parameters are
                // forwarded unchanged.
                object[] objs = orm.ReadObjectsByProc(typeof(T), proc, 65535, commandParameters);
                if (objs != null)
                {
                    List<T> result = new List<T>();
                    foreach (var item in objs)
                    {
                        result.Add(item as T);
                    }
                    return result;
                }
                return null;
            }
        }

        /// <summary>
        /// 这个方法能通过存储过程分页查询数据库，并且返回一个对象集合
        /// </summary>
        /// <returns>对象集合</returns>
        public List<T> SelectMethodByProcPage<T>(string proc, int StartIndex, int PageSize, params DbParameter[] commandParameters) where T : class
        {
            // ToList copies the params array, so the caller's array is left untouched. With no
            // extra parameters, the paging pair becomes the only parameters. An explicit null
            // makes ToList throw ArgumentNullException before any connection opens.
            List<DbParameter> li = commandParameters.ToList();

            // The paging pair goes after the caller's parameters, both as Int32 with size 11. For
            // example, StartIndex 0 and PageSize 25 send @StartIndex=0, then @PageSize=25.
            li.Add(new MySqlParameter("@StartIndex", MySqlDbType.Int32, 11) { Value = StartIndex });
            li.Add(new MySqlParameter("@PageSize", MySqlDbType.Int32, 11) { Value = PageSize });
            commandParameters = li.ToArray();
            using (DbConnection connection = new MySqlConnection(con))
            {
                MyORM orm = new MyORM(connection);
                connection.Open();
                // PageSize also takes the place of the fixed numeric argument, so a page of 25
                // passes 25 here where SelectMethodByProc passes 65535.
                object[] objs = orm.ReadObjectsByProc(typeof(T), proc, PageSize, commandParameters);
                if (objs != null)
                {
                    List<T> result = new List<T>();
                    foreach (var item in objs)
                    {
                        result.Add(item as T);
                    }
                    return result;
                }
                return null;
            }
        }


        /// <summary>
        /// 这是一个用于插入一条数据的方法
        /// </summary>
        /// <param name="obj">需要插入的对象</param>
        /// <returns>插入后对象的ID</returns>
        public int InsertMethod<T>(T obj)
        {
            using (DbConnection connection = new MySqlConnection(con)) //建立数据库连接
            {
                connection.Open();
                MyORM orm = new MyORM(connection); //建立ORM框架核心类的对象
                // The int that InsertObjects returns for this one-element list is passed straight
                // back to the caller, while InsertMulMethod drops the same kind of value.
                return orm.InsertObjects(new List<T>() { obj }, null); //调用InsertObjects方法，将数据插入到数据库中去
            }
        }
        /// <summary>
        /// 这是一个用于插入多条数据的方法
        /// </summary>
        /// <param name="obj">需要插入的对象集合</param>
        public void InsertMulMethod(IEnumerable obj)
        {
            using (DbConnection connection = new MySqlConnection(con)) //建立数据库连接
            {
                connection.Open();
                MyORM orm = new MyORM(connection); //建立ORM框架核心类的对象
                // Any IEnumerable is accepted, so item types are not checked at compile time, and
                // the return value of InsertObjects is dropped.
                orm.InsertObjects(obj, null); //调用InsertObjects方法，将数据插入到数据库中去
            }
        }

        /// <summary>
        /// 这是一个用于插入多条数据的方法,不会抛异常
        /// </summary>
        /// <param name="obj">需要插入的对象集合</param>
        public void InsertMulMethodNoEx(IEnumerable obj)
        {
            using (DbConnection connection = new MySqlConnection(con)) //建立数据库连接
            {
                connection.Open();
                MyORM orm = new MyORM(connection); //建立ORM框架核心类的对象
                // Differs from InsertMulMethod only in calling InsertObjectsNoEx. Open runs
                // outside that call, so a connection failure can still throw here.
                orm.InsertObjectsNoEx(obj, null); //调用InsertObjectsNoEx方法，将数据插入到数据库中去
            }
        }



        /// <summary>
        /// 这是一个用于更新一条数据的方法
        /// </summary>
        /// <param name="obj">需要更新的对象</param>
        public void UpdateMethod<T>(T obj)
        {
            using (DbConnection connection = new MySqlConnection(con)) //建立数据库连接
            {
                connection.Open();
                MyORM orm = new MyORM(connection); //建立ORM框架核心类的对象
                // Wrapped in a one-element list like InsertMethod, but UpdateObjects takes no
                // second argument.
                orm.UpdateObjects(new List<T>() { obj }); //调用UpdateObjects方法，将数据更新到数据库中去
            }
        }

        /// <summary>
        /// 这是一个用于删除一条数据的方法
        /// </summary>
        /// <param name="obj">需要删除的对象</param>
        public void DeleteMethod<T>(T obj)
        {
            using (DbConnection connection = new MySqlConnection(con)) //建立数据库连接
            {
                connection.Open();
                MyORM orm = new MyORM(connection); //建立ORM框架核心类的对象
                orm.DeleteObjects(new List<T>() { obj }); //调用DeleteObjects方法，将数据从数据库中删除
            }
        }

        /// <summary>
        /// 这是一个用于删除多条数据的方法
        /// </summary>
        /// <param name="obj">需要删除的对象集合</param>
        public void DeleteMulMethod(IEnumerable obj)
        {
            using (DbConnection connection = new MySqlConnection(con)) //建立数据库连接
            {
                connection.Open();
                MyORM orm = new MyORM(connection); //建立ORM框架核心类的对象
                // The caller's collection goes to DeleteObjects as is, the same call DeleteMethod
                // makes with a one-element list.
                orm.DeleteObjects(obj); //调用DeleteObjects方法，将数据从数据库中删除
            }
        }
    }
}
