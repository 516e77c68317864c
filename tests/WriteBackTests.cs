/*
 * Tests that edits on a list with write-back enabled reach its SQLite source.
 * WriteBackFarm.ConfiguredList creates the source, configures the list through TestFarm.Configure
 * and fills it with UpdateList, and only then enables write-back. Each test edits an item through
 * SPListItem.Update or Delete and checks the source with TestFarm.Scalar. A refused edit surfaces
 * as an SPException whose message the test checks, and it must leave both the list and the source
 * unchanged. When the list's sync flag is false, edits stay in the list only.
 */
using System;
using System.IO;
using System.Web;
using Microsoft.SharePoint;
using Syrilix.SharePoint.UI.Administration.Lists;
using Xunit;

namespace Tests
{
    /// <summary>List edits written back to the source by the write-back receivers.</summary>
    public class WriteBackTests
    {
        /// <summary>
        /// Adding, changing and then deleting item 3 each reach the source at once; the final count
        /// of 2 shows that only row 3 was touched.
        /// </summary>
        [Fact]
        public void AddedChangedAndDeletedItemsInsertUpdateAndDeleteTheSourceRow()
        {
            using (SPSite site = TestFarm.NewSite())
            using (SPWeb web = site.RootWeb.Webs.Add("sub"))
            {
                string cs;
                SPList list = WriteBackFarm.ConfiguredList(web, true, out cs);

                SPListItem added = list.AddItem();
                added["Id"] = 3;
                added["Name"] = "Carol";
                added.Update();
                Assert.Equal("Carol", TestFarm.Scalar(cs, "SELECT Name FROM Customers WHERE Id = 3"));

                SPListItem changed = list.GetItemById(added.ID);
                changed["Name"] = "Caroline";
                changed.Update();
                Assert.Equal("Caroline", TestFarm.Scalar(cs, "SELECT Name FROM Customers WHERE Id = 3"));

                list.GetItemById(added.ID).Delete();
                // SQLite returns COUNT(*) as a 64-bit integer, so the expected values are longs.
                Assert.Equal(0L, TestFarm.Scalar(cs, "SELECT COUNT(*) FROM Customers WHERE Id = 3"));
                Assert.Equal(2L, TestFarm.Scalar(cs, "SELECT COUNT(*) FROM Customers"));
            }
        }

        /// <summary>
        /// Changing the key is refused with a message naming the 'Update' action and the primary
        /// key; the item keeps key 1 and the source gets no row 9.
        /// </summary>
        [Fact]
        public void AChangedPrimaryKeyIsRefusedWithItsMessageAndTheItemKeepsItsKey()
        {
            using (SPSite site = TestFarm.NewSite())
            using (SPWeb web = site.RootWeb.Webs.Add("sub"))
            {
                string cs;
                SPList list = WriteBackFarm.ConfiguredList(web, true, out cs);
                // The source column "Id" lives in the list as the prefixed field "bdlcId".
                SPListItem item = list.Items[0];
                item["Id"] = 9;

                SPException refused = Assert.ThrowsAny<SPException>(() => item.Update());
                Assert.Contains("'Update'", refused.Message);
                Assert.Contains("primary", refused.Message, StringComparison.OrdinalIgnoreCase);
                // The key field is numeric, so it is compared as the double 1.0.
                Assert.Equal(1.0, Convert.ToDouble(list.Items[0]["Id"]));
                Assert.Equal(0L, TestFarm.Scalar(cs, "SELECT COUNT(*) FROM Customers WHERE Id = 9"));
            }
        }

        /// <summary>
        /// The source itself refuses the update, and its own message must reach the SPException,
        /// with Alice kept in both the list and the source.
        /// </summary>
        [Fact]
        public void AChangeTheSourceRefusesIsRefusedWithTheSourcesMessageAndTheListIsUnchanged()
        {
            using (SPSite site = TestFarm.NewSite())
            using (SPWeb web = site.RootWeb.Webs.Add("sub"))
            {
                string cs;
                SPList list = WriteBackFarm.ConfiguredList(web, true, out cs);
                // RAISE(ABORT, ...) in a BEFORE UPDATE trigger stops every update on the table,
                // with the given text as the error.
                TestFarm.Execute(cs, "CREATE TRIGGER frozen BEFORE UPDATE ON Customers BEGIN SELECT RAISE(ABORT, 'names are frozen'); END");
                SPListItem item = list.Items[0];
                item["Name"] = "Alicia";

                SPException refused = Assert.ThrowsAny<SPException>(() => item.Update());
                Assert.Contains("names are frozen", refused.Message);
                Assert.Equal("Alice", list.Items[0]["Name"]);
                Assert.Equal("Alice", TestFarm.Scalar(cs, "SELECT Name FROM Customers WHERE Id = 1"));
            }
        }

        /// <summary>
        /// 3,000,000,000 is above Int32.MaxValue (2,147,483,647). The BIGINT column takes it, while
        /// the INT column refuses it with a message naming Int32 and keeps its 6.
        /// </summary>
        [Fact]
        public void ANumberAboveTheIntRangeIsWrittenBackToABigintColumnAndRefusedWithItsMessageByAnIntColumn()
        {
            using (SPSite site = TestFarm.NewSite())
            using (SPWeb web = site.RootWeb.Webs.Add("sub"))
            {
                // Uses the overload that takes a table name, so the list is titled "Stock" and
                // reads all of that table's rows.
                string cs = TestFarm.NewDatabase("CREATE TABLE Stock (Id INTEGER PRIMARY KEY, Total BIGINT, Small INT)", "INSERT INTO Stock VALUES (1, 5, 6)");
                SPList list = WriteBackFarm.ConfiguredList(web, "Stock", true, cs);

                SPListItem item = list.Items[0];
                item["Total"] = 3000000000d;
                item.Update();
                Assert.Equal(3000000000L, TestFarm.Scalar(cs, "SELECT Total FROM Stock"));

                // The item is read again, so the second change starts from the stored state after
                // the first update.
                item = list.Items[0];
                item["Small"] = 3000000000d;
                SPException refused = Assert.ThrowsAny<SPException>(() => item.Update());
                Assert.Contains("Int32", refused.Message);
                Assert.Equal(6, TestFarm.Scalar(cs, "SELECT Small FROM Stock"));
            }
        }

        /// <summary>
        /// With the sync flag off, the added item stays in the list, which now has 3 items, while
        /// the source keeps its 2 rows.
        /// </summary>
        [Fact]
        public void OnAListMarkedAsNotSynchronisedTheEditIsKeptAndTheSourceUntouched()
        {
            using (SPSite site = TestFarm.NewSite())
            using (SPWeb web = site.RootWeb.Webs.Add("sub"))
            {
                string cs;
                SPList list = WriteBackFarm.ConfiguredList(web, false, out cs);
                SPListItem added = list.AddItem();
                added["Id"] = 3;
                added["Name"] = "Carol";
                added.Update();

                Assert.Equal(3, list.ItemCount);
                Assert.Equal(2L, TestFarm.Scalar(cs, "SELECT COUNT(*) FROM Customers"));
            }
        }

        [Fact]
        public void AnEditFromAFormOnALockedListIsRefusedWithTheLockMessage()
        {
            using (SPSite site = TestFarm.NewSite())
            using (SPWeb web = site.RootWeb.Webs.Add("sub"))
            {
                string cs;
                SPList list = WriteBackFarm.ConfiguredList(web, true, out cs);
                var logic = new BusinessDataListConnectorLogic();
                logic.Init(web, list);
                // The lock is set through the settings themselves (load, set Locked, save), not
                // through the configuration item's LockAndSave.
                ListSettings settings = logic.LoadSettings();
                settings.Locked = true;
                logic.SaveSettings(settings, false);
                SPListItem item = list.Items[0];
                item["Name"] = "Alicia";

                // Makes the edit look like it comes from the list's EditForm.aspx for item 1; the
                // lock message is expected on this form path.
                HttpContext.Current = new HttpContext(new HttpRequest("EditForm.aspx", web.Url + "/Lists/Customers/EditForm.aspx", "ID=1"), new HttpResponse(TextWriter.Null));
                try
                {
                    SPException refused = Assert.ThrowsAny<SPException>(() => item.Update());
                    Assert.Contains("locked", refused.Message);
                }
                finally
                {
                    // Cleared in finally, because a context left set would make later tests on the
                    // same thread look like form requests.
                    HttpContext.Current = null;
                }
                Assert.Equal("Alice", list.Items[0]["Name"]);
                Assert.Equal("Alice", TestFarm.Scalar(cs, "SELECT Name FROM Customers WHERE Id = 1"));
            }
        }
    }

    /// <summary>A list filled from a SQLite source through the product's update path, with write-back on.</summary>
    internal static class WriteBackFarm
    {
        /// <summary>
        /// Two rows, Alice and Bob; the assert makes sure every write-back test starts from a list
        /// already filled with both.
        /// </summary>
        public static SPList ConfiguredList(SPWeb web, bool sync, out string connectionString)
        {
            connectionString = TestFarm.NewDatabase(
                "CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT)",
                "INSERT INTO Customers VALUES (1, 'Alice')",
                "INSERT INTO Customers VALUES (2, 'Bob')");
            // The list is filled while write-back is still off and switched on only afterwards, so
            // the edits each test makes are the first that the receivers handle.
            SPList list = ConfiguredList(web, "Customers", sync, connectionString);
            Assert.Equal(2, list.ItemCount);
            return list;
        }

        /// <summary>A list named after the source table, filled from all its rows keyed by Id, with write-back on.</summary>
        public static SPList ConfiguredList(SPWeb web, string table, bool sync, string connectionString)
        {
            SPList list = TestFarm.NewList(web, table);
            // The second flag carries the sync argument, the key is "Id", and no schedule is given
            // (an empty value and DateTime.MinValue).
            var settings = new ListSettings(connectionString, TestFarm.Provider, "SELECT * FROM " + table, "Id",
                                            web.ID, list.ID, false, sync, false, "30", string.Empty, DateTime.MinValue);
            BusinessDataListConnectorLogic logic = TestFarm.Configure(web, list, settings);
            logic.UpdateList();
            logic.EnableOrDisableWriteBack(true);
            return list;
        }
    }
}
