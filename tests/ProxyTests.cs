/*
 * Runs a ProxyServer on a local port against OriginServer to check that requests are relayed, that
 * listeners are called and that content listeners can rewrite bodies; it also checks restart to a
 * busy port, SocketBufferedReader.readUntil and BrowserRequest built from an HttpWebRequest. The
 * class is both a proxy listener and a content listener: it records request and response calls in
 * calls and replaces "origin" with "listener" in content.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Proxy;
using Proxy.Http;
using Util.Net.Sockets;
using Xunit;

namespace Tests
{
	public class ProxyTests : IProxyListener, IProxyContentListener
	{
		private ArrayList calls = new ArrayList();

		void IProxyListener.processProxyRequest(RequestHeader br) { calls.Add("request " + br.Uri.AbsolutePath); }

		void IProxyListener.processProxyResponse(RequestHeader br, ResponseHeader rh) { calls.Add("response " + (int)rh.Status); }

		byte[] IProxyContentListener.processProxyContent(RequestHeader br, ResponseHeader hr, byte[] content)
		{
			// The rewritten body is two bytes longer than the origin's; the final assertion of the
			// GET test sees it at the end of the answer.
			return Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(content).Replace("origin", "listener"));
		}

		[Fact]
		public void getIsRelayedThroughListeners()
		{
			OriginServer origin = new OriginServer("HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nX-Origin: yes\r\n", "<p>origin body</p>");
			ProxyServer proxy = ProxyServer.startLocalServer();
			try
			{
				Assert.True(proxy.Started);
				proxy.addProxyListener(this);
				// Registered for text/html only, which matches the origin's content type despite
				// its charset parameter.
				proxy.addContentListener("text/html", this);
				// The request line carries the absolute URL, as a browser sends it to a proxy.
				string answer = OriginServer.Fetch(proxy.Port, "GET " + origin.Url("/page.html") + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
				origin.Wait();

				// The origin receives a request line with only the path.
				Assert.StartsWith("GET /page.html", origin.RequestHead);
				Assert.StartsWith("HTTP/1.1 200 OK", answer);
				Assert.Contains("X-Origin: yes", answer);
				Assert.EndsWith("\r\n\r\n<p>listener body</p>", answer);
				// One request call and then one response call, in that order.
				Assert.Equal(new object[]{"request /page.html", "response 200"}, calls.ToArray());
			}
			finally
			{
				proxy.Dispose();
			}
		}

		[Fact]
		public void postBodyOfWholeBlocksArrivesWhole()
		{
			OriginServer origin = new OriginServer("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\n", "ok");
			ProxyServer proxy = ProxyServer.startLocalServer();
			try
			{
				// 4096 bytes, with a distinct last byte, so a lost or repeated final byte fails
				// the comparison.
				string body = new string('x', 4095) + "y";
				string answer = OriginServer.Fetch(proxy.Port, "POST " + origin.Url("/form") + " HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: 4096\r\n\r\n" + body);
				origin.Wait();

				Assert.Equal(body, Encoding.ASCII.GetString(origin.RequestBody));
				Assert.EndsWith("\r\n\r\nok", answer);
			}
			finally
			{
				proxy.Dispose();
			}
		}

		[Fact]
		public void restartToAPortInUseGivesUp()
		{
			// Holds a free port so the proxy cannot bind it.
			TcpListener holder = new TcpListener(IPAddress.Loopback, 0);
			holder.Start();
			ProxyServer proxy = ProxyServer.startLocalServer();
			try
			{
				bool restarted = true;
				// Runs on its own thread so a hang fails through the 60 second Join instead of
				// blocking the test run; restarted starts true so the assert proves restart
				// returned false.
				Thread restart = new Thread(delegate() { restarted = proxy.restart(((IPEndPoint)holder.LocalEndpoint).Port); });
				restart.IsBackground = true;
				restart.Start();
				Assert.True(restart.Join(60000));
				Assert.False(restarted);
				// After the failed restart the proxy reports itself stopped.
				Assert.False(proxy.Started);
			}
			finally
			{
				proxy.Dispose();
				holder.Stop();
			}
		}

		[Fact]
		public void readUntilFindsAStopWhoseStartRepeats()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			using (TcpClient client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
			{
				Socket s = listener.AcceptSocket();
				// In "xaaabyz" the first try at "aa" from index 1 fails on the third character,
				// and the match starts at index 2; the result ends with the stop text, giving
				// "xaaab". Shutting down the send side means no more data will arrive.
				client.Client.Send(Encoding.ASCII.GetBytes("xaaabyz"));
				client.Client.Shutdown(SocketShutdown.Send);
				SocketBufferedReader reader = new SocketBufferedReader(ref s);
				Assert.Equal("xaaab", Encoding.ASCII.GetString(reader.readUntil("aab")));
				s.Close();
			}
			listener.Stop();
		}

		[Fact]
		public void browserRequestFromAWebRequestKeepsItsHeadersAndCookies()
		{
			// The request is never sent; it only supplies method, headers and cookies.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1/form");
			request.Method = "POST";
			request.ContentType = "text/plain";
			request.Referer = "http://127.0.0.1/";
			request.CookieContainer = new CookieContainer();
			request.CookieContainer.Add(new Cookie("id", "1", "/", "127.0.0.1"));
			// The cast of null selects the byte[] overload.
			BrowserRequest b = BrowserRequest.create(request, (byte[])null);

			Assert.Equal("1", b.Cookies["id"]);
			string head = b.createRequestToUrlHost();
			// Only ": text/plain" is checked, so the header's name is not pinned.
			Assert.Contains(": text/plain\r\n", head);
			Assert.Contains("Referer: http://127.0.0.1/\r\n", head);
			Assert.Contains("Cookie: id=1", head);
		}
	}
}
