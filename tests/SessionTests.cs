using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CCCore;
using Data;
using Display;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The program as Session.Main starts it, on a thread of its own, shared by the tests of a class.
	/// </summary>
	public class RunningSession
	{
		public const string LISTED = "listed.example";
		public Session Session;

		public RunningSession()
		{
			File.WriteAllText(Path.Combine(Application.StartupPath, "accept.dat"), LISTED + "\n");
			ManualResetEvent started = new ManualResetEvent(false);
			Thread ui = new Thread(delegate()
			{
				Session = new Session();
				started.Set();
				Application.Run(Session.GUI);
			});
			ui.IsBackground = true;
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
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
				ListBox chooser = null;
				foreach (Control c in session.GUI.Controls)
					chooser = c is ListBox ? (ListBox)c : chooser;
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
			string expires = DateTime.UtcNow.AddYears(1).ToString("ddd, dd-MMM-yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture);
			session.FilterLists.addReject(LOCAL);
			Assert.Contains("Set-Cookie: id=1; expires=Mon, 01-Jan-0001 00:00:00 GMT", fetchCookie("id=1; expires=" + expires));
			Assert.Single(session.Jar.getCookies(ExtCookieAction.REJECT));

			session.FilterLists.addAccept(LOCAL);
			Assert.Contains("Set-Cookie: id=2; expires=" + expires, fetchCookie("id=2; expires=" + expires));
			Assert.Single(session.Jar.getCookies(ExtCookieAction.ACCEPT));
		}

		private string fetchCookie(string setCookie)
		{
			OriginServer origin = new OriginServer("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nSet-Cookie: " + setCookie + "\r\n", "ok");
			return OriginServer.Fetch(session.Proxy.Port, "GET " + origin.Url("/") + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
		}

		[Fact]
		public void scriptCookieWritesAreFilteredThroughTheProxy()
		{
			session.FilterLists.removeAccept(LOCAL);
			session.Settings.JavaScriptFilter = true;
			session.Settings.JavaScriptAccept = false;
			OriginServer origin = new OriginServer("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\n", "<script>\ndocument.cookie=\"a=b\";\n</script>");
			string page = origin.Url("/page.html");
			string answer = OriginServer.Fetch(session.Proxy.Port, "GET " + page + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
			Assert.EndsWith("<script>\n/*cument.cookie=\"a=*/;\n</script>", answer);
			Assert.Contains(new Uri(page), session.JavascriptUris.ToArray());
		}
	}
}
