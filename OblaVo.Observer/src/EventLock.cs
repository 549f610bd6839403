/*
 * Shared monitor object that EventChannels, WeakEventManager and WeakEventGC lock on together.
 */
namespace OblaVo.Observer
{
	public class EventLock
	{
		protected static object mLock = new object();
		internal static object Lock
		{
			get { return mLock; }
		}
	}
}
