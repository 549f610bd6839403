/*
 * Uses reflection to connect observers to observables based on attribute text. Register and
 * RegisterNotify strings are comma-separated entries of the form name or name:alias. Registration
 * keeps only the part before the colon, while IsRegisterNotify later maps an incoming event to the
 * alias. Fields are found by walking the observer's class chain up to, but not including, the
 * generic active base class; items and children use class-level attributes; and Subscribe
 * attributes drive channel subscription. Each public pair shares one private routine whose flag
 * picks register or unregister, so both directions read the same attributes.
 */
using System;
using System.Reflection;
using System.Collections;
using Csla.Core;
using OblaVo.Observer;

namespace OblaVo.ActiveObjects
{
    public class ActiveEventHelper
    {
    #region Register all class property values in the object

        /// <summary>
        /// Registers to this IObserver all fields that have the Register or RegisterNotify attribute.
        /// </summary>
        public static void RegisterToObjects(IObserver observer)
        {
            RegisterToObjects(observer, true);
        }

        /// <summary>
        /// Undoes RegisterToObjects for the observer.
        /// </summary>
        public static void UnregisterFromObjects(IObserver observer)
        {
            RegisterToObjects(observer, false);
        }

    #endregion
    #region Register individual child object property values in the object

        /// <summary>
        /// Registers to this IObserver the field that has the Register or RegisterNotify attribute.
        /// </summary>
        public static void RegisterToChild(IObserver observer, object child)
        {
            RegisterToChild(observer, child, true);
        }

        /// <summary>
        /// Undoes RegisterToChild for the observer.
        /// </summary>
        public static void UnregisterFromChild(IObserver observer, Object child)
        {
            RegisterToChild(observer, child, false);
        }

    #endregion
    #region Register child items in a list in the object

        /// <summary>
        /// Registers to this IObserver the all items in the list that have the Register or RegisterNotify 
        /// attribute.
        /// </summary>
        public static void RegisterToChildren(IEnumerable list)
        {
            RegisterToChildren(list, true);
        }

        /// <summary>
        /// Undoes RegisterToChildren for the observer.
        /// </summary>
        public static void UnregisterFromChildren(IEnumerable list)
        {
            RegisterToChildren(list, false);
        }

    #endregion
    #region Subscribe to the channels of the object

        /// <summary>
        /// Registers to the specified channel to receive subscribed events.
        /// </summary>
        public static void SubscribeToChannels(ISubscriber subscriber)
        {
            SubscribeToChannels(subscriber, true);
        }

        /// <summary>
        /// Undoes SubscribeToChannels for the subscriber. 
        /// </summary>
        public static void UnsubscribeFromChannels(ISubscriber subscriber)
        {
            SubscribeToChannels(subscriber, false);
        }

        #endregion
    #region Regsiter support methods

        /// <summary>
        /// GetFields returns a base type's private fields only when it is called on that base type,
        /// so each level of the class chain is scanned separately. The loop stops at the first
        /// generic active base, so fields of the active and CSLA base classes are never touched. A
        /// RegisterNotifyAttribute passes the cast because it derives from RegisterAttribute. Null
        /// values and values that are not IObservable are skipped.
        /// </summary>
        private static void RegisterToObjects(IObserver observer, bool register)
        {
            Type ot = observer.GetType();

            do
            {
                foreach (FieldInfo fi in ot.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
                {
                    foreach (Attribute att in fi.GetCustomAttributes(false))
                    {
                        if (att is RegisterAttribute || att is RegisterNotifyAttribute)
                        {
                            object pvalue = fi.GetValue(observer);

                            if (pvalue != null)
                            {
                                if (pvalue is IObservable)
                                {
                                    string[] parts = ((RegisterAttribute)att).EventNames.Split(',');

                                    foreach (string eventName in parts)
                                        Register((IObservable)pvalue, observer, eventName, register); 
                                }
                            }
                        }
                    }
                }

                ot = ot.BaseType;
            }
            while (ot != null && !TypeHelper.IsActiveType(ot));
        }

        /// <summary>
        /// Nothing happens unless the list is itself an IObserver. Items that are not IObservable
        /// are passed over. Each observable item is registered with the list as observer for every
        /// name in each matching attribute.
        /// </summary>
        private static void RegisterToChildren(IEnumerable list, bool register)
        {
            if (!(list is IObserver))
                return;

            IEnumerator ie = null;

            // A throwing GetEnumerator is swallowed here, which leaves ie null and skips the whole
            // registration.
            try { ie = list.GetEnumerator(); } catch { }

            if (ie != null)
            {
                Type lt = list.GetType();

                // Inherited attributes count, as in RegisterToChild.
                foreach (Attribute att in lt.GetCustomAttributes(true))
                {
                    if (att is RegisterAttribute || att is RegisterNotifyAttribute)
                    {
                        string[] parts = ((RegisterAttribute)att).EventNames.Split(',');

                        // Each matching attribute walks the items with an enumerator of its own.
                        ie = list.GetEnumerator();

                        while (ie.MoveNext())
                        {
                            object pvalue = ie.Current;

                            if (pvalue is IObservable)
                            {
                                foreach (string eventName in parts)
                                    Register((IObservable)pvalue, (IObserver)list, eventName, register); 
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the observer's class-level attributes, inherited ones included, rather than field
        /// attributes; a child that is not IObservable is ignored.
        /// </summary>
        private static void RegisterToChild(IObserver observer, object child, bool register)
        {
            if (!(child is IObservable))
                return;

            Type ot = observer.GetType();

            foreach (Attribute att in ot.GetCustomAttributes(true))
            {
                if (att is RegisterAttribute || att is RegisterNotifyAttribute)
                {
                    string[] parts = ((RegisterAttribute)att).EventNames.Split(',');

                    foreach (string eventName in parts)
                        Register((IObservable)child, observer, eventName, register);
                }
            }
        }

        /// <summary>
        /// Example: the entry " Total:OrderTotal" is cut to " Total" and registered as "Total". A
        /// colon at position zero is not cut, so ":X" registers under ":X". An empty or blank name,
        /// such as one produced by an empty attribute string, registers or unregisters the observer
        /// without event names.
        /// </summary>
        private static void Register(IObservable observable, IObserver observer, string eventName, bool register)
        {
            if (eventName.IndexOf(':') > 0)
                eventName = eventName.Substring(0, eventName.IndexOf(':'));

            if (eventName.Trim().Length == 0)
            {
                if (register)
                    observable.Register(observer);
                else
                    observable.Unregister(observer);

                return;
            }

            if (register)
                observable.Register(observer, eventName.Trim());
            else
                observable.Unregister(observer, eventName.Trim());
        }

        #endregion
    #region Register notify support methods

        /// <summary>
        /// When the sender is a BusinessBase held in the collection, the collection class's first
        /// RegisterNotify attribute, inherited ones included, decides the alias; with no such
        /// attribute the result is empty. Any other sender falls back to the field lookup, which
        /// needs col to also implement IObserver.
        /// </summary>
        public static string IsRegisterNotify(IEditableCollection col, IObservable observable, string eventName)
        {
            if (observable is BusinessBase && ((IList)col).Contains(observable))
            {
                Type ot = col.GetType();

                foreach (RegisterNotifyAttribute att in ot.GetCustomAttributes(typeof(RegisterNotifyAttribute), true))
                {
                    string[] parts = att.EventNames.Trim().Split(',');
                    
                    return GetEventName(parts, eventName);
                }
            }
            else
            {
                return IsRegisterNotify((IObserver)col, observable, eventName);
            }

            return string.Empty;
        }

        /// <summary>
        /// Unlike the editable overload, this one does not check that the sender is in the
        /// collection: any IObservable item switches to the class-level RegisterNotify attribute.
        /// An empty collection, or one without observable items, falls back to the field lookup.
        /// </summary>
        public static string IsRegisterNotify(IReadOnlyCollection col, IObservable observable, string eventName)
        {
            bool found = false;

            foreach (object child in (IList)col)
            {
                if (child is IObservable)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                Type ot = col.GetType();

                foreach (RegisterNotifyAttribute att in ot.GetCustomAttributes(typeof(RegisterNotifyAttribute), true))
                {
                    string[] parts = att.EventNames.Trim().Split(',');

                    return GetEventName(parts, eventName);
                }
            }
            else
            {
                return IsRegisterNotify((IObserver)col, observable, eventName);
            }

            return string.Empty;
        }

        /// <summary>
        /// The field with RegisterNotify that holds the sender decides the result.
        /// </summary>
        public static string IsRegisterNotify(object observer, IObservable observable, string eventName)
        {
            // Fields are matched by reference to the sender, walking the class chain as
            // RegisterToObjects does. The first matching RegisterNotify field returns its alias
            // even if that alias is empty, and no match yields an empty string.
            Type ot = observer.GetType();

            do
            {
                foreach (FieldInfo fi in ot.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
                {
                    foreach (RegisterNotifyAttribute att in fi.GetCustomAttributes(typeof(RegisterNotifyAttribute), false))
                    {
                        object pvalue = fi.GetValue(observer);

                        if (pvalue != null && ReferenceEquals(pvalue, observable))
                        {
                            string[] parts = att.EventNames.Split(',');

                            return GetEventName(parts, eventName);
                        }
                    }
                }

                ot = ot.BaseType;
            }
            while (ot != null && !TypeHelper.IsActiveType(ot));

            return string.Empty;
        }

        /// <summary>
        /// Entries are checked in order and the first hit wins. An entry with a blank name returns
        /// eventName unchanged and ends the search. Example with the entries "Total:OrderTotal" and
        /// Constants.CAllEvents: event "Total" gives "OrderTotal" and any other event passes
        /// through unchanged. With only "Total:OrderTotal", event "Count" gives an empty string, so
        /// it is not forwarded.
        /// </summary>
        private static string GetEventName(string[] eventPairs, string eventName)
        {
            foreach (string pair in eventPairs)
            {
                string[] parts = pair.Trim().Split(':');

                if (parts.Length == 0 || parts[0].Trim().Length == 0)
                    return eventName;
                
                string firstPart = parts[0].Trim();

                if (firstPart.Equals(eventName))
                {
                    // The alias is returned trimmed, so "A: B" gives "B".
                    if (parts.Length > 1)
                        return parts[1].Trim();
                    else
                        return parts[0];
                }
                else if (firstPart.Equals(Constants.CAllEvents))
                {
                    return eventName;
                }
            }

            return string.Empty;
        }

        #endregion
    #region Subscribe support methods

        /// <summary>
        /// Each channel name from every Subscribe attribute on the class, inherited ones included,
        /// is trimmed and passed to the single-argument SafeSubscribe or SafeUnsubscribe.
        /// Subscribers that do not implement ISafeSubscriber are left unsubscribed.
        /// </summary>
        private static void SubscribeToChannels(ISubscriber subscriber, bool subscribe)
        {
            Type st = subscriber.GetType();

            foreach (SubscribeAttribute att in st.GetCustomAttributes(typeof(SubscribeAttribute), true))
            {
                string[] channels = att.Channels.Split(',');

                foreach (string channel in channels)
                {
                    if (subscriber is ISafeSubscriber)
                    {
                        if (subscribe)
                        {
                            ((ISafeSubscriber)subscriber).SafeSubscribe(channel.Trim());
                        }
                        else
                        {
                            ((ISafeSubscriber)subscriber).SafeUnsubscribe(channel.Trim());
                        }
                    }
                }
            }
        }

        #endregion
    }
}
