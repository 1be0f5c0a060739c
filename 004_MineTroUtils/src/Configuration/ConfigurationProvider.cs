using System;
using System.IO;
using System.Reflection;
using MineTro.Utils.IO;
using MineTro.Utils.Logging;

namespace MineTro.Utils.Configuration
{
  /// <summary>
  /// Configuration is stored in an xml file in local app data folder, settings can be
  ///   accessed using case-insensitive DOM-notation e.g. Root.Mute["General\OnStart"]
  /// </summary>
  public class ConfigurationProvider : IDisposable
  {
    /// <summary>
    /// Full path of the settings file; it is set only after a readable or fresh config object
    /// exists.
    /// </summary>
    private string     _filePath;
    private Xmlconfig  _configurationProvider;

    /// <summary>
    /// Initializes a new instance of ConfigSettings class. Pick the setup file name 
    ///   from LocalApp folder. If the file not exists it will be created.
    /// </summary>
    public ConfigurationProvider ()
    {
      // The default file name is the entry executable's file name plus ".config", e.g.
      // "Editor.exe" becomes "Editor.exe.config" in the local app folder.
      string app  = MineTro.Utils.IO.Path.GetLocalAppPath();
      string file = System.IO.Path.GetFileName(Assembly.GetEntryAssembly().Location);
      Init(System.IO.Path.Combine (app, string.Format("{0}.config", file)));
    }

    /// <summary>
    /// Initializes a new instance of ConfigSettings class. Load the given file. If the file not exists it will be created.
    /// </summary>
    /// <param name="filePath">Location of the configuration xml file</param>
    public ConfigurationProvider (string filePath)
    {
      Init(filePath);
    }

    private void Init (string file) {
      if ( ! System.IO.File.Exists(file) )
      {
        _configurationProvider = new Xmlconfig(file, true);
      }
      else
      {
        // A file that exists but cannot be read is logged with its full text, deleted and
        // replaced, so every stored setting goes back to its default.
        try
        {
          _configurationProvider = new Xmlconfig(file, false);
        }
        catch (Exception ex)
        {
          Logger.Shared.Log(LogSeverity.O5_Error, "could not read configuration file - using default settings", ex, System.IO.File.ReadAllText(file));
          System.IO.File.Delete(file);
          _configurationProvider = new Xmlconfig(file, true);
        }
      }
      _filePath = file;
      // Set on both paths so pending changes are written when the config object unloads, even
      // without an explicit Save.
      _configurationProvider.CommitOnUnload = true;
    }

    public static ConfigurationProvider Shared { get { return Shared<ConfigurationProvider>.Instance;}}

    /// <summary>
    /// Gets the root of the configuration in DOM-tree style. Use Save method to save the changes to configuration.
    /// </summary>
    public ConfigSetting Root { get {return _configurationProvider.Settings;} }

    /// <summary>
    /// Saves the changes to file.
    /// </summary>
    public void Save () { _configurationProvider.Commit(); }
    public void Dispose ()
    {
      _configurationProvider.Dispose();
    }
  }
}
