/*
 * Int-backed icon display states, with zero as the default state.
 */
namespace Data
{
	public enum IconState : int
	{
		DEFAULT = 0,
		UP = 1,
		DOWN = 2,
		DISABLE = 3,
	}
}
