using System;
using System.Threading;
using System.Threading.Tasks;
using ElveRen.OutlookOriented;
using Microsoft.Office.Tools;
using SuiteCRMClient;
using Utils;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace ElveRen
{
    /// <summary>
    /// The add-in's start. The mail client creates it with its Application and task panes, calls
    /// Startup when it loads the add-in and Shutdown when it unloads it.
    /// </summary>
    public class ThisAddIn
    {
        private SynchronizationContext _uiContext;
        private CRMProxy _crmProxy;
        private clsSettings _settings;
        private SessionKeeper _sessionKeeper;
        private OutlookView _outlookView;

        public ThisAddIn(Application application, CustomTaskPaneCollection customTaskPanes)
        {
            Application = application;
            CustomTaskPanes = customTaskPanes;
            Globals.ThisAddIn = this;
        }

        public Application Application { get; private set; }
        public CustomTaskPaneCollection CustomTaskPanes { get; private set; }
        public OutlookProxyObject ProxyObject { get; private set; }

        /// <summary>
        /// Logs in with the saved CRM address, user name and password, if any, then builds the
        /// mailbox side with the proxy's session and the menu. Every later login or logout rebuilds it with the
        /// session it leaves, so the new session takes effect at once.
        /// </summary>
        public async Task Startup()
        {
            _uiContext = SynchronizationContext.Current;
            _settings = new SettingsProvider().GetSettings();
            _crmProxy = new CRMProxy();
            if (!string.IsNullOrEmpty(_settings.CrmUrl))
            {
                await _crmProxy.Login(_settings.CrmUrl, _settings.UserName, _settings.Password);
            }
            keepSessionAlive();
            _crmProxy.OnLoggedIn += (sender, args) => onUiThread(() =>
            {
                keepSessionAlive();
                unload();
                build();
            });
            build();
        }

        public void Shutdown()
        {
            _sessionKeeper?.Stop();
            _sessionKeeper = null;
            unload();
        }

        /// <summary>
        /// Called when the mail client quits.
        /// </summary>
        public void OnShutdown_External()
        {
            Shutdown();
        }

        private void build()
        {
            ProxyObject = new OutlookProxyObject(Application, _crmProxy.CrmUserSession);
            _outlookView = new OutlookView(ProxyObject, _crmProxy, _settings);
        }

        /// <summary>
        /// The mail checking loop of a disposed proxy object ends at its next tick; dropping the
        /// session it was built with keeps that loop idle until then.
        /// </summary>
        private void unload()
        {
            _outlookView?.Dispose();
            _outlookView = null;
            if (ProxyObject != null)
            {
                ProxyObject.Dispose();
                ProxyObject.CrmUserSession.id = string.Empty;
                ProxyObject = null;
            }
        }

        private void keepSessionAlive()
        {
            _sessionKeeper?.Stop();
            _sessionKeeper = null;
            if (_crmProxy.IsActive())
            {
                _sessionKeeper = new SessionKeeper(_crmProxy);
                _sessionKeeper.Keep();
            }
        }

        private void onUiThread(Action action)
        {
            try
            {
                if (_uiContext == null || _uiContext == SynchronizationContext.Current)
                {
                    action();
                }
                else
                {
                    _uiContext.Send(x => action(), null);
                }
            }
            catch (Exception exception)
            {
                Logger.Exception<ThisAddIn>("rebuilding after login error", exception, true);
            }
        }
    }
}
