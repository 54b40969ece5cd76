using System.IO;
using System.Text;

namespace Util
{
	public class StreamUtil
	{
		/// <summary>
		/// Useful if the stream returned represents an ASCII file and you'd like the
		/// text from the ASCII file.
		/// </summary>
		public static string readAllASCII(Stream s)
		{
			int read=0;
			byte[] buff;
			StringBuilder retval = new StringBuilder();

			if(s != null)
			{
				buff = new byte[DEFAULT_READ_BUFFER+1];
				// Reads at most DEFAULT_READ_BUFFER bytes, so the spare final byte of buff is
				// never filled.
				read = s.Read(buff, 0, DEFAULT_READ_BUFFER);
				while(read > 0)
				{
					retval.Append(Encoding.ASCII.GetString(buff,0,read));
					// Stops when the stream can no longer be read as well as at end of stream.
					read = s.CanRead ? s.Read(buff,0,DEFAULT_READ_BUFFER) : 0;
				}
			}

			return retval.ToString();
		}

		private const int DEFAULT_READ_BUFFER=3000;
	}
}
