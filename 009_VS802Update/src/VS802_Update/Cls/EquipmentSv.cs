/*
 * Reads and writes the equipment table through DBHelper. Each read builds a SELECT, runs it with
 * parameters through GetListMethod, and maps each row to an Equipment with GetEquipmentByDr. Add
 * turns a DEVICE_BASE_INFO into one inserted row, and Del empties the table. Reads return null
 * when the query fails and an empty list when it finds no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using VS802_Update.Cls;

namespace VS802_Update.Cls
{
    public class EquipmentSv : EquipmentBaseFactory
    {
        public List<Equipment> GetList()
        {
            string myselectQuery = "select * from equipment";
            return GetListMethod(myselectQuery);
        }
        public override List<Equipment> GetListByEquip_type(string equip_type)
        {
            string myselectQuery = "select * from equipment where equip_type=@equip_type ";
            return GetListMethod(myselectQuery, new MySqlParameter("@equip_type", equip_type));
        }
        public override List<Equipment> GetListByEquip_number(string equip_number)
        {
            string myselectQuery = "select * from equipment where equip_number=@equip_number ";
            return GetListMethod(myselectQuery, new MySqlParameter("@equip_number", equip_number));
        }
        /// <summary>
        /// Deletes every row, not one device, and returns true whatever happened, because
        /// operateMySql reports nothing back.
        /// </summary>
        public override bool Del()
        {
            string myQuery = "delete from equipment";
            DBHelper MysqlHelper = new DBHelper();
            MysqlHelper.operateMySql(myQuery);
            return true;
        }
        public override void Add(VS802_Update.Cls.DEVICE_BASE_INFO dev_info)
        {
            // INSERT IGNORE makes MySQL skip a row that clashes with a unique key of the table
            // instead of raising an error.
            string myQuery = "insert ignore into equipment ( equip_type,equip_number,equip_xinghao,hardware_version,software_version,MCU_version,IP,MAC,comments,sec_code,protocol) values (@equip_type,@equip_number,@equip_xinghao,@hardware_version,@software_version,@MCU_version,@IP,@MAC,@comments,@sec_code,@protocol)";
            DBHelper MysqlHelper = new DBHelper();
            // equip_type is the first address byte as two uppercase hex digits; for example, 0x32
            // gives "32", which Dev.GetDev_TypeByValueStr can read back. equip_number comes from
            // Common.ToHexString2 with arguments 1 and 5. dev_model is trimmed directly, so it
            // must not be null, while every other text field goes through ParamText.
            MysqlHelper.operateMySql(myQuery,
                new MySqlParameter("@equip_type", dev_info.dest_addr[0].ToString("X2")),
                new MySqlParameter("@equip_number", Common.ToHexString2(dev_info.dest_addr, 1, 5)),
                new MySqlParameter("@equip_xinghao", dev_info.dev_model.Trim()),
                new MySqlParameter("@hardware_version", ParamText(dev_info.hardware_version)),
                new MySqlParameter("@software_version", ParamText(dev_info.software_version)),
                new MySqlParameter("@MCU_version", ParamText(dev_info.mcu_version)),
                new MySqlParameter("@IP", ParamText(dev_info.dest_ip)),
                new MySqlParameter("@MAC", ParamText(dev_info.mac)),
                new MySqlParameter("@comments", ParamText(dev_info.comments)),
                new MySqlParameter("@sec_code", ParamText(dev_info.sec_code)),
                new MySqlParameter("@protocol", ParamText(dev_info.protocol)));
        }
        /// <summary>
        /// Turns null into an empty string, so the column gets "" instead of a null parameter
        /// value.
        /// </summary>
        static string ParamText(object value)
        {
            return value == null ? "" : value.ToString();
        }
        /// <summary>
        /// Passes the params array on, so the parameters stay bound to the SELECT. The null that
        /// DBHelper returns on failure is handed straight back.
        /// </summary>
        List<Equipment> GetListMethod(string sqlCmd, params MySqlParameter[] parameters)
        {
            DBHelper Mysql = new DBHelper();
            DataTable dt = Mysql.MySql(sqlCmd, parameters);
            if (dt != null)
            {
                List<Equipment> lst_datacollecter = new List<Equipment>();
                foreach (DataRow dr in dt.Rows)
                {
                    lst_datacollecter.Add(GetEquipmentByDr(dr));
                }
                return lst_datacollecter;
            }
            return null;
        }
        Equipment GetEquipmentByDr(DataRow dr)
        {
            Equipment obj = new Equipment();
            // The id goes through ToString first, so a non-numeric or NULL id throws
            // FormatException. DBNull in the text columns becomes an empty string.
            obj.id = Convert.ToInt32(dr["id"].ToString());
            obj.equip_type = dr["equip_type"].ToString();
            obj.equip_number = dr["equip_number"].ToString();
            obj.equip_xinghao = dr["equip_xinghao"].ToString();
            obj.hardware_version = dr["hardware_version"].ToString();
            obj.software_version = dr["software_version"].ToString();
            obj.MCU_version = dr["MCU_version"].ToString();       
            obj.IP = dr["IP"].ToString();
            obj.MAC = dr["MAC"].ToString();
            obj.comments = dr["comments"].ToString();
            obj.sec_code = dr["sec_code"].ToString();
            obj.protocol = dr["protocol"].ToString();
            return obj;
        }
    }
}
