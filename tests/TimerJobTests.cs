/*
 * Tests the background update as SharePoint's timer service starts it. Each test gets its own web
 * application and site collection from Background.NewSite and configures a list on a new two-row
 * SQLite table with Background.Configure. It then runs BdlcTimerJob.Execute or UpdateAllLists and
 * reads the outcome from the list's items and from its configuration item. The settings have to be
 * saved before the job runs, because whether a list is due is judged from its saved next run.
 * ConfigItem reads the configuration item through the product's configuration list class,
 * EditConfigItem writes a field straight into the root web's configuration list, and Mails parses
 * what lands in the pickup folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Syrilix.SharePoint.UI.Administration.Lists;
using Syrilix.SharePoint.UI.Administration.Lists.Configuration;
using Syrilix.SharePoint.UI.Administration.Lists.TimerJob;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Background lists for the timer job, error mail and configuration repair tests: a web
    /// application of their own (so the timer job sees only that test's site collections) with a
    /// mail pickup folder, and lists configured as the settings page configures them.
    /// </summary>
    internal static class Background
    {
        /// <summary>
        /// The table every background list reads; Configure adds rows 1 Ann and 2 Bob, so a first
        /// full run on a new list reports "Added: 2".
        /// </summary>
        public const string Source = "CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT)";

        /// <summary>
        /// The host name is "bdlc" plus the first 12 hex digits of a new GUID, so each call looks
        /// up a web application no other test uses, and a timer job run on it sees only this test's
        /// site collection; mail goes to a new temp folder set as the application's pickup
        /// directory.
        /// </summary>
        public static SPSite NewSite(out string mailFolder)
        {
            SPWebApplication application = SPWebApplication.Lookup(new Uri("http://bdlc" + Guid.NewGuid().ToString("N").Substring(0, 12)));
            mailFolder = Path.Combine(Path.GetTempPath(), "bdlc-mail-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mailFolder);
            application.OutgoingMailPickupDirectory = mailFolder;
            // The site object that Add returns is disposed at once; the loop returns the first
            // site in the application's collection, which on a fresh host is the root site just
            // added, and null is returned only if the collection is empty.
            using (application.Sites.Add("/", "DOMAIN\\owner", "owner@example.com")) { }
            foreach (SPSite site in application.Sites)
                return site;
            return null;
        }

        /// <summary>A list filled from a new SQLite table of two rows, with a background update every hour from the given next run.</summary>
        public static SPList Configure(SPWeb web, string title, DateTime nextRun, string email, out string connectionString)
        {
            // Each call makes its own database file, so when one test configures two lists, each
            // has a separate source and the out value holds the last one made.
            connectionString = TestFarm.NewDatabase(Source, "INSERT INTO Customers VALUES (1, 'Ann')", "INSERT INTO Customers VALUES (2, 'Bob')");
            SPList list = TestFarm.NewList(web, title);
            // The timer test expects NextRun to move on by exactly 60 minutes, matching the "60"
            // given here and the hourly update the summary describes.
            var settings = new ListSettings(connectionString, TestFarm.Provider, "SELECT * FROM Customers", "Id",
                                            web.ID, list.ID, true, false, false, "30", "60", nextRun) { EmailAddress = email };
            TestFarm.Configure(web, list, settings);
            return list;
        }

        /// <summary>
        /// Looks the item up by the parent web ID and list ID, the same pair that Configure saved
        /// the settings under.
        /// </summary>
        public static BdlcConfigurationListItem ConfigItem(SPList list)
        {
            using (var configurationList = new BdlcConfigurationList(list.ParentWeb))
                return configurationList.GetItemBySpWebIdAndSpListId(list.ParentWeb.ID, list.ID);
        }

        /// <summary>Sets a field of the list's configuration item, as an administrator does in the configuration list itself.</summary>
        public static void EditConfigItem(SPList list, string field, object value)
        {
            SPWeb root = list.ParentWeb.Site.RootWeb;
            // TrimEnd keeps the slash from doubling when the root web sits at "/": "/" becomes ""
            // and the path is "/Lists/BdlcConfigurationList".
            SPList configurationList = root.GetList(root.ServerRelativeUrl.TrimEnd('/') + "/Lists/BdlcConfigurationList");
            foreach (SPListItem item in configurationList.Items)
            {
                // Compared without case because list.ID.ToString() gives lowercase hex while the
                // stored text may differ in case; every matching item is changed and saved, not
                // just the first.
                if (string.Equals((string)item["bdlcListId"], list.ID.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    item[field] = value;
                    item.Update();
                }
            }
        }

        /// <summary>The mails in the pickup folder as (to, subject, text of the HTML body).</summary>
        public static List<string[]> Mails(string mailFolder)
        {
            var mails = new List<string[]>();
            foreach (string file in Directory.GetFiles(mailFolder, "*.eml"))
            {
                // Line endings are normalised so that the end of the headers can be found as
                // "\n\n" whether the file was written with CRLF or LF.
                string text = File.ReadAllText(file).Replace("\r\n", "\n");
                // Each file needs a blank line after its headers and both a To and a Subject
                // header; otherwise Substring or the dictionary lookup below throws.
                int split = text.IndexOf("\n\n", StringComparison.Ordinal);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string line in text.Substring(0, split).Split('\n'))
                {
                    // A header is split at its first colon, so "Subject: a: b" keeps "a: b"; lines
                    // with no colon, or one at the start, are skipped, and a repeated header keeps
                    // its last value.
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                        headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
                }
                // split + 2 skips the two newlines that end the headers.
                string body = text.Substring(split + 2).Trim();
                string encoding;
                // Only the exact value "base64" is decoded, as UTF-8; any other encoding leaves
                // the body as it stands, and HTML entities are decoded in both cases.
                if (headers.TryGetValue("Content-Transfer-Encoding", out encoding) && encoding == "base64")
                    body = Encoding.UTF8.GetString(Convert.FromBase64String(body));
                // Entries come in the order Directory.GetFiles returns, which is not sorted, so
                // callers should not depend on it.
                mails.Add(new[] { headers["To"], headers["Subject"], WebUtility.HtmlDecode(body) });
            }
            return mails;
        }
    }

    /// <summary>The background update, started as SharePoint's timer service starts it.</summary>
    public class TimerJobTests
    {
        /// <summary>
        /// A next run five minutes past makes the list due. After the run the test checks the two
        /// items, the result text, a duration between 0 and 60, the next run moved on by exactly
        /// one interval, a last run between the due time and now, and that the lock was released.
        /// </summary>
        [Fact]
        public void TimerJobUpdatesADueListAndRecordsResultDurationAndNextRunOneIntervalOnThenUnlocks()
        {
            string mails, cs;
            using (SPSite site = Background.NewSite(out mails))
            {
                DateTime nextRun = DateTime.Now.AddMinutes(-5);
                SPList list = Background.Configure(site.RootWeb, "Customers", nextRun, null, out cs);

                new BdlcTimerJob("bdlc-update", site.WebApplication).Execute(Guid.NewGuid());

                Assert.Equal(2, list.ItemCount);
                BdlcConfigurationListItem item = Background.ConfigItem(list);
                Assert.Equal("Added: 2, deleted: 0, updated: 0, failed: 0.", item.Result);
                Assert.InRange(item.Duration, 0, 60);
                // The "s" format drops fractions of a second, and the expected value is counted
                // from the scheduled time, not from when the job ran: a due time of 10:00:00.4
                // must give "…T11:00:00".
                Assert.Equal(nextRun.AddMinutes(60).ToString("s"), item.NextRun.ToString("s"));
                Assert.InRange(item.LastRun, nextRun, DateTime.Now);
                Assert.False(item.Locked);
            }
        }

        /// <summary>
        /// Due only in 30 minutes, the list stays empty, no result is ever written (Result is
        /// null), and the next run is left as it was.
        /// </summary>
        [Fact]
        public void AListNotYetDueIsNotTouched()
        {
            string mails, cs;
            using (SPSite site = Background.NewSite(out mails))
            {
                DateTime nextRun = DateTime.Now.AddMinutes(30);
                SPList list = Background.Configure(site.RootWeb, "Customers", nextRun, null, out cs);

                new BdlcTimerJob("bdlc-update", site.WebApplication).Execute(Guid.NewGuid());

                Assert.Equal(0, list.ItemCount);
                BdlcConfigurationListItem item = Background.ConfigItem(list);
                Assert.Null(item.Result);
                Assert.Equal(nextRun.ToString("s"), item.NextRun.ToString("s"));
            }
        }

        /// <summary>
        /// Both lists are due, but UpdateAllLists is given only the sub web: its list is filled
        /// while the root web's list stays empty with no result.
        /// </summary>
        [Fact]
        public void UpdateAllListsOfAWebTouchesOnlyThatWebsLists()
        {
            string mails, cs;
            using (SPSite site = Background.NewSite(out mails))
            using (SPWeb sub = site.RootWeb.Webs.Add("sub"))
            {
                SPList rootList = Background.Configure(site.RootWeb, "Customers", DateTime.Now.AddMinutes(-5), null, out cs);
                SPList subList = Background.Configure(sub, "Customers", DateTime.Now.AddMinutes(-5), null, out cs);

                new BusinessDataListConnectorLogic().UpdateAllLists(sub);

                Assert.Equal(2, subList.ItemCount);
                Assert.Equal(0, rootList.ItemCount);
                Assert.Null(Background.ConfigItem(rootList).Result);
            }
        }

        /// <summary>
        /// The second flag is set to true here, and write-back is then enabled on the synced list.
        /// The run still adds both items while the source keeps its two rows, so none of the
        /// additions is written back.
        /// </summary>
        [Fact]
        public void TheRunHoldsTheLockSoWriteBackLeavesTheSourceAloneOnASyncedList()
        {
            string mails, cs;
            using (SPSite site = Background.NewSite(out mails))
            {
                DateTime nextRun = DateTime.Now.AddMinutes(-5);
                SPList list = Background.Configure(site.RootWeb, "Customers", nextRun, null, out cs);
                var logic = new BusinessDataListConnectorLogic();
                // The three-argument Init takes the settings directly, and the argument-less
                // SaveSettings then saves them, unlike the load path in TestFarm.Configure.
                logic.Init(site.RootWeb, list, new ListSettings(cs, TestFarm.Provider, "SELECT * FROM Customers", "Id",
                                                                site.RootWeb.ID, list.ID, true, true, false, "30", "60", nextRun));
                logic.SaveSettings();
                logic.EnableOrDisableWriteBack(true);

                new BdlcTimerJob("bdlc-update", site.WebApplication).Execute(Guid.NewGuid());

                Assert.Equal(2, list.ItemCount);
                // SQLite returns COUNT(*) as a 64-bit integer, hence 2L.
                Assert.Equal(2L, TestFarm.Scalar(cs, "SELECT COUNT(*) FROM Customers"));
                Assert.Equal("Added: 2, deleted: 0, updated: 0, failed: 0.", Background.ConfigItem(list).Result);
            }
        }
    }
}
