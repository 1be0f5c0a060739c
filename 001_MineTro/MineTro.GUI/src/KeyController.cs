using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Documents;
using System.Windows.Input;

namespace MineTro.GUI
{
    /// <summary>
    /// The keyboard shortcuts of the application's commands, for the Preferences window to show.
    /// </summary>
    public class KeyController
    {
        public static KeyController Shared { get; } = new KeyController();

        /// <summary>
        /// Command text and shortcut text of every command with a key gesture, read when asked so
        /// gestures added at start-up are included.
        /// </summary>
        public IList<KeyValuePair<string, string>> Shortcuts
        {
            get
            {
                List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
                Type[] commandTypes = { typeof(ApplicationCommands), typeof(EditingCommands), typeof(NavigationCommands), typeof(Commands) };
                foreach (Type type in commandTypes)
                    foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Static))
                    {
                        RoutedUICommand command = property.GetValue(null, null) as RoutedUICommand;
                        if (command == null) continue;
                        foreach (InputGesture gesture in command.InputGestures)
                        {
                            KeyGesture key = gesture as KeyGesture;
                            if (key == null) continue;
                            string text = String.IsNullOrEmpty(key.DisplayString) ? key.GetDisplayStringForCulture(CultureInfo.CurrentUICulture) : key.DisplayString;
                            list.Add(new KeyValuePair<string, string>(command.Text, text));
                        }
                    }
                return list;
            }
        }
    }
}
