namespace OblaVo.Observer
{
	/// <summary>
	/// Marks the sender of a channel event; it has no members of its own.
	/// </summary>
	public interface IPublisher
	{
	}
}
