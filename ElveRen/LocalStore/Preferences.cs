/*
 * Keeps typed values under string keys in memory and persists them as one JSON object, each value
 * stored as JSON text, in a file inside the given folder. The constructor creates the folder if
 * needed, fixes the file path and loads the file once. Set rewrites the whole file after every
 * change, while Get reads only the in-memory copy.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ElveRen.LocalStore
{
  public class Preferences : IPreferences
  {
    private readonly string _file;
    /// <summary>
    /// Static, so file access from every instance goes through this one lock.
    /// </summary>
    private static readonly object Locker = new object();
    private Dictionary<string, string> _dictionary;

    private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
    {
      NullValueHandling = NullValueHandling.Include
    };

    public string Folder { get; private set; }

    public Preferences(string folder)
    {
      Folder = folder;
      lock (Locker)
      {
        if (!Directory.Exists(Folder))
        {
          Directory.CreateDirectory(Folder);
        }
        // For a folder "C:\data" the file is "C:\data\Preferences.obnelio".
        _file = Path.Combine(Folder, typeof(Preferences).Name) + ".obnelio";
      }
      _dictionary = restoreFromFile();
    }

    private void saveToFile(Dictionary<string, string> dictionary)
    {
      lock (Locker)
      {
        var serialized = JsonConvert.SerializeObject(dictionary, Settings);
        File.WriteAllText(_file, serialized);
      }
    }

    private Dictionary<string, string> restoreFromFile()
    {
      lock (Locker)
      {
        if (!File.Exists(_file))
        {
          return new Dictionary<string, string>();
        }
        var restored = File.ReadAllText(_file);
        return JsonConvert.DeserializeObject<Dictionary<string, string>>(restored, Settings);
      }
    }

    public T Get<T>(string key, T defaultValue = default(T))
    {
      var result = defaultValue;
      if (_dictionary.ContainsKey(key))
      {
        var stored = _dictionary[key];
        // Each entry holds JSON text from Set, so an int 5 is stored as the text 5 and parses back
        // to 5 for T int.
        var deserialized = JsonConvert.DeserializeObject<T>(stored, Settings);
        // A stored JSON null keeps the default; for non-nullable value types this check is always
        // true.
        if (deserialized != null)
        {
          result = deserialized;
        }
      }
      return result;
    }

    public void Set<T>(string key, T value)
    {
      var data = JsonConvert.SerializeObject(value);
      if (_dictionary.ContainsKey(key))
      {
        _dictionary[key] = data;
      }
      else
      {
        _dictionary.Add(key, data);
      }
      saveToFile(_dictionary);
    }

    public void Dispose()
    {
    }
  }
}
