namespace FilterLists
{
	/// <summary>
	/// The accept/reject manager that IListsListener reports on; ExtFilterManager is the one in use.
	/// </summary>
	public class FilterManager
	{
	}
}
