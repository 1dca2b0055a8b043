/*
 * ITouchListener is the four-call contract that a touch sequence goes through.
 * AbstractTouchListenerGroup is itself a listener that fans each call out to its children in
 * insertion order. Because a group is a listener, groups can nest, as GesturesGroup does inside a
 * translator's group.
 */
using System.Collections.Generic;


namespace Evtero.Input
{
	public interface ITouchListener
	{
		void Begin(Touch begin);
		void Move(Touch begin, Touch move);
		void End(Touch begin, Touch up);
		void Cancel(Touch begin);
	}


	public class AbstractTouchListenerGroup : ITouchListener
	{
		public AbstractTouchListenerGroup()
		{
			_touchListeners = new List<ITouchListener>();
		}


		/// <summary>
		/// Duplicates are not checked: a listener added twice receives every call twice.
		/// </summary>
		public void AddTouchListener(ITouchListener item)
		{
			_touchListeners.Add(item);
		}


		public void RemoveTouchListener(ITouchListener item)
		{
			// List.Remove takes out only the first occurrence, so a listener added twice needs two
			// removals.
			_touchListeners.Remove(item);
		}


		public void Begin(Touch begin)
		{
			for (var i = 0; i < _touchListeners.Count; i++)
			{
				_touchListeners[i].Begin(begin);
			}
		}


		public void Move(Touch begin, Touch move)
		{
			for (var i = 0; i < _touchListeners.Count; i++)
			{
				_touchListeners[i].Move(begin, move);
			}
		}


		public void End(Touch begin, Touch up)
		{
			for (var i = 0; i < _touchListeners.Count; i++)
			{
				_touchListeners[i].End(begin, up);
			}
		}


		public void Cancel(Touch begin)
		{
			for (var i = 0; i < _touchListeners.Count; i++)
			{
				_touchListeners[i].Cancel(begin);
			}
		}


		private readonly IList<ITouchListener> _touchListeners;
	}
}
