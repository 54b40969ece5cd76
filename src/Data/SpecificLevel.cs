/*
 * Ascending specificity scale; SEMISPECIFIC is the same value as HOST_SPECIFIC (1).
 */
namespace Data
{
	public enum SpecificLevel : int
	{
		UNSPECIFIC = 0,
		HOST_SPECIFIC = 1,
		SEMISPECIFIC = HOST_SPECIFIC,
		COOKIE_SPECIFIC = 2,
		SPECIFIC = 3,
		VERYSPECIFIC = 4,
	}
}
