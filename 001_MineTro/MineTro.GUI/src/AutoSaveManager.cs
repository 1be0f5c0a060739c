using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using MineTro.Data;
using MineTro.Utils.Logging;

namespace MineTro.GUI
{
    /// <summary>A window whose document can be saved by the auto-save timer.</summary>
    public interface IAutoSave
    {
        void AutoSave();
    }

    /// <summary>
    /// Calls AutoSave on every open IAutoSave window each Delay minutes while AutoSave is on.
    /// Init takes both from NMPreferences; the Preferences window sets them as they change.
    /// </summary>
    public static class AutoSaveManager
    {
        static DispatcherTimer _timer;
        static bool _autoSave;
        static int _delay = 30;

        public static void Init()
        {
            _autoSave = NMPreferences.Instance.AutoSave;
            _delay = NMPreferences.Instance.AutoSaveTime;
            Update();
        }

        public static bool AutoSave
        {
            get { return _autoSave; }
            set { _autoSave = value; Update(); }
        }

        /// <summary>Minutes between two saves; 0 or less stops the timer.</summary>
        public static int Delay
        {
            get { return _delay; }
            set { _delay = value; Update(); }
        }

        static void Update()
        {
            if (_timer == null)
            {
                if (!_autoSave) return;
                _timer = new DispatcherTimer();
                _timer.Tick += Tick;
            }
            _timer.Stop();
            if (_autoSave && _delay > 0)
            {
                _timer.Interval = TimeSpan.FromMinutes(_delay);
                _timer.Start();
            }
        }

        static void Tick(object sender, EventArgs e)
        {
            if (Application.Current == null) return;
            // Copied first: a save can open a dialog, which changes the window list.
            List<IAutoSave> windows = new List<IAutoSave>();
            foreach (Window w in Application.Current.Windows)
                if (w is IAutoSave) windows.Add((IAutoSave)w);
            foreach (IAutoSave w in windows)
            {
                try
                {
                    w.AutoSave();
                }
                catch (Exception ex)
                {
                    Logger.Shared.Log(LogSeverity.Error, "auto save failed", ex);
                }
            }
        }
    }
}
