namespace PrivaLor.Model.SIP
{
    /// <summary>
    /// Adds no members, so a response has the same shape as BaseReq&lt;T&gt;.
    /// </summary>
    public class BaseResp<T> : BaseReq<T>
    {


    }
}
