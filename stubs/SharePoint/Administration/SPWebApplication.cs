// Stand-in for SharePoint's SPWebApplication and SPSiteCollection: a web application is the
// farm's entry for one scheme://host:port, and its Sites.Add is how a host makes a site collection.
// Its outgoing mail goes to a pickup folder that the host sets (none set: no outgoing mail).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplication
    {
        private readonly SPSiteCollection _sites;

        private SPWebApplication(Uri url)
        {
            Url = url.GetLeftPart(UriPartial.Authority);
            Name = "SharePoint - " + url.Port;
            _sites = new SPSiteCollection(this);
        }

        /// <summary>Absolute URL of the web application, without a trailing slash.</summary>
        internal string Url { get; private set; }

        public string Name { get; private set; }

        public SPSiteCollection Sites { get { return _sites; } }

        /// <summary>
        /// The folder SPUtility.SendEmail writes this application's mail to (as .eml files);
        /// null, as when no outgoing mail server is set, makes SendEmail answer false.
        /// </summary>
        public string OutgoingMailPickupDirectory { get; set; }

        /// <summary>
        /// Returns the web application serving the given URL. The stand-in farm serves every
        /// host, so a web application is made on the first look-up of its scheme, host and port.
        /// </summary>
        public static SPWebApplication Lookup(Uri requestUri)
        {
            string key = requestUri.GetLeftPart(UriPartial.Authority);
            lock (Farm.Sync)
            {
                SPWebApplication application;
                if (!Farm.WebApplications.TryGetValue(key, out application))
                {
                    application = new SPWebApplication(requestUri);
                    Farm.WebApplications.Add(key, application);
                }
                return application;
            }
        }
    }

    public class SPSiteCollection : IEnumerable
    {
        private readonly SPWebApplication _application;

        internal SPSiteCollection(SPWebApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// Makes a site collection at the given URL (absolute, or server-relative such as
        /// "/sites/test") with an empty root web, and returns it opened as new SPSite(id) would
        /// open it (as the system account outside a request).
        /// </summary>
        public SPSite Add(string siteUrl, string ownerLogin, string ownerEmail)
        {
            if (string.IsNullOrEmpty(siteUrl))
                throw new ArgumentNullException("siteUrl");
            if (string.IsNullOrEmpty(ownerLogin))
                throw new ArgumentNullException("ownerLogin");
            string path = Uri.IsWellFormedUriString(siteUrl, UriKind.Absolute) ? new Uri(siteUrl).AbsolutePath : siteUrl;
            path = "/" + path.Trim('/');

            var site = new SiteData { WebApplication = _application, ServerRelativeUrl = path };
            var web = new WebData { Site = site, ServerRelativeUrl = path, Title = path == "/" ? "Home" : path.Substring(path.LastIndexOf('/') + 1) };
            site.RootWebId = web.Id;
            site.Webs.Add(web.Id, web);
            site.Users.Add(new UserData { Id = SiteData.SystemAccountId, Login = "SHAREPOINT\\system", Name = "System Account" });
            site.EnsureUser(ownerLogin);

            lock (Farm.Sync)
            {
                foreach (SiteData existing in Farm.Sites.Values)
                {
                    if (existing.WebApplication == _application && string.Equals(existing.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase))
                        throw new SPException("Another site already exists at " + _application.Url + path + ".");
                }
                Farm.Sites.Add(site.Id, site);
            }
            return new SPSite(site.Id);
        }

        /// <summary>Each site collection of the web application, opened as new SPSite(id) would open it; the caller disposes them.</summary>
        public IEnumerator GetEnumerator()
        {
            var ids = new List<Guid>();
            lock (Farm.Sync)
            {
                foreach (SiteData site in Farm.Sites.Values)
                {
                    if (site.WebApplication == _application)
                        ids.Add(site.Id);
                }
            }
            foreach (Guid id in ids)
                yield return new SPSite(id);
        }
    }
}
