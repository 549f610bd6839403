/*
 * Callback contract through which an observable hands an observer its event arguments.
 */
using System;

namespace OblaVo.Observer
{
	public interface IObserver
	{
		void Notification(IObservable sender, ObserverEventArgs e);
	}
}
