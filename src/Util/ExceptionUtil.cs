#define DEBUG
#undef TRACE
#undef PRIVACYX

using System;
using System.Runtime;
using System.Security.Principal;

namespace Util
{
	/// <summary>
	/// Utility methods for Exception dependant code
	/// </summary>
	public class ExceptionUtil
	{
		/// <summary>
		/// NEW_LINE must match the separator used when joining, or the indentation below misses
		/// nested lines.
		/// </summary>
		private const string
			INNER_INDENT = "     ",
			NEW_LINE = "\r\n",
			INNER_SEPARATOR = "----- inner exception ---->";

        //------------------------
        // PUBLIC METHODS
        //

		/// <summary>
		/// Returns a prettier string rep of the given exception, 
		/// good for log file logging
		/// </summary>
        /// <param name="e">Exception</param>
		public static string toString(Exception e) 
		{
			return toString(e, true);
		}


		/// <summary>
		/// Returns a prettier string rep of the given exception, 
		/// good for log file logging
		/// </summary>
        /// <param name="e">Exception</param>
		/// <param name="stacktrace">whether the stacktrace is printed out</param>
		public static string toString(Exception e, bool stacktrace) 
		{
			return toString(e, stacktrace, true);
		}

	
		/// <summary>
		/// Returns a prettier string rep of the given exception, 
		/// good for log file logging
		/// </summary>
        /// <param name="e">Exception</param>
		/// <param name="stacktrace">whether the stacktrace is printed out</param>
		/// <param name="inner">whether the inner exceptions are printed out</param>
		public static string toString(Exception e, bool stacktrace, bool inner) 
		{
			string s = string.Empty;

			if(e != null) 
			{
				//
				// extract the details for this exception
				string[] strs = new string[1 + (stacktrace ? 1 : 0) + (inner ? 2 : 0)];
				strs[0] = e.GetType().FullName + ":  " + e.Message;
				if(stacktrace) 
					strs[1] = e.StackTrace;
			
				//
				// now recurse for the inner exceptions
				if(inner && e.InnerException != null) 
				{
					int index = stacktrace ? 2 : 1;
					strs[index] = INNER_SEPARATOR;

					// Recursion always asks for inner exceptions, so the whole chain is printed
					// even though only this level checked the inner flag.
					string temp = toString(e.InnerException, stacktrace, true);
					// Indenting after every CRLF shifts each nested level one more step, e.g. the
					// second inner exception starts with ten spaces.
					temp = INNER_INDENT + temp.Replace(NEW_LINE, NEW_LINE + INNER_INDENT);

					strs[index + 1] = temp;
				}

				s = ArrayUtil.toString(strs, NEW_LINE);
			}			
				
			return s;
		}


	}
}
