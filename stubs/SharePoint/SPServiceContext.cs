// Stand-in for SharePoint's SPServiceContext: the service context of a site, as the Secure Store
// provider is given it.
namespace Microsoft.SharePoint
{
    public sealed class SPServiceContext
    {
        private SPServiceContext(SPSite site)
        {
            Site = site;
        }

        internal SPSite Site { get; private set; }

        public static SPServiceContext GetContext(SPSite site)
        {
            return new SPServiceContext(site);
        }
    }
}
