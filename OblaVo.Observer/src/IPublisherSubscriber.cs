namespace OblaVo.Observer
{
	/// <summary>
	/// An object that publishes, subscribes to channels and observes and is observed by other objects.
	/// </summary>
	public interface IPublisherSubscriber : IPublisher, ISubscriber, ISafeSubscriber, IObservable, IObserver
	{
	}
}
