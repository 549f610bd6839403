/*
 * Delegate shape matching IObserver.Notification for observable-to-observer event delivery.
 */
using System;

namespace OblaVo.Observer
{
	public delegate void ObserverNotificationHandler(IObservable sender, ObserverEventArgs e);
}
