// Stand-in for SharePoint's Secure Store service API (Microsoft.Office.SecureStoreService.Server
// and Microsoft.BusinessData.Infrastructure.SecureStore): the farm's target applications, each
// with its fields, one credential value per field and the logins that may use it. The host
// registers them with SecureStoreProvider.AddTargetApplication; a provider given a service
// context serves only the applications that the context's user may use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Microsoft.BusinessData.Infrastructure.SecureStore;
using Microsoft.SharePoint;

namespace Microsoft.BusinessData.Infrastructure.SecureStore
{
    public enum SecureStoreCredentialType
    {
        UserName = 0,
        Password = 1,
        Generic = 4,
        WindowsUserName = 5,
        WindowsPassword = 6
    }

    public interface ITargetApplicationField
    {
        string Name { get; }

        SecureStoreCredentialType CredentialType { get; }
    }

    public interface ISecureStoreCredential
    {
        SecureString Credential { get; }
    }

    internal class SecureStoreCredential : ISecureStoreCredential
    {
        internal SecureStoreCredential(SecureString credential)
        {
            Credential = credential;
        }

        public SecureString Credential { get; private set; }
    }

    public class SecureStoreCredentialCollection : List<ISecureStoreCredential>, IDisposable
    {
        public void Dispose()
        {
            foreach (ISecureStoreCredential credential in this)
                credential.Credential.Dispose();
        }
    }
}

namespace Microsoft.Office.SecureStoreService.Server
{
    public class TargetApplication
    {
        public string Name { get; set; }
    }

    public class TargetApplicationField : ITargetApplicationField
    {
        public TargetApplicationField(string name, SecureStoreCredentialType credentialType)
        {
            Name = name;
            CredentialType = credentialType;
        }

        public string Name { get; private set; }

        public SecureStoreCredentialType CredentialType { get; private set; }
    }

    public class SecureStoreProvider
    {
        private sealed class Registration
        {
            internal string Name;
            internal List<ITargetApplicationField> Fields;
            internal List<string> Credentials;
            internal List<string> Logins;
        }

        private static readonly List<Registration> Applications = new List<Registration>();

        /// <summary>The service context; its site's user is the user whose applications are served.</summary>
        public SPServiceContext Context { get; set; }

        /// <summary>
        /// Host side: registers (or replaces) a target application with its fields, the credential
        /// value of each field (in the fields' order) and the logins allowed to use it.
        /// </summary>
        public static void AddTargetApplication(string name, IEnumerable<ITargetApplicationField> fields, IEnumerable<string> credentials, params string[] allowedLogins)
        {
            var registration = new Registration { Name = name, Fields = fields.ToList(), Credentials = credentials.ToList(), Logins = allowedLogins.ToList() };
            if (registration.Fields.Count != registration.Credentials.Count)
                throw new ArgumentException("Every field needs one credential value.");
            lock (Applications)
            {
                Applications.RemoveAll(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
                Applications.Add(registration);
            }
        }

        /// <summary>The applications the context's user may use.</summary>
        public IList<TargetApplication> GetTargetApplications()
        {
            return Visible().Select(a => new TargetApplication { Name = a.Name }).ToList();
        }

        public IList<ITargetApplicationField> GetTargetApplicationFields(string appId)
        {
            return Find(appId).Fields.ToList();
        }

        /// <summary>The credentials of the application, one per field and in the fields' order.</summary>
        public SecureStoreCredentialCollection GetCredentials(string appId)
        {
            Registration application = Find(appId);
            var credentials = new SecureStoreCredentialCollection();
            for (int i = 0; i < application.Fields.Count; i++)
            {
                var value = new SecureString();
                foreach (char c in application.Credentials[i])
                    value.AppendChar(c);
                value.MakeReadOnly();
                credentials.Add(new SecureStoreCredential(value));
            }
            return credentials;
        }

        private List<Registration> Visible()
        {
            if (Context == null)
                throw new InvalidOperationException("The Secure Store provider has no service context.");
            string login = Context.Site.User.Login;
            lock (Applications)
            {
                return Applications.Where(a => a.Logins.Contains(login, StringComparer.OrdinalIgnoreCase)).ToList();
            }
        }

        private Registration Find(string appId)
        {
            Registration application = Visible().FirstOrDefault(a => string.Equals(a.Name, appId, StringComparison.OrdinalIgnoreCase));
            if (application == null)
                throw new InvalidOperationException("The target application '" + appId + "' does not exist or the current user may not use it.");
            return application;
        }
    }
}

namespace Microsoft.Office.SecureStoreService.Server.Administration
{
    // The product imports this namespace without using a type of it.
    internal static class NamespaceMarker
    {
    }
}
