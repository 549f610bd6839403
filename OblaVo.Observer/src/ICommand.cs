/*
 * Contract for an object whose action runs through a parameterless Execute call.
 */
namespace OblaVo.Observer
{
	public interface ICommand
	{
		void Execute();
	}
}
