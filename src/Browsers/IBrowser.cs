using System;

namespace Browsers
{
	/// <summary>
	/// Describes behaviours common to (tested) browsers.
	/// </summary>
	public interface IBrowser {
		/// <summary>
		/// Configures browser to use given proxy.
		/// </summary>
		/// <param name="address">Address of the proxy to be used.</param>
		/// <param name="port">Port of the proxy to be used.</param>
		void setProxy(String address, int port);
	}
}
