/*
 * Callback signatures that CommBase.CreatUdpBuff stores on UdpBufferModel.
 */
namespace lib_sip_upgrade.Model
{ 
    public delegate void UdpDelegate(int sendtime);

    public delegate void UdpReceiveSuccess(UdpBufferModel pack, string destip, BaseModel<object> obj, string data);
}
