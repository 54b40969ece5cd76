namespace Util
{
	using System;
	using System.Net;
    using Util.Date;


    public class CookieUtil
    {
        private static string[] EXPIRES_TEXT = {"expire", "expires"};
        private static char[] TOKEN_SEPARATOR = {'='};
        private static char[] WHITESPACE_CHARS = {' ', '\n', '\f', '\r', '\t', '\v'};

        private const string PATH_TEXT = "path";
        private const string DOMAIN_TEXT = "domain";
        private const string SECURE_TEXT = "secure";

        public const string NAMELESS_COOKIE_ID = "yep_this_is_a_hack__delete_me";


		/// <summary>
		/// Converts a 'Set-Cookie' header value to an array of cookies
		/// </summary>
		public static Cookie[] parseSetCookie(String cookie_str)
        {
            // The whole header text always becomes one cookie, so the array has a single element.
            Cookie[] to_return = new Cookie[1];
            to_return[0] = parseCookie(cookie_str);
            return to_return;
        }



        /// <summary>
        /// Converts a cookie string or the content of an incoming 'Cookie' header to a Cookie object
        /// </summary>
        public static Cookie parseCookie(String cookie_str)
        {
            Cookie to_return;
            String name = null;
            String value = null;
            String path = null;
            String domain = null;
            DateTime expires = DateTime.MinValue;
            bool discard = false;
            bool secure = false;

            // A null or empty string yields no usable token and ends in the ArgumentException
            // below.
            String[] tokens = (cookie_str == null) ?  new String[0] : cookie_str.Split(new char[] {';'});
            for (int i = 0; i < tokens.Length; i++)
            {
                String token = tokens[i].TrimStart();

                if (token.Length > 0)
                {
                    // A limit of 2 keeps '=' inside values; for example, "id=a=b" gives name "id"
                    // and value "a=b".
                    String[] crumbs = token.Split(TOKEN_SEPARATOR, 2);

                    if (crumbs.Length > 1)
                    {
                        // Attribute keys match in any case, but the cookie name keeps its own
                        // case.
                        String key = crumbs[0].ToLower();

                        // The first name=value pair is taken as the cookie, whatever its key.
                        if (name == null)
                        {
                            name = crumbs[0];
                            value = crumbs[1];
                        }
                        else if (Array.IndexOf(EXPIRES_TEXT, key) >= 0) // checks for both 'expire' or 'expires'
                        {
                            expires = Util.Date.DateUtil.safeParse(crumbs[1]);
                            // This only records that an expiry was given, and it is inverted into
                            // Discard below.
                            discard = true;
                        }
                        else if (key.Equals(PATH_TEXT))
                        {
                            path = crumbs[1];
                        }
                        else if (key.Equals(DOMAIN_TEXT))
                        {
                            domain = crumbs[1].TrimEnd();
                        }
                    }
                    else if (name == null) // nameless cookies will be renamed - for example to set session cookies
                    {
                        name = NAMELESS_COOKIE_ID; // to be renamed later on...
                        value = crumbs[0];
                    }
                    else if (token.TrimEnd().ToLower().Equals(SECURE_TEXT)) // the secure flag, wherever it stands
                    {
                        // Other bare tokens, such as HttpOnly, are ignored.
                        secure = true;
                    }
                }
            }

            if (name == null) throw new System.ArgumentException("invalid cookie format", "cookie_str");

            // System.Net.Cookie throws CookieException for names or values it rejects.
            to_return = new Cookie(name, value, path, domain);
            to_return.Discard = !discard; // convert to session cookie if there is no expire field in cookie_str
            // This stays DateTime.MinValue when no expiry was found.
            to_return.Expires = expires;
            to_return.Secure = secure;
            
            return to_return;
        }
    }
}
