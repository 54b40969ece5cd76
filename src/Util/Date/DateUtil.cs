#undef PRIVACYX
#undef TRACE
#define DEBUG

using System;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;


namespace Util.Date
{
	/// <summary>
	/// DateUtil
	/// </summary>
	public class DateUtil
	{
		//------------------------------------------------------
		//  STATIC CODE:  IMPORTED DLL's, etc.
		//------------------------------------------------------
		[DllImport("kernel32.dll")]
		private static extern int FileTimeToSystemTime(ref FILETIME filetime, ref SYSTEMTIME datetime);

		/// <summary>
		/// Both imports return 0 on failure; the callers treat 0 as an error and throw.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern int SystemTimeToFileTime(ref SYSTEMTIME datetime, ref FILETIME filetime);

		/// <summary>
		/// Field order and 16-bit widths must match the Win32 SYSTEMTIME layout, because the struct
		/// is passed by ref to kernel32.
		/// </summary>
		private struct SYSTEMTIME
		{
			public short wYear;
			public short wMonth;
			public short wDayOfWeek;
			public short wDay;
			public short wHour;
			public short wMinute;
			public short wSecond;
			public short wMilliseconds;
		} 

		/// <summary>
		/// 2^32. Adding or subtracting it maps a 32-bit word between its signed and unsigned
		/// readings, e.g. -1 + 4294967296 = 4294967295.
		/// </summary>
		private const double FILETIME_OFFSET = 4294967296; 
		/// <summary>
		/// A DateTime/TimeSpan tick is 100 ns, so one millisecond is 10000 ticks.
		/// </summary>
		private const long MILLI_TICK_MULTIPLIER = 10000;


		/// <summary>
		/// The const holding the default DateTime value
		/// (use to compare against the result of DateTime.Parse() and the value versions throw an exception)
		/// </summary>
		private static DateTime DEFAULT; 


		/// <summary>
		/// The start of January, 1, 1970.  
		/// </summary>
		private static DateTime JAN1_1970 = new DateTime(1970, 1, 1);

		/// <summary>
		/// Holds miscellaneous patterns for testing in safeString()
		/// </summary>
		private static string[] MORE_PATTERNS;
	

        //------------------------------------------------------
        //  PUBLIC METHODS
        //------------------------------------------------------

		/// <summary>
		/// Converts the datetime to the two equivalent unsigned 32-bit 
		/// (hi, lo) int values.
		/// </summary>
		/// <param name="datetime">DateTime to convert</param>
		/// <returns>An array of two uints, (lo, hi), 
		/// the low 32 bits and high 32 bits of the filetime respectively.</returns>
		public static uint[] convertDatetime(DateTime datetime)
		{
			uint [] value;

			//
			// First, convert the datetime to a system datetime
			SYSTEMTIME st = new SYSTEMTIME();
			// Every field is narrowed to short. Year 1..9999 and the other parts fit, so
			// Convert.ToInt16 does not overflow here.
			st.wYear = Convert.ToInt16(datetime.Year);
			st.wDay = Convert.ToInt16(datetime.Day);
			st.wDayOfWeek = Convert.ToInt16(datetime.DayOfWeek);
			st.wMonth = Convert.ToInt16(datetime.Month);
			st.wHour = Convert.ToInt16(datetime.Hour);
			st.wMinute = Convert.ToInt16(datetime.Minute);
			st.wSecond = Convert.ToInt16(datetime.Second);
			st.wMilliseconds = Convert.ToInt16(datetime.Millisecond);

			//
			// Now convert it to a filetime using imported method
			FILETIME ft = new FILETIME();
			// The SYSTEMTIME is converted as given, with no time-zone shift. The filetime
			// therefore reflects the DateTime's own clock value, whatever its Kind.
			int error_code = SystemTimeToFileTime(ref st, ref ft);

			//
			// Check if error
			if(error_code == 0) 
			{
				// GetLastWin32Error is only meaningful if the import sets last error. The
				// DllImport above does not declare SetLastError=true.
				int code = Marshal.GetLastWin32Error();
				throw new DateConversionException("Error code " + code);
			}

			//
			// Adjust high and low values by offset, and make positive.
			int low = ft.dwLowDateTime, hi = ft.dwHighDateTime;
			
			value = new uint[2];
			// FILETIME holds each half as a signed int. A negative half is lifted by 2^32 so its
			// bit pattern reads as unsigned, e.g. -2 becomes 4294967294.
			value[0] = Convert.ToUInt32(low < 0 ? low + FILETIME_OFFSET : low);
			value[1] = Convert.ToUInt32(hi < 0 ? hi + FILETIME_OFFSET : hi);

			return value;
		}

	
		/// <summary>
		/// Converts the two unsigned 32-bit int values into a windows 
		/// filetime
		/// </summary>
		/// <param name="u_lo">low 32-bits of filetime (interpreted as an unsigned uint)</param>
		/// <param name="u_hi">high 32-bits of filetime (interpreted as an unsigned)</param>
		/// <returns>A DateTime equivalent to the filetime</returns>
		public static DateTime convertFiletime(uint u_lo, uint u_hi) 
		{
			//
			// Convert the unsigned values to their (possibly corrected) signed equivalents
			int lo = 0, hi = 0;
			// This reverses the lift in convertDatetime. Values above Int32.MaxValue drop by 2^32,
			// e.g. 4294967295 becomes -1, so the signed overload gets the same bit pattern.
			lo = (u_lo > Int32.MaxValue ? Convert.ToInt32(u_lo - FILETIME_OFFSET) : Convert.ToInt32(u_lo));
			hi = (u_hi > Int32.MaxValue ? Convert.ToInt32(u_hi - FILETIME_OFFSET) : Convert.ToInt32(u_hi));

			//
			// run the signed version that calls the imported method
			return convertFiletime(lo, hi);
		}


		/// <summary>
		/// Converts the two signed 32-bit int values into a windows filetime
		/// 
		/// Unchecked method, might generate an exception converting from FILETIME to SYSTEMTIME
		/// </summary>
		/// <param name="lo">low 32-bits of filetime</param>
		/// <param name="hi">high 32-bits of filetime</param>
		/// <returns></returns>
		public static DateTime convertFiletime(int lo, int hi) 
		{
			DateTime date;

			//
			// First, create the FILETIME
			FILETIME ft = new FILETIME();
			ft.dwLowDateTime = lo;
			ft.dwHighDateTime = hi;

			//
			// Now convert it from a filetime to a system systemtime!
			SYSTEMTIME st = new SYSTEMTIME();
			int error_code = FileTimeToSystemTime(ref ft, ref st);

			//
			// Now check for trouble
			if(error_code == 0)
				throw new DateConversionException();

			//
			// convert the systemtime back into a datetime
			try 
			{
				// FileTimeToSystemTime can yield years past 9999, which DateTime cannot hold.
				// Those dates are clamped below instead of thrown.
				date = new DateTime(st.wYear, st.wMonth, st.wDay, st.wHour, st.wMinute, st.wSecond, st.wMilliseconds);
			}
			catch(ArgumentOutOfRangeException) 
			{
				//
				// If the date from the filetime is huge, it might not fit into a datetime.
				// In this case, set it to the max
				date = DateTime.MaxValue;
			}

			return date;
		}

	
		/// <summary>
		/// Converts milliseconds since Jan. 1, 1970 to a DateTime
		/// </summary>
		/// <param name="milliseconds">milliseconds since Jan. 1, 1970</param>
		/// <returns>DateTime equivalent</returns>
		/// <exception cref="DateConversionException">Thrown if the converted date exceeds the maximum date allowed</exception>
		public static DateTime convertMilliSecsFrom1970(long milliseconds)
		{
			// This multiply is unchecked. Millisecond counts above about 9.2e14 overflow long
			// silently instead of reaching the catch below.
			long ticks = milliseconds * MILLI_TICK_MULTIPLIER;
			TimeSpan ts = new TimeSpan(ticks);

			DateTime date;
			try 
			{
				// Add throws ArgumentOutOfRangeException (an ArgumentException) when the result
				// leaves DateTime's range. The caller sees DateConversionException instead.
				date = JAN1_1970.Add(ts);
			}
			catch(ArgumentException ae) 
			{
				string message = "error adding time span of " + ts.ToString() + " to Jan. 1, 1970";
				throw new DateConversionException(message, ae);
			}
		
			return date;
		}


		/// <summary>
		/// Converts seconds since Jan. 1, 1970 to a DateTime
		/// </summary>
		/// <param name="seconds">seconds since Jan. 1, 1970</param>
		/// <returns>DateTime equivalent</returns>
		/// <exception cref="DateConversionException">Thrown if the converted date exceeds the maximum date allowed</exception>
		public static DateTime convertSecsFrom1970(long seconds)
		{
			// The * 1000 is also unchecked and multiplies again inside, so the safe input range is
			// 10000 times smaller than for milliseconds.
			return convertMilliSecsFrom1970(seconds * 1000);
		}


		/// <summary>
		/// Converts given date to milliseconds since Jan. 1, 1970
		/// </summary>
		/// <param name="datetime">DateTime to convert</param>
		/// <returns>Number of milliseconds since Jan. 1, 1970 to specified date</returns>
		public static long convertToMilliSecsFrom1970(DateTime datetime)
		{
			// TotalMilliseconds is a double. Convert.ToInt64 rounds it rather than truncating, and
			// a date before 1970 gives a negative result.
			long time = Convert.ToInt64(  datetime.Subtract(JAN1_1970).TotalMilliseconds );
			return time;
		}


		/// <summary>
		/// Converts given date to seconds since Jan. 1, 1970
		/// (GMT)
		/// </summary>
		/// <param name="datetime">DateTime to convert</param>
		/// <returns>Number of seconds since Jan. 1, 1970 to specified date</returns>
		public static long convertToSecsFrom1970(DateTime datetime)
		{
			// Integer division truncates toward zero, so pre-1970 fractions round up, e.g. -1500
			// ms gives -1 s.
			long time = convertToMilliSecsFrom1970(datetime) / 1000;
			return time;
		}


		/// <summary>
		/// Converts given date to a cookie-style string:
		/// ex: 
		///  Sunday, 09-12-2001 23:30:22 GMT
		/// </summary>
		/// <param name="datetime">DateTime to convert</param>
		/// <returns>String representation of the given date, in cookie style</returns>
		public static string toCookieFormatString(DateTime datetime)
		{
			StringBuilder sb = new StringBuilder();
			// DayOfWeek appends the enum name ("Sunday"), so the result does not depend on the
			// culture.
			sb.Append(datetime.DayOfWeek);
			sb.Append(", ");

			//
			// day of the month
			sb.Append(datetime.Day < 10 ? '0' + datetime.Day.ToString() : datetime.Day.ToString());
			sb.Append('-');

			//
			// month
			sb.Append(datetime.Month < 10 ? '0' + datetime.Month.ToString() : datetime.Month.ToString());
			sb.Append('-');

			//
			// year
			sb.Append(datetime.Year.ToString());
			sb.Append(' ');
			
			//	
			// hour
			sb.Append(datetime.Hour < 10 ? '0' + datetime.Hour.ToString() : datetime.Hour.ToString());
			sb.Append(':');			

			//
			// minutes
			sb.Append(datetime.Minute < 10 ? '0' + datetime.Minute.ToString() : datetime.Minute.ToString());
			sb.Append(':');

			//
			// seconds
			sb.Append(datetime.Second < 10 ? '0' + datetime.Second.ToString() : datetime.Second.ToString());
			// " GMT" is appended literally. The DateTime is not converted to UTC first, so the
			// caller must pass a UTC value.
			sb.Append(" GMT");

			return sb.ToString();
		}


		/// <summary>
		/// Calls DateTime.Parse and compensates for some non-standard date formats found in JCL.
		///
		/// Currently this operation performs the following:
		///
		///			-If date is a 'MaxValue' date, return MaxValue
		///			
		///			-Check for 'garbage' dates before 2000, return MinValue
		///
		///			-Converts dates of format: Wed, 12 Dec 2023 23:30:15 GMT to 
		///			12 Dec 1923 23:30:15 after failing initial parse attempt
		///				
		/// </summary>
		/// <param name="s">The String to attempt to convert to a DateTime</param>
        /// <returns>The resulting DateTime</returns>
		public static DateTime safeParse(string s) 
		{
			DateTime dt = DateTime.MinValue;
			if(s != null) 
			{
				//
				// try to parse it first
				try 
				{
					// DateTime.Parse uses the current culture, so the same input may succeed or
					// fail depending on machine settings.
					dt = DateTime.Parse(s);
				}
				catch(FormatException fe) 
				{
					//
					// this is a special case, so check for it ahead of time
					string error1 = "String was not recognized as a valid DateTime because the day of week was incorrect.";

					//
					// special case for HTTP dates that are recognized by the class only because the 
					// date is no more than 100 years in the future
					if(fe.Message.Equals(error1)) 
					{
						//
						// find the ',' at the end of the day-of-the-week:
						// convert from "Wed, 28-Aug-2024 11:33:34 GMT"
						// to      "Wed", " 28-Aug-2024 11:33:34 GMT"
						int comma = s.IndexOf(',');
						
						//
						// valid conversion (you'd think there would be a DayOfWeek length for this)
						if((comma >= 0) && (comma < (s.Length - 1))) 
						{
							//
							// extract the parts
							string dayofweek = s.Substring(0, comma);
							// Dropping the weekday lets Parse accept a date whose stated weekday
							// disagrees with the parsed year.
							s = s.Substring(comma + 1).Trim();

							//
							// attempt to convert the shifted string back into a DateTime
							try 
							{
								dt = DateTime.Parse(s);

								//
								// for some reason, sometimes the 'garbage' dates from the year 2024 are
								// really actually in the year 1924 (and later are correct I think).
								// This addresses that case
								DateTime test_date = dt.AddYears(100);
								
								//
								// now check what the day of the week is for the years 1924 and 2024 and if they are not
								// the same using dayofweek, assume its the 2024 date instead, and move it forward!
								string actual = test_date.ToString(dayofweek.Length == 3 ? "ddd" : "dddd");
								// The +100 year date is chosen only when its weekday matches the
								// stripped name. Otherwise the parsed date is kept. Three-letter
								// names compare with "ddd", all others with "dddd".
								dt = actual.ToLower().Equals(dayofweek.ToLower()) ? test_date : dt;
							}
							catch(Exception) 
							{
								//
								// fail! conversion not possible
								dt = DateTime.MinValue;
							}
						}
						//
						// hail Mary attempt!
						else 
						{
							dt = DateTime.MinValue;
						}
					}
					//
					// ok.  no luck with plain DateTime.Parse, try using some of the msnbc
					// patterns in DateString.cs
					else 
					{
						
						//-------------------------------------
						// Try msnbc's miscellaneous patterns
						try 
						{
							// This path runs for any FormatException other than the weekday one.
							// It tries each exact pattern in MORE_PATTERNS under the current
							// culture.
							dt = DateTime.ParseExact(s, MORE_PATTERNS, DateTimeFormatInfo.CurrentInfo, DateTimeStyles.None);
						}
						catch(Exception) 
						{
							//
							// give up
							dt = DateTime.MinValue;
						}										
					}

				}
				catch(Exception) 
				{
					//
					// just say it's a really old date
					dt = DateTime.MinValue;
				}

				//
				// filter out junk dates.  WOO HOO
				//
				// bugfix:  the DEFAULT DateTime doesn't work correctly for comparison against
				// some dates.  Perhaps this doesn't make sense, but this string saves us anyway!
				//
				if(dt.Equals(DEFAULT)) 
					dt = (s.IndexOf("2001") >= 0 ? dt : DateTime.MaxValue);				

			}


			return dt;
		}

	}
}
