// Stand-in for SharePoint's SPSecurity: code run elevated opens sites as the system account.
using System;
using System.Threading;

namespace Microsoft.SharePoint
{
    public static class SPSecurity
    {
        private static readonly AsyncLocal<bool> _elevated = new AsyncLocal<bool>();

        public delegate void CodeToRunElevated();

        internal static bool IsElevated { get { return _elevated.Value; } }

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            if (secureCode == null)
                throw new ArgumentNullException("secureCode");
            bool previous = _elevated.Value;
            // This is only a flag read by new SPSite handles, while SharePoint also changes the
            // Windows identity.
            _elevated.Value = true;
            try
            {
                secureCode();
            }
            finally
            {
                _elevated.Value = previous;
            }
        }
    }
}
