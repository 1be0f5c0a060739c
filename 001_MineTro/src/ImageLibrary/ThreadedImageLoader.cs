/*
 * A static registry of image library images, filled by one background thread. The first call to
 * Initialize, which most public members make, starts a thread that loads every archive in a fixed
 * library folder and then serves a queue of image folders taken from the window settings. Archive
 * contents are kept per archive path and folder images per folder path, both guarded by syncroot,
 * and AllImages merges them with the built-in graphics library. Additions raise ImagesLoaded with
 * only the new entries; removing a library or folder raises ImagesReset. When the configured
 * folders change, UpdateFolderList compares them with the queue and the loaded folders, queues new
 * ones and wakes the thread through folderlistwait.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

using MineTro.Resources;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using MineTro.GUI;

using PowerGui.Tree;

namespace MineTro.ImageLibrary
{
  /// <summary>
  /// Loads images from a thread
  /// </summary>
  public static class ThreadedImageLoader
  {
    /// <summary>
    /// Guards both dictionaries and both event delegates; handlers of both events run while it is
    /// held.
    /// </summary>
    private static object syncroot = new object();
    /// <summary>
    /// Keyed by archive file path; each value maps image keys to images and is the same dictionary
    /// passed to ImagesLoaded.
    /// </summary>
    private static Dictionary<string, Dictionary<string, LibImage>> allLibraries = new Dictionary<string, Dictionary<string, LibImage>>();
    /// <summary>
    /// Keyed by folder path exactly as given; inner keys come from GetFileKey.
    /// </summary>
    private static Dictionary<string, Dictionary<string, LibImage>> allFolders = new Dictionary<string, Dictionary<string, LibImage>>();

    private static event EventHandler imagesReset;
    /// <summary>
    /// Gets raised when images should be reset. Will happen after a folder or library has been removed.
    /// </summary>
    public static event EventHandler ImagesReset
    {
      add
      {
        // Subscribing starts the loader. Initialize is given the current flag, which is false
        // unless Initialize(true) ran first, so if a subscriber is first, platinum content stays
        // disabled for the process.
        Initialize(_allowPlatinum);
        lock (syncroot)
          imagesReset += value;
      }
      remove
      {
        lock (syncroot)
          imagesReset -= value;
      }
    }

    private static void OnReset()
    {
      lock (syncroot)
        if (imagesReset != null)
          imagesReset(null, EventArgs.Empty);
    }

    private static event EventHandler<GenericEventArgs<Dictionary<string, LibImage>>> imagesLoaded;
    /// <summary>
    /// Gets raised when images have been loaded
    /// </summary>
    public static event EventHandler<GenericEventArgs<Dictionary<string, LibImage>>> ImagesLoaded
    {
      add
      {
        lock (syncroot)
        {
          Initialize(_allowPlatinum);
          imagesLoaded += value;
        }
      }
      remove
      {
        lock (syncroot)
          imagesLoaded -= value;
      }
    }

    /// <summary>
    /// Wraps one image in a one-entry dictionary so ImagesLoaded subscribers always receive a
    /// dictionary of changes.
    /// </summary>
    private static void OnLoaded(string name, LibImage img)
    {
      Dictionary<String, LibImage> changes = new Dictionary<String, LibImage>();
      changes[name] = img;
      OnLoaded(changes);
    }

    private static void OnLoaded(Dictionary<string, LibImage> images)
    {
      lock (syncroot)
        if (imagesLoaded != null)
          imagesLoaded(null, new GenericEventArgs<Dictionary<string, LibImage>>(images));
    }

    /// <summary>
    /// Fixed by the first Initialize call; later calls return before changing it.
    /// </summary>
    private static bool _allowPlatinum;

    /// <summary>
    /// Gets all the images that have been loaded so far.
    /// </summary>
    public static Dictionary<string, LibImage> AllImages
    {
      get
      {
        Dictionary<string, LibImage> all;
        lock (syncroot)
        {
          Initialize(_allowPlatinum);
          // A new dictionary is built on each call. Later sources overwrite earlier ones on equal
          // keys: graphics library, then archives, then folders, so a folder image named like a
          // built-in one wins.
          all = new Dictionary<string, LibImage>();

          foreach (string key in Images.GraphicsLibrary.Keys)
            all[key] = Images.GraphicsLibrary[key];

          foreach (Dictionary<string, LibImage> dic in allLibraries.Values)
            foreach (string key in dic.Keys)
              all[key] = dic[key];

          foreach (Dictionary<string, LibImage> dic in allFolders.Values)
            foreach (string key in dic.Keys)
              all[key] = dic[key];
        }
        return all;
      }
    }

    public static string GetFileKey(string folder, string file)
    {
      // Keeps only the last segment of each path: folder C:\pics\icons with file
      // C:\pics\icons\x.png gives icons/x.png. Two folders with the same last name therefore
      // produce equal keys, and one overwrites the other in AllImages.
      return Path.GetFileName(folder) + '/' + Path.GetFileName(file);
    }

    public static void AddFile(string folder, string file, LibImage img)
    {
      lock (syncroot)
      {
        Dictionary<string, LibImage> images;
        // The inner dictionary is created on the first file of a folder, so ContainsDirectory is
        // false until at least one image has been added.
        if (!allFolders.TryGetValue(folder, out images))
          allFolders[folder] = images = new Dictionary<string, LibImage>();

        string key = GetFileKey(folder, file);
        images[key] = img;
        OnLoaded(key, img);
      }
    }

    public static bool ContainsFile(string folder, string file)
    {
      Dictionary<string, LibImage> files;
      lock (syncroot)
      {
        Initialize(_allowPlatinum);
        if (!allFolders.TryGetValue(folder, out files))
          return false;
        return files.ContainsKey(GetFileKey(folder, file));
      }
    }

    public static bool ContainsDirectory(string folder)
    {
      lock (syncroot)
      {
        Initialize(_allowPlatinum);
        return allFolders.ContainsKey(folder);
      }
    }

    public static void RemoveDirectory(string folder)
    {
      lock (syncroot)
      {
        // The reset event carries no list of what was removed.
        allFolders.Remove(folder);
        OnReset();
      }
    }

    /// <summary>
    /// Returns a list of the image directories loaded so far.
    /// </summary>
    public static List<string> GetDirectories()
    {
      List<string> ret;
      lock (syncroot)
      {
        Initialize(_allowPlatinum);
        // A copy is returned so callers can iterate while the loader thread adds folders.
        ret = new List<string>(allFolders.Keys);
      }
      return ret;
    }

    public static void AddImageLibrary(string libfile, Dictionary<string, LibImage> images)
    {
      lock (syncroot)
      {
        // Loading the same archive path again replaces its earlier dictionary.
        allLibraries[libfile] = images;
        OnLoaded(images);
      }
    }

    /// <summary>
    /// Returns whether the library has been loaded.
    /// </summary>
    public static bool ContainsLibrary(string libfile)
    {
      lock (syncroot)
      {
        Initialize(_allowPlatinum);
        return allLibraries.ContainsKey(libfile);
      }
    }

    /// <summary>
    /// Removes a image library from the list.
    /// </summary>
    public static void RemoveLibrary(string libfile)
    {
      lock (syncroot)
      {
        allLibraries.Remove(libfile);
        OnReset();
      }
    }


    /// <summary>
    /// Auto-reset, so one Set wakes the waiting loader thread once and then clears.
    /// </summary>
    private static AutoResetEvent folderlistwait = new AutoResetEvent(false);

    // if folders shall be added they will first be added here and then signaled to the threduad.
    private static List<string> toBeLoaded = new List<string>();

    private static bool initialized = false;
    /// <summary>
    /// Initializes the Thread!
    /// </summary>
    public static void Initialize(bool allowPlatinum)
    {
      // Only the first call has an effect.
      if (initialized)
        return;

      _allowPlatinum = allowPlatinum;

      initialized = true;
      // Initial folders are queued before the thread starts, so no signal is needed: the thread
      // checks the queue before it waits.
      toBeLoaded = new List<string>(WindowSettings.Shared.ImageDirectories);
      Trim(toBeLoaded);

      WindowSettings.Shared.ImageDirectoriesChanged += delegate { UpdateFolderList(); };

      Thread loadthread = new Thread(delegate() { TreadedLoadImages(); });
      // Background thread at below-normal priority, so it never keeps the process alive and yields
      // to the UI.
      loadthread.IsBackground = true;
      loadthread.Priority = ThreadPriority.BelowNormal;
      loadthread.Name = "Background Image Loader";
      loadthread.Start();
    }

    /// <summary>
    /// Works in place; null, empty and nonexistent paths go, and later copies of an earlier path
    /// go. Comparison is exact and case-sensitive. Example with a and b existing: a, "", a, b
    /// becomes a, "", b, then a, b.
    /// </summary>
    private static void Trim(List<string> list)
    {
      for (int i = 0; i < list.Count; i++)
      {
        // remove empty paths and folders that don't mathc
        if (string.IsNullOrEmpty(list[i]) || !Directory.Exists(list[i]))
        {
          list.RemoveAt(i);
          i--;
        }
        else
        {
          // remove duplicates
          for (int j = i + 1; j < list.Count; j++)
          {
            if (list[i] == list[j])
            {
              list.RemoveAt(j);
              j--;
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs whenever the settings list changes and locks the queue itself, the same object the
    /// loader thread locks.
    /// </summary>
    private static void UpdateFolderList()
    {
      lock (toBeLoaded)
      {
        // get toBeLoaded which are no longer in the settings list and remove them;
        List<string> fromPrefs = new List<string>(WindowSettings.Shared.ImageDirectories);
        Trim(fromPrefs);

        // Pending folders no longer configured are dropped before the thread reaches them.
        foreach (string s in new List<string>(toBeLoaded))
          if (!fromPrefs.Contains(s))
            toBeLoaded.Remove(s);

        // get loaded folders that not in the settings list any longer, and remove them

        foreach (string s in new List<string>(GetDirectories()))
          if (!fromPrefs.Contains(s))
            RemoveDirectory(s);


        bool hadNew = false;
        foreach (string s in fromPrefs)
        {
          // A folder is queued only if it is neither loaded nor already pending; the thread is
          // signalled once however many were added.
          if (!ContainsDirectory(s) && !toBeLoaded.Contains(s))
          {
            toBeLoaded.Add(s);
            hadNew = true;
          }
        }

        if (hadNew)
          folderlistwait.Set();
      }
    }

    /// <summary>
    /// Runs for the life of the process. First it loads each archive found directly in the library
    /// folder, then it loops forever taking queued folders.
    /// </summary>
    private static void TreadedLoadImages()
    {
      using (LogGroup grp = Logger.Shared.BeginGroup("ImageLibraryManager Loading Thread"))
      {
        // libraries are located two folders above the executable's folder
        string path = Assembly.GetEntryAssembly().Location;
        string dir = Path.Combine(Path.GetDirectoryName(path), "../../MineTro Image Library");
        dir = Path.GetFullPath(dir);
        Logger.Shared.Log(LogSeverity.Info, "Image Library Dir is: " + dir);
        if (Directory.Exists(dir))
        {
          foreach (string file in Directory.GetFiles(dir))
          {
            try
            {
              // The archive name is matched ignoring case; it is skipped unless platinum content
              // was allowed, and otherwise it is loaded with the platinum flag set.
              bool platinum = Path.GetFileName(file).Equals("Platinum.tar.gz", StringComparison.InvariantCultureIgnoreCase);
              if (platinum && !_allowPlatinum)
                continue;

              // Any extension other than .zip is read as a gzip-compressed tar archive.
              Images.ArchiveFormat format = Images.ArchiveFormat.TGz;
              if (Path.GetExtension(file).ToLower() == ".zip")
                format = Images.ArchiveFormat.Zip;

              Dictionary<string, LibImage> images;
              using (Stream s = File.OpenRead(file))
                images = Images.Load(s, format, platinum);
              // Building the small images here keeps that work on this background thread.
              foreach (LibImage img in images.Values)
                img.GetMinimage(); // ensure that all image library images have got their minimage

              AddImageLibrary(file, images);
              Logger.Shared.Log(LogSeverity.Info, string.Format("Loaded {0}, Image count {1}.", file, images.Count));
            }
            catch (Exception ex)
            {
              // A failed archive is logged and skipped, and loading continues with the next file.
              Logger.Shared.Log(LogSeverity.Error, "Failed to load " + file, ex);
            }
          }
        }

        while (true)
        {
          string folder = null;
          // The lock is released before the folder is read, so UpdateFolderList is not blocked
          // during slow loads.
          lock (toBeLoaded)
            if (toBeLoaded.Count > 0)
            {
              folder = toBeLoaded[0];
              toBeLoaded.RemoveAt(0);
            }

          if (folder != null)
          {
            // A folder deleted after it was queued is skipped silently; only files directly inside
            // it are read, not subfolders.
            if (Directory.Exists(folder))
            {
              Logger.Shared.Log(LogSeverity.Info, string.Format("Loading Image from {0}.", folder));
              foreach (string file in Directory.GetFiles(folder))
              {
                if (PowerGui.Utils.ImageUtil.IsImage(file))
                {
                  LibImage image = new LibImage(file);
                  // set the minimage to ensure it's a well formated image (if not it will automatically do so when image.Image is accessed.
                  if (image.GetMinimage() != null)
                    AddFile(folder, file, image);
                }
              }
            }
          }
          else
            folderlistwait.WaitOne();
        }
      }
    }
  }
}
