/*
 * Int-backed cookie categories, with zero for cookies whose category is unknown.
 */
namespace Data
{
	public enum CookieType : int
	{
		UNKNOWN = 0,
		AD = 1,
		ECOMMERCE = 2,
		SITETRACKING = 3,
	}
}
