/*
 * Declares an Exception subclass whose three constructors pass their arguments straight to the
 * matching base constructors.
 */
using System;

namespace Util.Date
{
	public class DateConversionException : Exception
	{
		public DateConversionException() : base()
		{}
		public DateConversionException(string message) : base(message)
{}
		public DateConversionException(string message, Exception e) : base(message, e)
		{}
	}
}
