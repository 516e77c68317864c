/*
 * Checks two indirect forms of a list's connection string. "web.config:<key>" is read from the
 * appSettings of the hosting web application. "securestore:id=<application>;connection=<field>" is
 * read from a named generic field of a Secure Store target application. The web.config tests run
 * inside a separate ASP.NET application domain, built once by WebApplicationDomain and reached
 * through the Lazy field; the Secure Store tests run in the test domain itself. Success is judged
 * by a full list update's summary and item titles, refusal by the exact message the
 * ImpersonatedDataAccess constructor throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Microsoft.BusinessData.Infrastructure.SecureStore;
using Microsoft.Office.SecureStoreService.Server;
using Microsoft.SharePoint;
using Syrilix.SharePoint.UI.Administration.Lists;
using Syrilix.SharePoint.UI.Administration.Lists.DataLayer;
using Xunit;

namespace Tests
{
    /// <summary>Connection strings kept in the web application's web.config or in the Secure Store.</summary>
    public class ConnectionStoreTests
    {
        /// <summary>
        /// Lazy means the application domain and its copied folder are built once, and only when a
        /// web.config test first needs them.
        /// </summary>
        private static readonly Lazy<WebApplicationDomain> WebApplication = new Lazy<WebApplicationDomain>(WebApplicationDomain.Create);

        /// <summary>Configures a new list with the given connection string, expands and updates it; returns the result and the titles.</summary>
        internal static string[] ConfigureAndUpdate(string connectionString)
        {
            using (SPSite site = TestFarm.NewSite())
            {
                SPWeb web = site.RootWeb;
                SPList list = TestFarm.NewList(web, "Orders");
                var settings = new ListSettings(connectionString, TestFarm.Provider, "SELECT Id, Customer FROM Orders", "Id",
                                                web.ID, list.ID, false, false, false, "30", string.Empty, DateTime.MinValue);
                // UpdateList returns the summary of the run. For the two source rows this reads
                // "Added: 2, deleted: 0, updated: 0, failed: 0.".
                string result = TestFarm.Configure(web, list, settings).UpdateList();
                // The Customer values are sorted after the summary, so the comparison does not
                // depend on the order in which items are stored.
                return new[] { result }.Concat(list.Items.Cast<SPListItem>().Select(i => (string)i["Customer"]).OrderBy(c => c)).ToArray();
            }
        }

        private static string OrdersDatabase()
        {
            // Each call makes a new database holding two orders, Ada and Grace, and returns its
            // connection string. That string serves both as the appSettings value and as the
            // Secure Store connection field.
            return TestFarm.NewDatabase("CREATE TABLE Orders (Id INTEGER PRIMARY KEY, Customer TEXT)",
                                        "INSERT INTO Orders VALUES (1, 'Ada'), (2, 'Grace')");
        }

        private static string RefusalMessage(SPWeb web, string connectionString)
        {
            // Building the object alone is expected to fail, because the connection string is
            // resolved by the constructor. ThrowsAny accepts any exception type, and only the
            // message is compared.
            return Assert.ThrowsAny<Exception>(() => new ImpersonatedDataAccess(web, connectionString, TestFarm.Provider, "SELECT * FROM Orders",
                                                                                   null, CultureInfo.InvariantCulture, 30)).Message;
        }

        private static string NewApplication(string connection, params string[] allowedLogins)
        {
            // The GUID keeps each created application's name distinct within the one static store.
            string name = "Orders" + Guid.NewGuid().ToString("N");
            // The application gets three fields: a user name, a password, and a generic field
            // named by connection that holds the database's connection string. The logins listed
            // in allowedLogins decide who can see the application.
            SecureStoreProvider.AddTargetApplication(name,
                new ITargetApplicationField[] { new TargetApplicationField("Login", SecureStoreCredentialType.UserName), new TargetApplicationField("Secret", SecureStoreCredentialType.Password),
                                                new TargetApplicationField(connection, SecureStoreCredentialType.Generic) },
                new[] { "orders-reader", "pa55", OrdersDatabase() }, allowedLogins);
            return name;
        }

        [Fact]
        public void ListConfiguredWithAWebConfigKeyUpdatesFromTheDatabaseItNames()
        {
            // This runs inside the web application domain, whose web.config maps OrdersDb to a
            // database holding two orders.
            string[] result = WebApplication.Value.ConfigureAndUpdate("web.config:OrdersDb");

            Assert.Equal(new[] { "Added: 2, deleted: 0, updated: 0, failed: 0.", "Ada", "Grace" }, result);
        }

        [Fact]
        public void WebConfigKeyMissingFromAppSettingsIsRefused()
        {
            // The message, including its "(L2)" suffix, is compared verbatim, so rewording it in
            // the product breaks this test.
            Assert.Equal("Unable to find the connectionstring with the key 'NoSuchKey' in your web.config! (L2)",
                         WebApplication.Value.RefusalMessage("web.config:NoSuchKey"));
        }

        [Fact]
        public void ListConfiguredWithASecureStoreApplicationUpdatesFromItsConnectionField()
        {
            // the update reads the source elevated, so the store is asked as the system account
            string application = NewApplication("ConnectionString", "SHAREPOINT\\system");

            // connection=ConnectionString names the generic field that NewApplication created
            // under that name.
            string[] result = ConfigureAndUpdate("securestore:id=" + application + ";connection=ConnectionString");

            Assert.Equal(new[] { "Added: 2, deleted: 0, updated: 0, failed: 0.", "Ada", "Grace" }, result);
        }

        [Fact]
        public void SecureStoreApplicationOfAnotherUserIsNotFound()
        {
            // Alice is allowed only on the first application and Bob only on the second.
            string mine = NewApplication("ConnectionString", "DOMAIN\\alice");
            string theirs = NewApplication("ConnectionString", "DOMAIN\\bob");
            // The second SPSite opens the same site with Alice's user token, so the code under
            // test runs as Alice. The first site only supplies the id and creates the user.
            using (SPSite farmSite = TestFarm.NewSite())
            using (SPSite site = new SPSite(farmSite.ID, farmSite.RootWeb.EnsureUser("DOMAIN\\alice").UserToken))
            {
                // Alice's own application resolves and the connection validates, which shows the
                // refusal below comes from permissions rather than from the format or the store.
                new ImpersonatedDataAccess(site.RootWeb, "securestore:id=" + mine + ";connection=ConnectionString", TestFarm.Provider,
                                           "SELECT * FROM Orders", null, CultureInfo.InvariantCulture, 30).ValidateConnection();

                // An application Alice may not read is reported as not found, and the message
                // names her login.
                Assert.Equal("Unable to find SecureStore Application! Please check if you have permissions to access this SecureStore Application or if this store actually exists. LoginUser: <DOMAIN\\alice> (L2)",
                             RefusalMessage(site.RootWeb, "securestore:id=" + theirs + ";connection=ConnectionString"));
            }
        }

        [Fact]
        public void SecureStoreApplicationWithoutTheConnectionFieldIsRefused()
        {
            // The generic field is named Database, so the requested ConnectionString field does
            // not exist in this application.
            string application = NewApplication("Database", "SHAREPOINT\\system");
            using (SPSite site = TestFarm.NewSite())
            {
                // The application itself is found, which is why the message differs from the
                // not-found one above.
                Assert.Equal("Unable to read a connectionstring from Secure Store Application! Please check the connection id and the settings in your secure store application (L2)",
                             RefusalMessage(site.RootWeb, "securestore:id=" + application + ";connection=ConnectionString"));
            }
        }

        /// <summary>
        /// An ASP.NET application domain over a folder holding a web.config (appSettings key OrdersDb
        /// naming a SQLite file) and the assemblies in its bin/, as IIS runs SharePoint's web
        /// application; the farm lives inside that domain, so the product runs there.
        /// </summary>
        public class WebApplicationDomain : MarshalByRefObject
        {
            internal static WebApplicationDomain Create()
            {
                string root = Path.Combine(Path.GetTempPath(), "bdlc-web-" + Guid.NewGuid().ToString("N"));
                string output = AppDomain.CurrentDomain.BaseDirectory;
                Directory.CreateDirectory(Path.Combine(root, "bin"));
                Directory.CreateDirectory(Path.Combine(root, "Resources"));
                foreach (string assembly in Directory.GetFiles(output, "*.dll"))
                    File.Copy(assembly, Path.Combine(root, "bin", Path.GetFileName(assembly)));
                foreach (string resource in Directory.GetFiles(Path.Combine(output, "Resources")))
                    File.Copy(resource, Path.Combine(root, "Resources", Path.GetFileName(resource)));
                // The appSettings key OrdersDb holds the connection string of a fresh two-order
                // database.
                File.WriteAllText(Path.Combine(root, "web.config"),
                    "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"OrdersDb\" value=\"" + OrdersDatabase() + "\" /></appSettings></configuration>");
                // CreateApplicationHost starts an ASP.NET application domain rooted at the folder
                // and creates this type there. It returns a proxy whose calls run inside that
                // domain.
                return (WebApplicationDomain)ApplicationHost.CreateApplicationHost(typeof(WebApplicationDomain), "/", root);
            }

            public override object InitializeLifetimeService()
            {
                // A null lease means the remote object never expires, so the proxy kept in the
                // Lazy field stays usable for every test that uses it.
                return null;
            }

            public string[] ConfigureAndUpdate(string connectionString)
            {
                // This runs the shared static helper inside the web application domain, where the
                // web.config is in effect.
                return ConnectionStoreTests.ConfigureAndUpdate(connectionString);
            }

            public string RefusalMessage(string connectionString)
            {
                using (SPSite site = TestFarm.NewSite())
                {
                    try
                    {
                        new ImpersonatedDataAccess(site.RootWeb, connectionString, TestFarm.Provider, "SELECT * FROM Orders", null, CultureInfo.InvariantCulture, 30);
                        // Null means construction succeeded, which fails the caller's
                        // Assert.Equal. On a refusal only the message string crosses back to the
                        // test domain.
                        return null;
                    }
                    catch (Exception e)
                    {
                        return e.Message;
                    }
                }
            }
        }
    }
}
