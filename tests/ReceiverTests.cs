/*
 * Tests of the event receivers the settings page binds, of the workflows they start and of the
 * clean-up when a web is deleted. Write-back binds the ItemAdding, ItemUpdating and ItemDeleting
 * types, and workflow activation binds the three matching -ed types. Both sets are bound under the
 * same receiver class, so each switch must add or remove only its own types. ReceiverFarm saves
 * settings the way the settings page does and binds the web's WebDeleting receiver. The site-wide
 * Ensure and Repair calls and the web-deletion test rely on that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Syrilix.SharePoint.UI.Administration.Lists;
using Syrilix.SharePoint.UI.Administration.Lists.Eventreceivers;
using Xunit;

namespace Tests
{
    /// <summary>The receivers the settings page binds and repairs.</summary>
    public class ReceiverBindingTests
    {
        /// <summary>
        /// Keeps only definitions of the given class and sorts their types. Comparisons then ignore
        /// binding order, while a type bound twice would still show up twice.
        /// </summary>
        private static List<SPEventReceiverType> Bound(SPEventReceiverDefinitionCollection receivers, Type receiverClass)
        {
            return receivers.Cast<SPEventReceiverDefinition>().Where(d => d.Class == receiverClass.FullName)
                            .Select(d => d.Type).OrderBy(t => t).ToList();
        }

        /// <summary>
        /// Both sets are written in the order Bound sorts them, so they compare directly with its
        /// result.
        /// </summary>
        private static readonly List<SPEventReceiverType> WriteBack = new List<SPEventReceiverType> { SPEventReceiverType.ItemAdding, SPEventReceiverType.ItemUpdating, SPEventReceiverType.ItemDeleting };
        private static readonly List<SPEventReceiverType> Activation = new List<SPEventReceiverType> { SPEventReceiverType.ItemAdded, SPEventReceiverType.ItemUpdated, SPEventReceiverType.ItemDeleted };

        private static BusinessDataListConnectorLogic Logic(SPWeb web, SPList list)
        {
            var logic = new BusinessDataListConnectorLogic();
            logic.Init(web, list);
            return logic;
        }

        [Fact]
        public void EnablingWriteBackBindsTheThreeIngReceiversOnceAndDisablingRemovesOnlyThem()
        {
            using (SPSite site = TestFarm.NewSite())
            {
                SPList list = TestFarm.NewList(site.RootWeb, "Orders");
                BusinessDataListConnectorLogic logic = Logic(site.RootWeb, list);
                logic.EnableOrDisableWriteBack(true);
                logic.EnableOrDisableWriteBack(true);
                Assert.Equal(WriteBack, Bound(list.EventReceivers, typeof(BdlcEnabledListItemSynchronizing)));

                logic.EnableOrDisableWorkflowActivation(true);
                logic.EnableOrDisableWriteBack(false);
                Assert.Equal(Activation, Bound(list.EventReceivers, typeof(BdlcEnabledListItemSynchronizing)));
            }
        }

        [Fact]
        public void EnablingWorkflowActivationBindsTheThreeEdReceiversOnceAndDisablingRemovesOnlyThem()
        {
            using (SPSite site = TestFarm.NewSite())
            {
                SPList list = TestFarm.NewList(site.RootWeb, "Orders");
                BusinessDataListConnectorLogic logic = Logic(site.RootWeb, list);
                logic.EnableOrDisableWorkflowActivation(true);
                logic.EnableOrDisableWorkflowActivation(true);
                Assert.Equal(Activation, Bound(list.EventReceivers, typeof(BdlcEnabledListItemSynchronizing)));

                logic.EnableOrDisableWriteBack(true);
                logic.EnableOrDisableWorkflowActivation(false);
                Assert.Equal(WriteBack, Bound(list.EventReceivers, typeof(BdlcEnabledListItemSynchronizing)));
            }
        }

        [Fact]
        public void CheckForWebDeletingEventBindsTheCleanUpReceiverOnce()
        {
            using (SPSite site = TestFarm.NewSite())
            using (SPWeb web = site.RootWeb.Webs.Add("sub"))
            {
                BusinessDataListConnectorLogic logic = Logic(web, TestFarm.NewList(web, "Orders"));
                logic.CheckForWebDeletingEvent();
                logic.CheckForWebDeletingEvent();
                Assert.Equal(new List<SPEventReceiverType> { SPEventReceiverType.WebDeleting }, Bound(web.EventReceivers, typeof(BdlcConfigurationListCleanUpWebDeleting)));
            }
        }

        [Fact]
        public void EnsureWriteBackOnAllListsBindsWriteBackWhereSyncIsSetAndRemovesItElsewhere()
        {
            using (SPSite site = TestFarm.NewSite())
            using (SPWeb web = site.RootWeb.Webs.Add("sub"))
            {
                SPList synced = TestFarm.NewList(web, "Synced");
                SPList notSynced = TestFarm.NewList(web, "NotSynced");
                ReceiverFarm.Configure(web, synced, "Data Source=/tmp/a.db", true);
                ReceiverFarm.Configure(web, notSynced, "Data Source=/tmp/b.db", false);
                Logic(web, notSynced).EnableOrDisableWriteBack(true);

                new BusinessDataListConnectorLogic().EnsureWriteBackOnAllLists(site);

                Assert.Equal(WriteBack, Bound(synced.EventReceivers, typeof(BdlcEnabledListItemSynchronizing)));
                Assert.Empty(Bound(notSynced.EventReceivers, typeof(BdlcEnabledListItemSynchronizing)));
            }
        }

        [Fact]
        public void RepairWriteBackOnAllListsRebindsTheReceiversOfEveryConfiguredList()
        {
            using (SPSite site = TestFarm.NewSite())
            using (SPWeb web = site.RootWeb.Webs.Add("sub"))
            {
                SPList synced = TestFarm.NewList(web, "Synced");
                SPList notSynced = TestFarm.NewList(site.RootWeb, "NotSynced");
                SPList unconfigured = TestFarm.NewList(web, "Other");
                ReceiverFarm.Configure(web, synced, "Data Source=/tmp/a.db", true);
                ReceiverFarm.Configure(site.RootWeb, notSynced, "Data Source=/tmp/b.db", false);
                Logic(web, synced).EnableOrDisableWriteBack(true);

                BusinessDataListConnectorLogic.RepairWriteBackOnAllLists(site);

                Assert.Equal(WriteBack.Concat(Activation).ToList(), Bound(synced.EventReceivers, typeof(BdlcEnabledListItemSynchronizing)));
                Assert.Equal(Activation, Bound(notSynced.EventReceivers, typeof(BdlcEnabledListItemSynchronizing)));
                Assert.Empty(Bound(unconfigured.EventReceivers, typeof(BdlcEnabledListItemSynchronizing)));
            }
        }
    }

    /// <summary>Declarative workflows started after an add or a change by the system account.</summary>
    public class WorkflowActivationTests
    {
        [Fact]
        public void AnAddAndAChangeByTheSystemAccountStartTheirWorkflowsAndAnAddByAnotherUserStartsNone()
        {
            using (SPSite site = TestFarm.NewSite())
            {
                SPList list = TestFarm.NewList(site.RootWeb, "Orders");
                SPWorkflowAssociation onCreate = SPWorkflowAssociation.CreateListAssociation("OnCreate", true);
                onCreate.AutoStartCreate = true;
                SPWorkflowAssociation onChange = SPWorkflowAssociation.CreateListAssociation("OnChange", true);
                onChange.AutoStartChange = true;
                SPWorkflowAssociation coded = SPWorkflowAssociation.CreateListAssociation("Coded", false);
                coded.AutoStartCreate = coded.AutoStartChange = true;
                list.WorkflowAssociations.Add(onCreate);
                list.WorkflowAssociations.Add(onChange);
                list.WorkflowAssociations.Add(coded);
                var logic = new BusinessDataListConnectorLogic();
                logic.Init(site.RootWeb, list);
                logic.EnableOrDisableWorkflowActivation(true);

                SPListItem item = list.AddItem();
                item["Title"] = "first";
                item.Update();
                // After the add only OnCreate runs, since OnChange starts on change alone.
                Assert.Equal(new[] { onCreate.Id }, Started(list, item.ID));

                item = list.GetItemById(item.ID);
                item["Title"] = "changed";
                item.Update();
                // The change starts OnChange. OnCreate stays listed from the add, so the item's
                // workflows hold both.
                Assert.Equal(new[] { onCreate.Id, onChange.Id }, Started(list, item.ID));

                // Opening the site with the user's token makes the following add that user's, not
                // the test's.
                using (var asBob = new SPSite(site.ID, site.RootWeb.EnsureUser("DOMAIN\\bob").UserToken))
                {
                    SPListItem byBob = asBob.RootWeb.Lists[list.ID].AddItem();
                    byBob["Title"] = "by bob";
                    byBob.Update();
                    Assert.Empty(Started(list, byBob.ID));
                }
            }
        }

        /// <summary>
        /// Reloads the item so the workflows started by its receivers are seen, and returns their
        /// association IDs in collection order.
        /// </summary>
        private static Guid[] Started(SPList list, int itemId)
        {
            return list.GetItemById(itemId).Workflows.Cast<SPWorkflow>().Select(w => w.AssociationId).ToArray();
        }
    }

    /// <summary>The configuration list cleaned up when a sub web is deleted.</summary>
    public class WebDeletingTests
    {
        [Fact]
        public void DeletingASubWebRemovesItsListsFromTheConfigurationListAndKeepsTheOthers()
        {
            using (SPSite site = TestFarm.NewSite())
            {
                SPWeb doomed = site.RootWeb.Webs.Add("doomed");
                SPWeb kept = site.RootWeb.Webs.Add("kept");
                ReceiverFarm.Configure(doomed, TestFarm.NewList(doomed, "A"), "Data Source=/tmp/a.db", true);
                ReceiverFarm.Configure(doomed, TestFarm.NewList(doomed, "B"), "Data Source=/tmp/b.db", true);
                SPList keptList = TestFarm.NewList(kept, "C");
                ReceiverFarm.Configure(kept, keptList, "Data Source=/tmp/c.db", true);
                Assert.Equal(3, ReceiverFarm.ConfigurationItems(site).Count);

                doomed.Delete();

                Assert.Equal(new[] { keptList.ID.ToString() }, ReceiverFarm.ConfigurationItems(site).Select(i => i.ListId).ToArray());
            }
        }
    }

    /// <summary>
    /// Shared set-up for the receiver and web-deletion tests.
    /// </summary>
    internal static class ReceiverFarm
    {
        /// <summary>Configures a list as the settings page does and binds the web's clean-up receiver.</summary>
        public static void Configure(SPWeb web, SPList list, string connectionString, bool sync)
        {
            // The sync argument goes into the second flag of ListSettings, which the site-wide
            // Ensure and Repair passes then read back.
            var logic = new BusinessDataListConnectorLogic();
            logic.Init(web, list);
            logic.SaveSettings(new ListSettings(connectionString, TestFarm.Provider, "SELECT * FROM T", "Id",
                                               web.ID, list.ID, false, sync, false, "30", string.Empty, DateTime.MinValue), false);
            logic.CheckForWebDeletingEvent();
        }

        /// <summary>
        /// Reads every configuration item through the root web's configuration list, which is
        /// disposed once the items are taken.
        /// </summary>
        public static List<Syrilix.SharePoint.UI.Administration.Lists.Configuration.BdlcConfigurationListItem> ConfigurationItems(SPSite site)
        {
            using (var configurationList = new Syrilix.SharePoint.UI.Administration.Lists.Configuration.BdlcConfigurationList(site.RootWeb))
            {
                return configurationList.GetAllItems();
            }
        }
    }
}
