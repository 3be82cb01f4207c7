using SyncPlugin.Abstract;
using System;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SyncPlugin.Implimentation
{
    public class SystemInfoCollector : ISystemInfoCollector
    {
        public string GetLocalIpAddress()
        {
            // Resolves this machine's own host name through DNS, so the result depends on the
            // resolver and may differ from the adapters' configured addresses.
            var _host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var _ip in _host.AddressList)
            {
                // Only IPv4 addresses qualify; IPv6 entries are skipped, and the first IPv4 in
                // resolver order wins.
                if (_ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return _ip.ToString();
                }
            }
            // Reached when the host resolves to no IPv4 address at all.
            throw new Exception("Не удалось определить IP-адрес.");

        }

        public string GetOperationSystem()
        {
            // Mono has no WMI (NotImplementedException): the platform's own description is used there.
            if (Type.GetType("Mono.Runtime") != null)
            {
                return Environment.OSVersion.VersionString;
            }

            var _value = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem")
                .Get()
                .Cast<ManagementObject>()
                .Select(x => x.GetPropertyValue("Caption"))
                .FirstOrDefault();
            
            // "Unknown" is returned when WMI yields no operating system row or a null Caption.
            return _value == null ? "Unknown" : _value.ToString().Trim();
        }

        public string GetOperationSystemVersion()
        {
            return Environment.OSVersion.Version.ToString().Trim();
        }

        public string GetOperationSystemServicePack()
        {
            return Environment.OSVersion.ServicePack.Trim();
        }

        public string GetDnsHostName()
        {
            return Dns.GetHostName().Trim();
        }

        public string GetDomainName()
        {
            // Returns the value unchanged, unlike the other getters, which trim theirs.
            return IPGlobalProperties.GetIPGlobalProperties().DomainName;
        }

        public string GetDomainControllerType()
        {
            return 1.ToString();
        }
    }
}
