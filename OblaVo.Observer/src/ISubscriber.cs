/*
 * Callback that receives a channel's published events; EventChannels wraps this method as a weak
 * delegate.
 */
namespace OblaVo.Observer
{
	public interface ISubscriber
	{
		void ChannelNotification(IPublisher sender, string channelName, ObserverEventArgs e);
	}
}
