using System;
using Data;

namespace CCCore
{
	/// <summary>
	/// Implement to be told about cookies handled by a CookieJar and about the jar being emptied.
	/// </summary>
	public interface ICookieJarListener
	{
		/// <summary>
		/// Action event raised if the jar receives a cookie and performs an action on it.
		/// </summary>
		/// <param name="jar"></param>
		/// <param name="cookie"></param>
		/// <param name="action"></param>
		void cookieJar_Insert(CookieJar jar, TLSCookie cookie, CookieAction action);

		/// <summary>
		/// Action event raised, when cookie jar moves to its default state.
		/// </summary>
		/// <param name="jar"></param>
		void cookieJar_PriorToEmpty(CookieJar jar);
	}
}
