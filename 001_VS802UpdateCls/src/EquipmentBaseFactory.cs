using System;
using System.Collections.Generic;

namespace VS802_Update.Cls
{
    /// <summary>
    /// Device list storage filled from search results.
    /// </summary>
    public abstract class EquipmentBaseFactory
    {
        /// <summary>
        /// 根据设备类型list
        /// </summary>
        /// <returns></returns>
        public abstract List<Equipment> GetListByEquip_type(String equip_type);

        /// <summary>
        /// 根据设备号
        /// </summary>
        /// <returns></returns>
        public abstract List<Equipment> GetListByEquip_number(String equip_number);
        /// <summary>
        /// 清空表格
        /// </summary>
        /// <returns></returns>
        public abstract bool Del();

        /// <summary>
        /// 添加记录到本地列表也包含Update_history
        /// </summary>
        /// <param name="dev_info"></param>
        public abstract void Add(DEVICE_BASE_INFO dev_info);
    }
}
