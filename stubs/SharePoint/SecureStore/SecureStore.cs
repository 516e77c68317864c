// Stand-in for SharePoint's Secure Store service API (Microsoft.Office.SecureStoreService.Server
// and Microsoft.BusinessData.Infrastructure.SecureStore): the types the product names. Reading
// target applications is not part of this stand-in yet.
using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.BusinessData.Infrastructure.SecureStore;
using Microsoft.SharePoint;

namespace Microsoft.BusinessData.Infrastructure.SecureStore
{
    public enum SecureStoreCredentialType
    {
        UserName = 0,
        Password = 1,
        Pin = 2,
        Key = 3,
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

        SecureStoreCredentialType CredentialType { get; }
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

    public class SecureStoreProvider
    {
        public SPServiceContext Context { get; set; }

        public IList<TargetApplication> GetTargetApplications()
        {
            throw new NotImplementedException("The Secure Store is not part of the SharePoint stand-in yet.");
        }

        public IList<ITargetApplicationField> GetTargetApplicationFields(string appId)
        {
            throw new NotImplementedException("The Secure Store is not part of the SharePoint stand-in yet.");
        }

        public SecureStoreCredentialCollection GetCredentials(string appId)
        {
            throw new NotImplementedException("The Secure Store is not part of the SharePoint stand-in yet.");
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
