/*
 * Reads and trims the update_history table and adds one row for each update attempt, all through
 * DBHelper. The reads share GetListMethod, which maps each row with GetEquipmentByDr and returns
 * null on a failed query. GetListBy builds its WHERE clause from optional filters.
 * Del_exceed_5000_records reads the whole table, newest first, to find a cut-off time before
 * deleting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using VS802_Update.Cls;

namespace VS802_Update.Cls
{
  public  class Update_historySv:Update_historytBaseFactory
    {
        List<Update_history> GetListMethod(string sqlCmd, params MySqlParameter[] parameters)
        {
            DBHelper Mysql = new DBHelper();
            DataTable dt = Mysql.MySql(sqlCmd, parameters);
            if (dt != null)
            {
                List<Update_history> lst_datacollecter = new List<Update_history>();
                foreach (DataRow dr in dt.Rows)
                {
                    lst_datacollecter.Add(GetEquipmentByDr(dr));
                }
                return lst_datacollecter;
            }
            return null;
        }
        Update_history GetEquipmentByDr(DataRow dr)
        {
            Update_history obj = new Update_history();
            // Every column is read as text; only id is converted, and a non-numeric or NULL value
            // there throws.
            obj.id = Convert.ToInt32(dr["id"].ToString());
            obj.equip_type = dr["equip_type"].ToString();
            obj.equip_number = dr["equip_number"].ToString();
            obj.old_version = dr["old_version"].ToString();
            obj.new_version = dr["new_version"].ToString();
            obj.time = dr["time"].ToString();
            obj.success = dr["success"].ToString();
            return obj;
        }

        public override List<Update_history> GetList()
        {
            string myselectQuery = "select * from update_history";
            return GetListMethod(myselectQuery);
        }
        public override List<Update_history> GetListBy(string devTypeValue, string search_number, DateTime datetime1, DateTime datetime2, int upgrade_result_comboboxSelectedIndex)
        {
            // Each filter adds a clause starting with " and"; the Replace near the end removes the
            // first one after "where". The time range is always added, so the WHERE clause is
            // never empty.
            string myselectQuery = "select * from update_history where";
            string tmp1 = "";
            string tmp2 = "";
            string tmp3 = "";
            string tmp4 = "";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            if (String.IsNullOrEmpty(devTypeValue))
            {
                tmp1 = "";
            }
            else
            {
                tmp1 = " and equip_type=@equip_type";
                parameters.Add(new MySqlParameter("@equip_type", devTypeValue));
            }
            // search_number must not be null, because Length is read directly. Dashes are removed
            // before matching, so "01-02-03" is looked up as "010203".
            if (search_number.Length == 0)
            {
                tmp2 = "";
            }
            else
            {
                string str1 = search_number.Replace("-", "");
                tmp2 = " and equip_number=@equip_number";
                parameters.Add(new MySqlParameter("@equip_number", str1));
            }
            string str3 = datetime1.ToString("yyyy-MM-dd HH:mm:ss");
            string str4 = datetime2.ToString("yyyy-MM-dd HH:mm:ss");
            tmp3 = " and time>='" + str3 + "'";
            tmp3 += " and time<='" + str4 + "'";
            // Index 2 means no filter on the result. Any other index, such as 0 or 1, is compared
            // as text with success, which Add writes as "1" or "0".
            if (upgrade_result_comboboxSelectedIndex == 2)
            {
                tmp4 = "";
            }
            else
            {
                string str2 = upgrade_result_comboboxSelectedIndex.ToString();
                tmp4 = " and success='" + str2 + "'";
            }
            myselectQuery = myselectQuery + tmp1 + tmp2 + tmp3 + tmp4;
            // For example, type "32", an empty number and index 2 give "select * from
            // update_history where equip_type=@equip_type and time>='…' and time<='…'".
            myselectQuery = myselectQuery.Replace("where and", "where");
            System.Console.WriteLine(myselectQuery);
            return GetListMethod(myselectQuery, parameters.ToArray());
        }
        public override List<Update_history> GetListByEquip_type(string equip_type)
        {
            string myselectQuery = "select * from update_history where equip_type=@equip_type ";
            return GetListMethod(myselectQuery, new MySqlParameter("@equip_type", equip_type));
        }
        public override List<Update_history> GetListByEquip_number(string equip_number)
        {
            string myselectQuery = "select * from update_history where equip_number=@equip_number ";
            return GetListMethod(myselectQuery, new MySqlParameter("@equip_number", equip_number));
        }
        /// <summary>
        /// Row index 5000 of the newest-first list, the 5001st row, gives the cut-off, and rows
        /// strictly older than it are deleted. Rows with that same timestamp are kept, so more than
        /// 5000 rows may remain. With 5000 rows or fewer nothing is deleted, and a failed read
        /// returns false.
        /// </summary>
        public override bool Del_exceed_5000_records()
        {
            string myselectQuery = "select * from update_history order by time desc";
            List<Update_history> devlist = GetListMethod(myselectQuery);
            if (devlist == null)
                return false;
            if (devlist.Count > 5000)
            {
                string myQuery = "delete from update_history where time<@time";
                DBHelper MysqlHelper = new DBHelper();
                MysqlHelper.operateMySql(myQuery, new MySqlParameter("@time", devlist[5000].time));
            }
            return true;
        }
        public override void Add(VS802_Update.Cls.DEVICE_INFO dev_info)
        {
            // Writes only type, number, current time and result. The time uses the same yyyy-MM-dd
            // HH:mm:ss text as the range bounds in GetListBy.
            string myQuery = "insert ignore into update_history (equip_type,equip_number,time,success) values ('{0}','{1}','{2}','{3}')";
            myQuery = string.Format(myQuery, dev_info.dest_addr[0].ToString("X2"), Common.ToHexString2(dev_info.dest_addr, 1,5), System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), dev_info.result ? "1" : "0");
            DBHelper MysqlHelper = new DBHelper();
            MysqlHelper.operateMySql(myQuery);
        }
    }
}
