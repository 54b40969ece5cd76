using System;

using System.Text;


using System.Net;


using System.Collections.Specialized;



namespace Proxy.Http

{
	/// <summary>

	/// This class represents a full HTTPWebRequest that is sent by a Browser (IE) through 

	/// the proxy server.  All proxy plug-ins that access HTTP requests MUST access it through

	/// the BrowserRequest object.

	/// </summary>

	public class BrowserRequest

	{

	#region attributes

		// minimum HTTP request required

		private const int HTTP_MIN	= 6;

		private const int METHOD_MIN	= 3;

		private const int URL_MIN		= 1;

		/// <summary>
		/// These limits bound the initial line. The method needs 3 chars, the URL 1, the version 6,
		/// and there are two spaces, so 3+1+1+1+6 = 12 chars before the first CRLF.
		/// </summary>
		private const int REQUEST_MIN	= 12;



		// constants for the blank spaces we have to check for

		// while parsing the HTTP request

		private const char SPACE = ' ';

		private const char TAB = '\t';

		/// <summary>
		/// These chars are used both for trimming the request and for spotting header continuation
		/// lines.
		/// </summary>
		private static char[] TRIM_CHARS = new char[] {SPACE, TAB};



		// the actual request

		private string method;

		private System.Version http_version;

		private string url;

		private byte[] request_body;

		private NameValueCollection cookies;

		private NameValueCollection headers;

		private System.Uri uri;

	#endregion



		// ------------------------------------------------------

		// PROPERTIES
		// ------------------------------------------------------

		public string Method

		{ get { return method; } }



		public Version HTTP_Version

		{ get { return http_version; } }



		public string Url

		{ get { return url; } }



		public Uri Uri

		{ get { return uri; } }



		public byte[] Body

		{ get { return request_body; } }



		public NameValueCollection Headers

		{ 

			get { return headers;} 

			// The collection is stored, not copied, so the caller's collection loses its Cookie
			// entry. Cookies are kept in Cookies and written as their own line, so a Cookie header
			// left here would be sent twice.
			set 

			{ 

				headers = value; 

				if (headers != null)

				{

					// remove the "cookie" key, because it is handled differently

					headers.Remove("Cookie");

					headers.Remove("cookie");

				}

			}

		}



		public NameValueCollection Cookies

		{ 

			get { return cookies;} 

			set { cookies = value;} 

		}



		#region constructors

		/// <summary>
		/// The body text is encoded as UTF-8. Encoding.GetBytes throws on a null string.
		/// </summary>
		public BrowserRequest(string method, Version version, string url, string body)

			: this(method, version, url, System.Text.Encoding.UTF8.GetBytes(body))

		{}



		public BrowserRequest(string method, Version version, string url, byte[] body)

		{

			this.method = method;

			this.http_version = version;

			this.url = url;

			this.request_body = body;

			this.headers = new NameValueCollection();

			this.cookies = new NameValueCollection();

			// url must parse as an absolute URI, because Uri(string) throws for relative text.
			this.uri = new Uri(url);

		}

		#endregion

		#region methods

		// toByteArray ------------------------------------------------

		/// <summary>

		/// This method converts the internal values of this object

		/// into the HTTP string to send to the proxy server

		/// </summary>

		public byte[] toByteArray(bool directlyToHost)

		{
			// directlyToHost chooses the path-only request line for an origin server or the full
			// URL for a proxy. The body is appended unchanged after the blank line, and Body must
			// not be null.
			byte[] total_request;



			string headers_and_cookies = directlyToHost ? 

				this.createRequestToUrlHost() : 

				this.createRequestToProxyServer();



			byte[] all_headers = System.Text.Encoding.UTF8.GetBytes(headers_and_cookies);

			// For example, 40 bytes of headers and a 10-byte body give a 50-byte request.
			int total_length = all_headers.Length + this.Body.Length;



			total_request = new byte[total_length];



			System.Array.Copy(all_headers, 0, total_request, 0, all_headers.Length);

			if (this.Body.Length > 0)

				System.Array.Copy(this.Body, 0, total_request, all_headers.Length, this.Body.Length);

		

			return total_request;

		}

		

		public string createRequestToProxyServer()

		{

			return ToString();

		}



		public string createRequestToUrlHost()

		{

			StringBuilder s_request = new StringBuilder();



			// create the cookie list

			string[] cookie_keys = Cookies.AllKeys;



			// create the headers list

			string[] header_keys = headers.AllKeys;






			// add in the initial 3 things

			s_request.Append(method);



			s_request.Append(' ');



			s_request.Append(uri.PathAndQuery);



			s_request.Append(" HTTP/");

			// Version.ToString prints only the components present, for example "HTTP/1.1".
			s_request.Append(http_version);

			s_request.Append("\r\n");



			// go through all the headers adding them in 

			for (int i=0; i<header_keys.Length; i++)

			{

				s_request.Append(header_keys[i]);

				s_request.Append(": ");

				// A key with several values comes back joined by commas on one line.
				s_request.Append(headers[header_keys[i]]);

				s_request.Append("\r\n");

			}

			

			// go through all the cookies adding them in 

			if (cookie_keys.Length > 0)

			{

				// All cookies go on one line, for example "Cookie: a=1; b=2".
				for (int i=0; i<cookie_keys.Length; i++)

				{

					// figure out what the value of this cookie is

					string cookie_value = Cookies[cookie_keys[i]];



					// the initial separator

					s_request.Append((i==0) ? "Cookie: " : "; ");



					s_request.Append(cookie_keys[i]);

					s_request.Append('=');

					s_request.Append(cookie_value);

				}

				s_request.Append("\r\n");

			}



			// and terminate it with an extra new line

			s_request.Append("\r\n");



			return s_request.ToString();

		}



		// ToString() ------------------------------------------------------

		/// <summary>

		/// 

		/// Creates a String representation of the HTTP request.  Note: It doesn't

		///	include the message body (if it exists)

		///

		///<returns>a string representation of the HTTP request</returns>

		/// </summary>

		public override string ToString()

		{

			StringBuilder s_request = new StringBuilder();



			// create the cookie list

			string[] cookie_keys = Cookies.AllKeys;



			// create the headers list

			string[] header_keys = headers.AllKeys;



			// add in the initial 3 things

			s_request.Append(method);

			s_request.Append(' ');

			s_request.Append(url);

			s_request.Append(" HTTP/");

			s_request.Append(http_version);

			s_request.Append("\r\n");



			// go through all the headers adding them in 

			for (int i=0; i<header_keys.Length; i++)

			{

				s_request.Append(header_keys[i]);

				s_request.Append(": ");

				s_request.Append(headers[header_keys[i]]);

				s_request.Append("\r\n");

			}

			

			// go through all the cookies adding them in 

			for (int i=0; i<cookie_keys.Length; i++)

			{

				// figure out what the value of this cookie is

				string cookie_value = Cookies[cookie_keys[i]];



				// the initial separator

				s_request.Append((i==0) ? "Cookie: " : "; ");



				s_request.Append(cookie_keys[i]);

				s_request.Append('=');

				s_request.Append(cookie_value);

			}

			if (cookie_keys.Length>0)

				s_request.Append("\r\n");



			// and terminate it with an extra new line

			s_request.Append("\r\n");



			return s_request.ToString();

		}



		// create -----------------------------------------------------

		/// <summary>

		/// Factory method that will extract all necessary information out of an HTTP Request

		/// and return a BrowserRequest

		///

		/// note - the request object gets an empty body

		/// </summary>

		public static BrowserRequest create(HttpWebRequest request)

		{

			return create(request, new byte[0]);

		}



		// create -----------------------------------------------------

		/// <summary>

		/// Factory method that will extract all necessary information out of an HTTP Request

		/// and return a BrowserRequest with the given message body

		/// </summary>

		public static BrowserRequest create(HttpWebRequest request, string body)

		{

			return create(request, System.Text.Encoding.UTF8.GetBytes(body));

		}



		// create -----------------------------------------------------

		/// <summary>

		/// Factory method that will extract all necessary information out of an HTTP Request

		/// and return a BrowserRequest with the given message body

		/// </summary>

		public static BrowserRequest create(HttpWebRequest request, byte[] body)

		{

			// A null request gives null. ContentType, Referer, Expect and TransferEncoding may
			// already be in request.Headers, so they are set, not added.
			BrowserRequest b_request = null;



			if (request != null)

			{

				// copy the HTTP method

				string method = request.Method;



				// copy the HTTP version

				Version version = request.ProtocolVersion;



				// copy the headers from the request

				NameValueCollection headers = new NameValueCollection(request.Headers);



				// also copy the special values -- these values are considered special

				// in that they are not read using the Headers collection but rather

				// directly in their variables

				if (request.ContentType != null)

				{

					headers.Set("Content-type", request.ContentType);

				}

				if (request.Referer != null)

				{

					headers.Set("Referer", request.Referer);

				}

				if (request.Expect != null)

				{

					headers.Set("Expect", request.Expect);

				}

				if (request.TransferEncoding != null)

				{

					headers.Set("Transfer-Encoding", request.TransferEncoding);

				}

				if (request.CookieContainer != null && request.CookieContainer.Count > 0)

				{

					headers.Add("Cookie", request.CookieContainer.GetCookieHeader(request.RequestUri));

				}



				// create this request

				b_request = new BrowserRequest(method, version,request.RequestUri.ToString(), (body!=null) ? body : new byte[0]);

				

				// The Headers setter drops the Cookie headers, so their pairs go to Cookies first,
				// split as parse does: "a=1; b=2" gives (a,1) and (b,2).
				string[] cookie_headers = headers.GetValues("Cookie");
				for (int k=0; cookie_headers != null && k<cookie_headers.Length; k++)
					foreach (string pair in cookie_headers[k].Split(new char[] {';'}))
						if (pair.IndexOf('=') > 0)
							b_request.Cookies.Add(pair.Substring(0, pair.IndexOf('=')).TrimStart(), pair.Substring(pair.IndexOf('=') + 1).TrimEnd());

				// place all the headers into this request

				b_request.Headers = headers;

			}

			

			// return the result or null

			return b_request;

		}



		// parse ----------------------------------------

		/// <summary>

		/// Parses a byte_request array that was probably generated from a byte caller

		/// byte-parser and then returns a HTTPRequest object

		///

		///<exception> RequestFormatException when the request isn't legal </exception>

		/// </summary>

		public static BrowserRequest parse(byte[] byte_request)

		{

			BrowserRequest b_request = null;



			// stuff that we put into the request

			string method = null;

			string request = null;

			Version http_version = null;

			byte[] body = null;



			// collections that we put into the request

			NameValueCollection headers =  new NameValueCollection();

			NameValueCollection cookies = new NameValueCollection();



			// breaks down the request

			string s_request;

			int state = 0;

			int break_pos = -1;



			// state n -> found the first n characters of "\r\n\r\n"

			// state 4 -> found "\r\n\r\n" (we're done)

			int i=0;

			while (i<byte_request.Length && break_pos == -1)

			{

				// Each byte is mapped to a char on its own, so only CR and LF bytes matter here
				// and multi-byte UTF-8 sequences never match.
				char c = System.Convert.ToChar(byte_request[i]);



				// move on to the next state if the character is the next one of "\r\n\r\n"

				state = ("\r\n\r\n"[state]==c) ? state + 1 : 0;

				

				// we're done, so save the break position - we found "\r\n\r\n"

				break_pos = (state == 4) ? i : -1;



				// When the loop stops on the terminator, i is one past its last '\n', which is the
				// first body byte. The body copy below relies on this.
				++i;

			}



			// We didn't find the break position - this should NOT happen

			// if we've been reading from the stream properly.  This is

			// most likely the AsyncCallback streaming handler strikes again

			break_pos = (break_pos >= 0) ? break_pos : byte_request.Length-1;



			// first convert to a string

			s_request = System.Text.Encoding.UTF8.GetString(byte_request, 0, break_pos + 1);



			// positions of the parts of the initial line

			int firstNewLine = -1;

			int firstSpace = 1;

			int secondSpace = -1;



			// trim the leading and trailing whitespace

			s_request = s_request.Trim(TRIM_CHARS);



			// and find the end of the header

			break_pos = s_request.IndexOf("\r\n\r\n");

			// The whitespace trim shifted every index, so break_pos now points into s_request and
			// not into byte_request. A request with no blank line after its headers is rejected
			// here.
			if (break_pos < 0)

			{

				String msg = "The request's header didn't end properly";

				throw new RequestFormatException(msg, s_request);

			}

			

			// otherwise, it's obvious we have the request portion, so find the break first new line

			firstNewLine = s_request.IndexOf("\r\n");



			// continue to make sure everything is done correctly

			if (firstNewLine < REQUEST_MIN)

			{

				// The first CRLF must come at index 12 or later (REQUEST_MIN).
				String msg = "The request's initial line didn't contain the minimum amount of characters";

				throw new RequestFormatException(msg);

			}



			// find the spaces -- everything inbetween should be the method, and then find next one -- inbetwen

			// these 2 should be the requested URL

			firstSpace = s_request.IndexOf(SPACE, 0, firstNewLine);

			if (firstSpace < 0)

			{

				String msg = "The request's initial line didn't contain a space (for after the method)";

				throw new RequestFormatException(msg, s_request);

			}

			if (firstSpace < METHOD_MIN)

			{

				String msg = "The request didn't contain adequate data for the method name";

				throw new RequestFormatException(msg, s_request);

			}



			// This searches backwards from the end of the line to just past firstSpace, so the URL
			// runs to the last space. For example, "GET /a b HTTP/1.1" gives the URL "/a b".
			secondSpace = s_request.LastIndexOf(SPACE, firstNewLine - 1, firstNewLine - 1 - firstSpace);

			if (secondSpace < 0)

			{

				String msg = "The request's initial line didn't contain a 2nd space (for after the url)";

				throw new RequestFormatException(msg, s_request);

			}

			// The URL length is secondSpace - firstSpace - 1, which must be at least 1.
			if (secondSpace - firstSpace <= URL_MIN)

			{

				String msg = "The request didn't contain adequate data for the request";

				throw new RequestFormatException(msg, s_request);

			}

			// The version text must be at least 6 chars long.
			if (firstNewLine - secondSpace <= HTTP_MIN)

			{

				String msg = "The request didn't contain adequate data for the http version";

				throw new RequestFormatException(msg, s_request);

			}



			// pull out the three parts of the initial line

			method = s_request.Substring(0, firstSpace);

			request = s_request.Substring(firstSpace + 1, secondSpace - firstSpace - 1);

			string version = s_request.Substring(secondSpace + 1, firstNewLine - secondSpace - 1);



			try

			{

				// The prefix check ignores case, so "http/1.1" gives Version 1.1. Version needs
				// major.minor, so "HTTP/1" throws and is reported as an invalid version.
				version = version.ToUpper();

				if (version.StartsWith("HTTP/"))

					http_version = new Version(version.Substring(5));

				else

				{

					String msg = "The http version was invalid";

					throw new RequestFormatException(msg, s_request);

				}

			}

			catch (Exception)

			{

				String msg = "The http version was invalid";

				throw new RequestFormatException(msg, s_request);

			}



			// go through each header line

			int lineEnd = firstNewLine;

			int lineStart = -1;

			string key = null;

			// Each pass steps over one CRLF. The last header ends exactly at break_pos, where the
			// terminator begins.
			while (lineEnd < break_pos)

			{

				int colon = -1;

				string value = null;



				lineStart = lineEnd + "\r\n".Length;

				lineEnd = s_request.IndexOf("\r\n", lineStart);

				// Lines with no colon that do not start with a space or tab are ignored.
				colon = s_request.IndexOf(':', lineStart, lineEnd - lineStart);



				if (colon > 0)

				{

					key = s_request.Substring(lineStart, colon - lineStart);

					// Only leading whitespace is trimmed, and headers with an empty key or empty
					// value are dropped.
					value = s_request.Substring(colon + 1, lineEnd - colon - 1);

					value = value.TrimStart();

					if (key.Length > 0 && value.Length > 0)

						headers.Add(key, value);

				}

				else if (Array.IndexOf(TRIM_CHARS, s_request[lineStart]) >= 0)

				{

					// a line starting with whitespace continues the previous header

					string previous = headers[key];

					// The continuation, including its leading whitespace, is appended to the last
					// header seen with no separator.
					value = s_request.Substring(lineStart, lineEnd - lineStart);

					headers.Set(key, (previous != null) ? previous + value : value);

				}

			}



			// split the cookie header into the separate cookies

			string cookie_header = headers["Cookie"];

			cookie_header = (cookie_header == null) ? headers["cookie"] : cookie_header;

			if (cookie_header != null)

			{

				// Each pair is split at its first '=', so "x=y=z" gives the name x and the value
				// "y=z". Pairs with no '=' or with '=' first are dropped. For example, "a=1; b=2"
				// gives (a,1) and (b,2).
				string[] pairs = cookie_header.Split(new char[] {';'});

				for (int k=0; k<pairs.Length; k++)

				{

					int equals = pairs[k].IndexOf('=');

					if (equals > 0)

					{

						string name = pairs[k].Substring(0, equals).TrimStart();

						string cookie_value = pairs[k].Substring(equals + 1).TrimEnd();

						cookies.Add(name, cookie_value);

					}

				}

			}



			// everything after the header is the body

			if (i < byte_request.Length)

			{

				// body_start comes from the byte scan, not from the trimmed string. When no
				// terminator was found, i equals the buffer length, so the body is empty.
				int body_start = i;

				int body_length = byte_request.Length - body_start;

				body = new byte[body_length];

				Array.Copy(byte_request, body_start, body, 0, body_length);

			}

			else

				body = new byte[0];



			b_request = new BrowserRequest(method, http_version, request, (body != null) ? body : new byte[0]);

			// The setter removes the Cookie header, so cookie values live only in Cookies from
			// here on.
			b_request.Headers = headers;

			b_request.Cookies = cookies;

			

			return b_request;

		}

		#endregion

	}

}
