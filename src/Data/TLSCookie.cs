using System;
using System.Text;
using System.IO;
using Util;
using System.Net;

namespace Data
{
    /// <summary>
    /// Holds one cookie's attributes and renders them in header form; identity is based solely on
    /// the string produced by ToString at construction time.
    /// </summary>
    public class TLSCookie
    {
        public bool SessionOnly = false;

        protected string name;
        protected string domain;
        protected string path;
        protected string cookie_value;
        protected DateTime creation_date;
        protected DateTime exp_date;
        protected bool secure;

        /// <summary>
        /// Computed once in each constructor from ToString(); later assignments to SessionOnly, as
        /// in fromDotNetCookie, leave it unchanged.
        /// </summary>
        private int hashCode;

        public string Name { get { return name; } }

        public string Domain { get { return domain; } }

        public string Path { get { return path; } }

        public string Value { get { return cookie_value; } }

        public DateTime CreationDate { get { return creation_date; } }

        public DateTime ExpDate { get { return exp_date; } }

        public bool Secure { get { return secure; } }

        /// <summary>
        /// Builds a new CookieAddress on each access from the current Domain and Name.
        /// </summary>
        public CookieAddress Address { get { return new CookieAddress(new HostName(Domain), Name); } }

        public TLSCookie(string domain, string path, string name, string cookie_value, DateTime creation_date, DateTime exp_date, bool secure)
        {
            // Null strings become empty so ToString and its Length checks never see null.
            this.name = (name == null) ? string.Empty : name;
            this.domain = (domain == null) ? string.Empty : domain;
            this.path = (path == null) ? string.Empty : path;
            this.cookie_value = (cookie_value == null) ? string.Empty : cookie_value;
            this.creation_date = creation_date;
            this.exp_date = exp_date;
            this.secure = secure;

            SessionOnly = false;

            hashCode = ToString().GetHashCode();
        }

        /// <summary>
        /// Chains to the session-only constructor with the current local time as creation date.
        /// </summary>
        public TLSCookie(string domain, string path, string name, string cookie_value, bool secure) : this(domain, path, name, cookie_value, System.DateTime.Now, secure) 
        { }

        public TLSCookie(string domain, string path, string name, string cookie_value, DateTime creation_date, bool secure)
        {
            this.name = (name == null) ? string.Empty : name;
            this.domain = (domain == null) ? string.Empty : domain;
            this.path = (path == null) ? string.Empty : path;
            this.cookie_value = (cookie_value == null) ? string.Empty : cookie_value;
            this.creation_date = creation_date;
            // Session-only cookies get DateTime.MaxValue as expiry, and ToString then omits the
            // expires attribute.
            this.exp_date = DateTime.MaxValue;
            this.secure = secure;

            SessionOnly = true;

            hashCode = ToString().GetHashCode();
        }

        public string getName() { return (name); }

        public string getDomain() { return (domain); }

        public string getPath() { return (path); }

        public string getValue() { return (cookie_value); }

        public DateTime getCreationDate() { return (creation_date); }

        public DateTime getExpDate() { return (exp_date); }

        public bool isSecure() { return (secure); }

        /// <summary>
        /// Equality compares only the cached hash codes, so any object whose GetHashCode matches
        /// counts as equal, whatever its type.
        /// </summary>
        public override bool Equals(object o) { return o != null && GetHashCode() == o.GetHashCode(); }
        
        public override int GetHashCode() { return hashCode; }
        
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            
            // An empty name yields just the value with no "=", e.g. a nameless cookie "abc"
            // renders as "abc".
            if (name != null && name.Length > 0)
            {
                sb.Append(name);
                sb.Append('=');
            }
            if (cookie_value != null)
                sb.Append(cookie_value);
            if (!SessionOnly)
            {
                sb.Append("; expires=");
                // Expiry is converted to UTC and formatted with the invariant culture so the text
                // does not depend on the machine's locale.
                sb.Append(exp_date.ToUniversalTime().ToString(Constants.COOKIE_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture));
            }
            if (path.Length > 0)
            {
                sb.Append("; path=");
                sb.Append(path);
            }
            if (domain.Length > 0)
            {
                sb.Append("; domain=");
                sb.Append(domain);
            }
            // For name "id", value "42", path "/", domain "a.com", session-only and secure, the
            // result is "id=42; path=/; domain=a.com; secure".
            sb.Append(isSecure() ? "; secure" : "");
            
            return sb.ToString();
        }

        public static TLSCookie parseCookie(string s, string default_domain)
        {
            TLSCookie ret;

            System.Net.Cookie c;

            // CookieUtil turns the header text into a System.Net.Cookie, which fromDotNetCookie
            // then converts using default_domain.
            c = CookieUtil.parseCookie(s);
            ret = fromDotNetCookie(c, default_domain);

            return ret;
        }

        public static TLSCookie fromDotNetCookie(System.Net.Cookie c, string default_domain)
        {
            if (c == null)
                throw new ArgumentNullException("c");
            TLSCookie ret;
            string domain;
            string name;

            // A cookie without a domain takes default_domain; otherwise one leading dot is
            // stripped, so ".a.com" becomes "a.com".
            if (c.Domain == null || c.Domain.Length == 0)
                domain = default_domain;
            else
            {
                domain = c.Domain.StartsWith(".") ? c.Domain.Substring(1) : c.Domain;
            }
            // The nameless-cookie marker is mapped back to an empty name, and "%2c" in the value
            // is decoded to a comma.
            name = c.Name.Equals(CookieUtil.NAMELESS_COOKIE_ID) ? string.Empty : c.Name;
            ret = new TLSCookie(domain, c.Path,
                name, c.Value.Replace("%2c", ","), c.TimeStamp, c.Expires, c.Secure);
            // Set after construction because the seven-argument constructor always starts with
            // SessionOnly false.
            ret.SessionOnly = c.Discard;

            return ret;
        }

        /** classification */

        public static Classification classify(TLSCookie cookie)
        {
            // Starting at UNKNOWN means a category is chosen only when some rating is strictly
            // higher, so if all three return UNKNOWN the result is UNKNOWN/UNKNOWN.
            RatingLevel current_rl = RatingLevel.UNKNOWN;
            CookieType current_c = CookieType.UNKNOWN;

            RatingLevel ad_rl = CookieRatings.adRating(cookie);
            if (ad_rl > current_rl)
            {
                current_rl = ad_rl;
                current_c = CookieType.AD;
            }
            // Once a rating reaches SURE_YES the later checks are skipped, so an ad rating of
            // SURE_YES means the site-tracking and ecommerce ratings are never computed.
            if (current_rl < RatingLevel.SURE_YES)
            {
                RatingLevel st_rl = CookieRatings.siteTrackingRating(cookie);
                // The comparison is strict, so on equal ratings the earlier category (ad, then
                // site tracking, then ecommerce) is kept.
                if (st_rl > current_rl)
                {
                    current_rl = st_rl;
                    current_c = CookieType.SITETRACKING;
                }
            }
            if (current_rl < RatingLevel.SURE_YES)
            {
                RatingLevel e_rl = CookieRatings.ecommerceRating(cookie);
                if (e_rl > current_rl)
                {
                    current_rl = e_rl;
                    current_c = CookieType.ECOMMERCE;
                }
            }

            return new Classification(current_c, current_rl);
        }
    }   
}
