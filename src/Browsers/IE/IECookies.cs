/*
 * Keeps an in-memory copy of IE's cookie text files in a SortedList that maps each file path to an
 * ArrayList of IECookie parsed by IECookieFiles.readCookies. Every refresh first reconciles the
 * wininet cache entries with the *.txt files on disk. It then asks a DirectoryObserver which files
 * changed and reloads either every file or only those. Cookies are deleted through wininet's
 * InternetSetCookie by setting them again with an expiry in the past, not by editing files; later
 * refresh calls pick up the files wininet rewrote. To find which file holds a cookie, the code
 * searches each file's list with ArrayList.Contains.
 */
using System;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using Util;
using Util.Date;
using System.IO;
using Data;
using WindowsOS;
using WindowsOS.FileObserver;

namespace Browsers.IE
{
    /// <summary>
    /// This class deals with problems with the cookies (IE use a different format to almost every other browser)
    /// </summary>
    public class IECookies : StoredCookies
    {

        // Constants
        protected const int INITIAL_CAPACITY = 100;
        /// <summary>
        /// Handed to TempInetFiles in the constructor; the entries it returns are what
        /// hardDriveCleanup compares with the cookie directory.
        /// </summary>
        protected const string CACHE_PATTERN = "cookie:";
        /// <summary>
        /// Only files matching this pattern are watched by the observer and compared in
        /// hardDriveCleanup.
        /// </summary>
        protected const string FILE_PATTERN = "*.txt";
        private const string NEW_LINE = "\r\n";
        // Native methods

		[DllImport("wininet.dll", CallingConvention=CallingConvention.Winapi)]
		public static extern bool InternetSetCookie(string lpszUrl, string lpszCookieName, string lpszCookieData);

		/// <summary>
		/// Only deleteCookie calls this, with a null buffer and null size, and it uses just the
		/// boolean result to test whether the cookie is visible under an https URL.
		/// </summary>
		[DllImport("wininet.dll", CallingConvention=CallingConvention.Winapi, CharSet=CharSet.Ansi)]
		public static extern bool InternetGetCookie(string lpszUrlName, string lpszCookieName, [MarshalAs(UnmanagedType.LPArray)] byte[] lpBuffer, [MarshalAs(UnmanagedType.LPArray)] int[] nSize);

        // Fields
        protected TempInetFiles windows_cache;
        /// <summary>
        /// Holds the watched directory path and reports which files were added, changed or removed
        /// since its last update call. The incremental refresh is built entirely on that report.
        /// </summary>
        protected DirectoryObserver observer;
        /// <summary>
        /// Store the cookie objects. Organised by filename (as that's the most logical way to maintain positional correctness)
        /// </summary>
        protected SortedList cookies_per_file;

        // Constructor

        public IECookies(string directory_path)
            : base()
        {
            // The path is checked before any helper is built, so a bad directory fails at once
            // with DirectoryNotFoundException.
            if (!Directory.Exists(directory_path))
            {
                throw new DirectoryNotFoundException("directory " + directory_path);
            }
            this.windows_cache = new TempInetFiles(CACHE_PATTERN);
            this.observer = new DirectoryObserver(directory_path, FILE_PATTERN);
            this.cookies_per_file = new SortedList(INITIAL_CAPACITY);
            // A forced refresh loads every current file, so the map is filled as soon as the
            // constructor returns.
            this.refresh(true);
        }

        public string getDirectoryName()
        {
            return this.observer.getDirectoryPath();
        }

        public Data.ClassifiedCookie[] getCookies()
        {
            return this.getCookies(true);
        }

        public void refresh()
        {
            this.refresh(true);
        }

        /// <summary>
        /// Refreshes incrementally so the map matches the disk, then finds the cookie's file. The
        /// cookie leaves the in-memory list only if wininet reports success, and a file whose list
        /// becomes empty is dropped from the map.
        /// </summary>
        public bool delete(TLSCookie cookie)
        {
            bool return_val = false;
            if (cookie != null)
            {
                this.refresh(false);
                string filename = this.getCookieFile(cookie);
                ArrayList cookies = filename != null ? (ArrayList)this.cookies_per_file[filename] : null;
                if (filename != null && cookies != null)
                {
                    return_val = this.deleteCookie(cookie);
                    if (return_val)
                    {
                        cookies.Remove(cookie);
                        if (cookies.Count == 0)
                        {
                            this.cookies_per_file.Remove(filename);
                        }
                    }
                }
            }
            return return_val;
        }

        public bool[] delete(TLSCookie[] cookies)
        {
            // With null input the result is a one-element array holding false, not an empty array.
            bool[] deletes = new bool[cookies != null ? cookies.Length : 1];
            if (cookies != null)
            {
                this.refresh(false);
                for (int i = 0; i < cookies.Length; i++)
                {
                    deletes[i] = this.deleteCookie(cookies[i]);
                }
            }
            else
            {
                deletes[0] = false;
            }
            // Unlike the single-cookie delete, the map is not edited inside the loop; this refresh
            // reloads whatever files wininet rewrote or removed.
            this.refresh(false);
            return deletes;
        }

        /// <summary>
        /// Works on the snapshot taken at the start. The count includes only cookies for which
        /// InternetSetCookie returned true, and the forced refresh at the end reloads every file.
        /// </summary>
        public int deleteAll()
        {
            int count = 0;
            ClassifiedCookie[] cookies = this.getCookies(true);
            this.refresh(false);
            for (int i = 0; i < cookies.Length; i++)
            {
                count = this.deleteCookie(cookies[i]) ? (count + 1) : count;
            }
            this.refresh(true);
            return count;
        }


        /// <summary>
        /// Returns true when forced; otherwise it returns true only when the observer reports at
        /// least one updated, deleted or new file.
        /// </summary>
        public bool refresh(bool force)
        {
            bool has_refreshed = force;
            ArrayList cookie_temp = null;
            DirectoryUpdate update = null;
            // Cleanup runs before the observer is asked for changes, so stray cookie files are
            // already removed when the listing is compared.
            this.hardDriveCleanup();
            // get the updated cookie directory listing
            update = this.observer.update();
            if (force)
            {
                string[] temp_array = this.observer.getCurrentFileNames();
                // Clearing first matters because SortedList.Add throws ArgumentException for a key
                // that is already present.
                this.cookies_per_file.Clear();
                for (int i = 0; i < temp_array.Length; i++)
                {
                    cookie_temp = this.loadFile(temp_array[i]);
                    this.cookies_per_file.Add(temp_array[i], cookie_temp);
                }
            }
            else
            {
                string[] updated = update.getUpdated();
                string[] deleted = update.getDeleted();
                string[] added = update.getNew();
                // Changed files are removed before they are added again, since Add would throw on
                // their existing keys. Deleted names that are not in the map are ignored, because
                // removeByFilename checks ContainsKey.
                this.removeByFilename(deleted);
                this.removeByFilename(updated);
                for (int i = 0; i < updated.Length; i++)
                {
                    cookie_temp = this.loadFile(updated[i]);
                    this.cookies_per_file.Add(updated[i], cookie_temp);
                }
                for (int i = 0; i < added.Length; i++)
                {
                    cookie_temp = this.loadFile(added[i]);
                    this.cookies_per_file.Add(added[i], cookie_temp);
                }
                has_refreshed = (updated.Length + deleted.Length + added.Length) > 0;
            }
            return has_refreshed;
        }

        /// <summary>
        /// Cookies come out grouped by file, with files in sorted path order and each file's
        /// cookies in the order they were read.
        /// </summary>
        public ClassifiedCookie[] getCookies(bool refresh)
        {
            if (refresh) this.refresh(false);
            ArrayList cookies = this.convertListToArray();

            // Move over to a one dimension array
            ClassifiedCookie[] return_cookies = new ClassifiedCookie[cookies.Count];
            cookies.CopyTo(return_cookies);
            return return_cookies;
        }

        /// <summary>
        /// Does not refresh, so it answers from the map as it was last loaded.
        /// </summary>
        public bool contains(TLSCookie cookie)
        {
            return this.getCookieFile(cookie) != null;
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            object[] files = new object[this.cookies_per_file.Count];
            this.cookies_per_file.Keys.CopyTo(files, 0);
            for (int i = 0; i < files.Length; i++)
            {
                s.Append(i > 0 ? "\n" : String.Empty);
                s.Append(files[i].ToString());
                s.Append('(');
                s.Append(this.cookies_per_file[files[i]].ToString());
                s.Append(')');
            }
            return s.ToString();
        }

        /// <summary>
        /// Returns the total number of cookies dropped; a name that is not in the map adds 0.
        /// </summary>
        protected int removeByFilename(string[] file_names)
        {
            int count = 0;
            for (int i = 0; i < file_names.Length; i++)
            {
                count += this.removeByFilename(file_names[i]);
            }
            return count;
        }

        protected int removeByFilename(string file_name)
        {
            int count = 0;
            if (this.cookies_per_file.ContainsKey(file_name))
            {
                ArrayList cookies = (ArrayList)this.cookies_per_file[file_name];
                count = cookies.Count;
                this.cookies_per_file.Remove(file_name);
            }
            return count;
        }

        /// <summary>
        /// Uses the strict nine-line reader, so any block whose ninth line is not "*" is skipped
        /// and does not appear in the list.
        /// </summary>
        protected ArrayList loadFile(string file_name)
        {
            ArrayList cookie_temp = new ArrayList();
            IECookie[] cookies = IECookieFiles.readCookies(file_name);
            cookie_temp.AddRange(cookies);
            return cookie_temp;

        }

        /// <summary>
        /// Deletes a cookie by setting it again with an expiry date in the past
        /// </summary>
        protected bool deleteCookie(TLSCookie cookie)
        {
            bool return_val = false;
            if (cookie != null)
            {
                StringBuilder sb = new StringBuilder();
                string protocol = "http://";
                string domain = cookie.getDomain();
                string path = cookie.getPath();
                // A cookie with an empty path gets a leading dot on the domain, for example
                // "example.com" becomes ".example.com". A path of "/" leaves the domain unchanged.
                domain =  path.Length == 0 ? '.' + domain : path.Length > 1 ? domain + "/" : domain;
                // Paths longer than "/" get a trailing slash, for example "/app" becomes "/app/";
                // "/" and "" are left as they are.
                path = (path.Length > 1 && !path.EndsWith("/")) ? path + '/' : path;
                if (cookie.isSecure())
                {
                    // A secure cookie is addressed over https only if InternetGetCookie finds it
                    // under the https URL; otherwise the http URL is kept.
                    protocol = InternetGetCookie("https://" + domain + path, cookie.getName(), null, null) ? "https://" : protocol;
                }
                // Setting the same name again with a past expiry is the deletion itself. A path
                // attribute is added only for paths longer than "/", and the result is wininet's
                // success flag.
                return_val = IECookies.InternetSetCookie(protocol + domain + path, cookie.getName(), cookie.getValue() + (path.Length > 1 ? "; path=" + path : "") + "; expires = Mon, 01-Oct-2001 00:00:00 GMT;");
            }
            return return_val;
        }

        /// <summary>
        /// Removes cache entries and cookie files that are out of step with each other
        /// </summary>
        protected void hardDriveCleanup()
        {

            string[][] entries_status = null;
            string[][] entries = null;
            string[] cache_locations = null;
            string[] cache_filenames = null;
            string[] directory_filenames = null;
            string[] deletes = null;
            string[] adds = null;
            entries = this.windows_cache.getEntries();
            // getEntries returns two parallel arrays matched by index: element 0 holds cache
            // locations and element 1 holds the matching file names.
            cache_locations = entries[0];
            cache_filenames = entries[1];
            directory_filenames = Directory.GetFiles(this.observer.getDirectoryPath(), FILE_PATTERN);
            // Names in the first result are looked up among the cache names and their cache
            // entries are deleted; names in the second are deleted from disk as files.
            entries_status = StringUtil.getDifferences(cache_filenames, directory_filenames);
            deletes = entries_status[0];
            adds = entries_status[1];
            for (int i = 0; i < deletes.Length; i++)
            {
                string delete_name = deletes[i];
                // IndexOf maps a name back to its index in the parallel arrays; a name not found
                // in the cache list is skipped.
                int index_delete = Array.IndexOf(cache_filenames, delete_name);
                if (index_delete >= 0)
                {
                    string cache_loc = cache_locations[index_delete];
                    TempInetFiles.deleteEntry(cache_loc);
                }
            }
            for (int i = 0; i < adds.Length; i++)
            {
                string add_name = adds[i];
                File.Delete(add_name);
            }
        }

        /// <summary>
        /// Concatenates every file's cookie list, in the SortedList's key order, into one new
        /// ArrayList. The Array.Copy into ArrayList[] checks that each stored value is an
        /// ArrayList.
        /// </summary>
        protected ArrayList convertListToArray()
        {
            ArrayList cookies = new ArrayList();
            ArrayList[] all_cookies = new ArrayList[this.cookies_per_file.Count];
            object[] temp_array = new object[this.cookies_per_file.Count];
            this.cookies_per_file.Values.CopyTo(temp_array, 0);
            Array.Copy(temp_array, 0, all_cookies, 0, temp_array.Length);
            for (int i = 0; i < all_cookies.Length; i++)
            {
                cookies.AddRange(all_cookies[i]);
            }
            return cookies;
        }

        /// <summary>
        /// Searches the files in key order and stops at the first list that Contains the cookie,
        /// which relies on the cookie's Equals. Returns null when no file holds it, and contains
        /// and delete both depend on that.
        /// </summary>
        protected string getCookieFile(TLSCookie cookie)
        {
            string filename = null;
            object[] files = new object[this.cookies_per_file.Count];
            this.cookies_per_file.Keys.CopyTo(files, 0);
            for (int i = 0; filename == null && i < files.Length; i++)
            {
                string file = (string)files[i];
                ArrayList cookies = (ArrayList)this.cookies_per_file[file];
                filename = cookies != null && cookies.Contains(cookie) ? file : null;
            }
            return filename;
        }

    }
}
