/*
 * Delegate shape EventChannels uses to wrap each subscriber's ChannelNotification method.
 */
namespace OblaVo.Observer
{
	public delegate void ChannelNotificationHandler(IPublisher sender, string channelName, ObserverEventArgs e);
}
