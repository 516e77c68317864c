using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;

namespace Syrilix.SharePoint.UI.Administration.Lists.Security
{
    /// <summary>
    /// Logs the given Windows user on and impersonates it until disposed, so data access in a
    /// using block runs with that user's credentials.
    /// </summary>
    internal class WindowsImpersonation : IDisposable
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        private IntPtr _token = IntPtr.Zero;
        private WindowsImpersonationContext _context;

        /// <summary>
        /// Logs the user on and starts impersonating; a failed logon throws a Win32Exception.
        /// </summary>
        public WindowsImpersonation(string userName, string domain, string password)
        {
            if (!LogonUser(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out _token))
            {
                var error = new Win32Exception(Marshal.GetLastWin32Error());
                Logger.LogError(LogCategory.Security, string.Format("Logon of Windows user '{0}\\{1}' failed", domain, userName), error);
                throw error;
            }

            using (var identity = new WindowsIdentity(_token))
            {
                _context = identity.Impersonate();
            }
            Logger.LogMessage(LogCategory.Security, string.Format("Impersonating Windows user '{0}\\{1}'", domain, userName));
        }

        /// <summary>
        /// Ends the impersonation and closes the logon token.
        /// </summary>
        public void Dispose()
        {
            if (_context != null)
            {
                _context.Undo();
                _context.Dispose();
                _context = null;
            }
            if (_token != IntPtr.Zero)
            {
                CloseHandle(_token);
                _token = IntPtr.Zero;
            }
        }
    }
}
