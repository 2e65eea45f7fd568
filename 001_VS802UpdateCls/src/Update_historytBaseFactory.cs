/*
 * Abstract base for update-history storage. It declares list queries, including one filtered by
 * type, number, two DateTime bounds and a selection index, plus a bool-returning delete and an Add
 * that takes a DEVICE_INFO.
 */
using System;
using System.Collections.Generic;

namespace VS802_Update.Cls
{
    public abstract class Update_historytBaseFactory
    {
        public abstract List<Update_history> GetList();

        public abstract List<Update_history> GetListBy(string devTypeValue, string search_number, DateTime datetime1, DateTime datetime2, int upgrade_result_comboboxSelectedIndex);

        public abstract List<Update_history> GetListByEquip_type(String equip_type);

        public abstract List<Update_history> GetListByEquip_number(String equip_number);

        public abstract bool Del_exceed_5000_records();

        public abstract void Add(DEVICE_INFO dev_info);
    }
}
