using System;

using System.Collections.Specialized;

using System.Diagnostics;






namespace Util

{
	/// <summary>

	/// Utility methods for dealing with Internet Browsers

	/// </summary>

	public class BrowserUtil

	{

		// the array of names of Netscape's processe's in the task manager

		private static string[] NETSCAPE_PROCESSES =

			{"netscape", "netscp6", "netscp", "mozilla"};



		// the name of Netscape's cookie file (including extension)

		private const string NETSCAPE_COOKIE_FILE = "cookies.txt";



		// the name of Netscape's preferences file (including extension)

		private const string NETSCAPE_PREFS_FILE	= "prefs.js";



		// the name of the IE Process, lowercase and without the .exe extension

		// if IE ever changes name, it would make some changes in user.cs and this

		private const string IE_PROCESS = "iexplore";



		#region Netscape Constants

		// getNetscapeDirectory ---------------------------------------

		/// <summary>

		///	Returns an array of absolute path names that corrpond to profile directories

		///	of Netscape browser

		/// </summary>

		/// <returns></returns>

		private static string[] getNetscapeDirectory()

		{

			// Both roots are always returned, whether or not they exist. Their order only sets the
			// order of the results.
			string[] dirs = new string[2];

			// Netscape 7

			dirs[0] = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)+@"\Mozilla\Profiles";

			// Netscape 4

			dirs[1] = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)+@"\Netscape";



			return dirs;

		}

		#endregion



		// getFiles ---------------------------------------

		/// <summary>

		///	Returns an array of filenames (with the absolute path) of the given filenames directly

		///	beneath any of the given directories in the array specified

		///	If no files are found, an empty array is returned.

		/// </summary>

		public static string[] getFiles(string[] dir, string filename)

		{

			// dir must not be null. Results follow directory order, and null or empty lists are
			// skipped.
			StringCollection results = new StringCollection();



			// loop through all the directories

			for (int k=0; k<dir.Length; k++)

			{

				StringCollection list = FileUtil.findFile(dir[k],filename);

				if (list!=null && list.Count>0)

					results.AddRange(ListUtil.listToStringArray(list));

			}

			

			return ListUtil.listToStringArray(results);

		}



		#region IE Constants

		// getIECookieDirectory ---------------------------------------

		/// <summary>

		///	Returns an array of absolute pathnames that correspond to the

		///	IE cookie directory.

		/// </summary>

		/// <returns></returns>

		public static string[] getIECookieDirectory()

		{

			string[] dirs = new string[1];

			dirs[0] = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Cookies);



			return dirs;

		}

		#endregion



		// getCookieDirectory -------------------------------------------

		/// <summary>

		/// Attempts to find the (default) cookie files for Netscape.  There may be MULTIPLE

		/// cookie files for the browser, one for each profile.

		/// </summary>

		/// <returns>an array of absolute filenames of the cookie files,

		/// an array with a length of 0 is returned if no cookie file is found.</returns>

		public static string[] getNetscapeCookieDirectory()

		{

			return getFiles(getNetscapeDirectory(), NETSCAPE_COOKIE_FILE);

		}



		// getPrefFile ------------------------------------------------

		/// <summary>

		/// Returns the Netscape preferences files.  It should be noted (for Netscape 7)

		/// that there can be MORE than one profile

		/// preference file on the system - it really depends if the user has created more than 1 profile.

		/// IE doesn't suffer from this problem.

		/// </summary>

		public static string[] getNetscapePrefFiles()

		{

			return getFiles(getNetscapeDirectory(), NETSCAPE_PREFS_FILE);

		}



		// isNetscapeRunning -------------------------------------------

		/// <summary>

		///	Finds out if Netscape is running on the local computer

		/// </summary>

		/// <returns>true if the any netscape processes are found as outlined in the Task manager, false otherwise</returns>

		public static bool isNetscapeRunning()

		{

			Process[] process = BrowserUtil.getNetscapeProcesses();

			if (process!=null && process.Length>0)

			{

				return true;

			}

			else

				return false;

		}





		// getNetscapeProcesses -------------------------------------

		/// <summary>

		/// Returns an array of Netscape processes.  If none are found, an array with

		/// a length of 0 is returned

		/// </summary>

		public static Process[] getNetscapeProcesses()

		{

			// The search stops at the first name that has any process, so only that name's
			// processes are returned. If none match, the empty array from the last lookup is
			// returned.
			Process[] result = null;

			for (int i=0; i<NETSCAPE_PROCESSES.Length; i++)

			{

				result = Process.GetProcessesByName(NETSCAPE_PROCESSES[i]);

				if (result.Length>0)

					break;

			}

			return result;

		}



		// isIERunning ------------------------------------------------

		/// <summary>

		/// Determines if any IE windows are running.

		/// </summary>

		public static bool isIERunning()

		{

			// **** The name of the Internet Explorer process.  Seems to be the same on

			// **** most OSes, so don't worry about having a similar variable like NETSCAPE_PROCESSES

			Process[] ie = Process.GetProcessesByName(BrowserUtil.IE_PROCESS);

			

			if (ie !=null && ie.Length>0)

				return true;

			else

				return false;			

		}



		// closeNetscape ---------------------------------------

		/// <summary>

		///	closes all Netscape windows

		/// </summary>

		public static void closeNetscape()

		{

			// close netscape

			foreach(Process process in getNetscapeProcesses())

			{

				// Only processes of the first matching name are killed. Kill ends the process at
				// once, without letting it save state.
				process.Kill(); // this doesn't prompt the user

			}

		}



		// closeIE ---------------------------------------------

		/// <summary>

		/// closes all IE windows.

		/// </summary>

		public static void closeIE()

		{

			Process[] ie = Process.GetProcessesByName(BrowserUtil.IE_PROCESS);

			foreach (Process process in ie)

			{

				// Kill ends the process at once, so open pages and unsaved state are lost.
				process.Kill();

			}

		}



		public static void startIE()

		{

			// Started by name alone, so the executable has to be resolvable through the shell's
			// search.
			Process.Start(BrowserUtil.IE_PROCESS);

		}



		/// <summary>

		/// Starts the associated handle to open the url object

		/// </summary>

		public static void launchURL(string url)

		{

			// The string goes to the shell, which opens it with whatever handler is registered for
			// it.
			Process.Start(url);

		}

	}

}
