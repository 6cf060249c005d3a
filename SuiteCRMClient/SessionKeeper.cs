/*
 * Keeps a CRM session alive by logging in again about every five minutes in the background. It
 * uses the session's stored credentials and writes the returned session id back onto the session.
 * Keep starts the loop on a thread-pool task. Stop clears KeepItAlive and cancels the token, which
 * ends the current wait at its next 200 ms check. A failed login is logged and retried after the
 * next wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SolmeDor.Configs;
using SyriBex.RESTObjects;

namespace SuiteCRMClient
{
    public class SessionKeeper
    {
        private readonly CRMProxy _crmProxy;

        public bool KeepItAlive { get; set; }
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public SessionKeeper(CRMProxy crmProxy)
        {
            _crmProxy = crmProxy;
        }
        protected void Cancel()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }
        /// <summary>
        /// Calling this again starts another loop on the same token; after Stop, on a new one.
        /// </summary>
        public void Keep()
        {
            // A stopped keeper's source is already cancelled, so it is replaced; otherwise the new
            // loop would exit at its first wait.
            if (_cancellationTokenSource.IsCancellationRequested)
                _cancellationTokenSource = new CancellationTokenSource();
            KeepItAlive = true;
            Utils.Logger.Message<SessionKeeper>("Keeper is started");
            Task.Factory.StartNew(() =>
            {
                backgroundWork(_crmProxy.CrmUserSession, _cancellationTokenSource.Token);
            }).ConfigureAwait(false);
        }
        private async void backgroundWork(CRMUsersession session, CancellationToken token)
        {
            while (KeepItAlive)
            {
                try
                {
                    // The wait comes first, so the first re-login happens five minutes after Keep,
                    // not immediately.
                    waitFiveMinutes(token);
                    await sendAuthRequest(session).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation can only come from the wait, so a Stop during a login request
                    // ends the loop at the next wait or the next KeepItAlive check.
                    break;
                }
                catch (Exception ex)
                {
                    // Errors that occur after Stop are logged as a plain message, not as an
                    // exception.
                    if (KeepItAlive) Utils.Logger.Exception<SessionKeeper>("error", ex, true);
                    else Utils.Logger.Message<SessionKeeper>("is stopped");
                }
            }
        }

        private async Task sendAuthRequest(CRMUsersession session)
        {

            var loginRequest = new { username = session.ElrorenCrmUsername, password = session.ElrorenCrmPassword, remember = true };
            var loginData = new {credentials = loginRequest};
            var login = await new RestClient(_crmProxy).GetResponse<Login>("login",loginData, CRMUsersession.LoginTimeout);
            // A null response leaves the session id unchanged, yet the login is still logged
            // below.
            if (login != null)
            {
                session.id=login.SessionID;
            }
            Utils.Logger.DidLogin<CRMUsersession>(session.ElrorenCrmUsername, session.ElrorenCrmDomain);
        }

        private void waitFiveMinutes(CancellationToken token)
        {
            // 5 × 60 × 5 = 1500 steps of 200 ms each gives 300,000 ms, or five minutes, with the
            // token checked every 200 ms.
            for (var i = 0; i < 5 * 60 * 5; i++)
            {
                token.ThrowIfCancellationRequested();
                Thread.Sleep(200);
            }
        }
        public void Stop()
        {
            KeepItAlive = false;
            Cancel();
            Utils.Logger.Message<SessionKeeper>("Keeper is stopped");
        }
        
    }
}
