/*
 * Looks up, inserts and updates MacRecordModel rows through MyORM.Operate; Add and Update return 1
 * on success and -1 when the ORM call throws.
 */
using PrivaLor.Model;
using MyORM;
using System;
using System.Linq;

namespace PrivaLor.Server
{
    public class MacRecordServer
    {
        public MacRecordModel GetByMac(string mac)
        {
            // A null mac is queried as an empty string, unlike LicenseServer.GetByMac, which
            // returns null; quotes are doubled for the filter literal.
            return MyORM.Operate.SelectMethod<MacRecordModel>(string.Format("Mac ='{0}'", (mac ?? string.Empty).Replace("'", "''"))).FirstOrDefault();
        }
        public int Add(MacRecordModel obj)
        {
            try
            {
                MyORM.Operate.InsertMethod(obj);
            }
            catch (Exception)
            {

                return -1;
            }
            return 1;
        }
        public int Update(MacRecordModel obj)
        {
            try
            {
                MyORM.Operate.UpdateMethod(obj);
            }
            catch (Exception)
            {

                return -1;
            }
            return 1;
        }
    }
}
