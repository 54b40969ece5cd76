using System.IO;
using System.Text;
using Util;
using Util.Collections.Specialized;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The array, byte buffer and binary text helpers that the socket reader and the dial-up
	/// proxy settings rest on.
	/// </summary>
	public class UtilTests
	{
		/// <returns>"abcd", "efgh" kept from offset 2 of its array, and "ijkl", as three fragments</returns>
		private static ByteArrayFragments threeFragments()
		{
			ByteArrayFragments f = new ByteArrayFragments();
			f.addFragment(Encoding.ASCII.GetBytes("abcd"));
			f.addFragment(Encoding.ASCII.GetBytes("xxefgh"), 2, 4);
			f.addFragment(Encoding.ASCII.GetBytes("ijkl"));
			return f;
		}

		private static string contents(ByteArrayFragments f)
		{
			return Encoding.ASCII.GetString(f.getBytes(0, f.Length));
		}

		[Fact]
		public void removeBytesAcrossFragments()
		{
			ByteArrayFragments f = threeFragments();
			f.removeBytes(0, 5);
			Assert.Equal("fghijkl", contents(f));
			f = threeFragments();
			f.removeBytes(0, 6);
			Assert.Equal("ghijkl", contents(f));
			f = threeFragments();
			f.removeBytes(2, 10);
			Assert.Equal("ab", contents(f));
		}

		[Fact]
		public void insertFragmentAnywhereUpToTheEnd()
		{
			ByteArrayFragments f = new ByteArrayFragments();
			f.insertFragment(0, Encoding.ASCII.GetBytes("abcd"));
			f.insertFragment(4, Encoding.ASCII.GetBytes("!"));
			f.insertFragment(3, Encoding.ASCII.GetBytes("xyz"));
			Assert.Equal("abcxyzd!", contents(f));
		}

		[Fact]
		public void convertToStringReadsOnlyTheLengthAsked()
		{
			Assert.Equal("bc", BinaryUtil.convertToString(new MemoryStream(Encoding.ASCII.GetBytes("abcdef")), 1, 2));
		}

		[Fact]
		public void closestObjectLowerInASortedArrayIsTheNearest()
		{
			int[] a = {1, 3, 5, 7};
			Assert.Equal(2, ArrayUtil.closestObjectLower(a, 6, false, true));
		}
	}
}
