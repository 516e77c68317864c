// Stand-in for SharePoint's SPException.
using System;

namespace Microsoft.SharePoint
{
    [Serializable]
    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }

        public SPException(string message, Exception innerException) : base(message, innerException) { }
    }
}
