/*
 * Runs a SQL query through DBHelper and turns each returned row into an object using an ITable
 * mapper. ServiceBase asks its subclass for that mapper in the constructor and passes it to
 * ServiceWrap<T>. The non-generic ServiceWrap runs the same loop, either creating the mapper
 * itself or taking one as an argument. Each helper returns null when the query fails and a list,
 * possibly empty, otherwise.
 */
using System.Collections.Generic;
using System.Data;

namespace VS802_Update.Cls
{
    public abstract class ServiceBase<T>
    {
        protected ITable<T> itable;
        protected abstract void SetITable();
        public ServiceBase()
        {
            // SetITable runs from the base constructor, before the body of the subclass
            // constructor. It can rely on the subclass's field initializers, but not on values set
            // in that body.
            SetITable();
        }
        /// <summary>
        /// 按建立的对象，执行mysql语句，返回对象结果集合
        /// </summary>
        public virtual List<T> QueryMySql(string Cmdsql)
        {
            return ServiceWrap<T>.Get(itable, Cmdsql);
        }
    }
    public class ServiceWrap
    {
        public static List<T> Get<O, T>(string s) where O : ITable<T>, new()
        {
            DBHelper Mysql = new DBHelper();
            DataTable dt = Mysql.MySql(s);
            if (dt != null)
            {
                // One mapper instance serves all rows, and it is created only after the query
                // succeeds.
                O obj = new O();
                List<T> lst_datacollecter = new List<T>();
                foreach (DataRow dr in dt.Rows)
                {
                    lst_datacollecter.Add(obj.GetEquipmentByDr(dr));
                }
                return lst_datacollecter;
            }
            return null;
        }

        public static List<T> Get<T>(ITable<T> obj, string s)
        {
            DBHelper Mysql = new DBHelper();
            DataTable dt = Mysql.MySql(s);
            if (dt != null)
            {
                List<T> lst_datacollecter = new List<T>();
                foreach (DataRow dr in dt.Rows)
                {
                    lst_datacollecter.Add(obj.GetEquipmentByDr(dr));
                }
                return lst_datacollecter;
            }
            return null;
        }
    }

    public class ServiceWrap<T>
    {
        public static List<T> Get(ITable<T> obj, string s)
        {
            DBHelper Mysql = new DBHelper();
            DataTable dt = Mysql.MySql(s);
            if (dt != null)
            {
                List<T> lst_datacollecter = new List<T>();
                foreach (DataRow dr in dt.Rows)
                {
                    lst_datacollecter.Add(obj.GetEquipmentByDr(dr));
                }
                return lst_datacollecter;
            }
            return null;
        }
    }
}
