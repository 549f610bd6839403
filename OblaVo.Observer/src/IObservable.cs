/*
 * Contract for adding, removing and checking observers, either without event names or for specific
 * named events.
 */
using System;

namespace OblaVo.Observer
{
	public interface IObservable
	{
		void Register(IObserver observer);
		void Register(IObserver observer, params string[] eventNames);
		void Unregister(IObserver observer);
		void Unregister(IObserver observer, params string[] eventNames);
		bool ContainsObserver(IObserver observer);
		bool ContainsObserver(IObserver observer, string eventName);
	}
}
