using Util;
using Util.Collections.Specialized;
using System;
using System.Net.Sockets;
using System.Text;
namespace Util.Net.Sockets
{
	/// <summary>
	/// Allows the user to read from a socket in a buffered fashion.
	/// 
	/// Note that this class is not thread safe.
	/// </summary>
	public class SocketBufferedReader
	{
		/// <summary>
		/// One shared empty array stands for "no leftover", so leftover is never null.
		/// </summary>
		private static byte[] NO_LEFTOVER = new byte[0];
		private const int DEFAULT_READ_BUFFER = 2048;

		/// <summary>
		/// Wraps the passed in socket.
		/// </summary>
		/// <param name="s">Valid socket to wrap</param>
		public SocketBufferedReader(ref Socket s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			socket = s;
			leftover = NO_LEFTOVER;
		}

		/// <returns>Total number of bytes available in all buffers, all extraneous data as well as the socket's own buffer now</returns>
		public int Available { get { return (leftover.Length + socket.Available); } }

		/// <returns>True if we have more data remaining (its either available right now,
		/// or has already been read in)</returns>
		public bool hasMore()
		{
			// Leftover counts as remaining data even when the socket itself holds nothing.
			return (leftover.Length > 0 || socket.Available > 0);
		}

		/// <returns>All the bytes remaining on the socket "right now", that is,
		/// this is simply all the bytes in the buffer when you call this function</returns>
		/// <exception>If the socket is not connected</exception>
		public byte[] readAll()
		{
			int cnt = 0;

			if (socket.Connected == false)
			{
				throw new SocketException();
			}

			ByteArrayFragments frags = new ByteArrayFragments();
			// Leftover bytes come first so the result stays in stream order.
			if (leftover.Length > 0)
			{
				frags.addFragment(leftover);
				leftover = NO_LEFTOVER;
			}

			// Only data already waiting is read; this never waits for more to arrive.
			while (socket.Available > 0)
			{
				byte[] sbuff = new byte[DEFAULT_READ_BUFFER];
				cnt = socket.Receive(sbuff, sbuff.Length, SocketFlags.None);
				frags.addFragment(sbuff, cnt);
			}

			// An empty result is the shared empty array, not a new one.
			byte[] retval = frags.Length > 0 ? frags.getBytes() : NO_LEFTOVER;
			return retval;
		}

		/// <summary>
		/// Reads the requested number of bytes.
		/// </summary>
		/// <param name="amount">Number of bytes requested</param>
		/// <returns>Data requested, it will block until that amount is available, however
		/// if the connection on the socket is closed during a read, this will just return
		/// whatever had been read up till that point so far, possibly an empty array.
		/// This is to say that you will ***STILL*** have to check socket.Connected
		/// after every call to this method!!</returns>
		public byte[] read(int amount)
		{
			if (amount <= 0)
			{
				throw new ArgumentException("must be greater than 0", "amount");
			}

			ByteArrayFragments newdata = new ByteArrayFragments();

			int cnt = 1;
			// Stops once enough bytes are held or a receive returns 0 (closed or failed), so fewer
			// than amount may come back.
			while (cnt > 0 && newdata.Length < amount)
			{
				byte[] buff = null;
				// Leftover is used up before any new receive, keeping byte order intact.
				if (leftover.Length > 0)
				{
					buff = leftover;
					cnt = leftover.Length;
					leftover = NO_LEFTOVER;
				}
				else
				{
					buff = new byte[DEFAULT_READ_BUFFER];
					try
					{
						cnt = socket.Receive(buff, buff.Length, SocketFlags.None);
					}
					catch (SocketException)
					{ //socket in error state, so no more data
						cnt = 0;
					}
				}

				if (cnt > 0)
				{
					newdata.addFragment(buff, cnt);
				}
			}

			int len = newdata.Length < amount ? newdata.Length : amount;
			byte[] retval = len > 0 ? newdata.getBytes(0, len) : (new byte[0]);
			// Bytes read past the requested amount are kept for the next call; e.g. asking 10 when
			// 2048 arrived keeps 2038.
			leftover = newdata.Length == len ? NO_LEFTOVER : newdata.getBytes(len);
			return retval;
		}

		/// <param name="stop">Bytes to stop reading after encountering</param>
		/// <returns>All bytes read, including the stop when the
		/// stop occurs, or whatever was read if the socket closed while waiting.</returns>
		public byte[] readUntil(byte[] stop)
		{
			return readUntilAny(new byte[][] { stop });
		}

		/// <summary>
		/// Reads all bytes to one of the delimeters, or everything read if none of the
		/// delimiters match before the data runs out.  Useful when you have two or more possiblities
		/// of a delimeter, e.g. newline vs. linefeed
		/// </summary>
		public byte[] readUntilAny(byte[][] stops)
		{
			if (stops == null)
			{
				throw new ArgumentNullException("stops");
			}

			if (stops.Length <= 0)
			{
				throw new ArgumentException("must be greater than 0", "stops");
			}

			for (int i = 0; i < stops.Length; i++)
			{
				if (stops[i] == null || stops[i].Length == 0)
				{
					throw new ArgumentException("cannot contain null or empty arrays", "stops");
				}
			}

			/*One matching offset per stop array, counting how many of its
			 * bytes have been matched so far*/
			int[] off = new int[stops.Length];
			// Every stop starts with zero bytes matched.
			off.Initialize();

			ByteArrayFragments newdata = new ByteArrayFragments();
			int cnt = 0;
			int got = 1;
			// Keeps reading until a stop completes or a receive yields no bytes (closed or failed
			// socket).
			while (cnt == 0 && got > 0)
			{
				byte[] buff;

				// Bytes kept from an earlier call are scanned before the socket is read again, so
				// nothing is skipped.
				if (leftover.Length > 0)
				{
					buff = leftover;
					got = buff.Length;
					leftover = NO_LEFTOVER;
				}
				else
				{
					buff = new byte[DEFAULT_READ_BUFFER];
					try
					{
						got = socket.Receive(buff, buff.Length, SocketFlags.None);
					}
					catch (SocketException)
					{ //socket in error state, so no more data
						got = 0;
					}
				}

				for (int newBufferOffset = 0;
						cnt == 0 && newBufferOffset < got;
						newBufferOffset++)
				{
					byte bByte = buff[newBufferOffset];
					for (int stopsIdx = 0;
						cnt == 0 && stopsIdx < off.Length;
						stopsIdx++)
					{
						byte[] stop = stops[stopsIdx];
						// The new offset is the longest start of the stop that the bytes matched so
						// far, then this byte, end with: one more on a match, else a shorter start,
						// so "aab" after "aaa" keeps "aa".
						int matched = off[stopsIdx], m = matched + 1;
						while (m > 0 && !(stop[m - 1] == bByte && BitConverter.ToString(stop, 0, m - 1) == BitConverter.ToString(stop, matched - m + 1, m - 1)))
							m--;
						off[stopsIdx] = m;

						// A completed stop sets cnt to the total byte count through the stop's
						// last byte, e.g. 10 bytes already held plus offset 4 gives 15; that ends
						// both scan loops and the read loop.
						cnt = (off[stopsIdx] == stops[stopsIdx].Length) ? (newdata.Length + newBufferOffset + 1) : 0;
					}
				}

				if (got > 0)
				{
					// The whole buffer is stored, even past the stop, so the bytes after the stop
					// survive as leftover.
					newdata.addFragment(buff, got);
				}
			}

			// With no stop found before the data ran out, everything read is returned and nothing
			// is kept.
			cnt = cnt == 0 ? newdata.Length : cnt;
			byte[] retval = cnt > 0 ? newdata.getBytes(0, cnt) : new byte[0];
			leftover = cnt == newdata.Length ? NO_LEFTOVER : newdata.getBytes(cnt);
			return retval;
		}

		public byte[] readUntil(string stop)
		{
			return readUntil(stop, Encoding.UTF8);
		}

		/// <param name="stop"></param>
		/// <param name="encoding"></param>
		/// <returns>From beginning to and including the stopping poing</returns>
		public byte[] readUntil(string stop, Encoding encoding)
		{
			if (stop == null)
			{
				throw new ArgumentNullException("stop");
			}
			if (stop.Length == 0)
			{
				throw new ArgumentException("cannot be the empty string", "stop");
			}

			if (encoding == null)
			{
				throw new ArgumentNullException("encoding");
			}

			// The stop is matched on its encoded bytes, so the encoding must match that of the
			// incoming data.
			byte[] stopBytes = encoding.GetBytes(stop);
			return readUntilAny(new byte[][] { stopBytes });
		}

		public byte[] readUntilAny(string[] stops)
		{
			return readUntilAny(stops, Encoding.UTF8);
		}

		public byte[] readUntilAny(string[] stops, Encoding encoding)
		{
			if (stops == null)
			{
				throw new ArgumentNullException("stops");
			}

			if (stops.Length == 0)
			{
				throw new ArgumentException("array length must be greater than 0", "stops");
			}

			if (encoding == null)
			{
				throw new ArgumentNullException("encoding");
			}

			byte[][] stopPatterns = new byte[stops.Length][];
			for (int i = 0; i < stops.Length; i++)
			{
				if (stops[i] == null || stops[i].Length == 0)
				{
					throw new ArgumentException("array cannot contains null or empty strings", "stops");
				}

				stopPatterns[i] = encoding.GetBytes(stops[i]);
			}
			return readUntilAny(stopPatterns);
		}

		/// <summary>
		/// Allows extra bytes that have been read to be returned
		/// and usable, since we have to do some buffering.
		/// </summary>
		private byte[] leftover;
		private Socket socket;
	}
}
