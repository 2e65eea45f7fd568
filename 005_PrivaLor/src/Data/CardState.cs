namespace PrivaLor.Data
{
    /// <summary>
    /// CardState
    /// </summary>
    public enum CardState
    {
        /// <summary>
        /// 人为屏蔽Lose
        /// </summary>
        Normal = 0x01,

        /// <summary>
        /// 挂失Lose
        /// </summary>
        Lose = 0x00,

        /// <summary>
        /// 有效的
        /// </summary>
        Valid = 0x02
    }
}
