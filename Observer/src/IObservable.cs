namespace Observer
{
    using System;

    public interface IObservable
    {
        void Register(IObserver observer);
        void Unregister(IObserver observer);
    }

    public interface IObserver
    {
        void Notification(EventBase evt);
    }

    /// <summary>
    /// Marks the source of a channel event; it has no members of its own.
    /// </summary>
    public interface IPublisher
    {
    }

    /// <summary>
    /// Subscribers are held by weak reference, so an implementation must be kept alive elsewhere to
    /// keep receiving events.
    /// </summary>
    public interface ISubscriber
    {
        void ChannelNotification(ChannelEvent evt);
    }
}
