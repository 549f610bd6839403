/*
 * Contract for objects that subscribe and unsubscribe themselves to named channels, optionally per
 * event.
 */
namespace OblaVo.Observer
{
	public interface ISafeSubscriber
	{
		void SafeSubscribe(string channelName);
		void SafeSubscribe(string channelName, params string[] eventNames);
		void SafeUnsubscribe(string channelName);
		void SafeUnsubscribe(string channelName, params string[] eventNames);
	}
}
