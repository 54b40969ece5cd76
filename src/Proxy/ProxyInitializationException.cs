using System;

namespace Proxy
{
	/// <summary>
	/// Thrown when the proxy's listener loop runs without a listening socket.
	/// </summary>
	public class ProxyInitializationException : Exception
	{
		public ProxyInitializationException(string message) : base(message)	{	}
	}
}
