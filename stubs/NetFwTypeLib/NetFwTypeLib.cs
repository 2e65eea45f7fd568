// Plain stand-in for the Windows Firewall COM interop (NetFwTypeLib), which no registry serves: only the
// interfaces and members 005's OpenFireWall uses, written from that caller. It is not the real interop, so
// the firewall objects never cast to it: OpenFireWall's call fails (off Windows the ProgIDs do not even
// resolve) and OpenFireWall swallows the error, as it does for any firewall failure.
namespace NetFwTypeLib
{
    public enum NET_FW_ACTION_ { NET_FW_ACTION_BLOCK, NET_FW_ACTION_ALLOW }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwProfile
    {
        INetFwAuthorizedApplications AuthorizedApplications { get; }
    }

    public interface INetFwAuthorizedApplications
    {
        void Add(INetFwAuthorizedApplication app);
    }

    public interface INetFwAuthorizedApplication
    {
        string Name { get; set; }
        string ProcessImageFileName { get; set; }
        bool Enabled { get; set; }
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        NET_FW_ACTION_ Action { get; set; }
    }
}
