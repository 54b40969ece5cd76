/*
 * Lists and deletes WinINet URL cache entries by calling wininet.dll through P/Invoke. getEntries
 * walks the entries matching the pattern with FindFirstUrlCacheEntry and FindNextUrlCacheEntry. It
 * reuses one unmanaged buffer, grows it when the API reports it too small, and reads only the
 * source URL and local file pointers from the head of each entry. The enumeration handle and the
 * buffer are released before the two name lists are returned. deleteEntry is static and needs no
 * instance.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Browsers.IE
{
	/// <summary>
	/// The WinINet URL cache entries whose names match a pattern (such as "cookie:").
	/// </summary>
	public class TempInetFiles
	{
		/// <summary>
		/// Win32 error set when the given buffer is smaller than the entry; size then holds the
		/// number of bytes needed.
		/// </summary>
		private const int ERROR_INSUFFICIENT_BUFFER = 122;

		/// <summary>
		/// The head of INTERNET_CACHE_ENTRY_INFO; only the two names are read.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct CacheEntryHead
		{
			public int dwStructSize;
			/// <summary>
			/// Both pointers point inside the same unmanaged buffer, so the strings are copied out
			/// before the buffer is reused or freed.
			/// </summary>
			public IntPtr lpszSourceUrlName;
			public IntPtr lpszLocalFileName;
		}

		[DllImport("wininet.dll", SetLastError=true, CharSet=CharSet.Ansi)]
		private static extern IntPtr FindFirstUrlCacheEntry(string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref int lpdwFirstCacheEntryInfoBufferSize);

		[DllImport("wininet.dll", SetLastError=true, CharSet=CharSet.Ansi)]
		private static extern bool FindNextUrlCacheEntry(IntPtr hEnumHandle, IntPtr lpNextCacheEntryInfo, ref int lpdwNextCacheEntryInfoBufferSize);

		[DllImport("wininet.dll")]
		private static extern bool FindCloseUrlCache(IntPtr hEnumHandle);

		[DllImport("wininet.dll", SetLastError=true, CharSet=CharSet.Ansi)]
		private static extern bool DeleteUrlCacheEntry(string lpszUrlName);

		private string pattern;

		public TempInetFiles(string urlPattern)
		{
			pattern = urlPattern;
		}

		/// <returns>{ the entry names, their local file paths }, matched by position</returns>
		public string[][] getEntries()
		{
			ArrayList names = new ArrayList();
			ArrayList files = new ArrayList();
			int size = 0;
			IntPtr buffer = IntPtr.Zero;
			// The first call passes a null buffer of size 0 only to learn the needed size through
			// size.
			IntPtr handle = FindFirstUrlCacheEntry(pattern, buffer, ref size);
			if (handle == IntPtr.Zero && Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
			{
				buffer = Marshal.AllocHGlobal(size);
				handle = FindFirstUrlCacheEntry(pattern, buffer, ref size);
			}
			bool more = handle != IntPtr.Zero;
			while (more)
			{
				CacheEntryHead entry = (CacheEntryHead)Marshal.PtrToStructure(buffer, typeof(CacheEntryHead));
				names.Add(Marshal.PtrToStringAnsi(entry.lpszSourceUrlName));
				files.Add(Marshal.PtrToStringAnsi(entry.lpszLocalFileName));
				// A later entry can be larger than the buffer; on that error the buffer is
				// reallocated to the new size and the call is retried once.
				more = FindNextUrlCacheEntry(handle, buffer, ref size);
				if (!more && Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
				{
					buffer = Marshal.ReAllocHGlobal(buffer, (IntPtr)size);
					more = FindNextUrlCacheEntry(handle, buffer, ref size);
				}
			}
			// Any other failure, such as running out of entries, ends the loop, after which the
			// handle and buffer are released.
			if (handle != IntPtr.Zero)
				FindCloseUrlCache(handle);
			if (buffer != IntPtr.Zero)
				Marshal.FreeHGlobal(buffer);
			return new string[][]{ (string[])names.ToArray(typeof(string)), (string[])files.ToArray(typeof(string)) };
		}

		public static bool deleteEntry(string name)
		{
			return DeleteUrlCacheEntry(name);
		}
	}
}
