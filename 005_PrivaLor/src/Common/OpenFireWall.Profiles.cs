using System;
using System.Reflection;

namespace PrivaLor.Common
{
    public partial class OpenFireWall
    {
        /// <summary>Turns the firewall of the domain, private and public profiles (NET_FW_PROFILE2_ 1, 2, 4) on or off through HNetCfg.FwPolicy2.</summary>
        private static void FirewallOperateByObject(bool domain, bool privateState, bool publicState)
        {
            Type type = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            object policy = Activator.CreateInstance(type);
            type.InvokeMember("FirewallEnabled", BindingFlags.SetProperty, null, policy, new object[] { 1, domain });
            type.InvokeMember("FirewallEnabled", BindingFlags.SetProperty, null, policy, new object[] { 2, privateState });
            type.InvokeMember("FirewallEnabled", BindingFlags.SetProperty, null, policy, new object[] { 4, publicState });
        }
    }
}
