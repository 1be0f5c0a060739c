/*
 * Imports MineTro package files whose version reads 4 or 4.1 by opening them as an NMMapsDoc and
 * forwarding its progress reports through ImportProgressChanged. Cancelling is not offered.
 */
using MineTro.Data;
using MineTro.Utils;

namespace EvreRen
{
    public class ImportEvreRen : IImport
    {
        public bool CanImportDocument(string filePath)
        {
            if (NMDocumentPackageHelper.IsMineTroFile(filePath))
            {
                float? ver = NMDocumentPackageHelper.GetVersion(filePath);
                if (ver != null)
                {
                    // Exact float comparison, so only stored versions 4 and 4.1 pass; 4.2 or 3.9
                    // returns false.
                    if (ver == 4f || ver == 4.1f)
                        return true;
                }
            }

            return false;
        }

        #region Implementation of IImport

        public event System.ComponentModel.ProgressChangedEventHandler ImportProgressChanged;


        public NMMapsDoc ImportDocument(string filePath)
        {
            // Each progress report from Open is raised again with only its percentage; the user
            // state becomes null.
            return NMMapsDoc.Open(filePath, delegate(object sender, System.ComponentModel.ProgressChangedEventArgs e)
            {
                OnImportProgressChanged(e.ProgressPercentage);
            });
        }

        public bool CanCancelImport()
        {
            return false;
        }

        public void CancelImport()
        {
            // Matches CanCancelImport returning false, so every call throws.
            throw new System.NotSupportedException();
        }

        private void OnImportProgressChanged(int progress)
        {
            // With no subscriber, the report is dropped.
            if (ImportProgressChanged != null)
                ImportProgressChanged.Invoke(this, new System.ComponentModel.ProgressChangedEventArgs(progress, null));
        }
        #endregion
    }
}
