/*
 * Business objects for the active-object tests, wired so that changes in a child or list item
 * reach the parent or list as notifications. Parent registers its child Items through field
 * attributes. Listener and Info subscribe to named channels through a class attribute, and the
 * list classes register their items through class attributes. Parent and Listener call
 * RegisterAndSubscribe in their constructors, and FetchedItemList calls it after filling itself.
 * Recorder collects raw notifications for assertions, and Collector starts the weak-event manager
 * once, off the test thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using OblaVo.Observer;

namespace OblaVo.ActiveObjects.Tests
{
    /// <summary>
    /// Starts WeakEventGC on a thread with no SynchronizationContext: its BackgroundWorker reports to
    /// the current context an operation that never completes, and xunit waits at the end of a test for
    /// every operation started in its context.
    /// </summary>
    static class Collector
    {
        /// <summary>
        /// Runs once per AppDomain, on the first call to Start; the Join makes the manager exist
        /// before that call returns.
        /// </summary>
        static Collector()
        {
            var thread = new Thread(() => new WeakEventManager());
            thread.Start();
            thread.Join();
        }

        /// <summary>
        /// Has no body; a call only forces the static constructor to have run.
        /// </summary>
        public static void Start() { }
    }

    /// <summary>
    /// Records what it receives as an observer or as a channel subscriber.
    /// </summary>
    public class Recorder : IObserver, ISubscriber
    {
        /// <summary>
        /// Kept in arrival order, so Names lists events as received and Last finds the most recent
        /// value for a name.
        /// </summary>
        public readonly List<ObserverEventArgs> Events = new List<ObserverEventArgs>();

        public void Notification(IObservable sender, ObserverEventArgs e) { Events.Add(e); }

        public void ChannelNotification(IPublisher sender, string channelName, ObserverEventArgs e) { Events.Add(e); }

        public List<string> Names { get { return Events.ConvertAll(e => e.Name); } }

        public object Last(string name) { return Events.FindLast(e => e.Name == name).Value; }
    }

    [Serializable]
    public class Item : ActiveBusinessBase<Item>
    {
        private string mName;

        public string Name
        {
            get { return mName; }
            // The field is set before PropertyHasChanged, so anything reading Name during the
            // notification sees the new value.
            set { mName = value; PropertyHasChanged("Name"); }
        }

        /// <summary>
        /// Sends EndUpdate with the item itself as value; the lists below that map EndUpdate
        /// forward it as Ended.
        /// </summary>
        public void EndUpdate() { Notify("EndUpdate", this); }
    }

    [Serializable]
    public class Parent : ActiveBusinessBase<Parent>
    {
        [RegisterNotify("Name: ChildAName")]
        private Item mChildA = new Item();
        [RegisterNotify("Name:ChildBName")]
        private Item mChildB = new Item();
        /// <summary>
        /// Register without Notify: the parent is wired to this child's Name events, but unlike the
        /// two fields above the attribute names no forwarded event.
        /// </summary>
        [Register("Name")]
        private Item mQuiet = new Item();

        /// <summary>
        /// Names of the notifications that reached OnNotification, in order.
        /// </summary>
        public readonly List<string> Received = new List<string>();

        /// <summary>
        /// Runs after the field initializers, so all three children already exist when they are
        /// wired.
        /// </summary>
        public Parent() { RegisterAndSubscribe(); }

        public Item ChildA { get { return mChildA; } }
        public Item ChildB { get { return mChildB; } }
        public Item Quiet { get { return mQuiet; } }

        /// <summary>Sent instead of the child's value when ChildB's name is forwarded.</summary>
        public string ChildBName { get { return "B:" + mChildB.Name; } }

        protected override void OnNotification(IObservable sender, ObserverEventArgs e) { Received.Add(e.Name); }
    }

    /// <summary>
    /// Two channels given in one comma-separated string.
    /// </summary>
    [Serializable, Subscribe("Active.Ch1, Active.Ch2")]
    public class Listener : ActiveBusinessBase<Listener>
    {
        public readonly List<string> Received = new List<string>();

        public Listener() { RegisterAndSubscribe(); }

        /// <summary>
        /// Makes the protected SafePublish callable from outside the class.
        /// </summary>
        public void Publish(string channelName, string name, object value) { SafePublish(channelName, name, value); }

        protected override void OnChannelNotification(IPublisher sender, string channelName, ObserverEventArgs e)
        {
            // Publishing Saved with value 7 on Active.Server gives the entry
            // Active.Server:Saved=7.
            Received.Add(channelName + ":" + e.Name + "=" + e.Value);
        }
    }

    /// <summary>
    /// Each item's Name change is forwarded as ItemName.
    /// </summary>
    [Serializable, RegisterNotify("Name:ItemName")]
    public class ItemList : ActiveBusinessListBase<ItemList, Item>
    { }

    [Serializable, Register("Name")]
    public class BaseItemList : ActiveBusinessListBase<BaseItemList, Item>
    { }

    /// <summary>
    /// Adds forwarding of each item's EndUpdate as Ended.
    /// </summary>
    [Serializable, RegisterNotify("EndUpdate:Ended")]
    public class FetchedItemList : BaseItemList
    {
        /// <summary>Fills the list with events off, as a fetch does, then wires it.</summary>
        public void Fetch(params Item[] items)
        {
            // With list events off, the adds raise no ListChanged; the single RegisterAndSubscribe
            // after the loop does the wiring.
            RaiseListChangedEvents = false;
            foreach (Item item in items)
                Add(item);
            RaiseListChangedEvents = true;
            // Called once every item is present and list events are back on.
            RegisterAndSubscribe();
        }
    }

    [Serializable, Subscribe("Active.Info")]
    public class Info : ActiveReadOnlyBase<Info>
    {
        public readonly List<string> Received = new List<string>();

        /// <summary>
        /// The same EndUpdate notification as Item's; InfoList forwards it as Ended.
        /// </summary>
        public void EndUpdate() { Notify("EndUpdate", this); }

        protected override void OnChannelNotification(IPublisher sender, string channelName, ObserverEventArgs e)
        {
            // Unlike Listener, records only the channel and event name, with no value.
            Received.Add(channelName + ":" + e.Name);
        }
    }

    [Serializable, RegisterNotify("EndUpdate:Ended")]
    public class InfoList : ActiveReadOnlyListBase<InfoList, Info>
    { }

    /// <summary>
    /// Two mappings separated by a comma: Name goes on as ItemName, and EndUpdate keeps its own
    /// name.
    /// </summary>
    [Serializable, RegisterNotify("Name:ItemName,EndUpdate")]
    public class RootItems : ActiveRootListBase<RootItems, Item>
    { }
}
