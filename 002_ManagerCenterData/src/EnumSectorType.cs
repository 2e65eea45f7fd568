/*
 * Five zone types, 0 to 4, each labeled with a MarkAttribute.
 */
namespace ManagerCenter.Data
{
    public enum EnumSectorType
    {
        [Mark("24小时防区")]
       Type00  = 0,
        [Mark("延时防区")]
        Type01 = 1,
        [Mark("跟随防区")]
        Type02 = 2,
        [Mark("即时防区")]
        Type03 = 3,
        [Mark("交叉防区")]
        Type04 = 4,
    }
}
