using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.IO;
using System.Web;
using System.Collections.Generic;

using Util;

namespace Proxy.Http
{
	/// <summary>
	/// This class represents an http response header sent from the server to
	/// the client.  It follows a Construct Then Set approach.
	/// </summary>
	public class ResponseHeader
	{
		// the current version of the mmsp
		private const int VERSION_MIN = 6;
		// a constant for the end of an http response header grammar line
		private const string END_HEADER_LINE = "\r\n";
		// a constant for the end of an http response header
		private const string END_HEADER = "\r\n\r\n";
		// http grammar space constant
		private const Char SPACE = ' ';
		// http grammar tab constant
		private const Char TAB = '\t';
		// the list of chars that must be trimmed from a line
		private static Char[] TRIM_CHARS = {SPACE, TAB};

		/// volitile state of the object
		private Version version;
		private HttpStatusCode status;
		private String status_description;
		public NameValueCollection headers;
		public Cookie[] cookies;

		// PROPERTIES
		public Version HTTP_Version { get { return version; } }
		public HttpStatusCode Status { get { return status; } }
		public String StatusDescription { get { return status_description; } }
		public NameValueCollection Headers 
		{
			get { return headers; }
			set 
			{ 
				// Assigning replaces rather than merges, and a null value leaves the collection
				// empty.
				headers.Clear(); 
				if(value != null)
				{
					string[] keys = value.AllKeys;
					for(int i = 0; i < keys.Length; i++)
					{ 
						string val = keys[i].ToLower();
						// Set-Cookie is dropped here in any letter case, because cookies live only
						// in Cookies and ToString writes them separately.
						if(!val.Equals("set-cookie"))
							headers.Add(keys[i], value[keys[i]]);
					}
				}
			} 
		}
		public Cookie[] Cookies 
		{ 
			get { return cookies; }
			// Null is stored as an empty array so ToString can loop over Cookies without a null
			// check.
			set { cookies = value == null ? new Cookie[0] : value; }
		}

		/// <summary>
		/// Constructor which enforces the Construct Then Set approach.
		/// </summary>
		public ResponseHeader(Version version, HttpStatusCode code, String description)
		{
			this.version = version;
			this.status = code;
			this.status_description = description;
			this.headers = new NameValueCollection();
			this.cookies = new Cookie[0];
		}

		public override String ToString()
		{
			StringBuilder builder = new StringBuilder();
			String[] keys = new string[headers.Count];
			headers.AllKeys.CopyTo(keys, 0);
			
			// build the first line of the response header
			builder.Append("HTTP/");
			builder.Append(version.ToString());
			builder.Append(" ");
			builder.Append((int)status);
			builder.Append(" ");
			builder.Append(status_description);
			builder.Append(END_HEADER_LINE);

			// build the headers
			for(int i = 0; i < keys.Length; i++)
			{
				String key = keys[i];
				String val = headers[key];

				if(val != null)
				{
					builder.Append(key);
					builder.Append(": ");
					builder.Append(val);
					builder.Append(END_HEADER_LINE);
				}
			}

			// build the cookies
			for(int i = 0; i < Cookies.Length; i++)
			{
				Cookie cookie = Cookies[i];
				StringBuilder cookBuilder = new StringBuilder();
				cookBuilder.Append("Set-Cookie: ");
				// A cookie with exactly this name is written as its value alone, with no "name="
				// prefix.
				if(!cookie.Name.Equals(CookieUtil.NAMELESS_COOKIE_ID))
				{
					cookBuilder.Append(cookie.Name);
					cookBuilder.Append('=');
				}
				cookBuilder.Append(cookie.Value);
				// Expiry is written in UTC with a GMT suffix, and only for cookies that are not
				// discarded; a discarded cookie gets no expires attribute.
				if (!cookie.Discard) 
				{
					cookBuilder.Append("; expires=");
					cookBuilder.Append(cookie.Expires.ToUniversalTime().ToString(Data.Constants.COOKIE_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture));
				}
				// A domain with a leading dot forces a path attribute even when Path is empty.
				if(cookie.Path != null && cookie.Path.Length > 0 || (cookie.Domain != null && cookie.Domain.StartsWith(".")))
				{
					cookBuilder.Append("; path=");
					cookBuilder.Append(cookie.Path);
				}
				if(cookie.Domain != null && cookie.Domain.Length > 0)
				{
					cookBuilder.Append("; domain=");
					cookBuilder.Append(cookie.Domain);
				}
				cookBuilder.Append(cookie.Secure ? "; secure" : String.Empty);
				cookBuilder.Append(END_HEADER_LINE);
				builder.Append(cookBuilder.ToString());
			}
			// This extra line break after the last header line forms the blank line that ends the
			// header block.
			builder.Append(END_HEADER_LINE); // terminate the response header

			return builder.ToString();
		}

		/// <summary>
		/// Factory method to create a response header based on the structure inside of the
		/// argument.  Returns null if response is null.
		/// </summary>
		public static ResponseHeader create(HttpWebResponse response)
		{
			ResponseHeader header = null;
			string set_cookie = null;

			if(response != null)
			{
				header = new ResponseHeader(response.ProtocolVersion, response.StatusCode, 
					response.StatusDescription);
				header.Headers = response.Headers;
				// The Headers setter has already removed Set-Cookie, so cookies reach the result
				// only through Cookies. All Set-Cookie values arrive here as one combined string.
				set_cookie = response.Headers["Set-Cookie"];
				if(set_cookie != null)
				{
					Console.WriteLine("Set-Cookie header received");
					Cookie[] cookies = CookieUtil.parseSetCookie(set_cookie);
					header.Cookies = cookies;
				}
			}
			return header;
		}

		/// <summary>
		/// Factory method to create a response header based on the structure inside of the
		/// argument.
		/// </summary>
		/// <exception cref="ArgumentNullException">Thrown if the argument is null</exception>
		/// <exception cref="ArgumentException">Thrown if the argument is not valid</exception>
		/// <exception cref="ResponseFormatException"/>
		public static ResponseHeader parse(String header)
		{
			if(header == null)
				throw new ArgumentNullException("header");
							
			ResponseHeader res;					// response header for the request
			NameValueCollection headers;	// request headers from the header
			String[] lines;					// the request header lines
			
			// The cut point falls before the blank line. For "A\r\n\r\n" the match is at 2, and
			// the preceding '\r' moves it to 1, so head is "A". Bare "\n\n" endings are tried
			// next, and with neither the whole string is used.
			int end_header = header.IndexOf("\n\r\n");
			if(end_header >= 0)
				end_header = end_header - ((end_header > 0 && header[end_header - 1] == '\r') ? 1 : 0);
			else
				end_header = header.IndexOf("\n\n");

			end_header = end_header < 0 ? header.Length : end_header;

			String head = header.Substring(0, end_header);
			lines = StringUtil.splitString(head, "\n");
			// remove prepended or appended [ \t]*
			lines = (String[])ReflectionUtil.getMethodValues(lines, "Trim");

			// parse all of the header lines
			String[] ResponseLine = StringUtil.splitString(lines[0], " ", true);
			if(ResponseLine.Length < 2)
				throw new ArgumentException("header didn't contain enough fields in the initial header line");

			// deconstruct the first line of the header
			Version version;
			HttpStatusCode code;
			String description;

			// deconstruct the http version (follows HTTP/)
			try { version = new Version(ResponseLine[0].Substring(5)); }
			catch(Exception e)
			{ 
				// Substring(5) skips "HTTP/", so "HTTP/1.1" yields 1.1.
				String message = "The http version was invalid";
				throw new ResponseFormatException(message, head, e);
			}

			// deconstruct the status code
			try 
			{ 
				// Only the first three characters are used, so "200," still gives 200. A number
				// outside the enum is cast without error.
				ResponseLine[1] = ResponseLine[1].Length > 3 ? 
					ResponseLine[1].Substring(0, 3) : ResponseLine[1];
				code = (HttpStatusCode)Convert.ToInt32(ResponseLine[1]); 
			}
			catch(Exception e)
			{ 
				String message = "Unknown status code: "+ResponseLine[1];
				throw new ResponseFormatException(message, head, e);
			}

			// deconstruct the status description - this is only necessary for HTTP 1.1
			if(ResponseLine.Length > 2)
				description = ArrayUtil.toString(ResponseLine, " ", 2).Trim();
			else
				description = String.Empty;

			// deconstruct the rest of the header lines
			headers = new NameValueCollection();
			ArrayList cookies = new ArrayList();
			for(int i = 1; i < lines.Length; i++)
			{
				// remember that there could be a value for each header line
				int index = lines[i].IndexOf(':');
				// Lines without a colon are skipped.
				if(index >= 0)
				{
					String key = lines[i].Substring(0, index);
					String val = lines[i].Substring(index + 1).Trim();
					// Only the first value of a repeated header is kept. NameValueCollection
					// compares keys without regard to case, so "Date" and "date" count as one
					// header.
					String lkey = key.ToLower();
						
					// Each Set-Cookie line is parsed on its own and the results accumulate, so
					// several lines yield several cookies; empty values add none.
					if(lkey.Equals("set-cookie"))
					{
						if(val.Trim().Length > 0)
						{
							Cookie[] otherCookies = CookieUtil.parseSetCookie(val);
							cookies.AddRange(otherCookies);
						}
					}
					else if (headers[key] == null)
						headers.Add(key, val);
				}
			}
			
			// create the response header
			res = new ResponseHeader(version, code, description);
			res.Headers = headers;
			// With no Set-Cookie lines, the empty array from the constructor stays in place.
			if(cookies.Count > 0)
			{
				Cookie[] others = new Cookie[cookies.Count];
				cookies.CopyTo(others);
				res.Cookies = others;
			}
			return res;
		}
	}
}
