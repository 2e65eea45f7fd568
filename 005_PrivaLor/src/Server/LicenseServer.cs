/*
 * Reads and writes LicenseModel rows through MyORM.Operate; Update returns 1 on success and -1
 * when the ORM call throws, discarding the exception.
 */
using PrivaLor.Model;
using MyORM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaLor.Server
{
    public class LicenseServer
    {
        public List<LicenseModel> Get()
        {
            return MyORM.Operate.SelectMethod<LicenseModel>();
        }

        public LicenseModel GetByMac(string mac)
        {
            if (string.IsNullOrEmpty(mac)) return null;
            // A null or empty mac returns null with no query; otherwise single quotes are doubled
            // so the value stays inside the quoted filter literal.
            return MyORM.Operate.SelectMethod<LicenseModel>(string.Format("Mac ='{0}'", mac.Replace("'", "''"))).FirstOrDefault();
        }
        public int Update(LicenseModel obj)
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
