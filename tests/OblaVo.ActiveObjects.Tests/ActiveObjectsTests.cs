/*
 * Exercises observer-based change notification on business objects and lists. An observer
 * registered on an object, optionally for one event name, receives each published name and value.
 * Lists forward their items' events under new names and raise ListChanged. Named event channels
 * deliver published events to subscribed objects. The constructor runs Collector.Start before
 * every test, because xUnit makes a new instance per test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using OblaVo.Observer;
using Xunit;

namespace OblaVo.ActiveObjects.Tests
{
    public class ActiveObjectsTests
    {
        public ActiveObjectsTests() { Collector.Start(); }

        [Fact]
        public void PropertyChangeIsPublishedWithIsDirty()
        {
            var item = new Item();
            var all = new Recorder();
            var dirtyOnly = new Recorder();
            item.Register(all);
            // The second observer is registered for IsDirty only, so it never sees Name.
            item.Register(dirtyOnly, "IsDirty");

            item.Name = "a";

            Assert.Equal(new[] { "Name", "IsDirty" }, all.Names);
            Assert.Equal("a", all.Last("Name"));
            // Setting Name publishes Name with its new value, then IsDirty with true.
            Assert.Equal(true, all.Last("IsDirty"));
            Assert.Equal(new[] { "IsDirty" }, dirtyOnly.Names);

            item.Unregister(all);
            item.Name = "b";
            // After Unregister, the second change reaches no one, so the count stays at the two
            // events from the first change.
            Assert.Equal(2, all.Events.Count);
        }

        [Fact]
        public void ChildFieldEventsAreForwardedUnderTheirOwnFieldsAlias()
        {
            var parent = new Parent();
            var rec = new Recorder();
            parent.Register(rec);

            parent.ChildA.Name = "x";
            parent.ChildB.Name = "y";
            parent.Quiet.Name = "z";

            // [Register] fields reach the parent without being forwarded; the alias is trimmed, and a
            // parent property of the alias's name gives the value.
            Assert.Equal(new[] { "Name", "Name", "Name" }, parent.Received);
            Assert.Equal(new[] { "ChildAName", "ChildBName" }, rec.Names);
            Assert.Equal("x", rec.Last("ChildAName"));
            Assert.Equal("B:y", rec.Last("ChildBName"));
        }

        [Fact]
        public void SubscribeAttributeAndSafeChannelWorkOnTheClient()
        {
            var listener = new Listener();
            var publisher = new Listener();

            // The listener is never subscribed in this test, yet it receives Ch1 and Ch2, so those
            // subscriptions come with the object itself.
            EventChannels.Publish("Active.Ch2", publisher, "Saved", 1);
            publisher.Publish("Active.Ch1", "Saved", 2);
            listener.SafeUnsubscribe("Active.Ch2");
            EventChannels.Publish("Active.Ch2", publisher, "Saved", 3);
            listener.SafeSubscribe("Active.Ch3", "Only");
            // The Ch3 subscription is limited to the event name Only, so Other (4) is dropped and
            // Only (5) arrives.
            publisher.Publish("Active.Ch3", "Other", 4);
            publisher.Publish("Active.Ch3", "Only", 5);

            Assert.Equal(new[] { "Active.Ch2:Saved=1", "Active.Ch1:Saved=2", "Active.Ch3:Only=5" }, listener.Received);
            // Keeps the listener reachable until here, so it cannot be collected while the
            // publishes above run.
            GC.KeepAlive(listener);
        }

        [Fact]
        public void EditableListRegistersItsItemsAndForwardsTheirEvents()
        {
            // A list holding one item is copied first, so the item that came through the copy is
            // checked as well as the one added later.
            var list = RoundTripTests.Copy(new ItemList { new Item() });
            var rec = new Recorder();
            list.Register(rec);
            var added = new Item();

            list.Add(added);
            Assert.Equal(new[] { "IsDirty" }, rec.Names);

            list[0].Name = "n";
            added.Name = "m";

            // A child's PropertyChanged comes back as ItemChanged, then its Name is forwarded.
            Assert.Equal(new[] { "IsDirty", "IsDirty", "ItemName", "IsDirty", "ItemName" }, rec.Names);
            Assert.Equal("m", rec.Last("ItemName"));
        }

        [Fact]
        public void EditableListsSendTheirRealIsDirty()
        {
            var list = new ItemList { new Item() };
            var root = new RootItems { new Item() };
            var rec = new Recorder();
            list.Register(rec);
            root.Register(rec);

            // ResetBindings publishes the list's current IsDirty. It is false while the list is
            // clean, true after an item changed, and false again for the untouched root list.
            list.ResetBindings();
            Assert.Equal(false, rec.Last("IsDirty"));
            list[0].Name = "d";
            Assert.Equal(true, rec.Last("IsDirty"));
            root.ResetBindings();
            Assert.Equal(false, rec.Last("IsDirty"));
        }

        [Fact]
        public void ListClassAttributesOfEveryKindAndLevelRegisterTheItems()
        {
            var list = new FetchedItemList();
            var one = new Item();
            var two = new Item();

            list.Fetch(one, two);

            foreach (Item item in new[] { one, two })
            {
                Assert.True(item.ContainsObserver(list, "Name"));
                Assert.True(item.ContainsObserver(list, "EndUpdate"));
            }
        }

        /// <summary>
        /// Marked with Register and given a mix of elements, so RegisterToChildren must register on
        /// the observable item and pass over the Recorder without failing.
        /// </summary>
        [Register("")]
        class ObserverList : List<object>, IObserver
        {
            public void Notification(IObservable sender, ObserverEventArgs e) { }
        }

        [Fact]
        public void RegisterToChildrenSkipsItemsThatCannotBeObserved()
        {
            var list = new ObserverList();
            var item = new Item();
            list.Add(new Recorder());
            list.Add(item);

            ActiveEventHelper.RegisterToChildren(list);

            Assert.True(item.ContainsObserver(list));
        }

        [Fact]
        public void ReadOnlyObjectNotifiesObserversAndSubscribesAfterDeserialization()
        {
            var copy = RoundTripTests.Copy(new Info());
            var rec = new Recorder();
            copy.Register(rec, "EndUpdate");

            // After the copy, the object still notifies its registered observer and still receives
            // events on the Active.Info channel.
            copy.EndUpdate();
            EventChannels.Publish("Active.Info", new Listener(), "Changed");

            Assert.Equal(new[] { "EndUpdate" }, rec.Names);
            Assert.Equal(new[] { "Active.Info:Changed" }, copy.Received);
        }

        [Fact]
        public void ReadOnlyListTurnsAChildsEndUpdateIntoItemChanged()
        {
            var list = new InfoList();
            var changes = new List<ListChangedEventArgs>();
            var rec = new Recorder();
            list.Add(new Info());
            var second = new Info();
            list.Add(second);
            list.ListChanged += (s, e) => changes.Add(e);
            list.Register(rec);

            // The second child's EndUpdate becomes ItemChanged at index 1. Observers of the list
            // get IsDirty, then Ended carrying that child.
            second.EndUpdate();

            Assert.Equal(ListChangedType.ItemChanged, changes[0].ListChangedType);
            Assert.Equal(1, changes[0].NewIndex);
            Assert.Equal(new[] { "IsDirty", "Ended" }, rec.Names);
            Assert.Same(second, rec.Last("Ended"));

            list.Remove(second);
            // Once removed, the child's EndUpdate no longer reaches the list, so the last change
            // is still the ItemDeleted from Remove.
            second.EndUpdate();
            Assert.Equal(ListChangedType.ItemDeleted, changes[changes.Count - 1].ListChangedType);
        }

        [Fact]
        public void ReadOnlyListIgnoresAnEndUpdateThatIsNoChild()
        {
            var list = new InfoList();
            var changes = new List<ListChangedEventArgs>();
            list.ListChanged += (s, e) => changes.Add(e);

            // The sender is not in the list, so no ListChanged is raised, even for an EndUpdate
            // event.
            list.Notification(new Item(), new ObserverEventArgs("EndUpdate", "not a child"));

            Assert.Empty(changes);
        }

        [Fact]
        public void RootListRegistersEditableChildrenAndForwardsTheirEvents()
        {
            var list = new RootItems();
            var changes = new List<ListChangedEventArgs>();
            var rec = new Recorder();
            var item = new Item();
            list.Add(item);
            list.ListChanged += (s, e) => changes.Add(e);
            list.Register(rec);

            item.Name = "r";
            // The Name change and the EndUpdate both raise ItemChanged. rec gets Name as ItemName,
            // and EndUpdate with the item as its value.
            item.EndUpdate();

            Assert.Equal("r", rec.Last("ItemName"));
            Assert.Same(item, rec.Last("EndUpdate"));
            Assert.Equal(new[] { ListChangedType.ItemChanged, ListChangedType.ItemChanged }, changes.ConvertAll(e => e.ListChangedType).ToArray());

            list.Remove(item);
            item.EndUpdate();
            Assert.Equal(ListChangedType.ItemDeleted, changes[changes.Count - 1].ListChangedType);
        }

        [Fact]
        public void HelpersReadPropertiesAndTellTheBaseTypes()
        {
            var item = new Item();
            item.Name = "h";
            // The value comes out through ref. A missing property makes GetPropertyValue return
            // null and AssignPropertyValue return false.
            object value = null;

            Assert.Equal("h", ReflectionHelper.GetPropertyValue(item, "Name"));
            Assert.Null(ReflectionHelper.GetPropertyValue(item, "Missing"));
            Assert.True(ReflectionHelper.AssignPropertyValue(item, "IsDirty", ref value));
            Assert.Equal(true, value);
            Assert.False(ReflectionHelper.AssignPropertyValue(item, "Missing", ref value));

            // The Active base type counts as active while a list derived from it does not.
            // RootListBase counts for IsCSLAType and Item does not.
            Assert.True(TypeHelper.IsActiveType(typeof(ActiveRootListBase<RootItems, Item>)));
            Assert.False(TypeHelper.IsActiveType(typeof(RootItems)));
            Assert.True(TypeHelper.IsActiveBusinessListBaseType(typeof(FetchedItemList)));
            Assert.True(TypeHelper.IsCSLAType(typeof(RootListBase<RootItems, Item>)));
            Assert.False(TypeHelper.IsCSLAType(typeof(Item)));
        }
    }
}
