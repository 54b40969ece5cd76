using System;
using System.Text;
using System.IO;
using System.Collections;
using Util;
using Util.Date;
using Browsers;
using System.Text.RegularExpressions;
using Data;

namespace Browsers.IE
{
    /// <summary>
    /// Handling of file level operations on cookies
    /// </summary>
    public class IECookieFiles
    {

        /// <summary>
        /// One whole entry: three free text lines, five digit-only lines, then a lone '*'.
        /// Multiline lets ^ and $ match at line breaks. A numeric line that is empty still matches,
        /// and then Convert throws FormatException on it.
        /// </summary>
        protected static Regex IECOOKIE_FORMAT = new Regex(@"^(.*)([\r\n]+)(.*)([\r\n]+)(.*)([\r\n]+)([0-9]*)[\r\n]+([0-9]*)[\r\n]+([0-9]*)[\r\n]+([0-9]*)[\r\n]+([0-9]*)[\r\n]+(\*)$", RegexOptions.Multiline);
        /// <summary>
        /// Splits a matched entry into its lines. '.' also matches '\r', so with CRLF files each
        /// line keeps a trailing '\r'.
        /// </summary>
        protected static Regex SINGLE_LINE_FORMAT = new Regex(@"^(.*)$", RegexOptions.Multiline);
        protected const string SEPARATOR_LINE = "*";

        /// <summary>
        /// Read the cookie in the cookie file
        /// </summary>
        public static IECookie[] readCookies(string filepath)
        {
            IECookie[] return_cookies;
            // Part 1: Read the file
            StreamReader sr = new StreamReader(filepath);
            ArrayList cookies = new ArrayList();
            // Entries are fixed blocks of nine lines. A block whose ninth line is not '*' is
            // dropped whole, and reading goes on from the next nine lines without looking for the
            // next '*'.
            while (sr != null && sr.Peek() > -1)
            {
                string[] cookie_info = new string[9];
                // Have to read the file in blocks of 9 lines a time (with a separate line for '*')
                for (int i = 0; i < 9; i++)
                {
                    // At end of file the block is padded with "", so a truncated last entry fails
                    // the '*' test and is dropped.
                    cookie_info[i] = sr.Peek() > -1 ? sr.ReadLine() : "";
                }
                // Part 2: Build one file at a time
                // The '*' literal marks the last line of the output
                if (cookie_info[8].Equals(SEPARATOR_LINE))
                {
                    // The third line holds domain and path together, e.g. "example.com/dir/" gives
                    // domain "example.com" and path "/dir/". With no slash, or a slash at index 0,
                    // the whole line is the domain.
                    int slash_index = cookie_info[2].IndexOf('/');

                    string c_name = cookie_info[0];
                    string c_value = cookie_info[1];
                    string c_domain = slash_index > 0 ? cookie_info[2].Substring(0, slash_index) : cookie_info[2];
                    string c_path = slash_index > 0 ? cookie_info[2].Substring(slash_index) : "/";
                    // A non-numeric or out-of-range line throws here, and no cookies are returned
                    // for this file.
                    int c_other = Convert.ToInt32(cookie_info[3]);
                    // Each date spans two unsigned lines: the expiry on lines 5-6, the creation on lines 7-8.
                    uint l_creation = Convert.ToUInt32(cookie_info[6]);
                    uint h_creation = Convert.ToUInt32(cookie_info[7]);
                    uint l_expire = Convert.ToUInt32(cookie_info[4]);
                    uint h_expire = Convert.ToUInt32(cookie_info[5]);

                    DateTime creation_date = DateUtil.convertFiletime(l_creation, h_creation);
                    DateTime exp_date = DateUtil.convertFiletime(l_expire, h_expire);
                    IECookie cookie = new IECookie(c_domain, c_path, c_name, c_value, creation_date, exp_date, c_other);
                    // Put this into a temporary array
                    cookies.Add(cookie);
                }
            }
            // Make sure the Stream is closed
            if (sr != null)
            {
                sr.Close();
            }
            // Move over to a one dimension array
            return_cookies = new IECookie[cookies.Count];
            cookies.CopyTo(return_cookies);
            return return_cookies;
        }

        /// <summary>
        /// Finds entries by pattern, not by fixed nine-line blocks. Text that does not fit the
        /// pattern is skipped rather than throwing.
        /// </summary>
        public static IECookie[] readCookiesWithFlexibleFormat(string filepath)
        {
            IECookie[] return_cookies;
            // Part 1: Read the file
            ArrayList cookies = new ArrayList();
            string contents = FileUtil.getFileContents(filepath);
            MatchCollection mc_cookies = IECOOKIE_FORMAT.Matches(contents);
            for (int i = 0; i < mc_cookies.Count; i++)
            {
                Match cookie_per_file = mc_cookies[i];
                string file_contents = cookie_per_file.Value;
                MatchCollection items = SINGLE_LINE_FORMAT.Matches(file_contents);
                // Part 2: Build one file at a time
                // The '*' literal marks the last line of the output
                string[] cookie_info = new string[8];
                // Only the first eight lines are read; the ninth is the '*' separator.
                for (int j = 0; j < 8; j++)
                {
                    // Trim strips the '\r' that CRLF files leave on each matched line.
                    cookie_info[j] = items.Count > j ? items[j].Value.Trim() : "";
                }

                string c_name = cookie_info[0];
                string c_value = cookie_info[1];
                int slash_index = cookie_info[2].IndexOf('/');
                string c_domain = slash_index > 0 ? cookie_info[2].Substring(0, slash_index) : cookie_info[2];
                // Unlike readCookies, a missing path here becomes "" rather than "/".
                string c_path = slash_index > 0 ? cookie_info[2].Substring(slash_index) : "";
                int c_other = Convert.ToInt32(cookie_info[3]);
                uint l_creation = Convert.ToUInt32(cookie_info[6]);
                uint h_creation = Convert.ToUInt32(cookie_info[7]);

                DateTime creation_date = DateUtil.convertFiletime(l_creation, h_creation);

                uint l_expire = Convert.ToUInt32(cookie_info[4]);
                uint h_expire = Convert.ToUInt32(cookie_info[5]);

                DateTime exp_date = DateUtil.convertFiletime(l_expire, h_expire);

                ClassifiedCookie cookie = new IECookie(c_domain, c_path, c_name, c_value, creation_date, exp_date, c_other);
                // Put this into a temporary array
                cookies.Add(cookie);

            }
            // Move over to a one dimension array
            return_cookies = new IECookie[cookies.Count];
            cookies.CopyTo(return_cookies);
            return return_cookies;
        }

        /// <summary>
        /// Write cookies back into a target cookie file
        /// </summary>
        /// <param name="filepath">the target cookie file</param>
        /// <param name="cookies">the cookies to be put in the file</param>
        public static void writeCookies(string filepath, TLSCookie[] cookies)
        {
            StringBuilder s = new StringBuilder();
            if (cookies != null)
            {
                // Turn a cookie into the right text file cookie format
                for (int i = 0; i < cookies.Length; i++)
                {
                    DateTime creation_date = cookies[i].getCreationDate();
                    DateTime exp_date = cookies[i].getExpDate();
                    uint[] creation = DateUtil.convertDatetime(creation_date);
                    uint[] expire = DateUtil.convertDatetime(exp_date);
                    int secure_value;
                    // An IECookie keeps its original flag value. Any other cookie is written as 1
                    // or 0.
                    if (cookies[i] is IECookie)
                    {
                        secure_value = ((IECookie)cookies[i]).getSecureValue();
                    }
                    else
                    {
                        secure_value = cookies[i].isSecure() ? 1 : 0;
                    }
                    s.Append(cookies[i].getName());
                    s.Append('\n');
                    s.Append(cookies[i].getValue());
                    s.Append('\n');
                    // Written with no separator. A path starting with '/' is what lets the readers
                    // split it back, e.g. "example.com" + "/dir/".
                    s.Append(cookies[i].getDomain() + cookies[i].getPath());
                    s.Append('\n');
                    s.Append(secure_value.ToString());
                    s.Append('\n');
                    // Written in the same two-line order that readCookies reads back.
                    s.Append(expire[0].ToString());
                    s.Append('\n');
                    s.Append(expire[1].ToString());
                    s.Append('\n');
                    s.Append(creation[0].ToString());
                    s.Append('\n');
                    s.Append(creation[1].ToString());
                    s.Append('\n');
                    // This is what IE uses to mark the end of the cookie entry
                    s.Append(SEPARATOR_LINE);
                    s.Append('\n');
                }
            }
            // Write the file out
            FileUtil.writeFileContents(filepath, s.ToString(), true);
        }


    }
}
