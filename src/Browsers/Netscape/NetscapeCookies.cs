using System;
using System.Collections;
using System.IO;
using Data;
using Util.Date;

namespace Browsers.Netscape
{
	/// <summary>
	/// The cookies of one Netscape/Mozilla profile, read from its cookies.txt.
	/// </summary>
	public class NetscapeCookies : StoredCookies
	{
		private const string COOKIE_FILE = "cookies.txt";
		private const string COMMENT = "#";
		private const string TRUE = "TRUE";
		private const int FIELDS = 7;

		private string folder;
		/// <summary>
		/// The file's lines, and for each cookie read the index of its line.
		/// </summary>
		private ArrayList lines;
		private ArrayList cookies;
		private ArrayList cookie_lines;

		public NetscapeCookies(string folder)
		{
			this.folder = folder;
			refresh();
		}

		public ClassifiedCookie[] getCookies()
		{
			return (ClassifiedCookie[])cookies.ToArray(typeof(ClassifiedCookie));
		}

		public string getDirectoryName()
		{
			return folder;
		}

		/// <summary>
		/// Reads the file again; a line that isn't a cookie is kept as it is.
		/// </summary>
		public void refresh()
		{
			lines = new ArrayList();
			cookies = new ArrayList();
			cookie_lines = new ArrayList();
			string file = Path.Combine(folder, COOKIE_FILE);
			if (!File.Exists(file))
				return;
			lines.AddRange(File.ReadAllLines(file));
			for (int i = 0; i < lines.Count; i++)
			{
				string line = (string)lines[i];
				string[] f = line.Split('\t');
				if (line.StartsWith(COMMENT) || f.Length != FIELDS)
					continue;
				// a domain-wide entry (".example.com") is shown as "*.example.com"
				string domain = f[0].StartsWith(".") ? "*" + f[0] : f[0];
				DateTime expires = DateUtil.convertSecsFrom1970(Convert.ToInt64(f[4]));
				cookies.Add(new ClassifiedCookie(domain, f[2], f[5], f[6], DateTime.MinValue, expires, f[3].Equals(TRUE)));
				cookie_lines.Add(i);
			}
		}

		public bool delete(TLSCookie cookie)
		{
			return delete(new TLSCookie[]{cookie})[0];
		}

		/// <summary>
		/// Rewrites the file without the lines of the given cookies; the other lines stay as they are.
		/// </summary>
		public bool[] delete(TLSCookie[] deletes)
		{
			bool[] deleted = new bool[deletes.Length];
			ArrayList removed = new ArrayList();
			for (int i = 0; i < deletes.Length; i++)
			{
				int index = deletes[i] == null ? -1 : cookies.IndexOf(deletes[i]);
				if (index >= 0)
				{
					removed.Add(cookie_lines[index]);
					deleted[i] = true;
				}
			}
			if (removed.Count > 0)
			{
				ArrayList kept = new ArrayList();
				for (int i = 0; i < lines.Count; i++)
				{
					if (!removed.Contains(i))
						kept.Add(lines[i]);
				}
				File.WriteAllLines(Path.Combine(folder, COOKIE_FILE), (string[])kept.ToArray(typeof(string)));
				refresh();
			}
			return deleted;
		}

		/// <returns>the number of cookies deleted</returns>
		public int deleteAll()
		{
			int count = 0;
			foreach (bool deleted in delete(getCookies()))
				count += deleted ? 1 : 0;
			return count;
		}
	}
}
