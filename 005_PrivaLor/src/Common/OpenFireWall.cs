/*
 * Registers a program path as an authorized application in the Windows Firewall through its COM
 * interfaces, under a fixed rule name. The public entry swallows every exception, so callers get
 * no signal of failure.
 */
using NetFwTypeLib;
using System;

namespace PrivaLor.Common
{
    public partial class OpenFireWall
    {
        public static void CreateFirewallProgram(string path)
        {
            string applicationPath = path;
            string ruleName = "BRIBELIA V44 CONFIG";
            try
            {
                AddFirewallRule(applicationPath, ruleName);
            }
            catch (Exception ex)
            {
            }
        }
        private static void AddFirewallRule(string applicationPath, string ruleName)
        {
            // This call runs first, so it happens even when the rule already exists.
            FirewallOperateByObject(true, true, true);
            // 创建防火墙管理对象
            NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));

            // 创建防火墙规则
            NetFwTypeLib.INetFwAuthorizedApplication appRule = (NetFwTypeLib.INetFwAuthorizedApplication)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication"));
            appRule.Name = ruleName;
            appRule.ProcessImageFileName = applicationPath;
            appRule.Enabled = true;

            // 获取防火墙规则集合
            Type firewallPolicy2Type = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            dynamic firewallPolicy2 = Activator.CreateInstance(firewallPolicy2Type);

            // 检查所有规则
            dynamic rules = firewallPolicy2.Rules;
            // Any rule whose name contains ruleName and whose action is allow counts as present,
            // whichever program it points to, and then nothing is added. Otherwise the entry is
            // added to the current profile through the HNetCfg.FwMgr interface, while this check
            // reads the HNetCfg.FwPolicy2 rule list.
            foreach (INetFwRule rule in rules)
            {
                if (rule.Name.Contains(ruleName) && rule.Action == NET_FW_ACTION_.NET_FW_ACTION_ALLOW)
                {
                    return; // 规则已存在且已允许
                }
            }
            // 添加防火墙规则
            fwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(appRule);
        }
    }
}
