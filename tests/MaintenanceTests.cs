/*
 * Tests of maintenance on the configuration items: unlocking everything or one list, deleting a
 * list's configuration and removing a stray list that mimics the configuration list.
 * ConfiguredList schedules the next run thirty minutes ahead and can set bdlcLocked directly on
 * the item. The tests then read the items back through Background.ConfigItem. EnsureUnlock and
 * DeleteList act on the list passed to Init, while EnsureGeneralUnlock and
 * CleanUpFailedConfigLists act on the whole site.
 */
using System;
using Microsoft.SharePoint;
using Syrilix.SharePoint.UI.Administration.Lists;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;
using Xunit;

namespace Tests
{
    /// <summary>Unlock, remove and repair the configuration.</summary>
    public class MaintenanceTests
    {
        /// <summary>
        /// Sets the lock straight on the configuration item, as a run left unfinished would leave
        /// it.
        /// </summary>
        private static SPList ConfiguredList(SPWeb web, string title, bool locked)
        {
            string cs;
            SPList list = Background.Configure(web, title, DateTime.Now.AddMinutes(30), null, out cs);
            if (locked)
                Background.EditConfigItem(list, "bdlcLocked", true);
            return list;
        }

        [Fact]
        public void EnsureGeneralUnlockUnlocksEveryLockedItemAndSaysHowMany()
        {
            string mails;
            using (SPSite site = Background.NewSite(out mails))
            using (SPWeb sub = site.RootWeb.Webs.Add("sub"))
            {
                SPList first = ConfiguredList(site.RootWeb, "Customers", true);
                SPList second = ConfiguredList(sub, "Orders", true);
                SPList third = ConfiguredList(sub, "Products", false);

                string message = new BusinessDataListConnectorLogic().EnsureGeneralUnlock(site);

                Assert.Equal("EnsureGeneralUnlock() successfully unlocked <2> items.", message);
                Assert.False(Background.ConfigItem(first).Locked);
                Assert.False(Background.ConfigItem(second).Locked);
                Assert.False(Background.ConfigItem(third).Locked);
            }
        }

        [Fact]
        public void EnsureUnlockUnlocksTheCurrentListOnlyAndKeepsItsSettings()
        {
            string mails;
            using (SPSite site = Background.NewSite(out mails))
            {
                SPList current = ConfiguredList(site.RootWeb, "Customers", true);
                SPList other = ConfiguredList(site.RootWeb, "Orders", true);
                var logic = new BusinessDataListConnectorLogic();
                logic.Init(site.RootWeb, current);

                logic.EnsureUnlock();

                Assert.False(Background.ConfigItem(current).Locked);
                Assert.True(Background.ConfigItem(other).Locked);
                Assert.Equal(60, Background.ConfigItem(current).Interval);
                Assert.Equal("SELECT * FROM Customers", Background.ConfigItem(current).SelectStatement);
            }
        }

        [Fact]
        public void DeleteListIsRefusedWhileLockedAndOtherwiseRemovesTheConfigurationItem()
        {
            string mails;
            using (SPSite site = Background.NewSite(out mails))
            {
                SPList list = ConfiguredList(site.RootWeb, "Customers", true);
                var logic = new BusinessDataListConnectorLogic();
                logic.Init(site.RootWeb, list);

                Assert.Throws<ConfigItemLockedException>(() => logic.DeleteList());
                Assert.NotNull(Background.ConfigItem(list));

                Background.EditConfigItem(list, "bdlcLocked", false);
                logic.DeleteList();
                Assert.Null(Background.ConfigItem(list));
            }
        }

        [Fact]
        public void CleanUpFailedConfigListsDeletesAStrayListNamedLikeTheConfigurationListAndKeepsTheRest()
        {
            string mails;
            using (SPSite site = Background.NewSite(out mails))
            {
                SPWeb root = site.RootWeb;
                SPList customers = ConfiguredList(root, "Customers", false);
                SPList stray = TestFarm.NewList(root, "BdlcConfigurationList1");
                stray.AllowDeletion = false;
                stray.Update();

                BusinessDataListConnectorLogic.CleanUpFailedConfigLists(site);

                var titles = new System.Collections.Generic.List<string>();
                foreach (SPList list in root.Lists)
                    titles.Add(list.Title);
                Assert.Equal(new[] { "Customers", "Bdlc Configuration List" }, titles.ToArray());
                Assert.NotNull(Background.ConfigItem(customers));
            }
        }
    }
}
