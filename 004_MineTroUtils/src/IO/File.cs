#region Using Directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Threading;

using MineTro.Utils;
using MineTro.Utils.Logging;
using MineTro.Utils.IO;

#endregion

namespace MineTro.Utils.IO
{
    /// <summary>
    /// A static class containing methods taking file paths as parameters.
    /// </summary>
    public static class File
    {
        #region Delegates (1) 

        /// <summary>
        /// Delegate declaration for handling results of asynchronous file IO operations
        /// </summary>
        /// <param name="result">A <see cref="FileIOResult"/> that carries information about success or failure of the operation.</param>
        public delegate void IOResultCallback(FileIOResult result);

        #endregion

        #region Static Methods (6) 

        /// <summary>
        /// Create an md5 hash of the given file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetMd5FileHash(string filePath)
        {
            // A missing file is reported as ArgumentException before the file is opened, but the
            // file can still vanish before OpenRead runs.
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                throw new ArgumentException("filePath");

            using (var md5 = MD5.Create())
            {
                using (Stream stream = System.IO.File.OpenRead(filePath))
                {
                    // The hash covers the whole file, read from its start.
                    byte[] hash = md5.ComputeHash(stream);

                    StringBuilder sb = new StringBuilder();
                    // Each byte becomes two lowercase hex digits, so an MD5 hash yields a
                    // 32-character string.
                    foreach (var b in hash)
                        sb.Append(b.ToString("x2"));

                    return sb.ToString();
                }
            }
        }

        /// <summary>
        /// Gets the length of a file given by its full path as a string.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>The file size in byte.</returns>
        public static long GetLength(string filePath)
        {
            // A missing path throws, so in GetFileLenghts one missing file aborts the whole sum.
            if (!System.IO.File.Exists(filePath))
                throw new ArgumentException("filePath");

            FileInfo info = new FileInfo(filePath);
            return info.Length;
        }

        /// <summary>
        /// Gets the sum of all file lengths given by an enumerable of file paths.
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public static long GetFileLenghts(IEnumerable<string> files)
        {
            long sum = 0;

            foreach (string file in files)
            {
                // The sum is a long and does not overflow for realistic file totals.
                sum += GetLength(file);
            }

            return sum;
        }

        /// <summary>
        /// Write a byte array to a file. The file path can be a file or a directory. If the latter applies
        /// A random filename will be used.
        /// </summary>
        /// <param name="filePath">A file path.</param>
        /// <param name="bytes">The bytes.</param>
        public static void WriteAllBytesAsync(string filePath, byte[] bytes)
        {
            // The write runs on a thread-pool thread and any exception is swallowed, because no
            // callback is given, so the caller cannot tell if the write failed.
            ThreadPool.QueueUserWorkItem((obj)=>
                {
                    WriteAllByteImplementation(filePath, bytes, null);
                }
            );
        }

        /// <summary>
        /// Write a byte array to a file. The file path can be a file or a directory. If the latter applies
        /// A random filename will be used.
        /// </summary>
        /// <param name="filePath">A file path.</param>
        /// <param name="bytes">The bytes.</param>
        /// <param name="callback">Delegate for reporting the result.</param>
        public static void WriteAllBytesAsync(string filePath, byte[] bytes, IOResultCallback callback)
        {
            // The byte array is captured, not copied, so changing it before the work item runs
            // changes what gets written.
            ThreadPool.QueueUserWorkItem((obj) =>
                {
                    WriteAllByteImplementation(filePath, bytes, callback);
                }
            );
        }

        private static void WriteAllByteImplementation(string filePath, byte[] bytes, IOResultCallback callback)
        {
            try
            {
                // WriteAllBytes creates the file or overwrites an existing one; a directory path
                // fails and is reported through the callback.
                System.IO.File.WriteAllBytes(filePath, bytes);

                if (callback != null)
                    callback(new FileIOResult(FileIOResult.IOResult.Success, filePath));
            }
            catch (Exception ex)
            {
                // The callback is called on the pool thread for both outcomes, so UI code must
                // marshal back to its own thread itself.
                if (callback != null)
                    callback(new FileIOResult(FileIOResult.IOResult.Failed, filePath, ex));
            }
        }

        #endregion
    }

    /// <summary>
    /// Result of file IO operations. Carries information about the operation outcome, File path and exceptions that
    /// may have occured.
    /// </summary>
    public class FileIOResult
    {
        #region Fields (3) 

        private IOResult _result;
        private string _filePath;
        private Exception _exception;
        #endregion Fields

        #region Constructors (2)

        /// <summary>
        /// Initializes a new instance of the <see cref="FileIOResult"/> class.
        /// </summary>
        /// <param name="result">Result of the operation.</param>
        /// <param name="filePath">The associated file path.</param>
        public FileIOResult(IOResult result, string filePath)
        {
            _result = result;
            _filePath = filePath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileIOResult"/> class.
        /// </summary>
        /// <param name="result">Result of the operation.</param>
        /// <param name="filePath">The associated file path.</param>
        /// <param name="exc">An exception occuring during file operations.</param>
        public FileIOResult(IOResult result, string filePath, Exception exc) : this(result, filePath)
        {
            // Success results are built with the two-argument constructor, so their exception
            // stays null.
            _exception = exc;
        }

        #endregion

        #region Public Types (1) 

        /// <summary>
        /// Enumeration of possible outcomes of a file IO operation.
        /// </summary>
        public enum IOResult
        {
            /// <summary>
            /// The operation was succesfull.
            /// </summary>
            Success,
            /// <summary>
            /// The operation failed (occurent of an exception)
            /// </summary>
            Failed
        }

        #endregion

        #region Public Properties (3) 

        /// <summary>
        /// Gets the actual file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath
        {
            get { return _filePath; }
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception
        {
            get { return _exception; }
            set { _exception = value; }
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>The result.</value>
        public IOResult Result
        {
            get { return _result; }
        }

        #endregion Public Properties
    }
}
