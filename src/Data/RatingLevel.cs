/*
 * Ascending confidence scale from 0 to 4; SURE_YES is the same value as CERTAIN (4).
 */
namespace Data
{
	public enum RatingLevel : int
	{
		UNKNOWN = 0,
		SLIGHTLY = 1,
		FAIRLY = 2,
		CONFIDENT = 3,
		CERTAIN = 4,
		SURE_YES = CERTAIN,
	}
}
