// Stand-in for SharePoint's workflow object model: SPWorkflowAssociation and its collection on a
// list, SPWorkflowManager (which records on the item each workflow it starts) and SPWorkflow.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowAssociation
    {
        private SPWorkflowAssociation(string name, bool isDeclarative)
        {
            Id = Guid.NewGuid();
            Name = name;
            IsDeclarative = isDeclarative;
        }

        /// <summary>A new list association (declarative, as made by a workflow designer, or coded); add it to a list's WorkflowAssociations.</summary>
        public static SPWorkflowAssociation CreateListAssociation(string name, bool isDeclarative)
        {
            return new SPWorkflowAssociation(name, isDeclarative);
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public bool IsDeclarative { get; private set; }

        public bool AutoStartCreate { get; set; }

        public bool AutoStartChange { get; set; }

        public string AssociationData { get; set; }

        internal Guid ParentListId { get; set; }
    }

    public class SPWorkflowAssociationCollection : IEnumerable
    {
        private readonly SPList _list;

        internal SPWorkflowAssociationCollection(SPList list)
        {
            _list = list;
        }

        /// <summary>The association with this id, or null.</summary>
        public SPWorkflowAssociation this[Guid associationId]
        {
            get { return _list.Data.WorkflowAssociations.Find(a => a.Id == associationId); }
        }

        public SPWorkflowAssociation Add(SPWorkflowAssociation association)
        {
            if (association.ParentListId != Guid.Empty)
                throw new SPException("The workflow association <" + association.Name + "> already belongs to a list.");
            association.ParentListId = _list.ID;
            _list.Data.WorkflowAssociations.Add(association);
            return association;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPWorkflowAssociation>(_list.Data.WorkflowAssociations).GetEnumerator();
        }
    }

    public class SPWorkflowManager
    {
        internal SPWorkflowManager()
        {
        }

        /// <summary>Starts a workflow of one of the item's list associations; the stand-in records the running instance on the item.</summary>
        public SPWorkflow StartWorkflow(SPListItem item, SPWorkflowAssociation association, string eventData)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (association == null)
                throw new ArgumentNullException("association");
            if (item.Data == null || !item.List.Data.Items.Contains(item.Data))
                throw new SPException("A workflow can only be started on a stored item.");
            if (!item.List.Data.WorkflowAssociations.Contains(association))
                throw new ArgumentException("The workflow association <" + association.Name + "> does not belong to the item's list.");
            var workflow = new SPWorkflow(association);
            item.Data.Workflows.Add(workflow);
            return workflow;
        }
    }

    public class SPWorkflow
    {
        internal SPWorkflow(SPWorkflowAssociation association)
        {
            AssociationId = association.Id;
        }

        /// <summary>The association the workflow was started from.</summary>
        public Guid AssociationId { get; private set; }
    }

    public class SPWorkflowCollection : IEnumerable
    {
        private readonly List<SPWorkflow> _workflows;

        internal SPWorkflowCollection(List<SPWorkflow> workflows)
        {
            _workflows = new List<SPWorkflow>(workflows);
        }

        public IEnumerator GetEnumerator()
        {
            return _workflows.GetEnumerator();
        }
    }
}
