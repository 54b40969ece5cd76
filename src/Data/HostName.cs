using System;
using Util.Text;

namespace Data
{
	/// <summary>
	/// A host, or a host pattern written with Util.Text.Wildcard characters (*, ?, + and #).
	/// </summary>
	public class HostName
	{
		private static char[] WILD_CHARS = {'*', '?', '+', '#'};
		private const string ANY_SUBDOMAIN = "*.";

		private string host_name;
		private Wildcard wildcard;
		private Wildcard bare_domain;

		/// <exception cref="ArgumentException">Thrown on null or empty text and on ';'</exception>
		public HostName(string host)
		{
			if (host == null || host.Length <= 0)
				throw new ArgumentException("a host name can not be empty", "host");
			if (host.IndexOf(';') >= 0)
				throw new ArgumentException("a host name can not hold ';'", "host");
			host_name = host;
			if (isWild())
			{
				wildcard = new Wildcard(host, true);
				// cookie domains are stored without their leading dot, so "*.a.com" also takes "a.com"
				if (host.StartsWith(ANY_SUBDOMAIN) && host.Length > ANY_SUBDOMAIN.Length)
					bare_domain = new Wildcard(host.Substring(ANY_SUBDOMAIN.Length), true);
			}
		}

		public string getHostName()
		{
			return host_name;
		}

		public bool isWild()
		{
			return host_name.IndexOfAny(WILD_CHARS) >= 0;
		}

		/// <summary>
		/// Whether this host, or this pattern, matches the given host, ignoring case.
		/// </summary>
		public bool contains(string host)
		{
			if (host == null)
				return false;
			if (wildcard == null)
				return String.Compare(host_name, host, true) == 0;
			return wildcard.isMatch(host) || (bare_domain != null && bare_domain.isMatch(host));
		}

		public bool contains(HostName host)
		{
			return host != null && contains(host.getHostName());
		}

		public override string ToString()
		{
			return host_name;
		}
	}
}
