namespace PrivaLor
{
    /// <summary>
    /// 编码类型
    /// </summary>
    public enum ENCODE_TYPE
    {
        /// <summary>
        /// ASCII
        /// </summary>
        ASCII = 0,

        /// <summary>
        /// GBK
        /// </summary>
        GBK = 1,

        /// <summary>
        /// Unicode
        /// </summary>
        Unicode = 2,

        /// <summary>
        /// UTF8
        /// </summary>
        UTF8 = 3
    }
}
