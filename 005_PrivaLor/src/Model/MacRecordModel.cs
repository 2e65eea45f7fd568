using System;

namespace PrivaLor.Model
{
    /// <summary>
    /// Mac地址记录表
    /// </summary>
    [MyORM.Table(Name = "mac_record")]
    public class MacRecordModel
    {
        /// <summary>
        /// Mac 地址
        /// </summary>
        [MyORM.Column(IsPrimaryKey = true, CanBeNull = false)]
        public string Mac { get; set; }
        /// <summary>
        /// 关联的授权
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string License_ID { get; set; }
        /// <summary>
        /// 授权key
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string License_Key { get; set; }
        /// <summary>
        /// 授权ip
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string IP { get; set; }
        /// <summary>
        /// 授权软件版本号
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string Software { get; set; }
        /// <summary>
        /// 授权硬件版本号
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string Hardware { get; set; }
        /// <summary>
        /// 是否分配过
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string IsAllot { get; set; }
        /// <summary>
        /// 授权操作时间
        /// </summary>
        [MyORM.Column()]
        public DateTime OperateTime { get; set; }
        /// <summary>
        /// 授权是否被使用过Mac地址
        /// </summary>
        [MyORM.Column(CanBeNull = true)]
        public string IsMacAllot { get; set; }
    }
}
