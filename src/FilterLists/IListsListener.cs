using System;
using Data;

namespace FilterLists
{
	/// <summary>
	/// Provides basic interface for action/reject cookie lists update.
	/// 
	/// Implement IListsListener interface, if you want to get informations
	/// about update perfomred by FilterManager.
	/// </summary>
	public interface IListsListener
	{
		/// <summary>
		/// Action event raised if the item was inserted to FilterManager.
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="ca"></param>
		/// <param name="list"></param>
		void filterLists_ItemAdded(FilterManager manager, CookieAddress ca, CookieAction list);

		/// <summary>
		/// Raised when an address leaves the accept or reject list named by list.
		/// </summary>
		void filterLists_ItemRemoved(FilterManager manager, CookieAddress ca, CookieAction list);

		/// <summary>
		/// Raised before the manager clears its lists, while the entries can still be read.
		/// </summary>
		void filterLists_PriorToEmpty(FilterManager manager);
	}
}
