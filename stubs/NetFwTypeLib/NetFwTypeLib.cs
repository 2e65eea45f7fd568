// Stand-in for the Windows Firewall COM interop (NetFwTypeLib from FirewallAPI.dll), which no registry serves:
// only the interfaces and members 005's OpenFireWall uses, as IDispatch interfaces with the type library's
// GUIDs and DISPIDs, so the calls reach the real HNetCfg objects on Windows. Off Windows the ProgIDs do not
// resolve and OpenFireWall swallows the error.
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    public enum NET_FW_ACTION_ { NET_FW_ACTION_BLOCK = 0, NET_FW_ACTION_ALLOW = 1, NET_FW_ACTION_MAX = 2 }

    [ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwMgr
    {
        [DispId(1)] INetFwPolicy LocalPolicy { get; }
    }

    [ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwPolicy
    {
        [DispId(1)] INetFwProfile CurrentProfile { get; }
    }

    [ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwProfile
    {
        [DispId(10)] INetFwAuthorizedApplications AuthorizedApplications { get; }
    }

    [ComImport, Guid("644EFD52-CCF9-486C-97A2-39F352570B30"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwAuthorizedApplications
    {
        [DispId(2)] void Add(INetFwAuthorizedApplication app);
    }

    [ComImport, Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwAuthorizedApplication
    {
        [DispId(1)] string Name { get; set; }
        [DispId(2)] string ProcessImageFileName { get; set; }
        [DispId(6)] bool Enabled { get; set; }
    }

    [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwRule
    {
        [DispId(1)] string Name { get; set; }
        [DispId(18)] NET_FW_ACTION_ Action { get; set; }
    }
}
