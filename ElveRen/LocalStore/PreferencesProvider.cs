/*
 * Hands out one preferences store, held in a static field shared by every provider instance, and
 * reuses it while the folder string matches.
 */
namespace ElveRen.LocalStore
{
  public class PreferencesProvider
  {
    private static IPreferences _preferences;

    public IPreferences GetStorage(string folder)
    {
      if (_preferences != null)
      {
        if (_preferences.Folder == folder)
        {
          return _preferences;
        } 
        _preferences.Dispose();
      }
      _preferences = new Preferences(folder);
      return _preferences;
    }
  }
}
