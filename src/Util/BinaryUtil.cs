using System;

using System.IO;

using System.Text;



namespace Util 

{

	/// <summary>

	/// Utility methods for dealing with writing and reading binary files from a file

	/// </summary>

	public class BinaryUtil

	{

		public static string convertToString(Stream s, int position, int length)

		{

			return convertToString(s, Encoding.ASCII, position, length);

		}

		

		/// <summary>
		/// position is a byte offset into s. Closing the reader also closes s, so the stream cannot
		/// be reused afterwards.
		/// </summary>
		public static string convertToString(Stream s, Encoding type, int position, int length)

		{

			BinaryReader reader = new BinaryReader(s,type);

			reader.BaseStream.Position = position;

			char[] chars = new char[reader.BaseStream.Length-reader.BaseStream.Position];

			for (int i=0; i<length; i++)

				chars[i] = reader.ReadChar();

			reader.Close();

			// Returns null when nothing remains after position or when the first character read is
			// '\0'.
			if (chars.Length == 0 || chars[0] == 0)

				return null;

			else

				return new String(chars); 

		}



		public static byte[] convertToBinary(string text)

		{

			return convertToBinary(text, Encoding.ASCII);

		}



		/// <summary>
		/// BinaryWriter.Write(string) prefixes a 7-bit encoded length. Dropping exactly one byte
		/// only works while the encoded text is under 128 bytes. For example, "abc" is written as
		/// 03 61 62 63 and 61 62 63 is returned.
		/// </summary>
		public static byte[] convertToBinary(string text, Encoding type)

		{

			MemoryStream mem = new MemoryStream();

			BinaryWriter writer = new BinaryWriter(mem,type);



			writer.Write(text);



			// remove the length byte

			byte[] bytes = mem.ToArray();

			byte[] real_bytes = new byte[bytes.Length-1];



			Array.Copy(bytes, 1, real_bytes, 0, bytes.Length-1);



			writer.Close();

			return real_bytes;

		}

	}

}
