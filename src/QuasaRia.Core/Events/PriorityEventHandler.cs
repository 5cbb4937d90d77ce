/*
 * Runs handlers in priority order, highest first, against one shared args object, and stops as
 * soon as a handler sets Handled on it.
 */
namespace QuasaRia.Core.Events
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	public class PriorityEventHandlerEventArgs : HandledEventArgs { }

	public class PriorityEventHandlerQueue<TEventArgs> where TEventArgs :
		PriorityEventHandlerEventArgs
	{
		/// <summary>
		/// Keyed by the delegate itself, so adding the same handler again only replaces its
		/// priority and never duplicates it.
		/// </summary>
		private Dictionary<Action<object, TEventArgs>, int> queue =
			new Dictionary<Action<object, TEventArgs>, int>();

		public void Add(Action<object, TEventArgs> eventHandler, int priority = 0) =>
			queue[eventHandler] = priority;

		public bool Remove(Action<object, TEventArgs> eventHandler) =>
			queue.Remove(eventHandler);

		public void Invoke(object sender, TEventArgs args)
		{
			// Handlers with equal priority run in the dictionary's enumeration order.
			foreach (var handler in queue.OrderByDescending(kvp => kvp.Value))
			{
				handler.Key(sender, args);
				if (args.Handled)
					return;
			}
		}

		public void AddRange(PriorityEventHandlerQueue<TEventArgs> existingEventHandler)
		{
			foreach (var item in existingEventHandler.queue)
			{
				Add(item.Key, item.Value);
			}
		}
	}
}
