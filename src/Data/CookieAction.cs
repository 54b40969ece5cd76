/*
 * Int-backed cookie decision with three values; zero means no decision is known.
 */
namespace Data
{
	public enum CookieAction : int
	{
		UNKNOWN = 0,
		ACCEPT = 1,
		REJECT = 2,
	}
}
