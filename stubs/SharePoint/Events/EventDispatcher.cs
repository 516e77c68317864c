// Stand-in for SharePoint's event hosting: runs the receivers a list or web registered for an
// event, creating each from the class and assembly its definition names (the assembly is found
// among the loaded ones by its simple name; version and public key token are ignored). "-ing"
// events run before the change and may cancel it; "-ed" events run after it and cannot.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Microsoft.SharePoint
{
    internal static class EventDispatcher
    {
        /// <summary>Returns false when a receiver cancelled without an error; throws SPException when one cancelled with an error.</summary>
        internal static bool FireItemEvent(SPList list, SPEventReceiverType type, ItemData item, SPItemEventDataCollection after, string beforeUrl)
        {
            List<ReceiverData> receivers = Registered(list.Data.Receivers, type);
            if (receivers.Count == 0)
                return true;

            SPSite site = new SPSite(list.ParentWeb.SiteHandle.Data, list.ParentWeb.SiteHandle.User);
            SPList eventList = site.OpenWeb(list.ParentWeb.ID).Lists.GetList(list.ID, true);
            bool noItem = item == null || type == SPEventReceiverType.ItemAdding || type == SPEventReceiverType.ItemDeleted;
            var properties = new SPItemEventProperties(site, eventList, noItem ? null : new SPListItem(eventList, item), after, beforeUrl);

            foreach (ReceiverData receiver in receivers)
            {
                Run(receiver, type, properties, instance =>
                {
                    var itemReceiver = (SPItemEventReceiver)instance;
                    switch (type)
                    {
                        case SPEventReceiverType.ItemAdding: itemReceiver.ItemAdding(properties); break;
                        case SPEventReceiverType.ItemUpdating: itemReceiver.ItemUpdating(properties); break;
                        case SPEventReceiverType.ItemDeleting: itemReceiver.ItemDeleting(properties); break;
                        case SPEventReceiverType.ItemAdded: itemReceiver.ItemAdded(properties); break;
                        case SPEventReceiverType.ItemUpdated: itemReceiver.ItemUpdated(properties); break;
                        case SPEventReceiverType.ItemDeleted: itemReceiver.ItemDeleted(properties); break;
                    }
                });
                if (!Proceed(type, properties))
                    return false;
            }
            return true;
        }

        /// <summary>Returns false when a receiver cancelled without an error; throws SPException when one cancelled with an error.</summary>
        internal static bool FireWebDeleting(SPWeb web)
        {
            const SPEventReceiverType type = SPEventReceiverType.WebDeleting;
            List<ReceiverData> receivers = Registered(web.Data.Receivers, type);
            if (receivers.Count == 0)
                return true;
            var site = new SPSite(web.SiteHandle.Data, web.SiteHandle.User);
            var properties = new SPWebEventProperties(new SPWeb(site, web.Data));
            foreach (ReceiverData receiver in receivers)
            {
                Run(receiver, type, properties, instance => ((SPWebEventReceiver)instance).WebDeleting(properties));
                if (!Proceed(type, properties))
                    return false;
            }
            return true;
        }

        private static bool IsSynchronous(SPEventReceiverType type)
        {
            return (int)type < 10000;
        }

        private static List<ReceiverData> Registered(List<ReceiverData> store, SPEventReceiverType type)
        {
            return store.Where(r => r.Type == type).OrderBy(r => r.SequenceNumber).Select(r => r.Clone()).ToList();
        }

        private static void Run(ReceiverData receiver, SPEventReceiverType type, SPEventPropertiesBase properties, Action<object> invoke)
        {
            try
            {
                invoke(Activator.CreateInstance(ResolveClass(receiver)));
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                if (!IsSynchronous(type))
                {
                    Trace.TraceError("Event receiver {0} failed in {1}: {2}", receiver.Class, type, ex);
                    return;
                }
                throw new EventCancelledException(ex.Message, ex);
            }
        }

        private static bool Proceed(SPEventReceiverType type, SPEventPropertiesBase properties)
        {
            if (!IsSynchronous(type) || properties.Status == SPEventReceiverStatus.Continue)
                return true;
            if (properties.Status == SPEventReceiverStatus.CancelNoError)
                return false;
            throw new EventCancelledException(string.IsNullOrEmpty(properties.ErrorMessage) ? "An event receiver has cancelled the request." : properties.ErrorMessage, null);
        }

        private static Type ResolveClass(ReceiverData receiver)
        {
            string simpleName = new AssemblyName(receiver.Assembly).Name;
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == simpleName);
            return assembly.GetType(receiver.Class, true);
        }
    }

    /// <summary>The SPException a caller gets when a receiver cancelled (or failed in) an "-ing" event.</summary>
    internal class EventCancelledException : SPException
    {
        internal EventCancelledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
