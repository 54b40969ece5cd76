using System;
using System.Text;
using System.Web;
using System.Net;

using Util;

namespace Log {
	/// <summary>
	/// This class contains the functionality to log a Cookie Crusher section. 
	/// It follows a Construct Then Set approach and can be used with external constuctors.
	/// This class should be opened and closed in the following order:
	/// openLog, addEntries, closeLog, and optionally reopen and/or deleteLog.
	/// </summary>
	public class SectionLogFile : TxtLogFile
	{
		public SectionLogFile(string filename) : base(filename)
		{ }

		/// <summary>
		/// Appends a new section, using a
		/// section title and the string representation of the section.
		/// </summary>
		/// <param name="section_name">The name of the section used as a title.</param>
		/// <param name="section">The string equivalent of the section.</param>
		public void appendNewSection(String section_name, String section) 
		{
			// Each section is written as title, body, two line breaks, then a flush, all within
			// this one call.
			appendSectionTitle(section_name);
			appendText(section);
			appendSectionSeparator();
			closeSection();
		}
		
		/// <summary>
		/// Adds a section title to the log.
		/// </summary>
		/// <param name="title">The text to use in the title</param>
		protected void appendSectionTitle(String title)
		{
			DateTime current = DateTime.Now;
			StringBuilder builder = new StringBuilder();
			// The title is written as an HTML-style comment carrying the local time of writing,
			// followed by two line breaks.
			builder.Append("<!-- ");
			builder.Append(title);
			builder.Append(" , ");
			builder.Append(current.ToString());
			builder.Append(" ------------------------------------------------------------------------------ -->");
			builder.Append(buildNewLines(2));

			appendText(builder.ToString());
		}
		
		/// <summary>
		/// Adds a section separator to the log.
		/// </summary>
		protected void appendSectionSeparator()
		{
			// build entry
			StringBuilder builder = new StringBuilder();

			builder.Append(buildNewLines(2));
			appendText(builder.ToString());
		}
		
		/// <summary>
		/// Flushes the stream and closes this section.
		/// </summary>
		protected void closeSection()
		{ flushStream(); }
	}
}
