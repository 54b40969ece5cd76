/*
 * Ordered expiry choices, from session-only (zero) up to one month.
 */
namespace Data
{
	public enum ExpirationTimeSpan : int
	{
		SESSION = 0,
		ONE_DAY = 1,
		THREE_DAYS = 2,
		ONE_WEEK = 3,
		TWO_WEEKS = 4,
		ONE_MONTH = 5,
	}
}
