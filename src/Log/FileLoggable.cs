using System;

namespace Log
{
	/// <summary>
	/// describes behaviours for all file-logging-able implementations.
	/// </summary>
	public interface FileLoggable
	{
		/// <summary>
		/// obtain the filename of the log.
		/// </summary>
		/// <returns>the filename of the log.</returns>
		String getLogFilename();

		/// <summary>
		/// log the text to current file.
		/// </summary>
		/// <param name="text">the text to be logged.</param>
		void log(String text);

		/// <summary>
		/// log a section to current file.
		/// </summary>
		/// <param name="title">the section title, it can't be <code>null</code>.</param>
		/// <param name="text">the section content, it can't be <code>null</code>.</param>
		/// 
		void logSection(String title, String text);

		/// <summary>
		/// date and log the text to current file.
		/// </summary>
		/// <param name="text">the text to be logged.</param>
		void dateAndLog(String text);
	}
}
