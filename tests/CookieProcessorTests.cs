/*
 * Tests CookieProcessor's static page filters, which comment out script writes to document.cookie
 * in a byte buffer or a string, or strip script elements entirely, and ResponseHeader's reading
 * and writing of Set-Cookie headers. Each filter takes its buffer by ref, replaces the caller's
 * variable with the rewritten text and returns how many changes it made.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using CCCore;
using Proxy.Http;
using Xunit;

namespace Tests
{
	public class CookieProcessorTests
	{
		[Fact]
		public void scriptCookieWritesAreCommentedOut()
		{
			// Three uses of document.cookie: a read, an assignment and a comparison; only the
			// assignment is counted and commented out.
			string page = "<html><script>\nvar x = document.cookie;\ndocument.cookie=\"a=b; path=/\";\nif(document.cookie==\"\") x=1;\n</script></html>";
			byte[] bytes = Encoding.ASCII.GetBytes(page);
			int removed = CookieProcessor.doublyImprovedJavascriptCookieFiltering(ref bytes);
			string filtered = Encoding.ASCII.GetString(bytes);

			Assert.Equal(1, removed);
			// Pins the exact text the byte filter produces, including where the comment markers
			// start and end within the line.
			Assert.Contains("\n/*cument.cookie=\"a=b; path=*/;\n", filtered);
			Assert.Contains("var x = document.cookie;", filtered);
			Assert.Contains("if(document.cookie==\"\")", filtered);
		}

		[Fact]
		public void removeAllJavaScriptEmptiesEveryScript()
		{
			// Two script elements, one with an attribute, are removed; "<scripts>" is a different
			// tag name and stays.
			string page = "<p>a</p><script>x=1;</script><p>b</p><script type=\"t\">y=2;</script><scripts>";
			Assert.Equal(2, CookieProcessor.removeAllJavaScript(ref page));
			Assert.Equal("<p>a</p><p>b</p><scripts>", page);

			// a script tag written by an earlier script went with it
			page = "<p>a</p><script>document.write(\"<script src=x>\");</script><p>b</p>";
			Assert.Equal(1, CookieProcessor.removeAllJavaScript(ref page));
			Assert.Equal("<p>a</p><p>b</p>", page);
		}

		[Fact]
		public void htmlScriptCookieWritesAreCommentedOutInTextOrder()
		{
			// Five assignments over three scripts, one of them empty, including an alias d.cookie
			// and window.document.cookie; each statement is wrapped whole, in text order.
			string page = "<script>\ndocument.cookie=\"a=1\";\ndocument.cookie=\"b=2\";\n</script><script></script><script>\n"
				+ "var d=document;\nd.cookie=\"c=3\";\ndocument.cookie=\"e=5\";\nwindow.document.cookie=\"f=6\";\n</script>";
			Assert.Equal(5, CookieProcessor.removeHtmlJavaScriptCookies(ref page));
			Assert.Equal("<script>\n/*document.cookie=\"a=1\";*/\n/*document.cookie=\"b=2\";*/\n</script><script></script><script>\n"
				+ "var d=document;\n/*d.cookie=\"c=3\";*/\n/*document.cookie=\"e=5\";*/\n/*window.document.cookie=\"f=6\";*/\n</script>", page);
		}

		[Fact]
		public void secureFlagIsReadWhereverItStands()
		{
			// The secure flag sits between other attributes in the first cookie; the second has
			// HttpOnly but no secure.
			ResponseHeader header = ResponseHeader.parse("HTTP/1.1 200 OK\r\nSet-Cookie: a=1; secure; path=/\r\nSet-Cookie: b=2; path=/; HttpOnly\r\n\r\n");
			Assert.True(header.Cookies[0].Secure);
			Assert.False(header.Cookies[1].Secure);
		}

		[Fact]
		public void rejectedCookieDateIsReadableInAnyCulture()
		{
			// The thread culture is saved and restored in finally because it stays on the thread
			// for whatever runs next.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Under de-DE, culture-dependent formatting would give German day and month names; the
			// header must still say "Mon" and "Jan".
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				ResponseHeader header = new ResponseHeader(new Version(1, 1), HttpStatusCode.OK, "OK");
				Cookie cookie = new Cookie("id", "1");
				cookie.Expires = DateTime.MinValue;
				header.Cookies = new Cookie[]{cookie};
				Assert.Contains("Set-Cookie: id=1; expires=Mon, 01-Jan-0001 00:00:00 GMT\r\n", header.ToString());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
