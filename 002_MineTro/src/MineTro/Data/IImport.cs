using System.ComponentModel;

namespace MineTro.Data
{
    /// <summary>
    /// An import plug-in: the application asks each plug-in in turn whether it can import a file
    /// and lets the first that can read it into a document on a worker thread, showing the
    /// progress it reports.
    /// </summary>
    public interface IImport
    {
        bool CanImportDocument(string filePath);

        NMMapsDoc ImportDocument(string filePath);

        bool CanCancelImport();

        void CancelImport();

        event ProgressChangedEventHandler ImportProgressChanged;
    }
}
