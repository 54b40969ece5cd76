using System;
using System.Collections;
using System.Threading;
using Data;
using Util;

namespace FilterLists.Ext
{
	/// <summary>
	/// Three ordered lists of cookie addresses: accept, session-only and reject. An address stands
	/// in at most one of them.
	/// </summary>
	public class ExtFilterManager
	{
		/// <summary>
		/// The lists, indexed by their ExtCookieAction; a stricter list comes first when matches tie.
		/// </summary>
		private static ExtCookieAction[] LISTS = {ExtCookieAction.REJECT, ExtCookieAction.SESSION_ONLY, ExtCookieAction.ACCEPT};

		private ArrayList[] lists;
		private ArrayList listeners;
		private Mutex list_mutex, listener_mutex;

		public string Name;

		public ExtFilterManager()
		{
			Name = string.Empty;
			lists = new ArrayList[Constants.EXT_ACTION_SIZE];
			foreach(ExtCookieAction action in LISTS)
				lists[(int)action] = new ArrayList();
			listeners = new ArrayList();
			list_mutex = new Mutex(false);
			listener_mutex = new Mutex(false);
		}

		public void addAccept(CookieAddress address)	{	add(address, ExtCookieAction.ACCEPT);	}
		public void addSessionOnly(CookieAddress address)	{	add(address, ExtCookieAction.SESSION_ONLY);	}
		public void addReject(CookieAddress address)	{	add(address, ExtCookieAction.REJECT);	}
		public void addAccept(CookieAddress[] addresses)	{	add(addresses, ExtCookieAction.ACCEPT);	}
		public void addSessionOnly(CookieAddress[] addresses)	{	add(addresses, ExtCookieAction.SESSION_ONLY);	}
		public void addReject(CookieAddress[] addresses)	{	add(addresses, ExtCookieAction.REJECT);	}
		public void removeAccept(CookieAddress address)	{	remove(address, ExtCookieAction.ACCEPT);	}
		public void removeSessionOnly(CookieAddress address)	{	remove(address, ExtCookieAction.SESSION_ONLY);	}
		public void removeReject(CookieAddress address)	{	remove(address, ExtCookieAction.REJECT);	}
		public CookieAddress[] getAccepts()	{	return getList(ExtCookieAction.ACCEPT);	}
		public CookieAddress[] getSessionOnly()	{	return getList(ExtCookieAction.SESSION_ONLY);	}
		public CookieAddress[] getRejects()	{	return getList(ExtCookieAction.REJECT);	}

		/// <summary>
		/// Puts the address in the list of that action, moving it out of any other list. Any action
		/// but ACCEPT, SESSION_ONLY and REJECT is ignored, and so is a null address.
		/// </summary>
		public void add(CookieAddress address, ExtCookieAction action)
		{
			if(address == null || Array.IndexOf(LISTS, action) < 0)
				return;
			ExtCookieAction old = contains(address);
			if(old == action)
				return;
			if(old != ExtCookieAction.NONE)
				remove(address, old);
			list_mutex.WaitOne();
			lists[(int)action].Add(address);
			list_mutex.ReleaseMutex();
			fire(address, action, true);
		}

		private void add(CookieAddress[] addresses, ExtCookieAction action)
		{
			if(addresses != null)
			{
				foreach(CookieAddress address in addresses)
					add(address, action);
			}
		}

		private void remove(CookieAddress address, ExtCookieAction action)
		{
			if(address == null)
				return;
			list_mutex.WaitOne();
			int i = lists[(int)action].IndexOf(address);
			if(i >= 0)
				lists[(int)action].RemoveAt(i);
			list_mutex.ReleaseMutex();
			if(i >= 0)
				fire(address, action, false);
		}

		private CookieAddress[] getList(ExtCookieAction action)
		{
			list_mutex.WaitOne();
			CookieAddress[] a = (CookieAddress[])lists[(int)action].ToArray(typeof(CookieAddress));
			list_mutex.ReleaseMutex();
			return a;
		}

		/// <returns>The action of the list whose most specific entry matches the address; NONE if
		/// no entry matches</returns>
		public ExtCookieAction characterize(CookieAddress address)
		{
			ExtCookieAction action = ExtCookieAction.NONE;
			CookieAddress best = null;
			list_mutex.WaitOne();
			foreach(ExtCookieAction list in LISTS)
			{
				foreach(CookieAddress entry in lists[(int)list])
				{
					if(entry.matches(address) && (best == null || entry.getSpecificLevel() > best.getSpecificLevel()))
					{
						best = entry;
						action = list;
					}
				}
			}
			list_mutex.ReleaseMutex();
			return action;
		}

		/// <returns>The action of the list that holds this very address; NONE if none does</returns>
		public ExtCookieAction contains(CookieAddress address)
		{
			ExtCookieAction action = ExtCookieAction.NONE;
			list_mutex.WaitOne();
			foreach(ExtCookieAction list in LISTS)
			{
				if(lists[(int)list].Contains(address))
					action = list;
			}
			list_mutex.ReleaseMutex();
			return action;
		}

		/// <summary>
		/// Adds the given listener, if it's not already present
		/// </summary>
		public void addListsListener(IExtListsListener listener)
		{
			listener_mutex.WaitOne();
			if((listener != null) && (!listeners.Contains(listener)))
				listeners.Add(listener);
			listener_mutex.ReleaseMutex();
		}

		private void fire(CookieAddress address, ExtCookieAction list, bool added)
		{
			listener_mutex.WaitOne();
			for(int i = 0; i < listeners.Count; i++)
			{
				try
				{
					IExtListsListener l = (IExtListsListener)listeners[i];
					if(added)
						l.filterLists_ItemAdded(this, address, list);
					else
						l.filterLists_ItemRemoved(this, address, list);
				}
				catch(Exception e)
				{
					Console.WriteLine(ExceptionUtil.toString(e));
				}
			}
			listener_mutex.ReleaseMutex();
		}
	}
}
