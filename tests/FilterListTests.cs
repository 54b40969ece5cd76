/*
 * Tests the cookie filter lists: HostName pattern matching, ExtFilterManager's accept,
 * session-only and reject lists with their ranking of the most specific match and their listener
 * events, saving and loading through CookieAddressFile, and TLSCookie's classification of ad
 * hosts. The class is itself a list listener and records each added or removed event as text in
 * events, so the order of notifications can be asserted.
 */
using System;
using System.Collections;
using System.IO;
using Data;
using FilterLists.Ext;
using Persistance;
using Xunit;

namespace Tests
{
	public class FilterListTests : IExtListsListener
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so this starts empty in every test.
		/// </summary>
		private ArrayList events = new ArrayList();

		void IExtListsListener.filterLists_ItemAdded(ExtFilterManager m, CookieAddress ca, ExtCookieAction list) { events.Add("added " + ca + " " + list); }
		void IExtListsListener.filterLists_ItemRemoved(ExtFilterManager m, CookieAddress ca, ExtCookieAction list) { events.Add("removed " + ca + " " + list); }
		/// <summary>
		/// Ignored; no test here empties the lists.
		/// </summary>
		void IExtListsListener.filterLists_PriorToEmpty(ExtFilterManager m) { }

		/// <summary>
		/// Tests pass a null name for an entry that covers every cookie of the host.
		/// </summary>
		private static CookieAddress address(string host, string name)
		{
			return new CookieAddress(new HostName(host), name);
		}

		[Fact]
		public void hostPatternsMatchHostsIgnoringCase()
		{
			// A leading and trailing wildcard matches a subdomain, the bare domain and any ending,
			// but not an unrelated host.
			HostName ads = new HostName("*.doubleclick.*");
			Assert.True(ads.contains("ad.doubleclick.net"));
			Assert.True(ads.contains("doubleclick.net"));
			Assert.False(ads.contains("example.org"));
			// Without wildcards a host matches ignoring case and only as a whole name, so a
			// subdomain does not match.
			HostName plain = new HostName("www.Example.com");
			Assert.False(plain.isWild());
			Assert.True(plain.contains("WWW.example.COM"));
			Assert.False(plain.contains("a.www.example.com"));
			// An empty host and one holding ";" are refused; ";" is the separator between host and
			// cookie name in the text that CookieAddress.parse reads.
			Assert.ThrowsAny<ArgumentException>(() => new HostName(""));
			Assert.ThrowsAny<ArgumentException>(() => new HostName("a.com;x"));
		}

		[Fact]
		public void characterizeTakesTheMostSpecificEntry()
		{
			ExtFilterManager m = new ExtFilterManager();
			m.addAccept(address("*.example.com", null));
			m.addReject(CookieAddress.parse("www.example.com;id"));
			// The exact host with a cookie name ranks above the wildcard, so reject wins;
			// shop.example.com matches only the wildcard.
			Assert.Equal(ExtCookieAction.REJECT, m.characterize(address("www.example.com", "id")));
			Assert.Equal(ExtCookieAction.ACCEPT, m.characterize(address("shop.example.com", "x")));
			Assert.Equal(ExtCookieAction.NONE, m.characterize(address("example.org", "id")));
			// contains looks up an entry exactly as listed, without pattern matching, so only the
			// literal wildcard address is found.
			Assert.Equal(ExtCookieAction.NONE, m.contains(address("shop.example.com", null)));
			Assert.Equal(ExtCookieAction.ACCEPT, m.contains(address("*.example.com", null)));

			// an empty cookie name is no name, so that entry ranks as a plain host, below a named pattern
			m.addSessionOnly(address("mail.example.com", ""));
			// A named wildcard entry outranks the unnamed exact host entry above, giving REJECT
			// for mail.example.com with cookie y.
			m.addReject(address("*.example.com", "y"));
			Assert.Equal(ExtCookieAction.REJECT, m.characterize(address("mail.example.com", "y")));
		}

		[Fact]
		public void addingToAnotherListMovesTheAddress()
		{
			ExtFilterManager m = new ExtFilterManager();
			m.addAccept(address("a.com", null));
			// Registered after the first add, so only the events of the move are recorded.
			m.addListsListener(this);
			// Moving an address to another list removes it from the old list, with its event,
			// before adding it to the new one.
			m.addReject(address("a.com", null));
			Assert.Equal(new object[]{"removed a.com ACCEPT", "added a.com REJECT"}, events.ToArray());
			Assert.Empty(m.getAccepts());
			Assert.Single(m.getRejects());
			// Adding with NONE and adding null leave the lists unchanged and raise no events, so
			// the count stays at 2.
			m.add(address("b.com", null), ExtCookieAction.NONE);
			m.addSessionOnly((CookieAddress)null);
			Assert.Equal(2, events.Count);
		}

		[Fact]
		public void listsSurviveTheListFiles()
		{
			ExtFilterManager m = new ExtFilterManager();
			m.addAccept(new CookieAddress[]{address("a.com", null), address("*.b.com", "id")});
			m.addSessionOnly(address("c.com", null));
			m.addReject(address("*.ads.*", null));
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			// One file for each list; each is written with overwrite and read back into a fresh
			// manager.
			CookieAddressFile[] files = {new CookieAddressFile(Path.Combine(dir, "accept.dat")),
				new CookieAddressFile(Path.Combine(dir, "session.dat")), new CookieAddressFile(Path.Combine(dir, "reject.dat"))};
			files[0].overwrite(m.getAccepts());
			files[1].overwrite(m.getSessionOnly());
			files[2].overwrite(m.getRejects());

			ExtFilterManager read = new ExtFilterManager();
			read.addAccept(files[0].getCookieAddresses());
			read.addSessionOnly(files[1].getCookieAddresses());
			read.addReject(files[2].getCookieAddresses());
			// Array equality compares element by element, so each list must come back in the same
			// order with equal addresses, including the wildcard and named entries.
			Assert.Equal(m.getAccepts(), read.getAccepts());
			Assert.Equal(m.getSessionOnly(), read.getSessionOnly());
			Assert.Equal(m.getRejects(), read.getRejects());
		}

		[Fact]
		public void adHostsAreClassifiedAsAds()
		{
			// A doubleclick host is expected to be classified as an ad with certain rating.
			Classification c = TLSCookie.classify(new TLSCookie("ad.doubleclick.net", "/", "id", "1", false));
			Assert.Equal(CookieType.AD, c.getType());
			Assert.Equal(RatingLevel.CERTAIN, c.getRating());
		}
	}
}
