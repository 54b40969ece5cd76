using System;
using System.Collections;
using System.IO;
using Util;

namespace Browsers.Netscape
{
	/// <summary>
	/// The Netscape/Mozilla profile folders whose prefs.js is pointed at the proxy.
	/// </summary>
	public class NetscapeSettings : IBrowser
	{
		private const string PREFS_FILE = "prefs.js";
		private const string PROXY_TYPE = "network.proxy.type";
		private const string PROXY_HTTP = "network.proxy.http";
		private const string PROXY_HTTP_PORT = "network.proxy.http_port";

		private ArrayList paths;

		public NetscapeSettings(string[] profileFolders)
		{
			paths = new ArrayList();
			if (profileFolders != null)
				paths.AddRange(profileFolders);
		}

		/// <summary>
		/// Points every profile at the proxy; a null address or a port of 0 or less turns it off.
		/// </summary>
		public void setProxy(string address, int port)
		{
			foreach (string folder in paths)
				setProxy(folder, address, port);
		}

		public string[] getPaths()
		{
			return (string[])paths.ToArray(typeof(string));
		}

		public void addPath(string folder, string address, int port)
		{
			if (!paths.Contains(folder))
				paths.Add(folder);
			setProxy(folder, address, port);
		}

		/// <summary>
		/// Takes the profile off the list and off the proxy.
		/// </summary>
		public void deletePath(string folder)
		{
			setProxy(folder, null, -1);
			paths.Remove(folder);
		}

		/// <returns>How many profile folders were found that were not listed yet</returns>
		public int detectPaths(string address, int port)
		{
			int added = 0;
			foreach (string prefs in BrowserUtil.getNetscapePrefFiles())
			{
				string folder = Path.GetDirectoryName(prefs);
				if (!paths.Contains(folder))
				{
					addPath(folder, address, port);
					added++;
				}
			}
			return added;
		}

		/// <summary>
		/// Rewrites the proxy lines of the folder's prefs.js and keeps every other line.
		/// </summary>
		private void setProxy(string folder, string address, int port)
		{
			string prefs = Path.Combine(folder, PREFS_FILE);
			if (!File.Exists(prefs))
				return;
			ArrayList lines = new ArrayList();
			foreach (string line in File.ReadAllLines(prefs))
			{
				if (line.IndexOf(quote(PROXY_TYPE)) < 0 && line.IndexOf(quote(PROXY_HTTP)) < 0 && line.IndexOf(quote(PROXY_HTTP_PORT)) < 0)
					lines.Add(line);
			}
			bool enable = address != null && port > 0;
			lines.Add(userPref(PROXY_TYPE, enable ? "1" : "0"));
			if (enable)
			{
				lines.Add(userPref(PROXY_HTTP, quote(address)));
				lines.Add(userPref(PROXY_HTTP_PORT, port.ToString()));
			}
			File.WriteAllLines(prefs, (string[])lines.ToArray(typeof(string)));
		}

		private static string quote(string s)
		{
			return "\"" + s + "\"";
		}

		private static string userPref(string name, string val)
		{
			return "user_pref(" + quote(name) + ", " + val + ");";
		}
	}
}
