using System;
using System.Text;
using System.Net;
using System.Collections.Specialized;
using Util;

namespace Proxy.Http
{
	/// <summary>
	/// RequestHeader provides an object oriented approach to reading a HTTP request and/or its headers without being bothered by low level
	/// string comparison kind of work. For instance, the request object has the http verb, version, url, data, and headers fields, stored in
	/// a neat fashion so the programmer can know what a request is, and what it requests.
	/// </summary>
	public class RequestHeader
	{
		private string method;					// the HTTP request verb as defined in RFC2705
		private Version http_version;			// the http version
		private string url;						// the url requested
		private NameValueCollection cookies;	// all of the cookies that are separated from the headers
		private NameValueCollection headers;	// all of the headers
		private Uri uri;						// url represented as uri

		/// <summary> Gets the HTTP verb as defined in RFC2705 </summary>
		public string Method	{	get	{	return method;}	}
		/// <summary> Gets the HTTP version of the request/response </summary>
		public Version HTTP_Version	{	get	{	return http_version;}	}
		/// <summary> Gets the url that this object requests </summary>
		public string Url	{	get	{	return url;}	}
		/// <summary> Gets the Uri object represented by the Url property. </summary>
		public Uri Uri	{	get	{	return uri;}	}
		/// <summary> Gets or sets all of the headers for the request. Cookies will not be returned in the request headers! </summary>
		public NameValueCollection Headers	{	get	{	return headers;	}	set{	headers = value; if(headers != null){ headers.Remove("Cookie");	headers.Remove("cookie"); }}	}
		/// <summary> Gets or sets all of the cookies for the request </summary>
		public NameValueCollection Cookies	{	get	{	return this.cookies;	}	set{	this.cookies = value;	}	}

		/// <summary> Constructs a RequestHeader object for a specified verb, version, and url </summary>
		public RequestHeader(string method, Version version, string url)
		{
			this.method = method;
			this.http_version = version;
			this.url = url;
			this.headers = new NameValueCollection();
			this.cookies = new NameValueCollection();
			// Throws for a url that is not absolute, so relative request lines cannot be parsed
			// into a RequestHeader.
			this.uri = new Uri(url);
		}
		/// <summary> Returns a string with the proper proxy addresses (adding the requesting host as http://...) and HTTP headers
		/// formatted in accordance to the HTTP/1.0 (or better) rules to connect to a proxy server. </summary>
		public string createRequestToProxyServer() { return this.ToString(); }
		/// <summary> Returns a string with the proper relative url connection to the requesting host's server (without the host) and HTTP headers
		/// formatted in accordance to the HTTP/1.0 (or better) rules to connect normally to a host server. </summary>
		public string createRequestToUrlHost() { return this.ToString(true); }
		/// <summary>
		/// Returns a properly formatted HTTP/1.0 (or up) request with the url appearing as http://host/path_to_download. To return a usable
		/// url, without the leading http://host/, use ToString(true).
		/// </summary>
		/// <returns>
		/// String representation of the request headers, in valid HTTP (ok to send relative paths)
		/// </returns>
		public override string ToString() { return this.ToString(false); }
		/// <summary>
		/// Returns a properly formatted HTTP/1.0 (or up) request with the relative path appearing as /path_to_download.
		/// </summary>
		/// <returns>
		/// String representation of the request headers, in valid HTTP (ok to send relative paths)
		/// </returns>
		public string ToString(bool directlyToHost)
		{
			StringBuilder s = new StringBuilder();
			string[] keys = this.Cookies.AllKeys;
			string[] headerNames = headers.AllKeys;
			s.Append(method);
			s.Append(' ');
			// A direct request carries only path and query; %7C is turned back into a literal |.
			s.Append(directlyToHost ? this.uri.PathAndQuery.Replace("%7C", "|") : this.url);
			s.Append(" HTTP/");
			s.Append(http_version);
			s.Append("\r\n");
			for(int i = 0; i < headerNames.Length; i++)	// retrieve and append the headers
			{
				string header = headerNames[i];
				string value = this.headers[header];
				if(value != null)
				{
					s.Append(header);
					s.Append(": ");
					s.Append(value);
					s.Append("\r\n");
				}
			}
			
			// add the cookies last thing because the standard says they can come in
			// any line after the initial one NOTE-- this means cookies come before /r/n/r/n
			for(int i = 0; i < keys.Length; i++)
			{
				string value = cookies[keys[i]];
				// All cookies share one header line: a=1 and b=2 give "Cookie: a=1; b=2".
				s.Append(i == 0 ? "Cookie: " : "; ");
				s.Append(keys[i]);
				s.Append('=');
				s.Append(value);
			}
			if(keys.Length > 0)
				s.Append("\r\n");

			// The blank line ends the header block.
			s.Append("\r\n");

			return s.ToString();
		}

		/// <summary>
		/// Returns a RequestHeader object that is equivalent to the supplied HttpWebRequest request.
		/// </summary>
		/// <param name="request"> An HttpWebRequest </param>
		/// <returns> A RequestHeader object that is equivalent to the HttpWebRequest argument</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when the request argument is null.</exception>
		public static RequestHeader create(HttpWebRequest request)
		{
			RequestHeader rh = null;
			if(request == null) throw new ArgumentNullException("request");
			string method = request.Method;
			Version version = request.ProtocolVersion;
			NameValueCollection headers = new NameValueCollection(request.Headers);
			if(request.ContentType != null) headers.Add("Content-type", request.ContentType);
			if(request.Referer != null) headers.Add("Referer", request.Referer);
			if(request.Expect != null) headers.Add("Expect", request.Expect);
			if(request.TransferEncoding != null) headers.Add("Transfer-Encoding", request.TransferEncoding);
			// Any cookie header is dropped again by the Headers setter below, so these cookies are
			// not kept.
			if(request.CookieContainer != null && request.CookieContainer.Count > 0)
				headers.Add("Cookie", request.CookieContainer.GetCookieHeader(request.RequestUri));
			rh = new RequestHeader(method, version, request.RequestUri.ToString());
			rh.Headers = headers;
			return rh;
		}

		/// <summary>
		/// Static parse method that translates a byte[] that is assumed to be a valid, complete request, into
		/// a RequestHeader object.
		/// </summary>
		public static RequestHeader parse(byte[] byte_request)
		{
			string request;
			int index = 0;
			int ret = -1;
			int del = 0;
			if(byte_request == null)
				throw new ArgumentNullException("byte_request");
			if(byte_request.Length == 0)
				throw new ArgumentException("must have a length greater than 0", "byte_request");
			const string DELIMETER = "\r\n\r\n";	// \r\n marks the end of any request or reply

			// Scans byte by byte for CRLFCRLF; ret ends at the final \n of the first match.
			for(; index < byte_request.Length && ret == -1; index++)	// find the request-reply delimeter, if any
			{
				int data = byte_request[index];
				char c = Convert.ToChar(data);
				bool matched = DELIMETER[del] == c;
				del = matched ? del + 1 : 0;
				ret = del == DELIMETER.Length ? index : -1;
			}
			// Without a delimiter the whole buffer is used.
			ret = ret >= 0 ? ret : byte_request.Length - 1;	// ret now points to the last character of ret or to the final index
			request = System.Text.Encoding.UTF8.GetString(byte_request, 0, ret + 1);
			return RequestHeader.parse(request);
		}

		/// <summary>
		/// Static parse method that translates a string that is assumed to only contain a request header (nothing in its body) to
		/// be valid, into a RequestHeader object.
		/// </summary>
		public static RequestHeader parse(string _request)
		{
			RequestHeader rh;
			string method;
			string url = null;
			Version version = null;
			int headerEnd = 0;
			string headerBag;
			string[] lineBag;
			NameValueCollection headers = new NameValueCollection();
			NameValueCollection cookies = new NameValueCollection();
			if(_request == null)
				throw new ArgumentNullException("_request");
			
			// The cut keeps one character past the first \r, dropping the trailing "\n\r\n".
			headerEnd = _request.IndexOf("\r\n\r\n") + 1;				// we break passed the body, but make no guarantee about it
			headerEnd = headerEnd <= 0 ? _request.Length : headerEnd;
			
			// parse the headers
			headerBag = headerEnd == _request.Length ? _request : _request.Substring(0, headerEnd);
			// Lines are split on \n and trimmed below, which removes any \r.
			lineBag = StringUtil.splitString(headerBag, "\n", true);		// split the headers into separate lines

			// parse the initial request
			string line = lineBag[0].Trim();
			int indexOfSpace = line.IndexOf(' ');
			int lastIndexOfSpace = line.LastIndexOf(' ');
			if(indexOfSpace == -1)
				throw new FormatException("request's initial line wasn't in proper format");

			method = indexOfSpace > 0 ? line.Substring(0, indexOfSpace) : line;
			// With only one space everything after it is the url and the version defaults to 1.0.
			url = lastIndexOfSpace <= indexOfSpace ? line.Substring(indexOfSpace + 1) : line.Substring(indexOfSpace + 1, lastIndexOfSpace - indexOfSpace - 1);
			if(lastIndexOfSpace > indexOfSpace)
			{
				string v = line.Substring(lastIndexOfSpace + 1);
				try
				{
					v = v.ToUpper();
					if(v.StartsWith("HTTP/"))
						version = new Version(v.Substring(5));
					else
					{	
						string s = "The http version was invalid";
						throw new RequestFormatException(s, headerBag);
					}
				}
				catch(Exception)	// default to 1.0
				{
					version = new Version(1, 0);
				}
			}
			else
				version = new Version(1, 0);

			// parse each of the remaining headers
			string header = null;
			for(int i = 1; i < lineBag.Length; i++)
			{
				string l = lineBag[i].Trim();
				int index = -1;
				string val = null;
				index = l.IndexOf(':');
				if(index > 0)	// a new header has been defined
				{
					header = l.Substring(0, index);
					val = l.Substring(index + 1).Trim();
					if(header.Length > 0 && val.Length > 0)
						headers.Add(header, val);
				}
				else				// another part for a header defined on another line has been defined
				{	
					string s = headers[header];
					val = l;
					headers.Set(header, s != null ? s + val : val);
				}
			}

			// retrieves all of the cookies
			string c = headers["Cookie"];
			c = c == null ? headers["cookie"] : c;
			if(c != null)
			{
				string[] cookie_bag = c.Split(';');
				for(int i = 0; i < cookie_bag.Length; i++)
				{	
					int index = cookie_bag[i].IndexOf('=');
					// Pieces without a name before the = are dropped.
					if(index > 0)
					{
						string name = cookie_bag[i].Substring(0, index).TrimStart(new char[]{});
						string val = cookie_bag[i].Substring(index + 1).TrimEnd(new char[]{});
						cookies.Add(name, val);
					}
				}
			}
			rh = new RequestHeader(method, version, url);
			// The setter strips the Cookie header, so cookies exist only in Cookies afterwards.
			rh.Headers = headers;	// we either have cookies here or in any request, but not both
			rh.Cookies = cookies;
			return rh;
		}
	}
}
