namespace SyncPlugin.Abstract
{
    /// <summary>
    /// Each member returns a single piece of host information as a string.
    /// </summary>
    public interface ISystemInfoCollector
    {
        string GetLocalIpAddress();
        string GetOperationSystem();
        string GetOperationSystemVersion();
        string GetOperationSystemServicePack();
        string GetDnsHostName();
        string GetDomainName();
        string GetDomainControllerType();
    }
}
