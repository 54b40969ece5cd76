using System.Collections.Specialized;
using System.IO;

namespace Util
{
	public class FileUtil
	{
		public static string getFileContents(string path)
		{
			using(StreamReader r = new StreamReader(path))
			{
				return r.ReadToEnd();
			}
		}

		/// <param name="overwrite">true replaces the file, false appends to it</param>
		public static void writeFileContents(string path, string text, bool overwrite)
		{
			using(StreamWriter w = new StreamWriter(path, !overwrite))
			{
				w.Write(text);
			}
		}

		/// <returns>Every file of that name below dir, subfolders included; empty when dir is
		/// missing</returns>
		public static StringCollection findFile(string dir, string name)
		{
			StringCollection found = new StringCollection();
			if(Directory.Exists(dir))
				found.AddRange(Directory.GetFiles(dir, name, SearchOption.AllDirectories));
			return found;
		}
	}
}
