/*
 * Reads VersonModel rows through MyORM: Get returns every row, GetBySoftware the first row whose
 * Software column equals the argument.
 */
using PrivaLor.Model;
using MyORM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaLor.Server
{
    public class VersionServer
    {
        public List<VersonModel> Get()
        {
            return MyORM.Operate.SelectMethod<VersonModel>();
        }

        public VersonModel GetBySoftware(string software)
        {
            // Null becomes an empty string and single quotes are doubled inside the literal.
            return MyORM.Operate.SelectMethod<VersonModel>(string.Format("Software ='{0}'", (software ?? string.Empty).Replace("'", "''"))).FirstOrDefault();
        }
    }
}
