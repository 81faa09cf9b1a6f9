// Stand-in for the Windows Firewall type library interop (NetFwTypeLib): only the types Melvitia.Setup's Firewall.cs uses; on Windows the interop imported from FirewallAPI.dll replaces it.
using System.Collections;

namespace NetFwTypeLib
{
    public enum NET_FW_SCOPE_
    {
        NET_FW_SCOPE_ALL = 0
    }

    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17
    }

    /// <summary>
    /// The real library also defines NET_FW_ACTION_BLOCK (0); this stub has only ALLOW.
    /// </summary>
    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_ALLOW = 1
    }

    public enum NET_FW_RULE_DIRECTION_
    {
        /// <summary>
        /// The real enumeration also has NET_FW_RULE_DIR_OUT (2); this stub has only the inbound
        /// direction.
        /// </summary>
        NET_FW_RULE_DIR_IN = 1
    }

    public interface INetFwOpenPort
    {
        bool Enabled { get; set; }
        NET_FW_SCOPE_ Scope { get; set; }
        int Port { get; set; }
        string Name { get; set; }
        NET_FW_IP_PROTOCOL_ Protocol { get; set; }
    }

    public interface INetFwOpenPorts : IEnumerable
    {
        void Add(INetFwOpenPort port);
        void Remove(int portNumber, NET_FW_IP_PROTOCOL_ ipProtocol);
    }

    public interface INetFwProfile
    {
        INetFwOpenPorts GloballyOpenPorts { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        int Protocol { get; set; }
        string LocalPorts { get; set; }
        string RemotePorts { get; set; }
        string LocalAddresses { get; set; }
        string RemoteAddresses { get; set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        bool Enabled { get; set; }
        NET_FW_ACTION_ Action { get; set; }
    }

    public interface INetFwRules : IEnumerable
    {
        void Add(INetFwRule rule);
        void Remove(string name);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }
}
