using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CCCore;
using Data;
using Display;
using Display.ConfigurationGroup;
using Display.FilterLists;
using Display.SessionSettings;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The program as Session.Main starts it, on a thread of its own, shared by the tests of a class.
	/// </summary>
	public class RunningSession
	{
		/// <summary>
		/// Written to accept.dat before the session starts, so the loaded accept list must hold it.
		/// </summary>
		public const string LISTED = "listed.example";
		public Session Session;

		public RunningSession()
		{
			// The files are written before Session is created; session.dat and reject.dat start
			// empty.
			File.WriteAllText(Path.Combine(Application.StartupPath, "accept.dat"), LISTED + "\n");
			File.WriteAllText(Path.Combine(Application.StartupPath, "session.dat"), "");
			File.WriteAllText(Path.Combine(Application.StartupPath, "reject.dat"), "");
			ManualResetEvent started = new ManualResetEvent(false);
			// Session is created on this thread so its window belongs to the thread that runs
			// Application.Run; started is set before Run blocks.
			Thread ui = new Thread(delegate()
			{
				Session = new Session();
				started.Set();
				Application.Run(Session.GUI);
			});
			ui.IsBackground = true;
			// Windows Forms needs a single-threaded apartment.
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			// Returns after 30 seconds even if the session never started, in which case Session
			// stays null.
			started.WaitOne(30000);
		}
	}

	public class SessionTests : IClassFixture<RunningSession>
	{
		private static CookieAddress LOCAL = new CookieAddress(new HostName("127.0.0.1"));
		private Session session;

		public SessionTests(RunningSession running)
		{
			session = running.Session;
		}

		[Fact]
		public void startRunsTheProxyListsAndWindow()
		{
			Assert.True(session.Proxy.Started);
			Assert.Contains(CookieAddress.parse(RunningSession.LISTED), session.FilterLists.getAccepts());
			ArrayList shown = new ArrayList();
			session.GUI.Invoke(new MethodInvoker(delegate
			{
				// The first ListBox of the window chooses the panel; selecting each index in turn
				// leaves one ProgramGroup visible, giving the six names in list order.
				ListBox chooser = (ListBox)find(session.GUI, typeof(ListBox), null);
				for (int i = 0; i < chooser.Items.Count; i++)
				{
					chooser.SelectedIndex = i;
					foreach (Control c in session.GUI.Controls)
						if (c is ProgramGroup && c.Visible)
							shown.Add(c.GetType().Name);
				}
			}));
			Assert.Equal(new object[]{"ConfigGroup", "ListsGroup", "RulesGroup", "JavaScriptGroup", "SessionGroup", "CookiesGroup"}, shown.ToArray());
		}

		[Fact]
		public void setCookieIsFilteredByTheLists()
		{
			unlistLocal();
			// The jar is shared, so counts are taken first and the assertions check the increase.
			int rejects = session.Jar.getCookieCount(ExtCookieAction.REJECT), accepts = session.Jar.getCookieCount(ExtCookieAction.ACCEPT);
			session.FilterLists.addReject(LOCAL);
			// A rejected cookie still reaches the client, with its expiry replaced by the EXPIRED
			// date.
			Assert.Contains("Set-Cookie: id=1; expires=" + EXPIRED, fetchCookie("id=1; expires=" + EXPIRES));
			Assert.Equal(rejects + 1, session.Jar.getCookieCount(ExtCookieAction.REJECT));

			// Adding to accept moves LOCAL off the reject list.
			session.FilterLists.addAccept(LOCAL);
			Assert.Contains("Set-Cookie: id=2; expires=" + EXPIRES, fetchCookie("id=2; expires=" + EXPIRES));
			Assert.Equal(accepts + 1, session.Jar.getCookieCount(ExtCookieAction.ACCEPT));
			unlistLocal();
		}

		[Fact]
		public void promptAsksOnceForCookiesOfAnUnlistedHost()
		{
			unlistLocal();
			// All rules off, so only the prompt decides.
			using (rulesOff())
			{
				session.Settings.promptUnknown = true;
				string answer = null;
				// Fetched on its own thread because the proxy holds the answer until the dialog is
				// closed.
				Thread client = new Thread(delegate() { answer = fetchCookie("first=1; expires=" + EXPIRES, "second=2; expires=" + EXPIRES); });
				client.Start();
				Form dialog = null;
				// Polls up to 100 times at 100 ms, about 10 seconds, for the prompt among the open
				// forms.
				for (int i = 0; i < 100 && dialog == null; i++)
				{
					Thread.Sleep(100);
					session.GUI.Invoke(new MethodInvoker(delegate
					{
						foreach (Form f in Application.OpenForms)
							dialog = f is ExtendedPromptDialog ? f : dialog;
					}));
				}
				Assert.NotNull(dialog);
				Assert.True(client.IsAlive);
				// Selects the first row, the cookie named first, and accepts it; second, left
				// untouched, ends up rejected, as the asserts show.
				session.GUI.Invoke(new MethodInvoker(delegate
				{
					((ListView)find(dialog, typeof(ListView), null)).Items[0].Selected = true;
					((Button)find(dialog, typeof(Button), "Accept")).PerformClick();
					((Button)find(dialog, typeof(Button), "OK")).PerformClick();
				}));
				client.Join(10000);
				Assert.Contains("Set-Cookie: first=1; expires=" + EXPIRES, answer);
				Assert.Contains("Set-Cookie: second=2; expires=" + EXPIRED, answer);
				CookieAddress first = new CookieAddress(new HostName("127.0.0.1"), "first"), second = new CookieAddress(new HostName("127.0.0.1"), "second");
				// The answers go to SessionLists with the cookie name, not to the user's lists.
				Assert.Equal(ExtCookieAction.ACCEPT, session.SessionLists.contains(first));
				Assert.Equal(ExtCookieAction.REJECT, session.SessionLists.contains(second));

				// decided by the session lists: a dialog would hold the answer past Fetch's timeout
				answer = fetchCookie("first=3; expires=" + EXPIRES, "second=4; expires=" + EXPIRES);
				Assert.Contains("Set-Cookie: first=3; expires=" + EXPIRES, answer);
				Assert.Contains("Set-Cookie: second=4; expires=" + EXPIRED, answer);
				session.SessionLists.removeAccept(first);
				session.SessionLists.removeReject(second);
			}
		}

		[Fact]
		public void rulesDecideCookiesNoListHolds()
		{
			using (rulesOff())
			{
				CCSettings settings = session.Settings;
				settings.adCookie = true;
				// With adCookie on, the ad host is rejected.
				Assert.Equal(ExtCookieAction.REJECT, decide("ad.doubleclick.net", DateTime.Now.AddYears(1)));

				settings.rejectUnknown = true;
				Assert.Equal(ExtCookieAction.REJECT, decide("unlisted.example", DateTime.Now.AddYears(1)));
				settings.rejectUnknown = false;
				settings.acceptUnknownAsSessionOnly = true;
				Assert.Equal(ExtCookieAction.SESSION_ONLY, decide("unlisted.example", DateTime.Now.AddYears(1)));

				settings.acceptUnknownAsSessionOnly = false;
				settings.rejectUnknown = true;
				// With rejectUnknown and expireFilter both on, a cookie expiring within a week is
				// accepted (2 days) and one beyond it rejected (30 days).
				settings.expireFilter = true;
				settings.expirationTimeSpan = ExpirationTimeSpan.ONE_WEEK;
				Assert.Equal(ExtCookieAction.ACCEPT, decide("unlisted.example", DateTime.Now.AddDays(2)));
				Assert.Equal(ExtCookieAction.REJECT, decide("unlisted.example", DateTime.Now.AddDays(30)));

				// the first day of the third month ahead is more than a month away, whatever today's day
				settings.expirationTimeSpan = ExpirationTimeSpan.ONE_MONTH;
				Assert.Equal(ExtCookieAction.REJECT, decide("unlisted.example", new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(3)));
			}
		}

		[Fact]
		public void sessionPanelShowsDecidedCookies()
		{
			unlistLocal();
			// Clicking the radio buttons persists the panel's view choice, so all four are saved
			// and put back.
			using (new KeptSettings(session.Settings, "sessionAccepts", "sessionSessionAccepts", "sessionRejects", "sessionAll"))
			{
				Control panel = null;
				session.GUI.Invoke(new MethodInvoker(delegate
				{
					((ListBox)find(session.GUI, typeof(ListBox), null)).SelectedIndex = 4;
					panel = find(session.GUI, typeof(SessionGroup), null);
					((RadioButton)find(panel, typeof(RadioButton), "all")).PerformClick();
				}));
				session.FilterLists.addReject(LOCAL);
				// No expires, so this is a session cookie.
				fetchCookie("shown=1");
				Assert.Equal("R", actionShown(panel, "shown"));

				// The radio button's PerformClick is wrapped directly as a MethodInvoker.
				session.GUI.Invoke(new MethodInvoker(((RadioButton)find(panel, typeof(RadioButton), "session accepts")).PerformClick));
				session.FilterLists.addSessionOnly(LOCAL);
				fetchCookie("kept=1");
				Assert.Equal("S", actionShown(panel, "kept"));

				// the panel of the next start shows what was chosen, and not "all" beside it
				bool[] chosen = new bool[2];
				session.GUI.Invoke(new MethodInvoker(delegate
				{
					// A second panel built from the persisted settings; removeListener detaches it
					// from the jar so it stops receiving cookie events.
					SessionGroup next = new SessionGroup(session);
					next.initialize(panel.Size);
					session.Jar.removeListener(next);
					chosen[0] = ((RadioButton)find(next, typeof(RadioButton), "session accepts")).Checked;
					chosen[1] = ((RadioButton)find(next, typeof(RadioButton), "all")).Checked;
				}));
				Assert.Equal(new bool[]{true, false}, chosen);
			}
			unlistLocal();
		}

		[Fact]
		public void deletingAnEntryLoadedAtStartTakesItOffThePanel()
		{
			ArrayList shown = new ArrayList();
			session.GUI.Invoke(new MethodInvoker(delegate
			{
				((ListBox)find(session.GUI, typeof(ListBox), null)).SelectedIndex = 1;
				Control panel = find(session.GUI, typeof(ListsGroup), null);
				ListBox accepts = (ListBox)find(panel, typeof(ListBox), null);
				foreach (object item in accepts.Items)
					if (item.ToString() == RunningSession.LISTED)
						accepts.SelectedItem = item;
				((Button)find(panel, typeof(Button), "Delete")).PerformClick();
				foreach (object item in accepts.Items)
					shown.Add(item.ToString());
			}));
			// Read after the delete, then LISTED is added back before the asserts so the shared
			// list is restored even if they fail.
			bool listed = Array.IndexOf(session.FilterLists.getAccepts(), CookieAddress.parse(RunningSession.LISTED)) >= 0;
			session.FilterLists.addAccept(CookieAddress.parse(RunningSession.LISTED));
			Assert.False(listed);
			Assert.DoesNotContain(RunningSession.LISTED, shown.ToArray());
		}

		[Fact]
		public void startWithWindowsIsSetForThisUser()
		{
			using (new KeptSettings(session.Settings, "windowsStart", "manualStart"))
			{
				RadioButton[] start = new RadioButton[2];
				session.GUI.Invoke(new MethodInvoker(delegate
				{
					// The start choice is the GroupBox holding radio buttons; its first two
					// controls are taken as start with Windows and manual start.
					foreach (Control c in find(session.GUI, typeof(ConfigGroup), null).Controls)
						if (c is GroupBox && find(c, typeof(RadioButton), null) != null)
						{
							start[0] = (RadioButton)c.Controls[0];
							start[1] = (RadioButton)c.Controls[1];
						}
					start[0].Checked = true;
				}));
				// Choosing start with Windows puts the executable path among the current user's
				// Run values; choosing manual start takes it out.
				Assert.Contains(Application.ExecutablePath, runValues().ToArray());
				session.GUI.Invoke(new MethodInvoker(delegate { start[1].Checked = true; }));
				Assert.DoesNotContain(Application.ExecutablePath, runValues().ToArray());
			}
		}

		/// <summary>
		/// Collects the data of every value under the current user's Run key; the value names are
		/// ignored.
		/// </summary>
		private static ArrayList runValues()
		{
			ArrayList values = new ArrayList();
			using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
				foreach (string name in run.GetValueNames())
					values.Add(run.GetValue(name));
			return values;
		}

		[Fact]
		public void disableFilteringFromTheMenuLetsCookiesThrough()
		{
			unlistLocal();
			session.FilterLists.addReject(LOCAL);
			using (new KeptSettings(session.Settings, "DisableFilter"))
			{
				// The first item of the first menu toggles filtering: the first click lets the
				// rejected cookie through unchanged, the second restores the rejection.
				MenuItem disable = session.GUI.Menu.MenuItems[0].MenuItems[0];
				session.GUI.Invoke(new MethodInvoker(disable.PerformClick));
				Assert.Contains("Set-Cookie: id=3; expires=" + EXPIRES, fetchCookie("id=3; expires=" + EXPIRES));
				session.GUI.Invoke(new MethodInvoker(disable.PerformClick));
				Assert.Contains("Set-Cookie: id=4; expires=" + EXPIRED, fetchCookie("id=4; expires=" + EXPIRES));
			}
			unlistLocal();
		}

		[Fact]
		public void saveFilterListsWritesTheListFiles()
		{
			CookieAddress sessionOnly = CookieAddress.parse("session.example"), rejected = CookieAddress.parse("rejected.example");
			session.FilterLists.addSessionOnly(sessionOnly);
			session.FilterLists.addReject(rejected);
			// The entries are taken out of memory only after saving, so the files must still hold
			// them; the next RunningSession overwrites the files.
			session.saveFilterLists();
			session.FilterLists.removeSessionOnly(sessionOnly);
			session.FilterLists.removeReject(rejected);
			Assert.Contains(RunningSession.LISTED, File.ReadAllText(Path.Combine(Application.StartupPath, "accept.dat")));
			Assert.Contains("session.example", File.ReadAllText(Path.Combine(Application.StartupPath, "session.dat")));
			Assert.Contains("rejected.example", File.ReadAllText(Path.Combine(Application.StartupPath, "reject.dat")));
		}

		[Fact]
		public void scriptCookieWritesAreFilteredThroughTheProxy()
		{
			unlistLocal();
			using (new KeptSettings(session.Settings, "JavaScriptFilter", "JavaScriptAccept"))
			{
				// With unknown domains not accepted, the script write from the unlisted host is
				// filtered, and the page's address is recorded in JavascriptUris.
				session.Settings.JavaScriptFilter = true;
				session.Settings.JavaScriptAccept = false;
				string page;
				Assert.EndsWith(FILTERED_SCRIPT, fetchPage(out page));
				Assert.Contains(new Uri(page), session.JavascriptUris.ToArray());

				// with unknown domains accepted, a host on the reject list is still filtered and an unlisted one is not
				session.Settings.JavaScriptAccept = true;
				session.FilterLists.addReject(LOCAL);
				Assert.EndsWith(FILTERED_SCRIPT, fetchPage(out page));
				session.FilterLists.removeReject(LOCAL);
				Assert.EndsWith(SCRIPT, fetchPage(out page));
			}
		}

		/// <summary>
		/// EXPIRED is how DateTime.MinValue is written; EXPIRES is one year ahead in the cookie
		/// date format, using the invariant culture and computed once when the class is loaded.
		/// </summary>
		private const string EXPIRED = "Mon, 01-Jan-0001 00:00:00 GMT";
		private static string EXPIRES = DateTime.UtcNow.AddYears(1).ToString("ddd, dd-MMM-yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture);
		private const string SCRIPT = "<script>\ndocument.cookie=\"a=b\";\n</script>";
		/// <summary>
		/// The filtered form of SCRIPT, with the same marker placement as in CookieProcessorTests.
		/// </summary>
		private const string FILTERED_SCRIPT = "<script>\n/*cument.cookie=\"a=*/;\n</script>";

		private string fetchCookie(params string[] setCookies)
		{
			string head = "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\n";
			foreach (string setCookie in setCookies)
				head += "Set-Cookie: " + setCookie + "\r\n";
			// A new one-shot OriginServer on a fresh port for every fetch; it is not waited on.
			return fetch(new OriginServer(head, "ok").Url("/"));
		}

		private string fetchPage(out string page)
		{
			OriginServer origin = new OriginServer("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\n", SCRIPT);
			page = origin.Url("/page.html");
			return fetch(page);
		}

		private string fetch(string url)
		{
			return OriginServer.Fetch(session.Proxy.Port, "GET " + url + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
		}

		private ExtCookieAction decide(string host, DateTime expires)
		{
			System.Net.Cookie cookie = new System.Net.Cookie("id", "1");
			cookie.Expires = expires;
			// Decides a cookie directly with the session's settings and lists, without the proxy
			// or network.
			return CookieProcessor.processTLSCookie(ClassifiedCookie.fromDotNetCookie(cookie, host), session);
		}

		/// <returns>The Action column of the Session panel's row for the cookie of that name, or null</returns>
		private string actionShown(Control panel, string name)
		{
			string action = null;
			session.GUI.Invoke(new MethodInvoker(delegate
			{
				foreach (ListViewItem item in ((ListView)find(panel, typeof(ListView), null)).Items)
					action = item.SubItems[2].Text == name ? item.SubItems[4].Text : action;
			}));
			return action;
		}

		/// <summary>
		/// Searches only the direct children of parent, not deeper; a null text matches any control
		/// of the type.
		/// </summary>
		private static Control find(Control parent, Type type, string text)
		{
			foreach (Control c in parent.Controls)
				if (type.IsInstanceOfType(c) && (text == null || c.Text == text))
					return c;
			return null;
		}

		/// <summary>
		/// Takes 127.0.0.1 off the user's lists, so a test starts from an unlisted host.
		/// </summary>
		private void unlistLocal()
		{
			// Removed from all three lists, so the host is on none.
			session.FilterLists.removeAccept(LOCAL);
			session.FilterLists.removeSessionOnly(LOCAL);
			session.FilterLists.removeReject(LOCAL);
		}

		/// <summary>
		/// Keeps the rules and turns them all off.
		/// </summary>
		private KeptSettings rulesOff()
		{
			// Values are saved before being set false; expirationTimeSpan is saved because
			// rulesDecideCookiesNoListHolds changes it inside the using block.
			KeptSettings kept = new KeptSettings(session.Settings, "adCookie", "siteCookie", "ecommerceCookie", "typeOverride", "expireFilter",
				"expireOverride", "expirationTimeSpan", "acceptUnknown", "acceptUnknownAsSessionOnly", "rejectUnknown", "promptUnknown");
			CCSettings s = session.Settings;
			s.adCookie = s.siteCookie = s.ecommerceCookie = s.typeOverride = s.expireFilter = s.expireOverride = false;
			s.acceptUnknown = s.acceptUnknownAsSessionOnly = s.rejectUnknown = s.promptUnknown = false;
			return kept;
		}

		/// <summary>
		/// Keeps the named settings and puts them back when disposed, since settings persist in the registry.
		/// </summary>
		private class KeptSettings : IDisposable
		{
			private CCSettings settings;
			private Hashtable values = new Hashtable();

			public KeptSettings(CCSettings s, params string[] names)
			{
				settings = s;
				foreach (string name in names)
					values[name] = typeof(CCSettings).GetProperty(name).GetValue(s, null);
			}

			public void Dispose()
			{
				// Restores in Hashtable order, which is unspecified.
				foreach (DictionaryEntry e in values)
					typeof(CCSettings).GetProperty((string)e.Key).SetValue(settings, e.Value, null);
			}
		}
	}
}
