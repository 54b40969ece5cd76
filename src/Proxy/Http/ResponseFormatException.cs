/*
 * Exception for an HTTP response in an invalid format, which can carry the offending response text
 * and an inner exception.
 */
using System;

namespace Proxy.Http
{
	/// <summary>
	/// Thrown when an HTTP response isn't in a valid format.
	/// </summary>
	public class ResponseFormatException : Exception
	{
		/// <summary>
		/// Stays null unless built by a constructor that takes the response text.
		/// </summary>
		string response = null;
		public ResponseFormatException()		{				}
		public ResponseFormatException(string message) : base(message)	{				}
		public ResponseFormatException(string message, string response) : base(message)	{	this.response = response;	}
		public ResponseFormatException(string message, System.Exception inner) : base(message, inner)	{				}
		public ResponseFormatException(string message, string response, System.Exception inner) : base(message, inner)	{	this.response = response;	}
		/// <summary>
		/// Returns null when no response text was supplied.
		/// </summary>
		public string getResponse() { return response; }
	}
}
