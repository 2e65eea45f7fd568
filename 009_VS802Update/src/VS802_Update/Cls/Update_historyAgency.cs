/*
 * Sends each update-history call to one of two stores, chosen by the DataMode app setting. The
 * exact value "File" sends it to Data.Update_historySv; anything else, including a missing key,
 * sends it to the MySQL-backed Update_historySv. The setting is read once when an instance is
 * created. Each call builds a fresh store and passes its arguments and result straight through.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using VS802_Update.Cls;

namespace VS802_Update.Cls
{
    public class Update_historyAgency:Update_historytBaseFactory
    {
        string mode = ConfigurationManager.AppSettings["DataMode"];
        public override List<Update_history> GetList()
        {
            if (mode == "File")
            {
                return new global::Data.Update_historySv().GetList();
            }
            else
            {
                return new Update_historySv().GetList();
            }
        }
        /// <summary>
        /// The last argument is passed on unchanged. In the MySQL store, 2 means no filter on the
        /// result, and any other number is compared with the success column.
        /// </summary>
        public override List<Update_history> GetListBy(string devTypeValue, string search_number, DateTime datetime1,DateTime datetime2, int upgrade_result_comboboxSelectedIndex)
        {
            if (mode == "File")
            {
                return new global::Data.Update_historySv().GetListBy(devTypeValue,search_number,datetime1,datetime2,upgrade_result_comboboxSelectedIndex);
            }
            else
            {
                return new Update_historySv().GetListBy(devTypeValue, search_number, datetime1, datetime2, upgrade_result_comboboxSelectedIndex);
            }
        }
        public override List<Update_history> GetListByEquip_type(string equip_type)
        {
            if (mode == "File")
            {
                return new global::Data.Update_historySv().GetListByEquip_type(equip_type);
            }
            else
            {
                return new Update_historySv().GetListByEquip_type(equip_type);
            }
        }
        public override List<Update_history> GetListByEquip_number(string equip_number)
        {
            if (mode == "File")
            {
                return new global::Data.Update_historySv().GetListByEquip_number(equip_number);
            }
            else
            {
                return new Update_historySv().GetListByEquip_number(equip_number);
            }
        }
        /// <summary>
        /// Returns the store's own result, unlike EquipmenAgency.Del, which always returns true.
        /// </summary>
        public override bool Del_exceed_5000_records()
        {
            if (mode == "File")
            {
                return new global::Data.Update_historySv().Del_exceed_5000_records();
            }
            else
            {
                return new Update_historySv().Del_exceed_5000_records();
            }
        }
        public override void Add(DEVICE_INFO dev_info)
        {
            if (mode == "File")
            {
                new global::Data.Update_historySv().Add(dev_info);
            }
            else
            {
                new Update_historySv().Add(dev_info);
            }
        }
    }
}
