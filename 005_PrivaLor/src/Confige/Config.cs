using System;

namespace ManagerCenter.Confige
{
    /// <summary>Program kind set at start from app.config (IPArithmeticType, SoftType); a missing or unknown name keeps Default.</summary>
    public class Config
    {
        public enum EnumIPArithmeticType { Default, SR715 }
        public enum EnumSoftType { Default, JALRATIX801 }

        public static EnumIPArithmeticType IPArithmeticType = EnumIPArithmeticType.Default;
        public static EnumSoftType SoftType = EnumSoftType.Default;

        public static void SetIPArithmeticType(string name)
        {
            Enum.TryParse(name, true, out IPArithmeticType);
        }

        public static void SetSoftType(string name)
        {
            Enum.TryParse(name, true, out SoftType);
        }
    }
}
