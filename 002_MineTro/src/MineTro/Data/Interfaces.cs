using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using MineTro.Utils;
namespace MineTro.Data
{
    /// <summary>
    /// Implementers also inherit the IUndoSource contract.
    /// </summary>
    public interface ICommonDataObject : IUndoSource
    {
        string FriendlyName { get; }
    }

    internal interface IResourceProvider : IDisposable
    {
        Guid ID { get; }

        System.Drawing.Image LoadImage(string name);

        byte[] LoadData(string name);

        bool HasData(string name);

        void RemoveObject(string name);

        void SaveData(string name, byte[] data);
        
        void SaveData(string name, Stream reader);

        /// <summary>
        /// Names that are not passed in here become candidates for removal from the store.
        /// </summary>
        void CleanUp(IEnumerable<string> namesToKeep);

        /// <summary>
        /// Saves the given data, and returns the real file name that was used to save it with
        /// </summary>
        string AddData(string name, byte[] data);
    }
}
