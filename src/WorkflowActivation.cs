/*
 * Starts the declarative workflows of an item's list after a synchronisation step. A null web or
 * item, or an EMPTY type, only logs and returns. Otherwise the web, list and item are reopened
 * through an elevated site. It collects the ids of declarative associations whose auto-start flag
 * fits the type: create for Add, change for Update and Delete. Each one is then started through
 * the site's workflow manager with its own association data. WriteBackChangesToManaged passes the
 * checks but collects nothing, so no workflow starts.
 */
using System;
using System.Collections.Generic;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Syrilix.SharePoint.UI.Administration.Lists.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace Syrilix.SharePoint.UI.Administration.Lists
{
    internal class WorkflowActivation
    {
        internal static void StartDeclarativeWorkflows(SPWeb web, SPListItem item, SynchronisationType synchronisationType)
        {
            if (web == null)
            {
                Logger.LogMessage(LogCategory.WriteBack, "Workflow start aborted: Current web is NULL!", TraceSeverity.Unexpected);
                return;
            }
	        if (item == null)
	        {
                Logger.LogMessage(LogCategory.WriteBack, "Workflow start aborted: Current item is NULL!", TraceSeverity.Unexpected);
		        return;
	        }
	        // Only EMPTY is rejected here; values not handled by the switch below reach the loop
	        // and start nothing.
	        if (synchronisationType == SynchronisationType.EMPTY)
	        {
                Logger.LogMessage(LogCategory.WriteBack, "Workflow start aborted: SynchronisationType is declared as EMPTY, should be 'ADD', 'DELETE' or 'UPDATE'!", TraceSeverity.Unexpected);
		        return;
	        }

            // The using block disposes the elevated site; the web opened from it is disposed by
            // its own call at the end.
            using (SPSite site = ElevatedSite.GetElevatedSite(web.Site))
                {
                SPWeb elevatedWeb = site.OpenWeb(web.ID);
                // List and item are fetched by id, so later work uses the elevated objects and not
                // the caller's.
                SPList elevatedList = elevatedWeb.Lists[item.ParentList.ID];
                // get the current item under proper conditions
                SPListItem elevatedItem = elevatedList.GetItemById(item.ID);

                // get all the associated declarative workflows ...
                var workflowAssociations = new List<Guid>();
                SPWorkflowAssociationCollection associations = elevatedList.WorkflowAssociations;
                foreach (SPWorkflowAssociation association in associations)
		        {
			        if (!association.IsDeclarative)
				        continue;
			        switch (synchronisationType)
			        {
				        case SynchronisationType.Add:
					        if(!association.AutoStartCreate)
						        continue;
					        workflowAssociations.Add(association.Id);
					        break;
				        case SynchronisationType.Update:
				        case SynchronisationType.Delete:
					        if(!association.AutoStartChange)
						        continue;
					        workflowAssociations.Add(association.Id);
					        break;
				        default:
					        break;
			        }
                }
                // start the declarative workflows
                foreach (Guid workflowId in workflowAssociations)
                {
                    // Each collected id is looked up again in the elevated list's association
                    // collection.
                    SPWorkflowAssociation currentWorkflowAssociation = elevatedList.WorkflowAssociations[workflowId];
                    Logger.LogMessage(LogCategory.WriteBack, "Starting Workflow ...", TraceSeverity.Medium);
                    site.WorkflowManager.StartWorkflow(elevatedItem, currentWorkflowAssociation, currentWorkflowAssociation.AssociationData);
                    Logger.LogMessage(LogCategory.WriteBack, "Starting Workflow ... DONE!", TraceSeverity.Medium);
                }
                // Logged also when no association matched.
                Logger.LogMessage(LogCategory.WriteBack, "Checking if a declarative workflow could be started... DONE!", TraceSeverity.Medium);

                elevatedWeb.Dispose();
            }
        }
    }
}
