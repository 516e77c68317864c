/*
 * Tests of the error mail sent when UpdateAllLists meets a list whose source fails.
 * Background.NewSite hands back where sent mails are captured, and each mail reads back as
 * recipient, subject and body. A failing list is configured as due and then has its source table
 * dropped, so the run records the error in the configuration item's Result. The per-error counter
 * goes up only when a mail actually goes out and stops mails at the configured maximum. A
 * successful run sets it back to zero.
 */
using System;
using Microsoft.SharePoint;
using Syrilix.SharePoint.UI.Administration.Lists;
using Syrilix.SharePoint.UI.Administration.Lists.Configuration;
using Xunit;

namespace Tests
{
    /// <summary>The error mail of a failed background update.</summary>
    public class MailTests
    {
        /// <summary>
        /// The next run five minutes in the past makes the list due. Dropping the table after
        /// configuring makes the select fail only at run time.
        /// </summary>
        private static SPList FailingList(SPSite site, string email)
        {
            string cs;
            SPList list = Background.Configure(site.RootWeb, "Customers", DateTime.Now.AddMinutes(-5), email, out cs);
            TestFarm.Execute(cs, "DROP TABLE Customers");
            return list;
        }

        [Fact]
        public void AFailingSourceRecordsTheErrorRaisesTheCounterUnlocksAndMailsTheAddressOnceWithSubjectAndBodyPatternsFilledIn()
        {
            string mails;
            using (SPSite site = Background.NewSite(out mails))
            {
                SPList list = FailingList(site, "admin@example.com");
                Background.EditConfigItem(list, "bdlcEmailSubject", "Update of {LISTNAME} failed");
                Background.EditConfigItem(list, "bdlcEmailBody", "{LISTNAME} at {LISTLINK}: {ERROR_MESSAGE}");

                new BusinessDataListConnectorLogic().UpdateAllLists(site);

                BdlcConfigurationListItem item = Background.ConfigItem(list);
                Assert.Contains("no such table: Customers", item.Result);
                Assert.Equal(1, item.EmailsPerErrorCounter);
                Assert.False(item.Locked);
                string[] mail = Assert.Single(Background.Mails(mails));
                Assert.Equal("admin@example.com", mail[0]);
                Assert.Equal("Update of Customers failed", mail[1]);
                Assert.StartsWith("<html><body>Customers at " + site.RootWeb.Url + "/Lists/Customers: An error occurred", mail[2]);
                Assert.Contains("no such table: Customers", mail[2]);
            }
        }

        [Fact]
        public void AFailingListWithoutLinkIsMailedUnderItsIdAndTheNextListIsStillUpdated()
        {
            string mails, cs;
            using (SPSite site = Background.NewSite(out mails))
            {
                SPList failing = FailingList(site, "admin@example.com");
                Background.EditConfigItem(failing, "bdlcLink", null);
                SPList next = Background.Configure(site.RootWeb, "Orders", DateTime.Now.AddMinutes(-5), null, out cs);

                new BusinessDataListConnectorLogic().UpdateAllLists(site);

                Assert.Equal(2, next.ItemCount);
                string[] mail = Assert.Single(Background.Mails(mails));
                Assert.Contains(failing.ID.ToString(), mail[1], StringComparison.OrdinalIgnoreCase);
                Assert.Contains("no such table: Customers", mail[2]);
            }
        }

        [Fact]
        public void NoMailGoesOutOnceTheCounterReachesTheMaximumPerError()
        {
            string mails;
            using (SPSite site = Background.NewSite(out mails))
            {
                SPList list = FailingList(site, "admin@example.com");
                Background.EditConfigItem(list, "bdlcMaxEmailsPerError", 2);
                Background.EditConfigItem(list, "bdlcCounterEmailsPerError", 2);

                new BusinessDataListConnectorLogic().UpdateAllLists(site);

                Assert.Empty(Background.Mails(mails));
                Assert.Equal(2, Background.ConfigItem(list).EmailsPerErrorCounter);
                Assert.Contains("no such table", Background.ConfigItem(list).Result);
            }
        }

        [Fact]
        public void NoMailGoesOutWithoutAnAddress()
        {
            string mails;
            using (SPSite site = Background.NewSite(out mails))
            {
                SPList list = FailingList(site, null);

                new BusinessDataListConnectorLogic().UpdateAllLists(site);

                Assert.Empty(Background.Mails(mails));
                Assert.Equal(0, Background.ConfigItem(list).EmailsPerErrorCounter);
            }
        }

        [Fact]
        public void ASuccessfulRunResetsTheCounterSoTheNextErrorIsMailedAgain()
        {
            string mails, cs;
            using (SPSite site = Background.NewSite(out mails))
            {
                SPList list = Background.Configure(site.RootWeb, "Customers", DateTime.Now.AddMinutes(-5), "admin@example.com", out cs);
                Background.EditConfigItem(list, "bdlcMaxEmailsPerError", 2);
                Background.EditConfigItem(list, "bdlcCounterEmailsPerError", 2);
                var logic = new BusinessDataListConnectorLogic();
                logic.UpdateAllLists(site);
                Assert.Equal(0, Background.ConfigItem(list).EmailsPerErrorCounter);

                TestFarm.Execute(cs, "DROP TABLE Customers");
                // Setting the next run one minute in the past makes the list due again for the
                // second call.
                Background.EditConfigItem(list, "bdlcNextRun", DateTime.Now.AddMinutes(-1));
                logic.UpdateAllLists(site);

                Assert.Single(Background.Mails(mails));
                Assert.Equal(1, Background.ConfigItem(list).EmailsPerErrorCounter);
            }
        }
    }
}
