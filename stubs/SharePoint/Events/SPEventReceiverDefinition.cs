// Stand-in for SharePoint's event receiver registrations: SPEventReceiverType,
// SPEventReceiverStatus, SPEventReceiverDefinition and SPEventReceiverDefinitionCollection (the
// receivers a list or web has registered; a definition is stored by its Update).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Holds only a few of SharePoint's receiver types; the real enum has many more, such as the
    /// check-in, attachment and list events.
    /// </summary>
    public enum SPEventReceiverType
    {
        InvalidReceiver = -1,
        ItemAdding = 1,
        ItemUpdating = 2,
        ItemDeleting = 3,
        WebDeleting = 201,
        ItemAdded = 10001,
        ItemUpdated = 10002,
        ItemDeleted = 10003
    }

    /// <summary>
    /// SharePoint also has CancelWithRedirectUrl, which this stub leaves out.
    /// </summary>
    public enum SPEventReceiverStatus
    {
        Continue = 0,
        CancelNoError = 1,
        CancelWithError = 2
    }

    public class SPEventReceiverDefinitionCollection : IEnumerable
    {
        private readonly List<ReceiverData> _store;

        internal SPEventReceiverDefinitionCollection(List<ReceiverData> store)
        {
            _store = store;
        }

        /// <summary>A new definition, registered when its Update is called.</summary>
        public SPEventReceiverDefinition Add()
        {
            return new SPEventReceiverDefinition(_store, new ReceiverData(), true);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (ReceiverData data in new List<ReceiverData>(_store))
                yield return new SPEventReceiverDefinition(_store, data.Clone(), false);
        }
    }

    public class SPEventReceiverDefinition
    {
        private readonly List<ReceiverData> _store;
        private readonly ReceiverData _data;
        private bool _isNew;

        internal SPEventReceiverDefinition(List<ReceiverData> store, ReceiverData data, bool isNew)
        {
            _store = store;
            _data = data;
            _isNew = isNew;
        }

        public string Name { get { return _data.Name; } set { _data.Name = value ?? string.Empty; } }

        /// <summary>Full name of the receiver class.</summary>
        public string Class { get { return _data.Class; } set { _data.Class = value ?? string.Empty; } }

        /// <summary>Name of the assembly holding the class (loaded by its simple name).</summary>
        public string Assembly { set { _data.Assembly = value ?? string.Empty; } }

        public SPEventReceiverType Type { get { return _data.Type; } set { _data.Type = value; } }

        /// <summary>
        /// Write-only in this stub, while SharePoint's SequenceNumber can be read as well.
        /// </summary>
        public int SequenceNumber { set { _data.SequenceNumber = value; } }

        public void Update()
        {
            if (string.IsNullOrEmpty(_data.Assembly) || string.IsNullOrEmpty(_data.Class) || _data.Type == SPEventReceiverType.InvalidReceiver || _data.Type == 0)
                throw new SPException("An event receiver needs an assembly, a class and a type.");
            int index = _store.FindIndex(r => r.Id == _data.Id);
            if (index >= 0)
                _store[index] = _data.Clone();
            else if (_isNew)
                _store.Add(_data.Clone());
            else
                throw new SPException("The event receiver definition " + _data.Id + " has been deleted.");
            _isNew = false;
        }

        public void Delete()
        {
            if (_store.RemoveAll(r => r.Id == _data.Id) == 0)
                throw new SPException("The event receiver definition " + _data.Id + " is not registered.");
        }
    }
}
