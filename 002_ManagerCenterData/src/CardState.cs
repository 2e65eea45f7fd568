namespace ManagerCenter.Data
{
    /// <summary>
    /// 卡注册状态
    /// </summary>
    public enum CardState
    {
        /// <summary>
        /// The numbers do not follow the order of the names: Lose is 0. These values may be stored,
        /// so renumbering would change their meaning.
        /// </summary>
        Normal = 1,     //正常使用
        Lose = 0,       //挂失
        Valid = 2,      //有效期未到之前
    }
}
