/*
 * Keeps the CRM connection state: the current CRMUsersession, the CRM URI, an AccessChecker and
 * two handler properties. Logging in and logging out both replace the session through NewSession,
 * which returns the new session and also stores it. Because of that, callers read IsActive and
 * GetUserId from whichever session was stored last.
 */
using System;
using System.Threading.Tasks;

namespace SuiteCRMClient
{
    public class CRMProxy
    {
        private AccessChecker _AccessChecker;
        private CRMUsersession _CrmUserSession;
        private Uri _CrmUri;
        private EventHandler<EventArgs> _BeforeLogin;
        private EventHandler<LoggedInEventArgs> _OnLoggedIn;

        public AccessChecker AccessChecker
        {
            get => _AccessChecker;
            set => _AccessChecker = value;
        }
        public CRMUsersession CrmUserSession
        {
            get => _CrmUserSession;
            set => _CrmUserSession = value;
        }

        public Uri CrmUri
        {
            get => _CrmUri;
            set => _CrmUri = value;
        }

        public EventHandler<EventArgs> BeforeLogin
        {
            get => _BeforeLogin;
            set => _BeforeLogin = value;
        }

        public EventHandler<LoggedInEventArgs> OnLoggedIn
        {
            get => _OnLoggedIn;
            set => _OnLoggedIn = value;
        }

        /// <summary>
        /// An empty session is created first, so CrmUserSession is not null before any login. The
        /// AccessChecker is then handed this proxy.
        /// </summary>
        public CRMProxy()
        {
          
            CrmUserSession = NewSession("", "", "");
            AccessChecker = new AccessChecker(this);
        }

        /// <summary>
        /// Storing the session is a side effect of this call, so discarding its return value still
        /// replaces the current session.
        /// </summary>
        public CRMUsersession NewSession(string url, string user, string pass)
        {
            return CrmUserSession = new CRMUsersession(this, url, user, pass, "");
        }

        /// <summary>
        /// The session holding the new credentials is stored before Login is awaited, so it stays
        /// current even if the login fails.
        /// </summary>
        public async Task Login(string domain, string userName, string pw)
        {
            CrmUserSession = NewSession(domain, userName, pw);
            await CrmUserSession.Login();
        }

        /// <summary>
        /// Active means a session exists and its id is not the empty string.
        /// </summary>
        public bool IsActive()
        {
            return CrmUserSession != null && CrmUserSession.id != string.Empty;
        }

        /// <summary>
        /// Returns the empty string when there is no session.
        /// </summary>
        public string GetUserId()
        {
            if (CrmUserSession != null)
            {
                return CrmUserSession.UserId;
            }

            return string.Empty;
        }

        public async Task Logout()
        {
            if (CrmUserSession != null)
            {
                await CrmUserSession.LogOut();
                // After logout, a blank session replaces the old one, so IsActive reports false
                // when that session's id is empty.
                NewSession("", "", "");
            }
        }

       
    }
}
