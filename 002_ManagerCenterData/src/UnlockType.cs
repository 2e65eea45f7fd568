/*
 * CloudData only wraps the UnlockType enum, which lists unlock methods with MarkAttribute labels
 * in two ranges: 0 to 15, and 129 to 140 with the top bit set, as the binary comments show.
 */
namespace ManagerCenter.Data
{
    public class CloudData
    {
        public enum UnlockType
        {
          [Mark("非注册卡")]  Type00 = 0,
          [Mark("住户卡")]  Type01 = 1,
          [Mark("巡更卡")]  Type02 = 2,
          [Mark("临时卡")]  Type03 = 3,
          [Mark("二维码开锁")]  Type04 = 4,
          [Mark("随机密码开锁")]  Type05 = 5,
          [Mark("云对讲开锁")]  Type06 = 6,
          //7,8暂时保留为定义
          Type07 = 7,
          /// <summary>
          /// Type07 and Type08 carry no Mark, so
          /// EnumHelper&lt;MarkAttribute&gt;.GetDescriptionDictionary leaves them out and
          /// GetDescription returns an empty string for them.
          /// </summary>
          Type08 = 8,
          [Mark("微信开锁")]  Type09 = 9,
          [Mark("室内机密码开锁")] Type0a = 10,
          [Mark("公共密码开锁")] Type0b = 11,
          [Mark("管理机开锁")]  Type0c = 12,
          [Mark("室内机开锁")] Type0d = 13,
          [Mark("出门按钮开锁")] Type0e = 14,
          [Mark("人脸识别开锁")] Type0f = 15,
          /// <summary>
          /// Several labels recur from the low range, e.g. 室内机密码开锁 at both 10 and 130, so a label
          /// alone does not identify one value.
          /// </summary>
          [Mark("刷卡开锁")] Type81 = 129, //10000001
          [Mark("室内机密码开锁")] Type82 = 130,//10000010
          [Mark("公共密码开锁")] Type83 = 131,//10000011
          [Mark("通话开锁")] Type84 = 132,//10000100
          [Mark("门内开锁")] Type85 = 133,//10000101
          [Mark("二维码开锁")] Type86 = 134,//10000110
          [Mark("随机密码开锁")] Type87 = 135,//10000111
          [Mark("紧急开锁")] Type88 = 136,//10001000

          [Mark("微信开锁")] Type89 = 137,//10001001
          [Mark("App开锁")] Type8a = 138,//10001010
          [Mark("蓝牙开锁")] Type8b = 139,//10001011
          [Mark("人脸识别开锁")] Type8c = 140,//10001100


        }
    }
}
