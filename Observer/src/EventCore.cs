/*
 * Immutable event payloads: EventBase keeps the source object, SimpleEvent adds a name and value
 * from an IObservable, and ChannelEvent adds a channel, name and value from an IPublisher. Each
 * value is set once in a constructor and only read afterward; Publish in EventChannels routes a
 * ChannelEvent by its Channel string.
 */
namespace Observer
{
    using System;

    [Serializable]
    public abstract class EventBase
    {
        private object mSource;

        public EventBase(object source)
        {
            this.mSource = source;
        }

        public object Source
        {
            get { return this.mSource; }
        }
    }

    [Serializable]
    public class SimpleEvent : EventBase
    {
        private string mName;
        object mValue;

        public SimpleEvent(IObservable source, string name, object val)
            : base(source)
        {
            this.mName = name;
            this.mValue = val;
        }

        public string Name
        {
            get { return mName; }
        }

        public object Value
        {
            get { return this.mValue; }
        }
    }

    [Serializable]
    public class ChannelEvent : EventBase
    {
        /// <summary>
        /// Serializing the event also serializes this value, so its runtime type must be
        /// serializable too.
        /// </summary>
        private object mValue;
        /// <summary>
        /// These defaults are always overwritten by the constructor, so a null argument leaves null
        /// here.
        /// </summary>
        private string mChannel = string.Empty;
        private string mName = string.Empty;

        public ChannelEvent(IPublisher source, string channel, string name, object val)
            : base(source)
        {
            this.mName = name;
            this.mValue = val;
            this.mChannel = channel;
        }

        public string Channel
        {
            get { return this.mChannel; }
        }

        public string Name
        {
            get { return this.mName; }
        }

        public object Value
        {
            get { return this.mValue; }
        }
    }
}
