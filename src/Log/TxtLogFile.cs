using System;
using System.IO;
using System.Text;

namespace Log
{
    public class TxtLogFile : IDisposable //manages the appending of text to a log.txt file
    {
        /// <summary>
        /// Relative to the process's current working directory, not the executable's folder.
        /// </summary>
        private const string DIRECTORY = ".\\log files";
        private String filename;
        private StreamWriter writer;
        private DateTime created;

        //constructor - opens the text file for writing when the TxtLogFile is instantiated
        public TxtLogFile(String filename)
        {
            this.filename = filename;
            // Opening the writer must come first, because buildNewLines reads writer.NewLine and
            // would fail on a null writer.
            this.writer = this.createFile();
            // Set before logCreationTime, which prints this value.
            this.created = DateTime.Now;
            this.logCreationTime();
            // appendText adds its own line break, so two new lines here leave three line breaks in
            // the file.
            this.appendText(this.buildNewLines(2));
            this.flushStream();
        }
        ~TxtLogFile() //destructor
        {
        }

        //closes the log file, so its handle is released and the same name can be opened again
        public void Dispose()
        {
            this.closeStreamWriter(this.writer);
        }

        public String getFilename()
        {
            return this.filename;
        }
        public DateTime getCreationTime()
        {
            return this.created;
        }

        //appends input plain text to the log files - 1 line
        public void log(String text)
        {
            this.appendText(text);
            this.flushStream();
        }

        //prepends the current time to the input string then appends it to the log files
        public void dateAndLog(String text)
        {
            DateTime now = DateTime.Now;
            // DateTime.ToString uses the current culture, so the stamp format varies by machine.
            this.appendText(now.ToString() + ":  " + text);
            this.flushStream();
        }

        //appends the creation time to the log file
        public void logCreationTime()
        {
            StringBuilder startingInfo = new StringBuilder();
            startingInfo.Append(this.buildNewLines(2));
            startingInfo.Append(this.filename);
            startingInfo.Append(this.buildNewLines(1));
            startingInfo.Append("Created: ");
            startingInfo.Append(this.created.ToString());
            this.appendText(startingInfo.ToString());
            this.flushStream();
        }

        //appends the time the call was made, with some preamble, to the log file
        public void logCurrentTime()
        {
            DateTime now = DateTime.Now;
            StringBuilder nowInfo = new StringBuilder();
            nowInfo.Append(this.buildNewLines(2));
            nowInfo.Append(this.filename);
            nowInfo.Append(this.buildNewLines(1));
            nowInfo.Append("Current Time: ");
            nowInfo.Append(now.ToString());
            this.appendText(nowInfo.ToString());
            this.flushStream();
        }

        //appends the elapsed time (between start of log and call to log) to the log file
        public void logElapsedTime()
        {
            DateTime now = DateTime.Now;
            TimeSpan elapsed = TimeSpan.Zero;

            // Taken from the time captured before logCreationTime writes. Example: created at
            // 10:00:00 and called at 10:01:30, this prints 00:01:30 followed by fractional
            // seconds.
            elapsed = now.Subtract(this.created);
            this.logCreationTime();
            StringBuilder elapsedInfo = new StringBuilder();
            elapsedInfo.Append("Current Time: ");
            elapsedInfo.Append(now.ToString());
            elapsedInfo.Append(this.buildNewLines(1));
            elapsedInfo.Append("Elapsed Time: ");
            elapsedInfo.Append(elapsed.ToString());
            this.appendText(elapsedInfo.ToString());
            this.flushStream();
        }

        //helper methods

        //appends newline characters in quantity "count" to a string builder and returns its text
        protected String buildNewLines(int count)
        {
            StringBuilder newLines = new StringBuilder();
            // A count of zero or less returns an empty string.
            for (int i = 0; i < count; i++)
                newLines.Append(this.writer.NewLine);
            return newLines.ToString();
        }
        
        //appends text to the stream writer associated with the log file
        protected void appendText(String data)
        {
            this.writer.WriteLine(data);
        }
        
        //writes the stream to the file - so that data is updated when feasible, without requiring closure of the stream for writing
        protected void flushStream()
        {
            // Flushing after every entry makes each line appear in the file without closing the
            // writer.
            this.writer.Flush();
        }
        
        //append mode is set to false, which means each time the writer is created, it will clear our all preexisting data
        private StreamWriter createFile() // opens up a stream to the specific file
        {
            // This first open creates the log folder if it is missing and empties any existing
            // file. The second open below relies on the folder existing and throws if it does not.
            StreamWriter tempS = this.getStreamWriter(false);
            tempS.Close();

            tempS = new StreamWriter(DIRECTORY + '\\' + this.filename);
            return tempS;
        }

        //specify true or false for whether or not the writer will append or truncate at the start of its writing
        private StreamWriter getStreamWriter(bool append) //opens up a StreamWriter to the specific file with the name "filename"
        {
            StreamWriter streamWriter = null;
            String pathToFile = null;

            if (!Directory.Exists(DIRECTORY))
                Directory.CreateDirectory(DIRECTORY);
            pathToFile = DIRECTORY + '\\' + this.filename;
            streamWriter = new StreamWriter(pathToFile, append);

            return streamWriter;
        }

        private void closeStreamWriter(StreamWriter writer)
        {
            if (writer != null)
                writer.Close();
        }
    }
}
