namespace PrivaLor.Model.SIP
{
    /// <summary>
    /// Adds no members, so a response has the same shape as BaseModel&lt;T&gt;.
    /// </summary>
    public class BaseResp<T> : lib_sip_upgrade.Model.BaseModel<T>
    {


    }
}
