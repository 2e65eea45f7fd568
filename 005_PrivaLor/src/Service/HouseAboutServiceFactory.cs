/*
 * Lazily creates one shared house-option service. It picks HouseAboutService_SR715 when the
 * configured IP arithmetic type is SR715, and the base service otherwise.
 */
using PrivaLor.ComEnum;
using PrivaLor.Data;
using ManagerCenter.Confige;

namespace PrivaLor.Service
{
    public class HouseAboutServiceFactory
    {
        private static HouseAboutServiceBase houseAboutServiceBase;

        public static HouseAboutServiceBase CreatInstance()
        {
            // The choice is made only on the first call and cached in the static field, so a later
            // configuration change does not swap the instance.
            if (houseAboutServiceBase == null)
            {
                if (ManagerCenter.Confige.Config.IPArithmeticType == ManagerCenter.Confige.Config.EnumIPArithmeticType.SR715)
                {
                    houseAboutServiceBase = new HouseAboutService_SR715();
                }
                else
                {
                    houseAboutServiceBase = new HouseAboutServiceBase();
                }
            }
            return houseAboutServiceBase;
        }
    }
}
