/*
 * Tests updating a list now, as the update page does, and the update action in a list view menu.
 * Each test builds a site collection and a list and configures it with TestFarm.Configure, using
 * either a Source's settings or a connection string and a query. It then calls UpdateList, which
 * returns a summary or a message, or UpdateListNotSilenced, which throws. Between runs the SQLite
 * source is changed with TestFarm.Execute, and the list's items and the summary are checked. The
 * summary reads "Added: a, deleted: d, updated: u, failed: f.", with the first error appended when
 * a row fails. UpdateActionTests renders a list view web part holding the action control and
 * inspects the menu item that it produces.
 */
using System;
using System.Linq;
using System.Web.UI;
using Microsoft.SharePoint;
using Syrilix.SharePoint.UI.Administration.Lists;
using Syrilix.SharePoint.UI.Administration.Lists.Configuration;
using Syrilix.SharePoint.UI.Administration.Lists.Controls;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace Tests
{
    /// <summary>Update a list now, as the update page does.</summary>
    public class UpdateTests
    {
        private static BusinessDataListConnectorLogic Configured(SPWeb web, SPList list, Source source)
        {
            return TestFarm.Configure(web, list, source.Settings(web, list));
        }

        /// <summary>
        /// Keys on "Id" with every flag false, an empty second value and DateTime.MinValue as the
        /// next run, unlike Background.Configure, which gives "60" and a real next run.
        /// </summary>
        private static BusinessDataListConnectorLogic Configured(SPWeb web, SPList list, string connectionString, string select)
        {
            return TestFarm.Configure(web, list, new ListSettings(connectionString, TestFarm.Provider, select, "Id",
                                                                  web.ID, list.ID, false, false, false, "30", string.Empty, DateTime.MinValue));
        }

        /// <summary>
        /// Builds "Title:Name" pairs in list order; the tests expect Title to carry the source key,
        /// so a fresh Source reads "1:Ada,2:Bob,3:Cy".
        /// </summary>
        private static string Names(SPList list)
        {
            return string.Join(",", list.Items.Cast<SPListItem>().Select(i => i["Title"] + ":" + i["Name"]));
        }

        /// <summary>
        /// A fresh Source has three rows, and every one becomes an item. The source's key, balance,
        /// flag and date arrive as a number (1 as a double in the prefixed field bdlcId), 10.5,
        /// true and a DateTime.
        /// </summary>
        [Fact]
        public void AFirstUpdateAddsEverySourceRow()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            {
                SPList list = TestFarm.NewList(site.RootWeb, "Customers");
                string result = Configured(site.RootWeb, list, source).UpdateListNotSilenced();
                Assert.Equal("1:Ada,2:Bob,3:Cy", Names(list));
                Assert.Equal("Added: 3, deleted: 0, updated: 0, failed: 0.", result);
                SPListItem ada = list.Items[0];
                Assert.Equal(10.5, ada["Balance"]);
                Assert.Equal(1d, ada["bdlcId"]);
                Assert.Equal(true, ada["Active"]);
                Assert.Equal(new DateTime(2020, 1, 2), ada["Since"]);
            }
        }

        /// <summary>
        /// After the first run, row 2 is renamed, row 3 deleted and row 4 inserted, so the second
        /// run must report 1 added, 1 deleted and 1 updated. Bob's item keeping its ID shows the
        /// change was made in place, not by deleting and re-adding the item.
        /// </summary>
        [Fact]
        public void TheNextRunUpdatesDeletesAndAddsExactlyTheChangedRowsAndSaysSo()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            {
                SPList list = TestFarm.NewList(site.RootWeb, "Customers");
                BusinessDataListConnectorLogic logic = Configured(site.RootWeb, list, source);
                logic.UpdateList();
                int bobId = list.Items[1].ID;
                TestFarm.Execute(source.ConnectionString,
                    "UPDATE Customers SET Name = 'Bobby' WHERE Id = 2",
                    "DELETE FROM Customers WHERE Id = 3",
                    "INSERT INTO Customers VALUES (4, 'Dee', 1, '2023-01-01 00:00:00', 0)");
                string result = logic.UpdateList();
                Assert.Equal("Added: 1, deleted: 1, updated: 1, failed: 0.", result);
                Assert.Equal("1:Ada,2:Bobby,4:Dee", Names(list));
                Assert.Equal(bobId, list.Items[1].ID);
            }
        }
    
        /// <summary>
        /// LockAndSave on the configuration item stands for another run holding the lock.
        /// UpdateListNotSilenced throws, UpdateList returns that same exception's user-friendly
        /// message, and nothing is added.
        /// </summary>
        [Fact]
        public void WhileAnotherRunHoldsTheLockTheUpdateIsRefusedWithTheLockMessage()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            {
                SPList list = TestFarm.NewList(site.RootWeb, "Customers");
                BusinessDataListConnectorLogic logic = Configured(site.RootWeb, list, source);
                using (var configuration = new BdlcConfigurationList(site.RootWeb))
                    configuration.GetItemBySpList(list).LockAndSave();

                var error = Assert.Throws<ConfigItemLockedException>(() => logic.UpdateListNotSilenced());
                Assert.Equal(ExceptionMessage.GetUserFriendly(error), logic.UpdateList());
                Assert.Contains("Lock found on item <Customers>", error.Message);
                Assert.Equal(0, list.ItemCount);
            }
        }

        [Fact]
        public void InSharewareModeOnly25RowsAreReadAndAListAbove25ItemsIsNotUpdated()
        {
            var source = new Source();
            // Enumerable.Range(10, 27) yields ids 10 to 36, so with the source's own three rows
            // the table holds 30, more than the 25 that one run reads.
            foreach (int i in Enumerable.Range(10, 27))
                TestFarm.Execute(source.ConnectionString, "INSERT INTO Customers (Id, Name) VALUES (@p0, @p1)", i, "N" + i);
            using (SPSite site = TestFarm.NewSite())
            {
                SPList list = TestFarm.NewList(site.RootWeb, "Customers");
                BusinessDataListConnectorLogic logic = Configured(site.RootWeb, list, source);
                Assert.Equal("Added: 25, deleted: 0, updated: 0, failed: 0.", logic.UpdateList());
                // A manual item brings the list to 26 items, above the limit of 25, so the next
                // run must abort with the limit message.
                SPListItem extra = list.AddItem();
                extra["Title"] = "manual";
                extra.Update();
                // Every row changes here, so a run that went ahead would leave some item named
                // "Changed"; the last assert checks that none is.
                TestFarm.Execute(source.ConnectionString, "UPDATE Customers SET Name = 'Changed'");

                Assert.Equal("Update aborted: The given row limit of 25 items per list is reached (BDLC is in shareware mode)", logic.UpdateList());
                Assert.Equal(26, list.ItemCount);
                Assert.DoesNotContain(list.Items.Cast<SPListItem>(), i => "Changed".Equals(i["Name"]));
            }
        }

        /// <summary>
        /// The list's Qty field is numeric, so the source text "many" cannot be stored. The run
        /// reports that one failure with its first error and still adds rows 1 and 3 as the numbers
        /// 5 and 7.
        /// </summary>
        [Fact]
        public void ARowTheListRefusesIsReportedAndTheRowsAfterItAreStillAdded()
        {
            string connectionString = TestFarm.NewDatabase(
                "CREATE TABLE Stock (Id INTEGER PRIMARY KEY, Qty TEXT)",
                "INSERT INTO Stock VALUES (1, '5')", "INSERT INTO Stock VALUES (2, 'many')", "INSERT INTO Stock VALUES (3, '7')");
            using (SPSite site = TestFarm.NewSite())
            {
                SPWeb web = site.RootWeb;
                SPList list = TestFarm.NewList(web, "Stock");
                // The field is added before configuring, so the list already holds Qty as a Number
                // field when the rows arrive as text.
                list.Fields.Add("Qty", SPFieldType.Number, false);
                string result = Configured(web, list, connectionString, "SELECT Id, Qty FROM Stock").UpdateList();
                Assert.StartsWith("Added: 2, deleted: 0, updated: 0, failed: 1. First error: ", result);
                Assert.Contains("many", result);
                Assert.Equal(new object[] { 5d, 7d }, list.Items.Cast<SPListItem>().Select(i => i["Qty"]));
            }
        }

        [Fact]
        public void ATinyNumberKeepsItsExponentAndADateGivenAsTextIsNotUpdatedAgain()
        {
            string connectionString = TestFarm.NewDatabase(
                "CREATE TABLE Readings (Id INTEGER PRIMARY KEY, Tiny DOUBLE, Taken TEXT)",
                "INSERT INTO Readings VALUES (1, 0.000012345678901234567, '2024-01-15 10:30:00')");
            using (SPSite site = TestFarm.NewSite())
            {
                SPWeb web = site.RootWeb;
                SPList list = TestFarm.NewList(web, "Readings");
                list.Fields.Add("Taken", SPFieldType.DateTime, false);
                ((SPFieldDateTime)list.Fields.GetFieldByInternalName("Taken")).DisplayFormat = SPDateTimeFieldFormatType.DateTime;
                BusinessDataListConnectorLogic logic = Configured(web, list, connectionString, "SELECT * FROM Readings");
                Assert.Equal("Added: 1, deleted: 0, updated: 0, failed: 0.", logic.UpdateList());
                // A precision of 15 rounds both values to 15 decimal places, so 0.000012345678901
                // is compared; a value that lost its e-5 exponent would be off by far more.
                Assert.Equal(0.000012345678901234567, (double)list.Items[0]["Tiny"], 15);
                // The second run finds nothing to update: the float and the date given as text
                // both compare equal to what the first run stored.
                Assert.Equal("Added: 0, deleted: 0, updated: 0, failed: 0.", logic.UpdateList());
            }
        }
    }

    /// <summary>The update menu action on a list view web part.</summary>
    public class UpdateActionTests
    {
        /// <summary>
        /// Puts the action control in a list view web part whose ListName is the list's ID in
        /// braces and upper case, and renders the part. The control must then hold exactly one
        /// MenuItemTemplate, because Single throws otherwise.
        /// </summary>
        private static MenuItemTemplate ActionOn(SPList list)
        {
            var control = new UpdateActionControl();
            var part = new ListViewWebPart { ListName = list.ID.ToString("B").ToUpperInvariant() };
            part.Controls.Add(control);
            PageRequest.Render(part);
            return control.Controls.OfType<MenuItemTemplate>().Single();
        }

        /// <summary>
        /// Here the settings are only saved, without TestFarm.Configure's ExpandList, and that is
        /// enough for the action to show on the configured list. The request context is set to the
        /// sub web before rendering.
        /// </summary>
        [Fact]
        public void OnAConfiguredListTheActionShowsAndLinksToTheUpdatePageOnAnOtherListItStaysHidden()
        {
            var source = new Source();
            using (SPSite site = TestFarm.NewSite())
            using (SPWeb web = site.RootWeb.Webs.Add("sub"))
            {
                SPList configured = TestFarm.NewList(web, "Customers");
                SPList other = TestFarm.NewList(web, "Other");
                var logic = new BusinessDataListConnectorLogic();
                logic.Init(web, configured);
                logic.SaveSettings(source.Settings(web, configured), false);
                TestFarm.Request(web);

                MenuItemTemplate action = ActionOn(configured);
                Assert.True(action.Visible);
                // Concatenating the GUID gives its plain lowercase form without braces. The
                // "&amp;" is expected literally, as an already HTML-encoded ampersand, in the
                // property value.
                Assert.Equal("~site/_layouts/Syrilix/bdlcupdate.aspx?list=" + configured.ID + "&amp;source=" + web.Url + "/Lists/Customers",
                             action.ClientOnClickNavigateUrl);
                Assert.False(ActionOn(other).Visible);
            }
        }
    }
}
