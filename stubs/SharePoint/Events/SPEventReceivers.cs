// Stand-in for SharePoint's receiver base classes SPItemEventReceiver and SPWebEventReceiver:
// every event method does nothing until a receiver overrides it.
namespace Microsoft.SharePoint
{
    public class SPItemEventReceiver
    {
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
        public virtual void ItemDeleting(SPItemEventProperties properties) { }
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemUpdated(SPItemEventProperties properties) { }
        public virtual void ItemDeleted(SPItemEventProperties properties) { }
    }

    public class SPWebEventReceiver
    {
        public virtual void WebDeleting(SPWebEventProperties properties) { }
    }
}
