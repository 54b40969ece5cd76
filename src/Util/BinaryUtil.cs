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

			char[] chars = new char[length];

			for (int i=0; i<length; i++)

				chars[i] = reader.ReadChar();

			reader.Close();

			// Returns null when length is 0 or when the first character read is '\0'.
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
		/// BinaryWriter.Write(string) prefixes a 7-bit encoded length, one byte for each 7 bits, so
		/// every byte ahead of the encoded text is dropped. For example, "abc" is written as
		/// 03 61 62 63 and 61 62 63 is returned.
		/// </summary>
		public static byte[] convertToBinary(string text, Encoding type)

		{

			MemoryStream mem = new MemoryStream();

			BinaryWriter writer = new BinaryWriter(mem,type);



			writer.Write(text);



			// remove the length bytes

			byte[] bytes = mem.ToArray();

			int prefix = bytes.Length-type.GetByteCount(text);

			byte[] real_bytes = new byte[bytes.Length-prefix];



			Array.Copy(bytes, prefix, real_bytes, 0, bytes.Length-prefix);



			writer.Close();

			return real_bytes;

		}

	}

}
