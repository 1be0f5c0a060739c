/*
 * Keeps named binary resources, such as images, in an in-memory dictionary behind the
 * resource-provider interface. Data goes in through SaveData, which overwrites, or through
 * AddData, which picks a free name. It comes back as raw bytes or decoded into an image, and
 * CleanUp removes every entry not listed as kept. Each instance gets its own random ID when it is
 * constructed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using MineTro.Data.Utils;
using MineTro.Utils.IO;
using PowerGui.Utils;

namespace MineTro.Data
{
    [Serializable]
    class InMemoryResourceProvider : IResourceProvider, IDisposable
    {
        public Guid ID
        {
            get
            {
                return _id;
            }
        }

        public Image LoadImage(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (_data.ContainsKey(name))
            {
                return ImageUtil.GetImage(_data[name]);
            }

            return null;
        }

        public bool HasData(string name)
        {
            return _data.ContainsKey(name);
        }

        public byte[] LoadData(string name)
        {
            if (_data.ContainsKey(name))
            {
                return _data[name];
            }

            return null;
        }

        public void RemoveObject(string name)
        {
            if (_data.ContainsKey(name))
            {
                _data.Remove(name);
            }
        }

        public void SaveData(string name, byte[] data)
        {
            _data[name] = data;
        }

        public void SaveData(string name, Stream reader)
        {
            using (MemoryStream writer = new MemoryStream())
            {
                // The stream is copied into a buffer from its current position onward, and ToArray
                // returns the whole buffer whatever its position.
                StreamHelper.Copy(reader, writer);
                writer.Seek(0, SeekOrigin.Begin);
                SaveData(name, writer.ToArray());
            }
        }

        public string AddData(string name, byte[] data)
        {
            string nameToAdd = name;
            Random random = new Random();
            // On a clash a random number is appended and the check retried, so "logo" may become
            // "logo" followed by digits. Callers must keep the returned name, since it can differ
            // from the one given.
            while (_data.ContainsKey(nameToAdd))
            {
                nameToAdd = String.Format("{0}{1}", name, random.Next().ToString());
            }

            _data[nameToAdd] = data;

            return nameToAdd;
        }


        /// <summary>
        /// Cleans up.
        /// </summary>
        public void CleanUp(IEnumerable<string> namesToKeep)
        {
            // Keys are copied first because removing from a Dictionary while enumerating its Keys
            // throws InvalidOperationException.
            List<string> removeKeys = new List<string>();
            foreach (string key in _data.Keys)
            {
                removeKeys.Add(key);
            }
            foreach (string key in removeKeys)
            {
                bool shouldDelete = true;
                // namesToKeep is enumerated once per stored key, so it must be re-enumerable; an
                // empty sequence removes everything.
                foreach (string keyToSave in namesToKeep)
                {
                    if (keyToSave == key)
                    {
                        shouldDelete = false;
                        break;
                    }
                }
                if (shouldDelete)
                {
                    _data.Remove(key);
                }
            }
        }


        public IEnumerable<KeyValuePair<string, byte[]>> Data
        {
            // Exposes the live dictionary, so later saves and removals show through it and
            // invalidate any enumeration in progress.
            get { return _data; }
        }

        public void Dispose()
        {
            
        }

        private Guid _id = Guid.NewGuid();
        Dictionary<string, byte[]> _data = new Dictionary<string, byte[]>();

    }
}
