/*
 * Stores typed settings for a subclass in a ConfigurationProvider tree, under a node named after
 * the subclass's runtime type name. Every read and write resolves its key through the indexer and
 * turns strings into T and back through Converter. A value equal to its default is removed instead
 * of written, so only non-default settings stay stored. Arrays are kept as repeated child settings
 * named listItem, and Save hands persistence to the provider.
 */
using System;
using System.Collections.Generic;

namespace MineTro.Utils.Configuration
{
    public class ConfigurationBase
    {
        /// <summary>
        /// GetArrayValue and SetArrayValue must both use this child name, or stored lists are not
        /// found again.
        /// </summary>
        const string ListItemID = "listItem";

        ConfigurationProvider _provider;

        public ConfigurationBase(ConfigurationProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            _provider = provider;
        }
        /// <summary>
        /// The node path is the runtime type name with dots turned into slashes, so a subclass
        /// My.App.UiConfig reads from My/App/UiConfig; renaming or moving the subclass points it at
        /// another node.
        /// </summary>
        protected ConfigSetting this[string path]
        {
            get
            {
                return _provider.Root[this.GetType().ToString().Replace('.', '/')][path];
            }
        }

        public void Save()
        {
            _provider.Save();
        }

        #region ValueType-Handling

        public T GetValue<T>(string key)
        {
            return GetValue<T>(key, default(T));
        }

        public T GetValue<T>(string key, object defaultVal)
        {
            T ret;

            string val = this[key].Value;

            if (!string.IsNullOrEmpty(val))
            {
                if (Converter.TryGetTValue<T>(val, out ret))
                {
                    return ret;
                }
                else
                {
                    // A stored string that no longer converts to T is blanked, and the default
                    // below is returned instead.
                    this[key].Value = "";
                }
            }

            // The default is passed as object, so a caller may give it in another type that
            // Converter turns into T.
            Converter.TryGetTValue<T>(defaultVal, out ret);

            return ret;
        }

        public void SetValue<T>(string key, T val)
        {
            // With default(T) as the default, writing it removes the key: SetValue<int>("x", 0)
            // deletes x instead of storing 0.
            SetValue<T>(key, default(T), val);
        }

        public void SetValue<T>(string key, object defaultVal, T val)
        {
            T defaultValT;

            Converter.TryGetTValue<T>(defaultVal, out defaultValT);

            // Removing on a match keeps defaults out of the stored tree; GetValue then returns the
            // same default.
            if (object.Equals(val, defaultValT))
            {
                this[key].Remove();
            }
            else
            {
                string value;

                // If val has no string form, nothing is written and any earlier stored value
                // stays.
                if (Converter.TryGetStringValue<T>(val, out value))
                {
                    this[key].Value = value;
                }
            }
        }

        #endregion

        #region Array-Handling

        public T[] GetArrayValue<T>(string key, params object[] defaultValues)
        {
            List<T> ret = new List<T>();
            IList<ConfigSetting> configValues = this[key].GetNamedChildren(ListItemID);

            if (configValues == null || configValues.Count == 0)
            {
                T[] defaultRet;
                if (TryGetDefaultArrayValue<T>(defaultValues, out defaultRet))
                {
                    return defaultRet;
                }
            }

            T cfgVal;

            foreach (ConfigSetting cfg in configValues)
            {
                // Stored items that do not convert are skipped, so the result can be shorter than
                // the stored list.
                if (Converter.TryGetTValue<T>(cfg.Value, out cfgVal))
                {
                    ret.Add(cfgVal);
                }
            }

            return ret.ToArray();
        }

        public void SetArrayValue<T>(string key, params T[] array)
        {
            ConfigSetting cfg = this[key];

            //remove old items
            while (cfg.GetNamedChildrenCount(ListItemID) > 0)
            {
                // Children are removed one at a time until none are left, so the new array
                // replaces the old one instead of merging.
                cfg[ListItemID].Remove();
            }

            //ok, now add the new ones
            if (array != null)
            {
                string value;

                foreach (T s in array)
                {
                    if (Converter.TryGetStringValue<T>(s, out value))
                    {
                        // Each value goes into its own child under the name listItem##; a null
                        // array only clears the list.
                        cfg[string.Format("{0}##", ListItemID)].Value = value;
                    }
                }
            }
        }
        /// <summary>
        /// checks if all defaultvalues are from type t and if so, returns all values in the given ref array
        /// </summary>
        /// <typeparam name="T">the arraytype t</typeparam>
        /// <param name="defaultValues"></param>
        /// <param name="ret">reference array</param>
        /// <returns></returns>
        private bool TryGetDefaultArrayValue<T>(object[] defaultValues, out T[] ret)
        {
            // ret is set to an empty T[] first, so the out value is non-null even when false is
            // returned.
            ret = (T[])Array.CreateInstance(typeof(T), 0);

            if (defaultValues != null && defaultValues.Length > 0)
            {
                List<T> arrTemp = new List<T>(defaultValues.Length);
                foreach (object obj in defaultValues)
                {
                    if (obj is T)
                    {
                        arrTemp.Add((T)obj);
                    }
                    else
                    {
                        T objConv;

                        if (Converter.TryGetTValue<T>(obj, out objConv))
                        {
                            arrTemp.Add(objConv);
                        }
                        else
                        {
                            // One unconvertible default rejects the whole set, so a partial
                            // default list is never returned.
                            return false;
                        }
                    }
                }

                ret = arrTemp.ToArray();

                return true;
            }

            return false;
        }
        #endregion
    }
}
