/*
 * Holds the CRM's login answer, which is the session id.
 */
namespace SyriBex.RESTObjects
{
    public class Login
    {
        public string SessionID { get; set; }
    }
}
