using MyORM;
using System.Security.Principal;

namespace PrivaLor.SecurityExtend.Server
{
    /// <summary>
    /// Checks membership in the Administrators role from the current token. Under UAC without
    /// elevation this returns false even for an administrator account.
    /// </summary>
    public class AuHelper
    {

        /// <summary>
        /// 是否是管理员
        /// true ：是 false ： 否。
        /// </summary>
        /// <returns></returns>
        public bool IsAdministrator()
        {
            // 获取当前用户的身份标识
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            // 使用该标识创建一个WindowsPrincipal 对象
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            // 确定该WindowsPrincipal 是否是管理员组的成员
            bool currentisAdmu = principal.IsInRole(WindowsBuiltInRole.Administrator);
            return currentisAdmu;
        }


    }
}
