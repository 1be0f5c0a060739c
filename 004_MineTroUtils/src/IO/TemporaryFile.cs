#region Using Directives

using System;
using System.IO;

#endregion

namespace MineTro.Utils.IO
{
    /// <summary>
    /// Base class for <see cref="TemporaryFile"/> and <see cref="TemporaryDirectory"/>.
    /// </summary>
    public abstract class TemporaryFileSystemItem : IDisposable
    {
        #region Fields (1) 

        private string _filePath;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryFileSystemItem"/> class. 
        /// </summary>
        /// <param name="directory">if set to <c>true</c> [directory].</param>
        public TemporaryFileSystemItem(bool directory)
        {
            // GetTempFileName creates a zero-length file, whereas for directories a random name is
            // generated and checked until one is free.
            if (directory)
            {
                // create directory ...
                string dirPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

                // Another process can still create the same name between this check and
                // CreateDirectory; CreateDirectory does not fail on an existing folder.
                while (Directory.Exists(dirPath))
                    dirPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

                Directory.CreateDirectory(dirPath);

                _filePath = dirPath;
            }
            else
            {
                _filePath = System.IO.Path.GetTempFileName();
            }
        }

        #endregion

        #region Public Properties (1) 

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get { return _filePath; }
            // Changing Path changes what Dispose deletes, so the new path must also be owned by
            // this object.
            set { _filePath = value; }
        }

        #endregion Public Properties

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The directory is deleted recursively with all its contents; calling Dispose again
            // after deletion does nothing.
            if (Directory.Exists(_filePath))
            {
                // Files that are open or locked make the delete throw out of Dispose.
                Directory.Delete(_filePath, true);
            }
            else if (System.IO.File.Exists(_filePath))
            {
                System.IO.File.Delete(_filePath);
            }
        }

        #endregion
    }

    /// <summary>
    /// Wraps a temporary file and deletes it when object is disposed.
    /// </summary>
    /// <example>
    /// using (TemporaryFile tempFile = new TemporaryFile())
    /// {
    ///     Start("application.exe", tempFile.Path);
    /// }
    /// </example>
    public class TemporaryFile : TemporaryFileSystemItem
    {
        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryFile"/> class.
        /// </summary>
        public TemporaryFile ()
            : base(false)
        {
        }

        #endregion
    }

    /// <summary>
    /// Wraps a temporary directory and deletes it when object is disposed.
    /// </summary>
    /// <example>
    /// using (TemporaryDirectory tempDirectory = new TemporaryDirectory())
    /// {
    ///     Start("application.exe", tempDirectory.Path);
    /// }
    /// </example>
    public class TemporaryDirectory : TemporaryFileSystemItem
    {
        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryDirectory "/> class.
        /// </summary>
        public TemporaryDirectory ()
            : base(true)
        {
        }

        #endregion
    }
}
