using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;

namespace Syrilix.SharePoint.UI.Administration.Lists.Eventreceivers
{
    /// <summary>
    /// Event receiver to populate changes made in SharePoint back to the external system.
    /// </summary>
    public class BdlcEnabledListItemSynchronizing : SPItemEventReceiver
    {
        #region Fields (2)

        private HttpContext currentContext;
        /// <summary>
        /// One per thread, so concurrent events on other threads cannot overwrite it. Each
        /// synchronous handler copies its own captured context here before synchronizing, and
        /// StartSynchronization passes it on.
        /// </summary>
        [ThreadStatic]
        private static HttpContext _stCurrentContext;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        ///     Constructor of the EventReceiver,
        ///     saves the current HttpContext to handover later to each event
        /// </summary>
        public BdlcEnabledListItemSynchronizing()
        {
            // HttpContext.Current is read in the constructor, which is where it is available for
            // synchronous receivers. It can be null when the change does not come from a web
            // request.
            currentContext = HttpContext.Current;
        }

        #endregion Constructors

        #region Methods (8)

        /// <summary>
        ///     An item was added.
        /// </summary>
        /// <param name="properties">Properties of the event receiver</param>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            Logger.LogMessage(LogCategory.WriteBack, "Starting ItemAdded event...", TraceSeverity.Verbose);

            // The after-events only start declarative workflows. The write-back has already
            // happened in the matching "-ing" event.
            base.ItemAdded(properties);

            if (properties != null)
            {
                StartWorkflow(properties, SynchronisationType.Add);
            }


            Logger.LogMessage(LogCategory.WriteBack, "Starting ItemAdded event... DONE", TraceSeverity.Verbose);
        }

        /// <summary>
        ///     An item was updated.
        /// </summary>
        /// <param name="properties">Properties of the event receiver</param>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            Logger.LogMessage(LogCategory.WriteBack, "Starting ItemUpdated event...", TraceSeverity.Verbose);

            base.ItemUpdated(properties);

            // Unlike ItemAdded, this requires a ListItem, because the workflow is started on that
            // item.
            if (properties != null && properties.ListItem != null)
            {
                StartWorkflow(properties, SynchronisationType.Update);
            }

            Logger.LogMessage(LogCategory.WriteBack, "Starting ItemUpdated event... DONE", TraceSeverity.Verbose);
        }


        /// <summary>
        ///     An item is being added.
        /// </summary>
        /// <param name="properties">Properties of the event receiver</param>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            // The context is stored before anything else so that StartSynchronization sees the
            // context of this event.
            _stCurrentContext = currentContext;

            try
            {
                Logger.LogMessage(LogCategory.WriteBack, "Starting ItemAdding event...", TraceSeverity.Verbose);

                base.ItemAdding(properties);

                if (properties == null)
                {
                    return;
                }

                // while un-checkout a document library item a new document version is created. The item: properties.ListItem.Url doesnt ends with a .xsn-file or a wrong folder will be ignored
                // while un-checkout, the SharePoint API provides a ItemAdding event and if it is a .xsn-file the synchronization is performed.
                SPList list = properties.Web.Lists[properties.ListId];
                // Synchronization runs when there is no BeforeUrl, when BeforeUrl points at the
                // list root folder, or when the file is not a .xsn file. So .xsn files outside the
                // root folder are not written back on add.
                if (string.IsNullOrEmpty(properties.BeforeUrl) ||
                    properties.BeforeUrl.EndsWith(list.RootFolder.Name) ||
                    !properties.BeforeUrl.EndsWith(".xsn", StringComparison.InvariantCultureIgnoreCase))
                {
                    // An empty result means success. Any other text is the error to show, and it
                    // cancels the add.
                    string syncError = StartSynchronization(properties, SynchronisationType.Add);
                    if (!string.IsNullOrEmpty(syncError))
                    {
                        Logger.LogMessage(LogCategory.WriteBack, string.Format("Error in ItemAdding: {0}", syncError), TraceSeverity.Unexpected);
                        properties.Status = SPEventReceiverStatus.CancelWithError;
                        properties.Cancel = true; // !important, otherwise the error isn't displayed
                        properties.ErrorMessage = String.Format("An error occurred on Write-Back operation 'Insert': {0}", syncError);
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions thrown here are also turned into a cancel, so a failed write-back
                // never lets the item be saved silently.
                Logger.LogError(LogCategory.WriteBack, "Error in ItemAdding " + ExceptionMessage.GetUserFriendly(exception), exception);

                //Abort switch over
                properties.Cancel = true; // !important, otherwise the error isn't displayed
                properties.ErrorMessage = ExceptionMessage.GetUserFriendly(exception);
            }

            Logger.LogMessage(LogCategory.WriteBack, "Starting ItemAdding event... DONE", TraceSeverity.Verbose);
        }

        /// <summary>
        ///     An item is being deleted.
        /// </summary>
        /// <param name="properties">Properties of the event receiver</param>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            _stCurrentContext = currentContext;

            Logger.LogMessage(LogCategory.WriteBack, "Starting ItemDeleting event...", TraceSeverity.Verbose);
            try
            {
                base.ItemDeleting(properties);

                // Without a ListItem there is nothing to delete in the external system, so the
                // delete simply proceeds.
                if (properties != null && properties.ListItem != null)
                {
                    string syncError = StartSynchronization(properties, SynchronisationType.Delete);
                    if (!String.IsNullOrEmpty(syncError))
                    {
                        Logger.LogMessage(LogCategory.WriteBack, string.Format("Error in ItemDeleting: {0}", syncError), TraceSeverity.Unexpected);
                        properties.Status = SPEventReceiverStatus.CancelWithError;
                        properties.Cancel = true; // !important, otherwise the error isn't displayed
                        properties.ErrorMessage = String.Format("An error occurred on Write-Back operation 'Delete': {0}", syncError);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(LogCategory.WriteBack, "Error in ItemDeleting " + ExceptionMessage.GetUserFriendly(exception), exception);
                //Abort switchover
                properties.Cancel = true; // !important, otherwise the error isn't displayed
                properties.ErrorMessage = ExceptionMessage.GetUserFriendly(exception);
            }
            Logger.LogMessage(LogCategory.WriteBack, "Starting ItemDeleting event... DONE", TraceSeverity.Verbose);
        }

        /// <summary>
        ///     An item is being updated.
        /// </summary>
        /// <param name="properties">Properties of the event receiver</param>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            _stCurrentContext = currentContext;

            Logger.LogMessage(LogCategory.WriteBack, "Starting ItemUpdating event...", TraceSeverity.Verbose);
            try
            {
                base.ItemUpdating(properties);

                // Without a ListItem the update proceeds without a write-back.
                if (properties != null && properties.ListItem != null)
                {
                    string syncError = StartSynchronization(properties, SynchronisationType.Update);
                    if (!String.IsNullOrEmpty(syncError))
                    {
                        Logger.LogMessage(LogCategory.WriteBack, string.Format("Error in ItemUpdating: {0}", syncError), TraceSeverity.Unexpected);
                        properties.Status = SPEventReceiverStatus.CancelWithError;
                        properties.Cancel = true; // !important, otherwise the error isn't displayed
                        properties.ErrorMessage = String.Format("An error occurred on Write-Back operation 'Update': {0}", syncError);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(LogCategory.WriteBack, "Error in ItemUpdating: " + ExceptionMessage.GetUserFriendly(exception), exception);
                //Abort switch over
                properties.Cancel = true; // !important, otherwise the error isn't displayed
                properties.ErrorMessage = ExceptionMessage.GetUserFriendly(exception);
            }

            Logger.LogMessage(LogCategory.WriteBack, "Starting ItemUpdating event... DONE", TraceSeverity.Verbose);
        }

        #endregion Methods

        #region Private Methods (2)

        /// <summary>
        /// Handles add/update/delete synchorinsation of an item
        /// </summary>
        /// <param name="properties">event properties</param>
        /// <param name="synchronisationType">type of changes to synchronize</param>
        /// <returns>result of the write back, empty on success</returns>
        string StartSynchronization(SPItemEventProperties properties, SynchronisationType synchronisationType)
        {
            try
            {
                Logger.LogMessage(LogCategory.WriteBack, "SynchronousEvent.StartSynchronization...", TraceSeverity.Verbose);

                SPListItem currentitem = properties.ListItem;
                SPList currentlist = properties.List;

                // In ItemAdding the item does not exist yet. A new, unsaved item from AddItem
                // serves as the target that Synchronize fills from AfterProperties.
                if (synchronisationType == SynchronisationType.Add)
                {
                    currentitem = currentlist.AddItem();
                }

                // necessary for configuration list
                using (BusinessDataListConnectorLogic logic = new BusinessDataListConnectorLogic())
                {
                    logic.Init(properties.Web, currentlist);
                    // The new values come from AfterProperties, because ListItem still holds the
                    // old values during "-ing" events.
                    return logic.Synchronize(
                        properties.AfterProperties,
                        synchronisationType,
                        currentitem,
                        _stCurrentContext);
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(LogCategory.WriteBack, "Error in StartSynchronization " + ExceptionMessage.GetUserFriendly(exception), exception);
                // Errors are returned as text rather than thrown. Callers treat any non-empty
                // return as a failure and cancel the event.
                return ExceptionMessage.GetUserFriendly(exception);
            }
        }

        void StartWorkflow(SPItemEventProperties properties, SynchronisationType synchronisationType)
        {
            Logger.LogMessage(LogCategory.WriteBack, "Checking if a declarative workflow could be started...", TraceSeverity.Verbose);
            try
            {
                // workflow can only be started when current user is system, so we have to re-open the site
                using (SPSite site = properties.OpenSite())
                {
                    // Workflows start only for changes made as the system account. For any other
                    // user the method returns without starting anything.
                    if (site.SystemAccount.ID != properties.CurrentUserId)
                    {
                        Logger.LogMessage(LogCategory.WriteBack,
                            "Check for Workflow start aborted: Current user is not SystemAccount.",
                            TraceSeverity.Verbose);
                        return;
                    }
                }

                // properties.Web belongs to the event, so it is not disposed here.
                WorkflowActivation.StartDeclarativeWorkflows(properties.Web, properties.ListItem, synchronisationType);
            }
            catch (Exception exception)
            {
                // Workflow errors are only logged. The item change has already been committed and
                // is never rolled back here.
                Logger.LogError(LogCategory.WriteBack, "Error in StartWorkflow " + ExceptionMessage.GetUserFriendly(exception), exception);
            }
        }

        #endregion Private Methods
    }
}
