using System;
using System.Collections;
using System.Text;
using Proxy;
using Proxy.Http;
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
				proxy.addContentListener("text/html", this);
				string answer = OriginServer.Fetch(proxy.Port, "GET " + origin.Url("/page.html") + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
				origin.Wait();

				Assert.StartsWith("GET /page.html", origin.RequestHead);
				Assert.StartsWith("HTTP/1.1 200 OK", answer);
				Assert.Contains("X-Origin: yes", answer);
				Assert.EndsWith("\r\n\r\n<p>listener body</p>", answer);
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
	}
}
