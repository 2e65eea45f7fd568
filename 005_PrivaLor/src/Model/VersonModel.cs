/*
 * Maps the Version table through MyORM attributes. Software and Hardware are both marked as
 * primary key, making a composite key.
 */
using System;

namespace PrivaLor.Model
{
    [MyORM.Table(Name = "Version")]
    public class VersonModel
    {
        /// <summary>
        /// 软件类别
        /// </summary>
        [MyORM.Column(IsPrimaryKey = true, CanBeNull = false)]
        public string Software { get; set; }
        /// <summary>
        /// 硬件类别
        /// </summary>
        [MyORM.Column(IsPrimaryKey = true, CanBeNull = false)]
        public string Hardware { get; set; }
    }
}
