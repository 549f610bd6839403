/*
 * Reserved event name that makes a subscription match every event on a channel.
 */
namespace OblaVo.Observer
{
	public class Constants
	{
		public const string CAllEvents = "___ALL_EVENTS___";
	}
}
