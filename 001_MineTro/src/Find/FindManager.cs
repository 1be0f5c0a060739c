/*
 * Keeps at most one find window open and a registry of named filters, which it hands to that
 * window as search targets. Every registry change rebuilds the target array, but only while a
 * window exists; a new window gets the current targets before it is shown. The static constructor
 * creates the shared navigator first, so every window built here receives the same instance.
 */
using System;
using System.Collections.Generic;
using MineTro.Search;

namespace MineTro.Find
{
    public static class FindManager
    {
        /// <summary>
        /// Null whenever no window is open. The Closed handler resets it, so the next
        /// ShowFindWindow call builds a fresh window.
        /// </summary>
        private static FindWindow findWindow = null;
        /// <summary>
        /// Register may store a null filter under a key; GetTargets skips such entries.
        /// </summary>
        private static Dictionary<string, IFilter> Filters = new Dictionary<string, IFilter>();

        static FindManager()
        {
            Navigator = new CombinedNavigator();
        }

        public static void ShowFindWindow(bool enableReplace)
        {
            // An existing window is brought to the front and only its replace mode is switched;
            // its targets are left as they are.
            if (findWindow != null)
            {
                findWindow.Activate();
                findWindow.EnableReplace = enableReplace;
            }
            else
            {
                findWindow = new FindWindow();
                findWindow.EnableReplace = enableReplace;
                findWindow.Topmost = true;
                findWindow.Navigator = Navigator;
                UpdateTargets();
                findWindow.Show();
                findWindow.Closed += new EventHandler(findWindow_Closed);
            }
        }

        static void findWindow_Closed(object sender, EventArgs e)
        {
            findWindow = null;
        }

        private static void UpdateTargets()
        {
            if (findWindow != null)
            {
                findWindow.Targets = GetTargets().ToArray();
            }
        }

        private static List<SearchTarget> GetTargets()
        {
            List<SearchTarget> targets = new List<SearchTarget>();

            foreach (KeyValuePair<string, IFilter> pair in Filters)
            {
                if (pair.Value != null)
                {
                    targets.Add(new SearchTarget(pair.Key, pair.Value));
                }
            }
            return targets;
        }

        public static void Register(string key, IFilter filter)
        {
            // The != here compares references, so registering the same filter again under its key
            // does not rebuild the targets.
            if (!Filters.ContainsKey(key) || Filters[key] != filter)
            {
                Filters[key] = filter;
                UpdateTargets();
            }
        }

        public static void Unregister(string key)
        {
            // Remove returns false for an unknown key instead of throwing, and the targets are
            // rebuilt in either case.
            Filters.Remove(key);
            UpdateTargets();
        }

        public static CombinedNavigator Navigator
        {
            get;
            private set;
        }
    }
}
