// Stand-in for SharePoint's SPContext: the web of the current request. It is null outside a
// request; a host playing SharePoint's part sets it for the duration of a request.
using System.Threading;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        private static readonly AsyncLocal<SPContext> _current = new AsyncLocal<SPContext>();

        private SPContext(SPWeb web)
        {
            Web = web;
        }

        /// <summary>The context of the current request, or null; set by the host for a request.</summary>
        public static SPContext Current
        {
            get { return _current.Value; }
            set { _current.Value = value; }
        }

        /// <summary>A request context for the given web (as opened by the requesting user).</summary>
        public static SPContext GetContext(SPWeb web)
        {
            return new SPContext(web);
        }

        public SPWeb Web { get; private set; }
    }
}
