/*
 * String key constants for session and synchronization preference entries.
 */
namespace ElveRen.LocalStore
{
  /* Application preferences keys */
  public class PublicPreferencesKeys
  {
    /*
   * Session
   */
    public static string SessionId = "session.session_id";

    public static string SessionExpiresAt = "session.session_expires_at";
    public static string LastSentItemsSynchronizationAt = "synchronization.sent.synchronized_at";
  }


}
