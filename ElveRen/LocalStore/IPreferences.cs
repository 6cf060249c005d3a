/*
 * Contract for a folder-bound store of typed values under string keys.
 */
using System;

namespace ElveRen.LocalStore
{
  public interface IPreferences : IDisposable
  {
    string Folder { get; }
    void Set<T>(string key, T value);
    T Get<T>(string key, T defaultValue = default(T));
  }
}
