/*
 * Picks one of two equipment stores at run time. When the DataMode app setting is exactly "File",
 * each call goes to Data.EquipmentSv; otherwise it goes to the MySQL-backed EquipmentSv in this
 * namespace. The setting is read once per instance, when the field initializer runs, and each call
 * creates a new store object.
 */
using System.Collections.Generic;
using System.Configuration;
using VS802_Update.Cls;

namespace VS802_Update.Cls
{
    public class EquipmenAgency: EquipmentBaseFactory
    {
        /// <summary>
        /// A missing key gives null, which is not "File", so the MySQL store is used.
        /// </summary>
        string mode = ConfigurationManager.AppSettings["DataMode"];
        public override List<Equipment> GetListByEquip_type(string equip_type)
        {
            if (mode == "File")
            {
                return new global::Data.EquipmentSv().GetListByEquip_type(equip_type);
            }
            return new EquipmentSv().GetListByEquip_type(equip_type);
        }
        public override List<Equipment> GetListByEquip_number(string equip_number)
        {
            if (mode == "File")
            {
                return new global::Data.EquipmentSv().GetListByEquip_number(equip_number);
            }
            return new EquipmentSv().GetListByEquip_number(equip_number);
        }
        public override bool Del()
        {

            if (mode == "File")
            {
                new global::Data.EquipmentSv().Del();
            }
            else
            {
                new EquipmentSv().Del();
            }
            // Returns true whichever store ran, since neither store's outcome is checked.
            return true;
        }
        public override void Add(DEVICE_BASE_INFO dev_info)
        {
            if (mode == "File")
            {
                new global::Data.EquipmentSv().Add(dev_info);
            }
            else
            {
                new EquipmentSv().Add(dev_info);
            }
        }
    }
}
