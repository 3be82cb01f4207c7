/*
 * Holds the identifier and descriptive network and operating-system details of one computer entry;
 * only the identifier is set in the constructor, and ToString prints every property on one line.
 */
namespace SyncPlugin.Structs
{
    public class ComputerData
    {
        public ComputerData(string computerEntryUuid)
        {
            ComputerEntryUuid = computerEntryUuid;
        }

        public string ComputerEntryUuid { get; set; }

        public string IpAddress { get; set; }

        public string Os { get; set; }

        public string DnsHostName { get; set; }

        public string DomainName { get; set; }

        public string ServicePack { get; set; }

        public string OsVersion { get; set; }

        public override string ToString()
        {
            // String interpolation prints null properties as empty text; DomainName appears under
            // the label DnsDomainName.
            return
                $"ComputerEntryUuid: {ComputerEntryUuid}, DnsHostName: {DnsHostName}, DnsDomainName: {DomainName}, IpAddress: {IpAddress}, Os: {Os}, OsVersion: {OsVersion}, ServicePack: {ServicePack}";
        }
    }
}
