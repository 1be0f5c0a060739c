#region Using Directives

using System;
using System.IO;
using System.Security.Cryptography;

using MineTro.Utils;
using MineTro.Utils.Logging;

#endregion

namespace MineTro.Utils.IO
{
    /// <summary>
    /// A helper class for input stream handling.
    /// </summary>
    public static class StreamHelper
    {
        #region Static Methods (3)

        /// <summary>
        /// Copy the contents of the input stream to the given output stream.
        /// The copy process is done in 4 kB chunks.
        /// </summary>
        /// <param name="input">The input stream.</param>
        /// <param name="output">The output stream.</param>
        public static void Copy(Stream input, Stream output)
        {
            // The default chunk size is 4096 bytes.
            Copy(input, output, 4096, null);
        }

        /// <summary>
        /// Copy the contents of the input stream to the given output stream. The copy process
        /// can be cancelled by the <paramref name="cancel"/> delegate.
        /// </summary>
        /// <param name="input">The input stream.</param>
        /// <param name="output">The output stream.</param>
        /// <param name="cancel">A <see cref="CancelOperation"/> to stop the copy operation.</param>
        public static void Copy(Stream input, Stream output, CancelOperation cancel)
        {
            Copy(input, output, 4096, cancel);
        }

        /// <summary>
        /// Copy the contents of the input stream to the given output stream. The copy process
        /// can be cancelled by the <paramref name="cancel"/> delegate.
        /// The copy process is done in chunks of the given <paramref name="bufferSize"/>.
        /// </summary>
        /// <param name="input">The input stream.</param>
        /// <param name="output">The output stream.</param>
        /// <param name="bufferSize">The size of the internal buffer.</param>
        /// <param name="cancel">A <see cref="CancelOperation"/> to stop the copy operation.</param>
        public static void Copy(Stream input, Stream output, int bufferSize, CancelOperation cancel)
        {
            // All argument errors come out as ArgumentException, including a null stream, which
            // does not raise ArgumentNullException.
            if (input == null || !input.CanRead)
                throw new ArgumentException("input");

            if (output == null || !output.CanWrite)
                throw new ArgumentException("output");

            // A zero-sized buffer would make Read return 0 at once and end the copy without moving
            // any data.
            if (bufferSize <= 0)
                throw new ArgumentException("bufferSize");

            // Create buffer...
            byte[] buffer = new byte[bufferSize];

            // loop until cancelled or there is no more input...
            do
            {
                // read from input...
                int bytesRead = input.Read(buffer, 0, buffer.Length);

                // if nothing was read, the end is reached...
                if (bytesRead <= 0)
                    break;

                // write to output stream...
                output.Write(buffer, 0, bytesRead);
            }
            while (cancel == null || !cancel());
        }

        #endregion
    }
}
