using Data;

namespace Browsers
{
	/// <summary>
	/// Describes common behaviour of browser cookie managers.
	/// </summary>
	public interface StoredCookies {
		/// <summary>
		/// obtain the cookies stored in current cookie's directory.
		/// </summary>
		/// <returns>cookies stored in current directory.</returns>
		ClassifiedCookie [] getCookies();

		/// <summary>
		/// obtain the directory name of current cookie's directory.
		/// </summary>
		/// <returns>directory name of current cookie's directory</returns>
		string getDirectoryName();

		/// <summary>
		/// refresh the local cookies with the its official cookie's directory.
		/// </summary>
		void refresh();

		/// <summary>
		/// delete a cookie.
		/// </summary>
		/// <param name="cookie">the cookie to be deleted. If it is null, the method will do nothing.</param>
		/// <returns>true if cookie is successfully deleted, false otherwise. Note that the method will return false if cookie is null.</returns>
		bool delete(TLSCookie cookie);

		/// <summary>
		/// delete the given cookies.
		/// </summary>
		/// <returns>for each cookie, true if it is successfully deleted, false otherwise.</returns>
		bool[] delete(TLSCookie[] cookies);

		/// <summary>
		/// delete all the cookies in the cookie directory.
		/// </summary>
		/// <returns>the number of cookies deleted</returns>
		int deleteAll();
	}
}
