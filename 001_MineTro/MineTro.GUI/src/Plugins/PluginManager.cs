/*
 * Scans the DLLs in the program's own folder once, on first use of Instance, for public concrete
 * classes implementing IImport or IWordSuggest, and keeps only their types; callers make instances
 * from those types when needed. Files that fail to load are skipped, as are the program's own
 * assembly, the assembly declaring IImport and any assembly that references neither MineTro.Data
 * nor MineTro.GUI. Only the first word-suggest type found, in file enumeration order, is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MineTro.Data;
using MineTro.Utils.Logging;

namespace MineTro.GUI.Plugins
{
    /// <summary>A plug-in that suggests words related to a branch's text.</summary>
    public interface IWordSuggest
    {
        List<string> GetSuggestedWords(List<string> searchTerms, List<string> exclude);
        List<WordDefinition> GetDefinitionsForWord(string word);
    }

    /// <summary>One meaning of a suggested word.</summary>
    [Serializable]
    public class WordDefinition
    {
        public string Definition { get; set; }
    }

    /// <summary>
    /// Finds the plug-ins in the assemblies beside the program: import plug-ins (IImport, e.g. the
    /// EvreRen importer) and a word-suggest plug-in (IWordSuggest).
    /// </summary>
    public class PluginManager
    {
        /// <summary>
        /// Lazy runs the folder scan once, on the first read of Instance, and is thread-safe in its
        /// default mode.
        /// </summary>
        static readonly Lazy<PluginManager> _instance = new Lazy<PluginManager>(() => new PluginManager());

        readonly List<Type> _importPlugins = new List<Type>();
        Type _wordSuggest;

        public static PluginManager Instance
        {
            get { return _instance.Value; }
        }

        PluginManager()
        {
            string dir = Path.GetDirectoryName(typeof(PluginManager).Assembly.Location);
            foreach (string file in Directory.GetFiles(dir, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (Exception) { continue; } // not a .NET assembly
                if (assembly == typeof(PluginManager).Assembly || assembly == typeof(IImport).Assembly) continue;
                // Only assemblies that reference MineTro.Data or MineTro.GUI by name get their
                // types enumerated; others are passed over without loading their types.
                if (!References(assembly, "MineTro.Data") && !References(assembly, "MineTro.GUI")) continue;
                foreach (Type type in GetTypes(assembly))
                {
                    if (!type.IsClass || type.IsAbstract || !type.IsPublic) continue;
                    if (typeof(IImport).IsAssignableFrom(type)) _importPlugins.Add(type);
                    // A later word-suggest class is ignored once one is found, and one class may
                    // be taken as both an import and a word-suggest plug-in.
                    if (_wordSuggest == null && typeof(IWordSuggest).IsAssignableFrom(type)) _wordSuggest = type;
                }
            }
        }

        static bool References(Assembly assembly, string name)
        {
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                if (reference.Name == name) return true;
            return false;
        }

        static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                Logger.Shared.Log(LogSeverity.Warning, "plug-in types not all loadable", assembly.FullName, ex);
                // After a partial load, ex.Types holds null for each type that failed, so only the
                // loadable ones are scanned.
                return Array.FindAll(ex.Types, t => t != null);
            }
        }

        /// <summary>The import plug-in types, to be made with Activator.CreateInstance.</summary>
        public IEnumerable<Type> ImportPlugins
        {
            get { return _importPlugins; }
        }

        public static bool IsWordSuggestPluginEnabled
        {
            get { return Instance._wordSuggest != null; }
        }

        /// <summary>A new instance of the word-suggest plug-in; null when there is none.</summary>
        public static IWordSuggest GetWordSuggest()
        {
            Type type = Instance._wordSuggest;
            // Each call makes a new instance, which needs a public parameterless constructor on
            // the plug-in type.
            return type == null ? null : (IWordSuggest)Activator.CreateInstance(type);
        }
    }
}
