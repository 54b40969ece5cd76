/*
 * Scores a cookie or a URL against fixed tables of host patterns and cookie-name wildcards for
 * three kinds of cookie (ad, site tracking and ecommerce), then turns the score into a
 * RatingLevel. Each cookie rating first sums the host points. It adds name points only while the
 * total is below MAX_POINTS, and convertToRating clamps the sum to 0..MAX_POINTS before casting it
 * to the enum. The Uri overloads score the host alone, and siteTrackingRating for a cookie also
 * adds points for a long lifetime.
 */
using System;
using Util.Text;

namespace Data {
	/// <summary>
	/// CookieRatings provides RatingLevels for some exocking cookies which can
	/// be used to suggest to the user the severity of having decided to accept
	/// a particular cookie.
	/// </summary>
	public class CookieRatings {

		/// <summary>
		/// Every ad host pattern is worth 4. One host match therefore reaches MAX_POINTS on its
		/// own, and getDefaultPoints then skips the name table.
		/// </summary>
		private static HostNamePoints[] ad_hosts = new HostNamePoints[] {
				new HostNamePoints(new HostName("*.247media.*"),4),
				new HostNamePoints(new HostName("*.adclix.*"),4),
				new HostNamePoints(new HostName("*.adforce.*"),4),
				new HostNamePoints(new HostName("*.adverplex.*"),4),
				new HostNamePoints(new HostName("*.alladvantage.*"),4),
				new HostNamePoints(new HostName("*.allclicks.*"),4),
				new HostNamePoints(new HostName("*.doubleclick.*"),4),
				new HostNamePoints(new HostName("*.flycast.*"),4),
				new HostNamePoints(new HostName("*.focalink.*"),4),
				new HostNamePoints(new HostName("*.hitbox.*"),4),
				new HostNamePoints(new HostName("*.imgis.com"),4),
				new HostNamePoints(new HostName("*.linkexchange.*"),4),
				new HostNamePoints(new HostName("*.netad-vantage.*"),4),
				new HostNamePoints(new HostName("*.netbanner.*"),4),
				new HostNamePoints(new HostName("*.porntracker.*"),4),
				new HostNamePoints(new HostName("*.preferences.com"),4),
				new HostNamePoints(new HostName("*.profitbanners.*"),4),
				new HostNamePoints(new HostName("*.sextracker.*"),4),
				new HostNamePoints(new HostName("*.smartage.com"),4),
				new HostNamePoints(new HostName("*.ads.*"),4),
				new HostNamePoints(new HostName("*.advertising.*"),4),
				new HostNamePoints(new HostName("*.valueclick.*"),4),
				new HostNamePoints(new HostName("*.zedo.*"),4)
		};

		/// <summary>
		/// Name matches add up. A name matching both "*ad*" and "*banner*" scores 3+2=5, which
		/// convertToRating later clamps to 4.
		/// </summary>
		private static CookieNamePoints[] ad_names = new CookieNamePoints[] {
				new CookieNamePoints(new Wildcard("*ad*",true),3),
				new CookieNamePoints(new Wildcard("*banner*",true),2),
				new CookieNamePoints(new Wildcard("*SAFE*",false),1)
		};

		private static HostNamePoints[] site_tracking_hosts = new HostNamePoints[] {
				new HostNamePoints(new HostName("*.klsoft.*"),4),
				new HostNamePoints(new HostName("*.klsoftware.*"),4),
				new HostNamePoints(new HostName("*.akamai.*"),4),
				new HostNamePoints(new HostName("*.mycomputer.*"),4),
				new HostNamePoints(new HostName("*.2o7.*"),4),
				new HostNamePoints(new HostName("*.superstats.*"),4),
				new HostNamePoints(new HostName("*.omniture.*"),4),
				new HostNamePoints(new HostName("*.webtrends.*"),4),
				new HostNamePoints(new HostName("*.webtrendslive.*"),4),
				new HostNamePoints(new HostName("*.quinstreet.*"),4),
				new HostNamePoints(new HostName("*.quinst.*"),4),
				new HostNamePoints(new HostName("*.spylog.*"),4),
				new HostNamePoints(new HostName("*.coremetrics.com"),4)
		};

		/// <summary>
		/// Patterns overlap, so one name can match several entries. A name containing webtrends_id
		/// scores 1 for "*id*", then 1+3=4 for "*webtrends*", and the loop stops there before
		/// reaching the third entry.
		/// </summary>
		private static CookieNamePoints[] site_tracking_names = new CookieNamePoints[] {
				new CookieNamePoints(new Wildcard("*id*",true),1),
				new CookieNamePoints(new Wildcard("*webtrends*",true),3),
				new CookieNamePoints(new Wildcard("*webtrends_id*",true),3),
				new CookieNamePoints(new Wildcard("*eg?soft*",true),3),
				new CookieNamePoints(new Wildcard("*siteserver*",true),3),
				new CookieNamePoints(new Wildcard("*ASP*",false),3),
				new CookieNamePoints(new Wildcard("*TRACK*",false),3),
				new CookieNamePoints(new Wildcard("*admin*",false),4)
		};

		private static HostNamePoints[] ecommerce_hosts = new HostNamePoints[] {
				new HostNamePoints(new HostName("*.shop.*"),3),
				new HostNamePoints(new HostName("*.store.*"),3),
				new HostNamePoints(new HostName("*.commerce.*"),3),
				new HostNamePoints(new HostName("*.ecommerce.*"),3)
		};

		private static CookieNamePoints[] ecommerce_names = new CookieNamePoints[] {
				new CookieNamePoints(new Wildcard("*shop*",true),3),
				new CookieNamePoints(new Wildcard("*store*",true),3),
				new CookieNamePoints(new Wildcard("*commerce*",true),3)
		};

		/// <summary>
		/// The upper bound of every score. The loops stop adding once it is reached, and
		/// convertToRating clamps to it, so ratings map to RatingLevel values 0 through 4.
		/// </summary>
		private static int MAX_POINTS = 4;

		/// <summary>
		/// Resolved by its full name so that convertToRating can build the enum value with
		/// Enum.ToObject.
		/// </summary>
		private static Type type = Type.GetType("Data.RatingLevel");

		private class HostNamePoints {
			public HostName host;
			public int points;
			public HostNamePoints(HostName host, int points) {
				this.host = host; this.points = points;
			}// end HostNamePoints Constructor
		}//end HostNamePoints

		private class CookieNamePoints {
			public Wildcard wildcard;
			public int points;
			public CookieNamePoints (Wildcard wildcard, int points) {
				this.wildcard = wildcard; this.points = points;
			}// end CookieNamePoints Constructor
		}//end CookieNamePoints

		public static RatingLevel adRating(TLSCookie cookie) {
			int rating = 0;
			rating = rating + getDefaultPoints(ad_hosts,ad_names,cookie);
			return convertToRating(rating);
		}//end adRating

		public static RatingLevel adRating(Uri uri) {
			int rating = 0;
			rating = rating + getHostPoints(ad_hosts,uri.Host);
			return convertToRating(rating);
		}//end adRating

		public static RatingLevel siteTrackingRating(TLSCookie cookie) {
			int rating = 0;
			rating = rating + getDefaultPoints(site_tracking_hosts,site_tracking_names,cookie);

			// Lifetime points are only added while the name and host points leave room below the
			// maximum.
			if(rating<MAX_POINTS) {
				DateTime expDate = cookie.getExpDate();
				DateTime createDate = cookie.getCreationDate();
				// A creation date of DateTime.MinValue is treated as unset, so the lifetime is
				// measured from the current time instead.
				createDate = (createDate==DateTime.MinValue) ? DateTime.Now : createDate;
				TimeSpan timeSpan = expDate.Subtract(createDate);

				// Convert.ToInt32 rounds to the nearest whole year rather than truncating. A
				// 550-day lifetime gives 1.51, which rounds to 2 and adds 2 points; a 200-day
				// lifetime gives 0.55, which rounds to 1 and adds 1.
				int years = Convert.ToInt32((timeSpan.TotalDays/365));
				if(years>=5)
					rating+=3;
				else if(years>=2)
					rating+=2;
				else if(years>=1)
					rating+=1;
			}
			// Host or name points plus lifetime points can pass the maximum, for example 3+3=6,
			// and the clamp in convertToRating reduces that to 4.
			return convertToRating(rating);
		}//end siteTrackingRating

		public static RatingLevel siteTrackingRating(Uri uri) {
			int rating = 0;
			rating = rating + getHostPoints(site_tracking_hosts,uri.Host);
			return convertToRating(rating);
		}//end siteTrackingRating

		public static RatingLevel ecommerceRating(TLSCookie cookie) {
			int rating = 0;
			rating = rating + getDefaultPoints(ecommerce_hosts,ecommerce_names,cookie);
			return convertToRating(rating);
		}//end ECommerceRating

		public static RatingLevel ecommerceRating(Uri uri) {
			int rating = 0;
			rating = rating + getHostPoints(ecommerce_hosts,uri.Host);
			return convertToRating(rating);
		}//end ECommerceRating

		private static int getDefaultPoints(HostNamePoints[] domain_points,
		    CookieNamePoints[] name_points,TLSCookie cookie) {

			int points = 0;
			// A null table contributes nothing, so a caller can score by host only or by name
			// only.
			points = points + ((domain_points!=null) ? getHostPoints(domain_points,cookie.getDomain()) : 0);
			// Name matching runs only when the host score is still below MAX_POINTS. A cookie from
			// a matching ad domain therefore never has its name checked.
			points = points + ((points<MAX_POINTS && name_points!=null) ? getCookieNamePoints(name_points,cookie.getName()) : 0);
			return points;
		}//end getDefaultPoints

		private static int getHostPoints(HostNamePoints[] domain_points, string domain) {
			int points = 0;
			// The limit is tested before each entry, so the last match can overshoot it. Two
			// matches worth 3 give 6, not 4.
			for(int j=0;points<MAX_POINTS && j<domain_points.Length;j++) {
				HostNamePoints data = domain_points[j];
				points += data.host.contains(domain) ? data.points : 0;
			}
			return points;
		}//end getHostPoints

		private static int getCookieNamePoints(CookieNamePoints[] name_points,
				string cookie_name) {
			int points = 0;
			for(int j=0;points<MAX_POINTS && j<name_points.Length;j++) {
				CookieNamePoints data = name_points[j];
				points+= data.wildcard.isMatch(cookie_name) ? data.points : 0;
			}//end outside interator
			return points;
		}//end getCookieNamePoints

		private static RatingLevel convertToRating(int points) {
			// Negative sums become 0 and sums above MAX_POINTS become MAX_POINTS, which keeps the
			// enum value inside the range 0..4.
			points = points<0 ? 0 : Math.Min(points, MAX_POINTS);
			return (RatingLevel) Enum.ToObject(type,points);
		}

	}// end CookieRatings
}
