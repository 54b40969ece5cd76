/*
 * Extends ArrayList so that Add and Remove notify each registered IListListener after the base
 * list changes. Listeners are called from a copy taken under lock.
 */
using System;
using System.Collections;

namespace Util.Collections
{
	/// <summary>
	/// An ArrayList that tells its listeners of every insert and removal.
	/// </summary>
	public class NotifyingArrayList : ArrayList
	{
		private ArrayList listeners = new ArrayList();

		public void AddListener(IListListener listener)
		{
			lock(listeners)
			{
				if(listener != null && !listeners.Contains(listener))
					listeners.Add(listener);
			}
		}

		public override int Add(object o)
		{
			int i = base.Add(o);
			foreach(IListListener l in getListeners())
				l.list_Insert(this, o);
			return i;
		}

		public override void Remove(object o)
		{
			// Listeners are notified even when base.Remove found nothing to remove.
			base.Remove(o);
			foreach(IListListener l in getListeners())
				l.list_Remove(this, o);
		}

		private IListListener[] getListeners()
		{
			lock(listeners)
			{
				return (IListListener[])listeners.ToArray(typeof(IListListener));
			}
		}
	}
}
