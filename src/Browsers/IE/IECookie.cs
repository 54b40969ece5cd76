/*
 * Wraps one cookie read from an IE cookie file and keeps the raw flag number from that file. The
 * secure flag passed to the base class is taken from the number's low bit. ToString renders the
 * cookie as a Set-Cookie-style string for display.
 */
using System;
using System.Text;
using Data;
using Util.Date;

namespace Browsers.IE
{
    public class IECookie : ClassifiedCookie
    {

        private int secure_value;

        /// <summary>
        /// Secure is decided by the low bit of secure_value: for example 9 gives secure and 8 gives
        /// not secure. The full number is kept so it can be written back unchanged.
        /// </summary>
        public IECookie(string domain, string path, string name, string cookie_value, DateTime creation_date, DateTime exp_date, int secure_value)
            : base(domain, path, name, cookie_value, creation_date, exp_date, ((secure_value % 2) == 1))
        {
            this.secure_value = secure_value;
        }

        public int getSecureValue()
        {
            return this.secure_value;
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append(this.name);
            s.Append('=');
            s.Append(this.cookie_value);
            if (!this.SessionOnly)
            {
                s.Append("; expires=");
                s.Append(DateUtil.toCookieFormatString(this.exp_date.ToUniversalTime()));
            }
            if (this.path.Length > 0)
            {
                s.Append("; path=");
                s.Append(this.path);
            }
            if (this.domain.Length > 0)
            {
                s.Append("; domain=");
                s.Append(this.domain);
            }
            // Secure cookies end with the raw flag number after a semicolon, for example ";
            // domain=example.com;1".
            s.Append(this.isSecure() ? ";" + this.secure_value.ToString() : "");
            return s.ToString();
        }
    }
}
