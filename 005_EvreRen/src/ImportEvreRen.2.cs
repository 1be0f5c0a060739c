/*
 * Accepts a file for import only when it is a MineTro package reporting version 4 or 4.1, and
 * declares an event for import progress.
 */
using System.IO.Compression;
using System.Windows.Forms;
using System.ComponentModel;
using MineTro.Data;
using EvreRen;

namespace EvreRen
{
    public class ImportEvreRen : IImport
    {
        public bool CanImportDocument(string filePath)
        {
            if (NMDocumentPackageHelper.IsMineTroFile(filePath))
            {
                // The version is read only after the file is confirmed as a MineTro package.
                var ver = NMDocumentPackageHelper.GetVersion(filePath);
                // Any other version, such as 4.2, returns false.
                return (ver == 4f) || (ver == 4.1f);
            }

            return false;
        }

        public event System.ComponentModel.ProgressChangedEventHandler ImportProgressChanged;
    }
}
