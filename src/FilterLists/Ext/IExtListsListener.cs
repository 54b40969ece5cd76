/*
 * Observer of ExtFilterManager lists, told which CookieAddress was added or removed and from which
 * ExtCookieAction list, and told before the lists are emptied.
 */
using Data;

namespace FilterLists.Ext {
	public interface IExtListsListener {
		void filterLists_ItemAdded(ExtFilterManager manager, CookieAddress ca, ExtCookieAction list);
		void filterLists_ItemRemoved(ExtFilterManager manager, CookieAddress ca, ExtCookieAction list);
		void filterLists_PriorToEmpty(ExtFilterManager manager);
	}
}
