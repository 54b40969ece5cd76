/*
 * Tests the code that points browsers at a local proxy and back: NetscapeSettings rewrites
 * prefs.js in profile folders, and IESettings and IEConnection write the current user's Internet
 * Settings registry values and binary connection entries. Each Netscape test builds a throwaway
 * profile under the temp folder through newProfile. The profile search test points XDG_CONFIG_HOME
 * at its own folder for its duration and restores it in finally. The IE tests change the real
 * registry: the LAN test turns the proxy off again with its second call, and the dial-up test adds
 * a uniquely named connection value and deletes it in finally.
 */
using System;
using System.IO;
using System.Text;
using Browsers.IE;
using Browsers.Netscape;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	public class BrowserProxyTests
	{
		/// <summary>
		/// An unrelated preference; the assertions check that it keeps its place while the proxy
		/// lines around it change.
		/// </summary>
		private const string OTHER_PREF = "user_pref(\"browser.startup.homepage\", \"about:blank\");";

		/// <summary>
		/// Creates a uniquely named folder under parent holding a prefs.js with a header,
		/// OTHER_PREF and a proxy type of 4, and returns the folder path.
		/// </summary>
		private static string newProfile(string parent)
		{
			string dir = Path.Combine(parent, Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			// Starting with a type line already present means setProxy has to rewrite that line
			// rather than only append one.
			File.WriteAllLines(Path.Combine(dir, "prefs.js"), new string[]{"# Mozilla User Preferences", OTHER_PREF,
				"user_pref(\"network.proxy.type\", 4);"});
			return dir;
		}

		[Fact]
		public void netscapeProfilesArePointedAtTheProxyAndBack()
		{
			string profile = newProfile(Path.GetTempPath());
			string prefs = Path.Combine(profile, "prefs.js");
			NetscapeSettings netscape = new NetscapeSettings(new string[]{profile});

			// The type line is rewritten in place to 1, and the host and port lines are appended
			// after it in that order.
			netscape.setProxy("127.0.0.1", 5555);
			Assert.Equal(new string[]{"# Mozilla User Preferences", OTHER_PREF, "user_pref(\"network.proxy.type\", 1);",
				"user_pref(\"network.proxy.http\", \"127.0.0.1\");", "user_pref(\"network.proxy.http_port\", 5555);"}, File.ReadAllLines(prefs));

			// A null host with port -1 turns the proxy off: type becomes 0 and both the http and
			// http_port lines are removed, while the other lines stay untouched.
			netscape.setProxy(null, -1);
			Assert.Equal(new string[]{"# Mozilla User Preferences", OTHER_PREF, "user_pref(\"network.proxy.type\", 0);"}, File.ReadAllLines(prefs));
		}

		[Fact]
		public void detectPathsFindsProfilesBelowTheMozillaFolder()
		{
			// A fresh folder, so the search can only find the one profile made below it.
			string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string user = Path.Combine(config, "Mozilla", "Profiles", "user");
			Directory.CreateDirectory(user);
			string profile = newProfile(user);
			// Kept so finally can restore it; it may be null when the variable was unset, which
			// SetEnvironmentVariable treats as removing it.
			string home = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
			try
			{
				NetscapeSettings netscape = new NetscapeSettings(null);
				// The test expects detectPaths to return 1 for the newly found profile and to
				// point it at the proxy in the same call, as the next two asserts check; the
				// second call at the end returns 0 because that profile is already known.
				Assert.Equal(1, netscape.detectPaths("127.0.0.1", 5555));
				Assert.Equal(new string[]{profile}, netscape.getPaths());
				Assert.Contains("user_pref(\"network.proxy.http_port\", 5555);", File.ReadAllLines(Path.Combine(profile, "prefs.js")));
				Assert.Equal(0, netscape.detectPaths("127.0.0.1", 5555));
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
			}
		}

		[Fact]
		public void ieLanConnectionIsPointedAtTheProxyAndBack()
		{
			IESettings ie = new IESettings(null);
			Assert.Equal("LAN Connection", ie.Connections[0].ToString());
			// Opened read-only; GetValue queries the registry on each call, so it sees the values
			// setProxy writes afterwards.
			RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings");

			ie.setProxy("127.0.0.1", 5555);
			// ProxyEnable is read back as an int, so the expected value is 1 and not "1".
			Assert.Equal(1, key.GetValue("ProxyEnable"));
			Assert.Equal("http=127.0.0.1:5555", key.GetValue("ProxyServer"));

			ie.setProxy(null, -1);
			Assert.Equal(0, key.GetValue("ProxyEnable"));
			// Turning the proxy off leaves ProxyServer as an empty string instead of deleting it.
			Assert.Equal("", key.GetValue("ProxyServer"));
		}

		[Fact]
		public void ieDialUpConnectionKeepsItsOtherProxies()
		{
			string name = "Dial-up " + Guid.NewGuid(), path = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Connections";
			string host = new string('f', 30) + "." + new string('t', 30) + "." + new string('p', 30) + ".example.org";
			byte[] proxies = Encoding.ASCII.GetBytes("ftp=" + host + ":21");
			// the proxy data: its length at 0x0C, the proxy text from 0x10, then the rest of the entry
			byte[] entry = new byte[0x10 + proxies.Length + 4];
			entry[0x08] = 1;
			entry[0x0C] = (byte)proxies.Length;
			proxies.CopyTo(entry, 0x10);
			using (RegistryKey connections = Registry.CurrentUser.OpenSubKey(path, true))
				connections.SetValue(name, entry);
			try
			{
				IEConnection dialUp = Array.Find(new IESettings(null).Connections, c => c.ToString() == name);
				dialUp.setProxy("127.0.0.1", 5555);
				byte[] data;
				using (RegistryKey connections = Registry.CurrentUser.OpenSubKey(path))
					data = (byte[])connections.GetValue(name);
				// The new http proxy is put first with a ";" separator and the existing ftp entry
				// is kept after it.
				Assert.Equal("http=127.0.0.1:5555;ftp=" + host + ":21", Encoding.ASCII.GetString(data, 0x10, data[0x0C]));
				// With 131 bytes of text the entry must be 0x10 + 131 + 4 = 151 bytes, so the four
				// trailing bytes move back past the longer text.
				Assert.Equal(0x10 + data[0x0C] + 4, data.Length);
			}
			finally
			{
				// Runs even when an assertion fails, so the made-up connection never stays in the
				// registry.
				using (RegistryKey connections = Registry.CurrentUser.OpenSubKey(path, true))
					connections.DeleteValue(name);
			}
		}
	}
}
