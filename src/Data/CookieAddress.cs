using System;
using System.Text;

namespace Data
{
	public class CookieAddress
	{
		public Data.HostName Host { get { return cookie_host; } }
		public System.String Name { get { return cookie_name; } }
		public Data.SpecificLevel SpecificLevel { get { return specific_level; } }

		/// <summary>
		///Constructs a new <code>CookieAddress</code> with the specified <code>HostName</code>.<p>
		/// 
		///@param hostname             the host name
		///@see                    data.HostName
		/// </summary>
		public CookieAddress(HostName hostname) : this(hostname, null)
		{
		}

		/// <summary>
		///Constructs a new <code>CookieAddress</code> with the specified <code>HostName</code> and cookie name.<p>
		/// 
		///@param hostname             The host name
		///@param cookiename           The cookie name
		///@see                    data.HostName
		/// </summary>
		public CookieAddress(HostName hostname, System.String cookiename)
		{
			// A host is required; the cookie name may be absent.
			if (hostname == null)
				throw new System.ArgumentNullException("hostname");

			cookie_host = hostname;
			// An empty name is stored as null so that isCookieSpecific, ToString and matching
			// treat "" and null the same way.
			cookie_name = ((cookiename == null || cookiename.Length <= 0))?null:cookiename;
			// The level is computed once here; host and name never change afterwards, so it stays
			// valid.
			specific_level = determineSpecificLevel(hostname, cookie_name);
		}

		/// <summary>
		///Returns the host name associated with this cookie.<p>
		/// 
		///@return     hostname of this cookie
		///@see            data.HostName
		/// </summary>
		public Data.HostName getCookieHost()
		{
			return cookie_host;
		}

		/// <summary>
		///Returns the cookie name associated with this cookie.
		///NULL if unspecified
		///Use isCookieSpecific() for checking.<p>
		/// 
		///@return  The name of this cookie.
		/// </summary>
		public System.String getCookieName()
		{
			return cookie_name;
		}

		/// <summary>
		/// Determines if it has an associated name
		/// </summary>
		/// <returns> True if it has a name
		/// </returns>
		public bool isCookieSpecific()
		{
			return (cookie_name != null);
		}
		/// <summary>
		///Returns how specified is this cookie.<p>
		/// 
		///@return      the specificity level of this cookie
		/// </summary>
		public Data.SpecificLevel getSpecificLevel()
		{
			return specific_level;
		}

		/// <summary>
		///Method that determines whether the given CookieAddress matches this cookie address.
		///<p>
		/// 
		/// </summary>
		/// <param name="address">          the CookieAddress to check against this cookieaddress
		///</param>
		///<returns>             TRUE if the specifid CookieAddress matches this CookieAddress, FALSE otherwise
		///</returns>
		public bool matches(CookieAddress address)
		{
			bool result = false;
			if (address != null)
			{
				// The host of this address must contain the other host before names are compared
				// at all.
				result = cookie_host.contains(address.getCookieHost());
				if (result)
				{
					bool thisIsCookieSpecific = isCookieSpecific();
					bool addressIsCookieSpecific = address.isCookieSpecific();
					// Both named: names must be equal. This one unnamed: it matches any cookie on
					// the host. This one named but the other unnamed: no match.
					result = (thisIsCookieSpecific && addressIsCookieSpecific) ? cookie_name.Equals(address.getCookieName()) : !thisIsCookieSpecific;
				}
			}
			return result;
		}

		/// <summary>
		/// Reverse of matches; throws if address is null, unlike matches, which returns false.
		/// </summary>
		public bool matchedBy(CookieAddress address)
		{
			return address.matches(this);
		}

		public override bool Equals(System.Object o)
		{
			// Two addresses are equal when their texts are, the text GetHashCode is taken from.
			return o is CookieAddress && ToString().Equals(o.ToString());
		}

		public override int GetHashCode()
		{
			System.String repr = ToString();
			return repr.GetHashCode();
		}

		public override System.String ToString()
		{
			System.String repr = null;
			if (isCookieSpecific())
			{
				// Specific addresses print as "host;name", the same form parse reads back, so the
				// file round-trips.
				System.Text.StringBuilder buff = new System.Text.StringBuilder(cookie_host.getHostName());
				buff.Append(';');
				buff.Append(cookie_name);
				repr = buff.ToString();
			}
			else
				repr = cookie_host.getHostName();
			return repr;
		}


		/// <summary>
		/// Assign this CookieAddress its specificity level, determined by whether its HostName is
		/// fully qualified and whether its cookie's name is specified
		/// </summary>
		/// <param name="host">*
		/// </param>
		/// <param name="cookie_name">*
		/// </param>
		/// <returns> * recognizes HostName specificity levels.
		/// </returns>
		/// <seealso cref="Data.HostName">
		/// </seealso>
		private SpecificLevel determineSpecificLevel(HostName host, System.String cookie_name)
		{
			SpecificLevel level = SpecificLevel.UNSPECIFIC;
			if (cookie_name != null)
				level = host.isWild() ? SpecificLevel.SPECIFIC : SpecificLevel.VERYSPECIFIC;
			else
				level = host.isWild() ? SpecificLevel.UNSPECIFIC : SpecificLevel.SEMISPECIFIC;
			return level;
		}

		public static CookieAddress parse(string addr)
		{
			CookieAddress address = null;
			HostName address_host = null;
			System.String address_name = null;
			int split = -1;
			if (addr == null)
				throw new ArgumentNullException("addr");
			// Only the first ';' splits, so "a.com;x;y" gives host "a.com" and name "x;y".
			split = addr.IndexOf(';');
			address_host = new HostName(split == - 1 ? addr : addr.Substring(0, split));
			// A trailing ';' with nothing after it, as in "a.com;", yields no name.
			address_name = (split != - 1 && split != addr.Length - 1) ? addr.Substring(split + 1, addr.Length - split - 1) : null;
			address = new CookieAddress(address_host, address_name);
			return address;
		}

		/// <summary>
		/// The cookie's associated hostname
		/// </summary>
		protected Data.HostName cookie_host;

		/// <summary>
		/// The cookie's name if specified
		/// </summary>
		protected System.String cookie_name;

		/// <summary>
		/// Specificity level
		/// </summary>
		protected SpecificLevel specific_level;
	}
}
