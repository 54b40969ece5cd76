/*
 * Extended cookie decisions; UNKNOWN, NONE and PROMPT all share zero, so they compare equal.
 */
namespace Data
{
	public enum ExtCookieAction : int
	{
		UNKNOWN = 0,
		NONE = 0,
		PROMPT = 0,
		ACCEPT = 1,
		SESSION_ONLY = 2,
		REJECT = 3,
	}
}
