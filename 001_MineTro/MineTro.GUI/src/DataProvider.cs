using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using MineTro.Data;
using MineTro.Utils.Logging;
using PowerGui.Utils;

namespace MineTro.GUI
{
    /// <summary>
    /// Data the application shares between its windows: the template maps offered for a new
    /// document (the built-in templates in "Templates" beside the program and the user's own in
    /// CustomTemplateDirectory) and the recent files.
    /// </summary>
    public static class DataProvider
    {
        public const string TemplateExtension = ".nmtemplate";

        static readonly object _lock = new object();
        static bool _initialized;
        static bool _templatesLoading;
        static SynchronizationContext _context;
        static RecentFiles _recentFiles;

        /// <summary>The maps of every template document; each map's Document tells its template.</summary>
        public static ObservableCollection<NMMap> TemplateMaps { get; } = new ObservableCollection<NMMap>();

        /// <summary>True while the templates are being read.</summary>
        public static bool TemplatesLoading
        {
            get { return _templatesLoading; }
        }

        public static event EventHandler TemplatesLoadingChanged;

        public static string TemplateDirectory
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(DataProvider).Assembly.Location), "Templates"); }
        }

        public static string CustomTemplateDirectory
        {
            get { return Path.Combine(MineTro.Utils.IO.Path.GetLocalAppPath(), "Templates"); }
        }

        public static RecentFiles RecentFiles
        {
            get
            {
                lock (_lock)
                {
                    if (_recentFiles == null) _recentFiles = new RecentFiles("Document");
                    return _recentFiles;
                }
            }
        }

        /// <summary>
        /// Starts reading the templates on a worker (once). Maps join TemplateMaps on the calling
        /// thread's synchronization context (the UI thread), when it has one.
        /// </summary>
        public static void Initialize()
        {
            lock (_lock)
            {
                if (_initialized) return;
                _initialized = true;
            }
            _context = SynchronizationContext.Current;
            SetTemplatesLoading(true);
            Thread worker = new Thread(delegate()
            {
                foreach (string dir in new string[] { TemplateDirectory, CustomTemplateDirectory })
                {
                    if (!Directory.Exists(dir)) continue;
                    foreach (string file in Directory.GetFiles(dir, "*" + TemplateExtension))
                    {
                        NMMapsDoc doc = Load(file);
                        if (doc != null) OnContext(delegate { AddMaps(doc); });
                    }
                }
                OnContext(delegate { SetTemplatesLoading(false); });
            });
            worker.IsBackground = true;
            worker.Name = "Template loader";
            worker.Start();
        }

        /// <summary>
        /// Adds the saved template document's maps to TemplateMaps, replacing those read from the
        /// same file before.
        /// </summary>
        public static void AddTemplate(string file)
        {
            NMMapsDoc doc = Load(file);
            if (doc == null) return;
            lock (TemplateMaps)
            {
                string full = Path.GetFullPath(file);
                for (int i = TemplateMaps.Count - 1; i >= 0; i--)
                {
                    NMMapsDoc old = TemplateMaps[i].Document;
                    if (old != null && !String.IsNullOrEmpty(old.Filename) && Path.GetFullPath(old.Filename) == full)
                        TemplateMaps.RemoveAt(i);
                }
            }
            AddMaps(doc);
        }

        static NMMapsDoc Load(string file)
        {
            try
            {
                return NMMapsDoc.Open(file, null);
            }
            catch (Exception ex)
            {
                Logger.Shared.Log(LogSeverity.Warning, "could not read template", file, ex);
                return null;
            }
        }

        static void AddMaps(NMMapsDoc doc)
        {
            lock (TemplateMaps)
            {
                foreach (NMMap map in doc.Maps)
                    TemplateMaps.Add(map);
            }
        }

        static void SetTemplatesLoading(bool loading)
        {
            _templatesLoading = loading;
            EventHandler changed = TemplatesLoadingChanged;
            if (changed != null) changed(null, EventArgs.Empty);
        }

        static void OnContext(SendOrPostCallback action)
        {
            if (_context != null) _context.Post(action, null);
            else action(null);
        }
    }
}
