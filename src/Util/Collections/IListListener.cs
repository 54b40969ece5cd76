/*
 * Observer told which object was inserted into or removed from which IList.
 */
using System;
using System.Collections;

namespace Util.Collections
{
	public interface IListListener
	{
		void list_Insert(IList list, Object o);

		void list_Remove(IList list, Object o);
	}
}
