/*
 * Writes cookie stores into a fresh temporary folder and reads them back through the IE and
 * Netscape stored-cookie classes. It checks the parsed name, domain, path, secure flag and expiry,
 * then deletes one cookie and checks the file text left behind. Each test works in its own folder
 * from newFolder.
 */
using System;
using System.IO;
using Browsers.IE;
using Browsers.Netscape;
using Data;
using Xunit;

namespace Tests
{
	public class StoredCookieTests
	{
		// 2030-01-01 00:00 as a FILETIME, low and high halves
		private const string EXPIRES_2030 = "2684731392\n31520448\n";
		private const string CREATED = "0\n31000000\n";

		/// <summary>
		/// A GUID name gives each call a new, empty folder.
		/// </summary>
		private static string newFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void ieCookieFilesAreListedAndRewritten()
		{
			string dir = newFolder();
			string file = Path.Combine(dir, "user@example.txt");
			// Each record ends with a star line. The second record has flags 9 and the domain/path
			// example.com/shop/, which the asserts expect to split into domain example.com and
			// path /shop/, and to read as secure.
			File.WriteAllText(file, "id\n42\nexample.com/\n0\n" + EXPIRES_2030 + CREATED + "*\n"
				+ "pref\nblue\nexample.com/shop/\n9\n" + EXPIRES_2030 + CREATED + "*\n");

			IECookiesWithFileWriting stored = new IECookiesWithFileWriting(dir);
			ClassifiedCookie[] cookies = stored.getCookies();
			Assert.Equal(2, cookies.Length);
			ClassifiedCookie pref = Array.Find(cookies, c => c.getName() == "pref");
			Assert.Equal("example.com", pref.getDomain());
			Assert.Equal("/shop/", pref.getPath());
			Assert.True(pref.isSecure());
			Assert.Equal(new DateTime(2030, 1, 1), pref.getExpDate());

			// delete returns one result per cookie passed in, and afterwards only the first record
			// is left, exactly as written.
			Assert.Equal(new bool[]{true}, stored.delete(new TLSCookie[]{pref}));
			Assert.Equal("id\n42\nexample.com/\n0\n" + EXPIRES_2030 + CREATED + "*\n", File.ReadAllText(file));
		}

		[Fact]
		public void netscapeCookiesAreListedAndDeletedByLine()
		{
			string dir = newFolder();
			string file = Path.Combine(dir, "cookies.txt");
			string[] lines = {"# Netscape HTTP Cookie File", "www.example.com\tFALSE\t/\tFALSE\t1893456000\tid\t42",
				".example.org\tTRUE\t/shop\tTRUE\t1893456000\tpref\tblue"};
			File.WriteAllLines(file, lines);

			NetscapeCookies stored = new NetscapeCookies(dir);
			ClassifiedCookie[] cookies = stored.getCookies();
			Assert.Equal(2, cookies.Length);
			Assert.Equal("www.example.com", cookies[0].getDomain());
			// A leading dot on the domain field comes back as a star wildcard.
			Assert.Equal("*.example.org", cookies[1].getDomain());
			Assert.Equal("/shop", cookies[1].getPath());
			Assert.True(cookies[1].isSecure());
			Assert.Equal(new DateTime(2030, 1, 1), cookies[1].getExpDate());

			Assert.True(stored.delete(cookies[0]));
			Assert.Equal(new string[]{lines[0], lines[2]}, File.ReadAllLines(file));
			Assert.Single(stored.getCookies());
		}
	}
}
