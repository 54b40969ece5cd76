using System;

namespace Proxy.Http
{
	/// <summary>
	/// Thrown when an HTTP request isn't in a valid format.
	/// </summary>
	public class RequestFormatException : Exception
	{
		string request = null;
		public RequestFormatException()		{	}
		public RequestFormatException(string message) : base(message)	{	}
		/// <summary>
		/// Keeps the raw request text for callers that want to show what failed to parse.
		/// </summary>
		public RequestFormatException(string message, string request) : base(message)	{	this.request = request;	}
		public string getRequest() { return request; }
	}
}
