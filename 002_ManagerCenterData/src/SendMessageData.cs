/*
 * Class with no fields or behavior beyond a parameterless constructor.
 */
namespace ManagerCenter.Data
{
    public class SendMessageData
    {
        public SendMessageData()
        { }

    }
}
