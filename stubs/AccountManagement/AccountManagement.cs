// Stand-in for System.DirectoryServices.AccountManagement, which Mono does not have: the members the
// project calls, doing the domain lookups over LDAP with Mono's System.DirectoryServices.
// The domain is the one Windows names for a domain user: USERDNSDOMAIN (e.g. CORP.LOCAL ->
// dc=corp,dc=local) on the controller LOGONSERVER (\\host or \\host:port). Without USERDNSDOMAIN the
// machine is not in a domain and PrincipalContext throws, as on Windows. A user's logon name
// (SamAccountName) is the entry's uid attribute.
using System;
using System.DirectoryServices;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Machine = 0, Domain = 1, ApplicationDirectory = 2 }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message) : base(message) { }
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
        {
            var domain = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
            if (contextType != ContextType.Domain || string.IsNullOrEmpty(domain))
                throw new PrincipalServerDownException("The server could not be contacted.");
            Container = string.Join(",", domain.ToLowerInvariant().Split('.').Select(dc => "dc=" + dc));
            ConnectedServer = (Environment.GetEnvironmentVariable("LOGONSERVER") ?? domain).TrimStart('\\');
            using (var root = Root())
                root.RefreshCache();
        }

        public string ConnectedServer { get; }

        public string Container { get; }

        internal DirectoryEntry Root() => new DirectoryEntry("LDAP://" + ConnectedServer + "/" + Container) { AuthenticationType = AuthenticationTypes.None };

        public void Dispose() { }
    }

    public abstract class Principal : IDisposable
    {
        protected Principal(PrincipalContext context) { Context = context; }

        public PrincipalContext Context { get; }

        public string SamAccountName { get; set; }

        public string DisplayName => Property("displayName");

        internal DirectoryEntry Entry { get; set; }

        public object GetUnderlyingObject() => Entry;

        protected string Property(string name) => Entry != null && Entry.Properties.Contains(name) ? Entry.Properties[name].Value?.ToString() : null;

        public override string ToString() => Entry?.Path ?? SamAccountName;

        public void Dispose() => Entry?.Dispose();
    }

    public abstract class AuthenticablePrincipal : Principal
    {
        protected AuthenticablePrincipal(PrincipalContext context) : base(context) { }
    }

    public class UserPrincipal : AuthenticablePrincipal
    {
        public UserPrincipal(PrincipalContext context) : base(context) { }

        public string Surname => Property("sn");

        public string GivenName => Property("givenName");

        public string EmailAddress => Property("mail");

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
            => (UserPrincipal)new PrincipalSearcher(new UserPrincipal(context) { SamAccountName = identityValue }).FindOne();

        internal static string Escape(string value)
            => string.Concat((value ?? string.Empty).Select(c => "\\*()\0".IndexOf(c) >= 0 ? "\\" + ((int)c).ToString("x2") : c.ToString()));
    }

    public class PrincipalSearcher : IDisposable
    {
        private readonly Principal _queryFilter;

        public PrincipalSearcher(Principal queryFilter) { _queryFilter = queryFilter; }

        public Principal FindOne()
        {
            // The found entry keeps using the search's connection, so the root entry is not disposed here.
            var searcher = new DirectorySearcher(_queryFilter.Context.Root(), "(&(objectClass=person)(uid=" + UserPrincipal.Escape(_queryFilter.SamAccountName) + "))");
            var result = searcher.FindOne();
            return result == null ? null : new UserPrincipal(_queryFilter.Context) { SamAccountName = _queryFilter.SamAccountName, Entry = result.GetDirectoryEntry() };
        }

        public void Dispose() { }
    }
}
