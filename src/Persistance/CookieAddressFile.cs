using System;
using System.IO;
using System.Collections;
using System.Text;

using Data;

namespace Persistance
{
    
	/// <summary>
	/// Persistance class to store a set of cookie Addresses as a line-delimited file
	/// Only accesses the highest level persistance I/O (i.e. StreamReader/Writer)
	/// </summary>
	public class CookieAddressFile
	{
		/// <summary> Constructs a new CookieAddressFile from the specified file (Creates the file if
		/// it doesn;t already exist)
		/// 
		/// </summary>
		/// <param name="file_path">the path to the file to use.
		/// </param>
		public CookieAddressFile(System.String file_path)
		{
			// The file is created here if it does not exist yet.
			setFilePath(file_path);
		}

		/// <summary> Redirects IO access to the file specified by the parameter
		/// 
		/// </summary>
        /// <param name="file_path">the path to the file to use;  Creates the file if it
		/// doesn;t already exist.
		/// </param>
		/// <seealso cref="CookieAddressFile(System.String)">
		/// </seealso>
		public void  setFilePath(System.String file_path)
		{
			file_name = file_path;
			// Opening a writer with append false creates an empty file; closing it at once leaves
			// that empty file on disk.
			if (!isValidFile())
			{
				System.IO.StreamWriter writer = null;
				try
				{
					writer = getStreamWriter(false);
                }
				finally
				{
					closeStreamWriter(writer);
				}
			}
		}

		/// <summary> Returns the file that this CookieAddressFile is accessing to get and set the cookie
		/// settings
		/// 
		/// </summary>
		/// <returns> The pathname of the persistance repository for CookieAddresses
		/// </returns>
		public System.String getFilePath()
		{
			return file_name;
		}

		/// <summary> Validation method for determining if the file specified is a valid one
		/// 
		/// </summary>
		/// <returns> TRUE only if this CookieAddressFile is valid and ready to be accessed
		/// </returns>
		public bool isValidFile()
		{
            return File.Exists(file_name);
		}

        /// <summary>
        /// Truncates the file to empty, or creates it. Returns true once the writer opened; an open
        /// failure throws rather than returning false.
        /// </summary>
        public bool reCreateFile()
        {
            bool result = false;
            System.IO.StreamWriter writer = null;
            try
            {
                writer = getStreamWriter(false);
                result = (writer != null);
            }
            finally
            {
                closeStreamWriter(writer);
            }
            return result;
        }

		/// <summary> Parses out the CookieAddresses stored in the repository file
		/// 
		/// </summary>
		/// <returns> An array of CookieAddress objects that are stored in the repository
		/// file
		/// </returns>
		/// <seealso cref="data.CookieAddress">
		/// </seealso>
		public CookieAddress[] getCookieAddresses()
		{
			System.Collections.ArrayList rv = new System.Collections.ArrayList();
			System.IO.StreamReader file = null;
			try
			{
				System.String line = null;
				file = getStreamReader();
				if (file != null)
				{
					line = file.ReadLine();
					while (line != null)
					{
						// Lines are trimmed before the comment test, so an indented "#" line is
						// still skipped.
						line = line.Trim();
						if ((line != null) && (line.Length > 0) && !line.StartsWith(COMMENT))
						{
							// Each line goes through CookieAddress.parse, which does not throw on
							// malformed hosts here; such lines become addresses as given.
							CookieAddress address = CookieAddress.parse(line);
							rv.Add(address);
						}
						line = file.ReadLine();
					}
				}
			}
			finally
			{
				// The reader is closed even if parsing throws partway through.
				closeStreamReader(file);
			}

			// An absent or empty file gives an empty array, not null.
			CookieAddress[] return_value = new CookieAddress[rv.Count];
			rv.CopyTo(return_value);
			return return_value;
		}

		/// <summary> Appends a CookieAddress to the repository file
		/// 
		/// </summary>
		/// <param name="address">the address to write out
		/// </param>
		/// <param name="return">TRUE if write succeeded.  If method returns false ACCESS
		/// IO ERROR has occured.
		/// </param>
		/// <seealso cref="data.CookieAddress.toString">
		/// </seealso>
		public bool appendCookieAddress(CookieAddress address)
		{
			// Throws if address is null.
			return appendString(address.ToString());
		}

		/// <summary> Appends a comment to the repository file
		/// 
		/// </summary>
		/// <param name="comment">the comment.
		/// </param>
		/// <param name="return">TRUE if write succeeded.  If method returns false ACCESS
		/// IO ERROR has occured.
		/// </param>
		public bool appendComment(System.String comment)
		{
			// Comments are written as "# text"; getCookieAddresses skips them, so they never come
			// back as addresses.
			return appendString(COMMENT + " " + comment);
		}

		/// <summary> Writes the given CookieAddress objects to the repository file, deleting 
		/// all that was there beforehand in the process!
		/// 
		/// </summary>
		/// <param name="addrs">the addresses to write out
		/// </param>
		public bool overwrite(CookieAddress[] addrs)
		{
			bool return_value = false;
			System.IO.StreamWriter writer = null;
			try
			{
				// Opening with append false truncates the file before any address is written, so a
				// failure later in the loop leaves a partial file.
				writer = getStreamWriter(false);
				if ((writer != null) && (addrs != null))
				{
                    return_value = true;
					// Each ToString goes through the same form parse reads; a null element throws.
					for (int i = 0; i < addrs.Length; i++)
						return_value = append(addrs[i].ToString(), writer);
				}
				else
					throw new System.Exception("Couldn't write to file '" + file_name + "'");
			}
			finally
			{
				closeStreamWriter(writer);
			}
			// Returns true for an empty array; the file is then left empty.
			return return_value;
		}

		/// <summary> Well formed print method to indicate the state the file is in
		/// 
		/// </summary>
		public override System.String ToString()
		{
			System.Text.StringBuilder buff = new System.Text.StringBuilder();
			System.IO.StreamReader reader = null;
			System.IO.StreamWriter writer = null;
			buff.Append("File name: " + getFilePath() + "\n");
			buff.Append("Is valid file: " + isValidFile() + "\n");
			buff.Append("Can read from: ");
			// Reads are probed only by opening; nothing is read from the file.
			reader = getStreamReader();
			buff.Append((reader != null) + "\n");
			closeStreamReader(reader);
			buff.Append("Can write to: ");
			// The write probe opens in append mode so printing the state never truncates the file;
			// it does create the file if it is missing.
			writer = getStreamWriter(true);
			buff.Append((writer != null) + "\n");
			closeStreamWriter(writer);
			return buff.ToString();
		}

		/// <summary> Goes and appends the given String to the repository file
		/// 
		/// </summary>
		/// <returns>TRUE if append succeeded.  FALSE if IO error occured
		/// </returns>
		private bool appendString(System.String append)
		{
			bool return_value = false;
			System.IO.StreamWriter writer = null;
			try
			{
				// Append mode, so earlier lines are kept.
				writer = getStreamWriter(true);
				return_value = this.append(append, writer);
			}
			finally
			{
				closeStreamWriter(writer);
			}
			return return_value;
		}

		/// <summary> Opens a reader on the specified file if it exists.  Call setFilePath(String) before this method in
		/// order to tell this CookieAddressFile where IO should be redirected to.
		/// </summary>
		private System.IO.StreamReader getStreamReader()
		{
			System.IO.StreamReader reader = null;
			// Returns null rather than throwing when the file is missing, which callers treat as
			// "nothing to read".
			if (isValidFile())
				reader = new System.IO.StreamReader(file_name);
			return reader;
		}

		/// <summary> Opens a writer on the specified file.  Call setFilePath(String) before this method in
		/// order to tell this CookieAddressFile where IO should be redirected to.
		/// </summary>
		/// <param name="append">TRUE to append to the file, FALSE to overwrite it
		/// </param>
		private System.IO.StreamWriter getStreamWriter(bool append)
		{
			System.IO.StreamWriter writer = null;
			// The constructor creates the file when missing and throws on a bad path or denied
			// access; it never returns null.
			writer = new System.IO.StreamWriter(file_name, append);
			return writer;
		}

		/// <summary> Closes the given reader if it isn;t null
		/// 
		/// </summary>
		private void closeStreamReader(System.IO.StreamReader reader)
		{
			if (reader != null)
				reader.Close();
		}

		/// <summary> Closes the given writer if it isn;t null
		/// 
		/// </summary>
		private void  closeStreamWriter(System.IO.StreamWriter writer)
		{
			if (writer != null)
				writer.Close();
		}

		/// <summary> Writes the given String to disk using the given Writer.  Is okay to call with
		/// null Writer.
		/// 
		/// </summary>
		private bool append(System.String s, System.IO.StreamWriter writer)
		{
			bool return_value = false;
			if ((writer != null) && (s != null))
			{
				writer.WriteLine(s);
				return_value = true;
			}
			return return_value;
		}

		/// <summary> Delimiter string for making Comment lines (starting w/ this delimiter) into
		/// shell-like comments
		/// </summary>
		private static System.String COMMENT = "#";
		/// <summary> The file that this object is currently pointing to for IO
		/// </summary>
		private System.String file_name = null;
	}
}
