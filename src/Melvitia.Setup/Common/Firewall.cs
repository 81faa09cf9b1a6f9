using System;

using NetFwTypeLib;

namespace Melvitia.Setup.Common
{
    /** <summary>
     *  Provides information and modification methods for Windows Firewall.
     *  </summary>
     */
    public static class Firewall
    {
        public enum ProtocolEnum
        {
            Tcp,
            Udp
        }

        #region Constants
        /** <summary>
         *  Any port.
         *  </summary>
         */
        private const string ANY = "*";
        #endregion

        #region Port authorization methods
        /** <summary>
         *  Open firewall port for any ip address.
         *  </summary>
         *  <param name="portNumber">Port to be opened.</param>
         *  <param name="protocol">Enum describing protocol to be opened.</param>
         *  <param name="ruleName">Name of the rule which opens port.</param>
         */
        public static void AllowPort(int portNumber, ProtocolEnum protocol, string ruleName)
        {
            // Create P/Invoke object for firewall port.
            Type typeFwPort = Type.GetTypeFromProgID("HNetCfg.FwOpenPort", false);
            INetFwOpenPort fwPort = (INetFwOpenPort)Activator.CreateInstance(typeFwPort);

            // Initialize.
            fwPort.Enabled = true;
            fwPort.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
            fwPort.Port = portNumber;
            fwPort.Name = ruleName;

            fwPort.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;  

            if (protocol == ProtocolEnum.Udp)
            {
                fwPort.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;  
            }      

            // Create P/Invoke object for firewall rule manager.
            Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            INetFwMgr fwMgr = (INetFwMgr)Activator.CreateInstance(typeFwMgr);

           INetFwOpenPorts fwOpenPorts = fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;
           fwOpenPorts.Add(fwPort);
        }

        /** <summary>
         *  Remove firewall port.
         *  </summary>
         *  <param name="portNumber">Port to be removed.</param>
         *  <param name="protocol">Enum describing protocol to be removed.</param>
         */
        public static void RemovePort(int portNumber, ProtocolEnum protocol)
        {
            // Create P/Invoke object for firewall rule manager.
            Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            INetFwMgr fwMgr = (INetFwMgr)Activator.CreateInstance(typeFwMgr);

            INetFwOpenPorts fwOpenPorts = fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;

            NET_FW_IP_PROTOCOL_ fwIpProto = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;

            if (protocol == ProtocolEnum.Udp)
            {
                fwIpProto = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
            }         

            fwOpenPorts.Remove(portNumber, fwIpProto);
        }

        /** <summary>
         *  List of authorized ports.
         *  </summary>
         */
        public static INetFwOpenPorts ListOfAuthorizedPorts()
        {
            // Create P/Invoke object for firewall rule manager.
            Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            INetFwMgr fwMgr = (INetFwMgr)Activator.CreateInstance(typeFwMgr);

            return fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;
        }
        #endregion

        #region Rule methods
        /** <summary>
         *  Add new firewall rule.
         *  </summary>
         *  <param name="name">Rule name.</param>
         *  <param name="protocol">TCP / UDP.</param>
         *  <param name="port">Port to be set.</param>
         */
        public static void AddRule(string name, ProtocolEnum protocol, int port)
        {
            // Create P/Invoke object for firewall rule instance.
            INetFwPolicy2 fwPolicy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

            // Work with rules.
            INetFwRules rules = fwPolicy2.Rules;

            INetFwRule firewallRule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));

            firewallRule.Name        = name;
            firewallRule.Protocol    = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
            
            if (protocol == ProtocolEnum.Udp)
            {
              firewallRule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
            }

            firewallRule.LocalPorts  = port.ToString();
            firewallRule.Action      = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            firewallRule.Direction   = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            firewallRule.Enabled     = true;
            firewallRule.LocalAddresses = ANY;
            firewallRule.RemoteAddresses = ANY;
            firewallRule.RemotePorts = ANY;

            rules.Add(firewallRule);
        }

        /** <summary>
         *  Remove firewall rule.
         *  </summary>
         *  <param name="name">Name of rule to remoev.</param>
         */
        public static void RemoveRule(string name)
        {
            INetFwPolicy2 fwPolicy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

            INetFwRules rules = fwPolicy2.Rules;

            while (ExistsRule(rules, name))
            {
               rules.Remove(name);
            }
        }

        /** <summary>
         *  Check if fire wall rule has given parameters. 
         *  </summary>
         *  <param name="name">Name of rule.</param>
         *  <param name="protocol">Protocol to be set (TCP,UDP).</param>
         *  <param name="port">Local port number.</param>
         */
        public static bool IsRuleSet(string name, ProtocolEnum protocol, int port)
        {
            INetFwPolicy2 fwPolicy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

            INetFwRules rules = fwPolicy2.Rules;

            // Try to find rule with given name.
            INetFwRule rule = null;

            foreach (INetFwRule item in rules)
            {
               if (item.Name == name)
               {
                  rule = item;
                  break;
               }
            }

            // If rule does not exists.
            if (rule == null)
            {
               return false;
            }

            // Check protocol.
            if (protocol == ProtocolEnum.Tcp)
            {
               if (rule.Protocol != (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP)
               {
                  return false;
               }
            }

            if (protocol == ProtocolEnum.Udp)
            {
               if (rule.Protocol != (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP)
               {
                  return false;
               }
            }

            // Check port.
            if (rule.LocalPorts != port.ToString())
            {
               return false;
            }

            // Check condition - allow.
            if (rule.Action != NET_FW_ACTION_.NET_FW_ACTION_ALLOW)
            {
               return false;
            }

            // Check condition - inbound.
            if (rule.Direction != NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN)
            {
               return false;
            }

            // Check condition - Rule is enabled.
            if (!rule.Enabled)
            {
               return false;
            }

            // Check condition - Local address condition.
            if (rule.LocalAddresses != ANY)
            {
               return false;
            }

            // Check condition - Remote address condition.
            if (rule.RemoteAddresses != ANY)
            {
               return false;
            }

            // Check condition - Remote port condition.
            if (rule.RemotePorts != ANY)
            {
               return false;
            }

            // Return positive result.
            return true;
        }

        /** <summary>
         *  Check if firewall rule already exists.
         *  </summary>
         *  <param name="rules">Existing rules.</param>
         *  <param name="name">Name of rule to check.</param>
         *  <returns>True if rule exists, false if rule does not exist.</returns>
         */
        private static bool ExistsRule(INetFwRules rules, string name)
        {
            foreach (INetFwRule rule in rules)
            {
                if (rule.Name == name)
                {
                    return true;
                }
            }

            // If reached here, rule does not exist.
            return false;
        }
        #endregion
    }
}
