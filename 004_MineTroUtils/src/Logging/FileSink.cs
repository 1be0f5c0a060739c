/*
 * Log sink that writes text through one StreamWriter, either opened on a path in append mode or
 * supplied by the caller. Each write locks on the writer so calls from several threads run one at
 * a time, and Dispose closes the writer.
 */
using System;
using System.IO;

namespace MineTro.Utils.Logging
{
    public class FileSink : LogSink
    {
      
        private StreamWriter writer;
        /// <summary>
        /// Stays null when the StreamWriter constructor is used.
        /// </summary>
        private string _file;

        public FileSink(string file)
        {
            if (string.IsNullOrEmpty(file))
                throw new ArgumentException("file");
            _file = file;
            this.writer = new StreamWriter(file, true);
        }
        public FileSink(StreamWriter outfile)
        {
            if (outfile == null)
                throw new ArgumentNullException("outfile");
            this.writer = outfile;
        }
        public string File
        {
            get { return _file; }
        }
        public StreamWriter Writer
        {
            get { return writer; }
        }

        public override void  Write(string s)
        {
            // After Dispose the writer is null, so writes are dropped silently.
            if (writer != null)
                lock (writer)
                    writer.Write(s);
        }

        public override void  WriteLine(string s)
        {
            if (writer != null)
                lock (writer)
                    writer.WriteLine(s);
        }

        public override void  Flush()
        {
            lock (writer)
                writer.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && writer != null)
            {
                // Disposes the writer whichever constructor supplied it, including a StreamWriter
                // handed in by the caller.
                writer.Dispose();
                writer = null;
            }
            
            base.Dispose(disposing);
        }


    }
}
