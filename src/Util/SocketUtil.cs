using Util.Net.Sockets;
using System;
using System.Net.Sockets;
using System.Windows.Forms;
namespace Util
{
	public class SocketUtil
	{
		private const int DEFAULT_READ_BUFFER=2048;

		/// <returns>All the bytes remaining on the socket "right now", that is,
		/// this is simply all the bytes in the buffer when you call this function</returns>
		/// <exception>If the socket is not connected</exception>
		public static byte[] socketReadAll(ref Socket s)
		{
			if (s == null || s.Connected==false)
			{
				throw new System.ArgumentException("socket was null or not connected", "s");
			}

			byte[] sbuff = new byte[DEFAULT_READ_BUFFER];
			
			int cnt = 0;
			// This first receive blocks until some data arrives, even if nothing is waiting yet.
			cnt = s.Receive(sbuff, sbuff.Length, SocketFlags.None);

			System.Collections.ArrayList bytesRead = new System.Collections.ArrayList();
			System.Collections.ArrayList cntRead = new System.Collections.ArrayList();

			bytesRead.Add(sbuff);
			cntRead.Add(cnt);

			int totalRead = cnt;

			// After that, only data already waiting is read; the loop never waits for more.
			while(s.Available >0)
			{
				sbuff = new byte[DEFAULT_READ_BUFFER];
				cnt = s.Receive(sbuff, sbuff.Length, SocketFlags.None);
				bytesRead.Add(sbuff);
				cntRead.Add(cnt);

				totalRead+=cnt;
			}

			//create the array to fill
			byte[] retval = new byte[totalRead];

			cnt=0;
			// Each chunk's real count is copied, not the full buffer, so the unused tails of the
			// 2048-byte buffers are left out.
			for(int i=0; i<cntRead.Count; i++)
			{
				byte[] cbytes = (byte[])(bytesRead[i]);
				int ci = (int)(cntRead[i]);
				Array.Copy(cbytes, 0, retval, cnt, ci);
				cnt+=ci;
			}

			return retval;
		}
	}
}
