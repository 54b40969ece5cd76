/*
 * Callback contract for reacting to cookies inserted into an ExtCookieJar and to the jar emptying.
 */
using Data;

namespace CCCore.Ext {
	public interface IExtCookieJarListener {
		void extCookieJar_Insert(ExtCookieJar jar, TLSCookie cookie, ExtCookieAction action);
		void extCookieJar_PriorToEmpty(ExtCookieJar jar);
	}
}
