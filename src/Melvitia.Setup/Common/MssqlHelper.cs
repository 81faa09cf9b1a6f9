using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Win32;

namespace Melvitia.Setup.Common
{
    /** <summary>
     *  Helper for Microsoft SQL server instance of database.
     *  </summary>
     */
    public static class MssqlHelper
    {
        #region Public methods
        /** <summary>
         *  Get description about local MSSQL instances.
         *  </summary>
         *  <returns>List of infrormational objects, each
         *  of them decribes one MSSQL instance.</returns>
         */
        public static List<MssqlInstanceInfo> GetInfoAboutAllLocalMssqlInstances() 
        {
            // "Empty" list of informational objects.
            List<MssqlInstanceInfo> instanceList = new List<MssqlInstanceInfo>();

            // List of registries.
            List<RegistryView> registryList = new List<RegistryView>()
            {
                RegistryView.Registry32
            };

            // Is it 64 bit OS? Then add 64 bit registry too.
            if (Environment.Is64BitOperatingSystem)
            {
                registryList.Add(RegistryView.Registry64);
            }

            // Go through both 32 bit and 64 bit MSSQL instance registries.
            foreach(RegistryView item in registryList)
            { 
                // Get access to registry.
                using (RegistryKey mainKey = 
                        RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, item))
                {
                    // Get access to sub key containing MSSQL instance names.
                   using (RegistryKey subKey = mainKey.OpenSubKey(
                                  @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
                   {
                        // If key to inatance names does not exist continue with analysis,
                        // MSSQL is not installed on current machine.
                        if (subKey == null)
                        {
                           continue;
                        }

                        // Get value names.
                        string[] valNameArr = subKey.GetValueNames();

                        // Add informational object for each instance not yet in the list.
                       foreach (string instanceName in valNameArr)
                       {
                           if (!instanceList.Any(instance => instance.Name == instanceName))
                           {
                               MssqlInstanceInfo instanceInfo = new MssqlInstanceInfo()
                               {
                                  Name = instanceName,
                                  RegKeyName = (string)subKey.GetValue(instanceName),
                                  Is64Bit = (item == RegistryView.Registry64)
                               };
                               instanceList.Add(instanceInfo);
                           }
                       }
                    }
                }
            }

            // Get detailed info for MSSQL instances.
            foreach (MssqlInstanceInfo item in instanceList)
            {
               // Get access to registry.
                using (RegistryKey mainKey =
                        RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                   item.Is64Bit ? RegistryView.Registry64 : RegistryView.Registry32)
                      )
                {
                    // Get access to sub key containing MSSQL instance Tcp.IPAll info.
                    using (RegistryKey subKey = mainKey.OpenSubKey(
                                string.Format(
                                "SOFTWARE\\Microsoft\\Microsoft SQL Server\\{0}\\MSSQLServer\\SuperSocketNetLib\\Tcp\\IPAll",
                                 item.RegKeyName)))
                    {
                        try
                        {
                            string tcpPortVal = (string)subKey.GetValue("TcpPort");
                            string tcpDynamicPortsVal = (string)subKey.GetValue("TcpDynamicPorts");

                            // Port and port type detection for MSSQL instance.
                            if ((tcpPortVal == null) || (tcpDynamicPortsVal == null))
                            {
                                item.Port = -1;
                                item.PortType = MssqlInstanceInfo.PortTypeEnum.BadConf;
                            }
                            else
                            {
                                string portStr = tcpPortVal;
                                item.PortType = MssqlInstanceInfo.PortTypeEnum.Static;

                                if (tcpDynamicPortsVal != string.Empty)
                                {
                                    item.PortType = MssqlInstanceInfo.PortTypeEnum.Dynamic;
                                    portStr = tcpDynamicPortsVal;
                                }

                                int portNum = -1;

                                if (int.TryParse(portStr, out portNum))
                                {
                                    item.Port = portNum;
                                }
                                else
                                {
                                    item.Port = -1;
                                    item.PortType = MssqlInstanceInfo.PortTypeEnum.BadConf;
                                }
                            }
                        }
                        catch
                        {
                            item.Port = -1;
                            item.PortType = MssqlInstanceInfo.PortTypeEnum.BadConf;
                        }
                    }

                    // Get access to sub key containing MSSQL instance Tcp info.
                    using (RegistryKey subKey = mainKey.OpenSubKey(
                                string.Format(
                                "SOFTWARE\\Microsoft\\Microsoft SQL Server\\{0}\\MSSQLServer\\SuperSocketNetLib\\Tcp",
                                 item.RegKeyName)))
                    {
                        // Is TCP enabled? Not when the key is missing.
                        object enabledVal = subKey?.GetValue("Enabled");
                        item.TcpEnabled = ((enabledVal != null) && ((int)enabledVal == 1));

                        // Listening on all IP addresses?
                        object listenOnAllIPsVal = subKey?.GetValue("ListenOnAllIPs");
                        item.ListenOnAllIPs = ((listenOnAllIPsVal != null) && ((int)listenOnAllIPsVal == 1));
                    }

                   // Get access to sub key containing MSSQL instance Setup information.
                    using (RegistryKey subKey = mainKey.OpenSubKey(
                                string.Format(
                                "SOFTWARE\\Microsoft\\Microsoft SQL Server\\{0}\\Setup",
                                 item.RegKeyName)))
                    {
                        // Major version number. Without the key (a partly removed instance) the
                        // version stays unknown.
                        if (subKey != null)
                        {
                            item.SetVersion((string)subKey.GetValue("Version"));
                        }
                    }
                }
            }

            // Return the list.
            return instanceList;
        }
        #endregion Public methods
    }
}
