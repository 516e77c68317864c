using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using ListsServiceStandIn;
using Microsoft.SharePoint;
using Syrilix.SharePoint.UI.Administration.Lists;
using Syrilix.SharePoint.UI.Administration.Lists.DataLayer;
using Xunit;

namespace Tests
{
    /// <summary>A list of a remote SharePoint site, read through its Lists web service, as data source.</summary>
    public class ListProviderTests : IDisposable
    {
        private static readonly string Provider = Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE;
        /// <summary>
        /// One server per test instance, created in the constructor and released in Dispose.
        /// </summary>
        private readonly ListsServer _server;

        public ListProviderTests()
        {
            // Start runs before any test body reads SiteUrl, which the connection strings are
            // built from.
            _server = new ListsServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "RemoteLists.xml"));
            _server.Start(0);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Data access with the shared provider, an empty select statement and the invariant
        /// culture, so tests that only validate or read need no saved settings.
        /// </summary>
        private static ImpersonatedDataAccess Access(SPWeb web, string connectionString)
        {
            return new ImpersonatedDataAccess(web, connectionString, Provider, string.Empty, null, CultureInfo.InvariantCulture, 30);
        }

        /// <summary>
        /// Init binds the logic to the web and list before SaveSettings. The settings come back
        /// through out because ExpandList needs the same object.
        /// </summary>
        private static BusinessDataListConnectorLogic Configure(SPWeb web, SPList list, string connectionString, string primaryKeys, out ListSettings settings)
        {
            settings = new ListSettings(connectionString, Provider, string.Empty, primaryKeys, web.ID, list.ID, false, false, false, "30", string.Empty, DateTime.MinValue);
            var logic = new BusinessDataListConnectorLogic();
            logic.Init(web, list);
            logic.SaveSettings(settings, false);
            return logic;
        }

        [Fact]
        public void RemoteListByTitleIsValidatedExpandedAndCopiedIntoTheList()
        {
            using (SPSite site = TestFarm.NewSite())
            {
                SPWeb web = site.RootWeb;
                SPList list = TestFarm.NewList(web, "Products");
                string connectionString = "WebSiteUrl=" + _server.SiteUrl + ";List=Products";
                Access(web, connectionString).ValidateConnection();

                ListSettings settings;
                BusinessDataListConnectorLogic logic = Configure(web, list, connectionString, "ID", out settings);
                logic.ExpandList(settings);

                Assert.Equal(SPFieldType.Text, list.Fields.GetFieldByInternalName("Supplier").Type);
                Assert.Equal(SPFieldType.Text, list.Fields.GetFieldByInternalName("Buyer").Type);
                Assert.Equal(SPFieldType.Number, list.Fields.GetFieldByInternalName("Price").Type);
                Assert.Equal(SPFieldType.Choice, list.Fields.GetFieldByInternalName("Category").Type);
                // The choices keep the remote order rather than being sorted.
                Assert.Equal(new[] { "Oiled", "Lacquered", "Painted" }, ((SPFieldMultiChoice)list.Fields.GetFieldByInternalName("Finish")).Choices.Cast<string>());
                // The space in the remote name is encoded as _x0020_ in the internal name, while
                // the title keeps the space.
                Assert.Equal("Product Code", list.Fields.GetFieldByInternalName("Product_x0020_Code").Title);
                Assert.False(list.Fields.ContainsField("Supplier_x0020_Memo"));   // hidden remotely

                // Seven remote rows go in as seven adds on the first run against an empty list.
                Assert.Equal("Added: 7, deleted: 0, updated: 0, failed: 0.", logic.UpdateList());
                SPListItem table = list.Items.Cast<SPListItem>().Single(i => (string)i["Title"] == "Side Table");
                // The remote ID is stored as text in bdlcID, which is the key the second run
                // matches on, while Price arrives as a double.
                Assert.Equal("8", table["bdlcID"]);
                Assert.Equal(64d, table["Price"]);
                SPListItem chair = list.Items.Cast<SPListItem>().Single(i => (string)i["Title"] == "Oak Chair");
                // Lookup and user values keep the remote "id;#text" form rather than being
                // resolved locally.
                Assert.Equal("1;#Nordic Wood", chair["Supplier"]);
                Assert.Equal("12;#Jane Doe", chair["Buyer"]);

                // the remote ID is kept as the key, so a second run matches every item
                Assert.Equal("Added: 0, deleted: 0, updated: 0, failed: 0.", logic.UpdateList());
            }
        }

        [Fact]
        public void RemoteListByViewUrlIsValidatedAndReadAcrossPagesOfTheViewsPageSize()
        {
            using (SPSite site = TestFarm.NewSite())
            {
                string viewUrl = _server.SiteUrl + "Lists/Products/AllItems.aspx?View=%7BA0D9E4C2-3B1F-4E6A-8C57-1F2E3D4C5B61%7D";
                ImpersonatedDataAccess access = Access(site.RootWeb, "Url=" + viewUrl);
                access.ValidateConnection();

                // unlimited (licensed) reading follows the view's page size of 3; a shareware update asks for 25 rows at once
                DataTable rows = access.GetData(NumberOfData.All);

                // Seven IDs with 6 absent, read at three per page, means pages of 3, 3 and 1 rows.
                // The missing 6 shows the rows follow the remote IDs rather than a counter.
                Assert.Equal(new[] { "1", "2", "3", "4", "5", "7", "8" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["ID"]));
                // every page asks for UTC dates, so row 4 (second page) reads as row 1 (first page) does
                Assert.Equal(new[] { "2024-03-01T00:00:00Z", "2024-04-15T00:00:00Z" }, rows.Rows.Cast<DataRow>().Where(r => !r.IsNull("Delivery")).Select(r => r["Delivery"].ToString()));
            }
        }

        [Fact]
        public void PrimaryKeyTheRemoteListLacksIsRefused()
        {
            using (SPSite site = TestFarm.NewSite())
            {
                SPList list = TestFarm.NewList(site.RootWeb, "Suppliers");
                // The check runs under a current request context. The finally block clears it so
                // later tests on the same thread start without one.
                TestFarm.Request(site.RootWeb);
                try
                {
                    var settings = new ListSettings("WebSiteUrl=" + _server.SiteUrl + ";List=Suppliers", Provider, string.Empty, "Code",
                                                    site.RootWeb.ID, list.ID, false, false, false, "30", string.Empty, DateTime.MinValue);
                    Exception refused = Assert.ThrowsAny<Exception>(() => BusinessDataListConnectorLogic.CheckEnteredPrimaryKeys(settings, 1033));
                    // The expected text is read from the resources, so the test follows the
                    // resource string rather than a literal.
                    Assert.Equal(Helpers.GetResource(Constants.MESSAGE_ONE_OR_MORE_PK_DO_NOT_EXIST), refused.Message);
                }
                finally
                {
                    SPContext.Current = null;
                }
            }
        }

        [Fact]
        public void UrlWithoutAListIsRefused()
        {
            using (SPSite site = TestFarm.NewSite())
            {
                // Without List= the site alone cannot identify a list. StartsWith allows further
                // text after the fixed message.
                Exception refused = Assert.ThrowsAny<Exception>(() => Access(site.RootWeb, "WebSiteUrl=" + _server.SiteUrl).ValidateConnection());
                Assert.StartsWith("Unable to parse the connectionstring for a proper List identification!", refused.Message);
            }
        }
    }
}
