/*
 * Adds and removes SharePoint event receiver definitions: a clean-up receiver on a web, and item
 * synchronization receivers on a list. Every definition it creates uses Constants.ASSEMBLY_NAME,
 * the receiver type's full name as Class, and sequence number 10000. The Delete methods remove
 * list receivers by their constant names. The Handle methods find existing receivers by Class and
 * event type, then either add only the missing ones or remove them when addReceivers is false.
 * Each method ends by setting AllowUnsafeUpdates and calling web.Update().
 */
using System;
using Syrilix.SharePoint.UI.Administration.Lists.Eventreceivers;
using Microsoft.SharePoint;
using System.Collections.Generic;

namespace Syrilix.SharePoint.UI.Administration.Lists
{
    /// <summary>
    /// Functions to handle the binding of a eventreceiver to a list instance
    /// </summary>
    public class EventBinding
    {

        #region Eventreceiver Cleanup
        /// <summary>
        /// Checks for a bound eventreceiver on a given list
        /// </summary>
        /// <param name="web">Web context</param>
        internal static void CheckEventreceiverBinding(SPWeb web)
        {
            // Any existing definition whose Class equals the clean-up receiver's full type name
            // ends the method before anything is added or updated, so repeated calls do not create
            // a second binding.
            SPEventReceiverDefinitionCollection eventlist = web.EventReceivers;

            foreach (SPEventReceiverDefinition definition in eventlist)
            {
                if (definition.Class.Equals(typeof(BdlcConfigurationListCleanUpWebDeleting).ToString()))
                {
                    return;
                }
            }
            // AllowUnsafeUpdates lets the changes be saved without form digest validation, which
            // is needed when this runs during a GET request.
            web.AllowUnsafeUpdates = true;
            // Add() returns a new definition, which is only stored when Update() is called after
            // its properties are set.
            SPEventReceiverDefinition configurationdeleting = eventlist.Add();
            configurationdeleting.Name = Constants.EVENTRECEIVER_WEBDELETE_NAME;
            configurationdeleting.Class = typeof(BdlcConfigurationListCleanUpWebDeleting).ToString();
            configurationdeleting.Assembly = Constants.ASSEMBLY_NAME;
            configurationdeleting.Type = SPEventReceiverType.WebDeleting;
            configurationdeleting.SequenceNumber = 10000;
            configurationdeleting.Update();

            web.AllowUnsafeUpdates = true;
            web.Update();
        }

        #endregion

        #region Event Receiver Binding

        /// <summary>
        /// Removes previous bound event consumers from specified list
        /// </summary>
        /// <param name="web">Web context</param>
        /// <param name="list">List to bind</param>
        internal static void DeleteSyncEventReceivers(SPWeb web, SPList list)
        {
            // Removes the synchronous synchronization receivers, matched only by their constant
            // Name. A definition of the same class registered under another name stays in place.
            // If none match, only web.Update() runs.
            SPEventReceiverDefinitionCollection eventList = list.EventReceivers;
            var removeList = new List<SPEventReceiverDefinition>();

            foreach (SPEventReceiverDefinition def in eventList)
            {
                if (def.Name.Equals(Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMADDING_NAME))
                {
                    removeList.Add(def);
                }
                if (def.Name.Equals(Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMDELETING_NAME))
                {
                    removeList.Add(def);
                }
                if (def.Name.Equals(Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMUPDATING_NAME))
                {
                    removeList.Add(def);
                }
            }
            LoggerFacade.LogMessage("Now deleting synch Events of BDLC");
            // Deleting happens in a second loop over removeList, so the receiver collection is not
            // changed while it is being enumerated.
            foreach (SPEventReceiverDefinition def in removeList)
            {
                def.Delete();
            }
            web.AllowUnsafeUpdates = true;
            web.Update();
        }

        /// <summary>
        /// Removes previous bound event consumers from specified list
        /// </summary>
        /// <param name="web">Web context</param>
        /// <param name="list">List to bind</param>
        internal static void DeleteWorkflowActivationEventReceivers(SPWeb web, SPList list)
        {
            // Same two-pass scheme as DeleteSyncEventReceivers, but for the after-event names that
            // HandleWorkflowActivationEventReceivers registers.
            SPEventReceiverDefinitionCollection eventList = list.EventReceivers;
            var removeList = new List<SPEventReceiverDefinition>();

            foreach (SPEventReceiverDefinition def in eventList)
            {
                if (def.Name.Equals(Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMADDED_NAME))
                {
                    removeList.Add(def);
                }
                if (def.Name.Equals(Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMDELETED_NAME))
                {
                    removeList.Add(def);
                }
                if (def.Name.Equals(Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMUPDATED_NAME))
                {
                    removeList.Add(def);
                }
            }
            LoggerFacade.LogMessage("Now deleting Asynch Events of BDLC");
            foreach (SPEventReceiverDefinition def in removeList)
            {
                def.Delete();
            }
            web.AllowUnsafeUpdates = true;
            web.Update();
        }

        /// <summary>
        /// Binds/Unbinds the event receiver to the given list
        /// </summary>
        /// <param name="addReceivers">
        /// <c>true</c> if the event receivers should be bind to the list, otherwise<c>false</c>
        /// </param>
        /// <param name="web">SharePoint web, must not be <c>null</c></param>
        /// <param name="list">SharePoint list that the event receivers will be bind to, must not be <c>null</c></param>
        internal static void HandleSyncEventReceivers(bool addReceivers, SPWeb web, SPList list)
        {
            // Each flag means "add this binding" and starts as addReceivers. With false nothing is
            // ever added; with true a flag is cleared below once a binding of that type is found.
            // For example, with addReceivers true and an ItemAdding binding already present,
            // insert becomes false, so only ItemUpdating and ItemDeleting are added.
            bool insert = addReceivers, update = addReceivers, delete = addReceivers;

            SPEventReceiverDefinitionCollection eventList = list.EventReceivers;
            var removeList = new List<SPEventReceiverDefinition>();

            foreach (SPEventReceiverDefinition def in eventList)
            {
                // This matches any receiver of the synchronizing class; only its write-back
                // bindings are removed, the workflow-activation bindings stay.
                if (def.Class.Equals(typeof(BdlcEnabledListItemSynchronizing).ToString()))
                {
                    if (def.Type == SPEventReceiverType.ItemUpdating)
                    {
                        update = false;
                    }
                    if (def.Type == SPEventReceiverType.ItemAdding)
                    {
                        insert = false;
                    }
                    if (def.Type == SPEventReceiverType.ItemDeleting)
                    {
                        delete = false;
                    }

                    // Only the three synchronous types are collected here; the after-event types
                    // of the same class are left for HandleWorkflowActivationEventReceivers.
                    if (!addReceivers && (def.Type == SPEventReceiverType.ItemAdding || def.Type == SPEventReceiverType.ItemUpdating || def.Type == SPEventReceiverType.ItemDeleting))
                    {
                        removeList.Add(def);
                    }
                }
            }
            web.AllowUnsafeUpdates = true;
            web.Update();

            // removeList can only be non-empty when addReceivers is false, so the deletions and
            // the adds below never both happen in one call.
            if (!addReceivers)
            {
                foreach (SPEventReceiverDefinition def in removeList)
                {
                    def.Delete();
                }
            }

            web.AllowUnsafeUpdates = true;
            web.Update();

            // A flag is still true here only when addReceivers is true and no binding of that type
            // was found, so a second call adds nothing.
            if (insert)
            {
                //Adding event receivers
                SPEventReceiverDefinition insertEvent = eventList.Add();
                //Setting its properties
                insertEvent.Name = Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMADDING_NAME;
                // Class uses the same type-name string the scan compares against, which is what
                // lets a later call recognise this binding as already present.
                insertEvent.Class = typeof(BdlcEnabledListItemSynchronizing).ToString();
                insertEvent.Assembly = Constants.ASSEMBLY_NAME;
                insertEvent.Type = SPEventReceiverType.ItemAdding;
                insertEvent.SequenceNumber = 10000;
                // Update() persists the new definition; without it the binding is not saved.
                insertEvent.Update();
            }
            if (update)
            {
                SPEventReceiverDefinition updateEvent = eventList.Add();
                updateEvent.Name = Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMUPDATING_NAME;
                updateEvent.Class = typeof(BdlcEnabledListItemSynchronizing).ToString();
                updateEvent.Assembly = Constants.ASSEMBLY_NAME;
                updateEvent.Type = SPEventReceiverType.ItemUpdating;
                updateEvent.SequenceNumber = 10000;
                updateEvent.Update();
            }
            if (delete)
            {
                SPEventReceiverDefinition deleteEvent = eventList.Add();
                deleteEvent.Name = Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMDELETING_NAME;
                deleteEvent.Class = typeof(BdlcEnabledListItemSynchronizing).ToString();
                deleteEvent.Assembly = Constants.ASSEMBLY_NAME;
                deleteEvent.Type = SPEventReceiverType.ItemDeleting;
                deleteEvent.SequenceNumber = 10000;
                deleteEvent.Update();
            }
            web.AllowUnsafeUpdates = true;
            web.Update();
        }

        /// <summary>
        /// Binds/Unbinds the event receiver to the given list
        /// </summary>
        /// <param name="addReceivers">
        /// <c>true</c> if the event receivers should be bind to the list, otherwise<c>false</c>
        /// </param>
        /// <param name="web">SharePoint web, must not be <c>null</c></param>
        /// <param name="list">SharePoint list that the event receivers will be bind to, must not be <c>null</c></param>
        internal static void HandleWorkflowActivationEventReceivers(bool addReceivers, SPWeb web, SPList list)
        {
            // Mirrors HandleSyncEventReceivers for the ItemAdded, ItemUpdated and ItemDeleted
            // events of the same receiver class. Both methods match by class but check disjoint
            // event types, so each leaves the other's bindings alone.
            bool insert = addReceivers, update = addReceivers, delete = addReceivers;

            SPEventReceiverDefinitionCollection eventList = list.EventReceivers;
            var removeList = new List<SPEventReceiverDefinition>();

            foreach (SPEventReceiverDefinition def in eventList)
            {
                // Matching by class also finds the write-back bindings; only the after-event
                // bindings are removed here.
                if (def.Class.Equals(typeof(BdlcEnabledListItemSynchronizing).ToString()))
                {
                    if (def.Type == SPEventReceiverType.ItemUpdated)
                    {
                        update = false;
                    }
                    if (def.Type == SPEventReceiverType.ItemAdded)
                    {
                        insert = false;
                    }
                    if (def.Type == SPEventReceiverType.ItemDeleted)
                    {
                        delete = false;
                    }

                    // Only the three after-event types are collected; with addReceivers true the
                    // list stays empty.
                    if (!addReceivers && (def.Type == SPEventReceiverType.ItemAdded || def.Type == SPEventReceiverType.ItemUpdated || def.Type == SPEventReceiverType.ItemDeleted))
                    {
                        removeList.Add(def);
                    }
                }
            }
            web.AllowUnsafeUpdates = true;
            web.Update();

            if (!addReceivers)
            {
                foreach (SPEventReceiverDefinition def in removeList)
                {
                    def.Delete();
                }
            }

            // As in the synchronous version, a flag is true only for a missing type when adding,
            // so existing bindings are not duplicated.
            if (insert)
            {
                //Adding event receivers
                SPEventReceiverDefinition insertEvent = eventList.Add();
                //Setting its properties
                insertEvent.Name = Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMADDED_NAME;
                // The same type-name string as the scan above, so the next call finds this binding
                // and skips it.
                insertEvent.Class = typeof(BdlcEnabledListItemSynchronizing).ToString();
                insertEvent.Assembly = Constants.ASSEMBLY_NAME;
                insertEvent.Type = SPEventReceiverType.ItemAdded;
                insertEvent.SequenceNumber = 10000;
                insertEvent.Update();
            }
            if (update)
            {
                SPEventReceiverDefinition updateEvent = eventList.Add();
                updateEvent.Name = Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMUPDATED_NAME;
                updateEvent.Class = typeof(BdlcEnabledListItemSynchronizing).ToString();
                updateEvent.Assembly = Constants.ASSEMBLY_NAME;
                updateEvent.Type = SPEventReceiverType.ItemUpdated;
                updateEvent.SequenceNumber = 10000;
                updateEvent.Update();
            }
            if (delete)
            {
                SPEventReceiverDefinition deleteEvent = eventList.Add();
                deleteEvent.Name = Constants.EVENTRECEIVER_SYNCHRONISATION_ITEMDELETED_NAME;
                deleteEvent.Class = typeof(BdlcEnabledListItemSynchronizing).ToString();
                deleteEvent.Assembly = Constants.ASSEMBLY_NAME;
                deleteEvent.Type = SPEventReceiverType.ItemDeleted;
                deleteEvent.SequenceNumber = 10000;
                deleteEvent.Update();
            }
            // A final save after any definitions were added or deleted.
            web.AllowUnsafeUpdates = true;
            web.Update();
        }

        #endregion
    }
}
