/*
 * Builds the add-in's Outlook command bar menus, item context menu and notification task pane, and
 * routes their clicks to CRM forms. Most actions go through RestrictLoggedInAction, which offers
 * the settings dialog once when the CRM session is inactive and runs the action only if the
 * session is active afterwards. Button enablement comes from the CRM proxy's session state and
 * module access: SetEnablement covers the stored Add buttons, and invalidated recomputes a
 * mail-refresh button whenever panel visibility or mail sync state changes. Callbacks that can run
 * after a login read Globals.ThisAddIn.ProxyObject rather than the captured _proxyObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ElveRen.Forms;
using ElveRen.Menus;
using ElveRen.Properties;
using ElveRen.Synchronization;
using ElveRen.SynchronizationModule;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SuiteCRMClient;
using SolmeDor.Configs;
using SyriBex.EventArgs;
using SyriBex.RESTObjects;
using SyriBex.Services;
using VelteNor;
using VelteNor.AboutUsModule;
using VelteNor.Forms;
using VelteNor.Forms.Creating;
using VelteNor.Forms.Interfaces;
using VelteNor.Services;
using VelteNor.Synchronization;
using SynchronizationFinishedEventArgs = VelteNor.Services.SynchronizationFinishedEventArgs;
using Exception = System.Exception;
using Action = System.Action;
using Utils;

namespace ElveRen.OutlookOriented
{
    public partial class OutlookView : IDisposable
    {
        /// <summary>
        /// Supplies the mail checking service, the notifier panel and the updates checker; handlers
        /// that may run after a login in settings use Globals.ThisAddIn.ProxyObject instead.
        /// </summary>
        private readonly OutlookProxyObject _proxyObject;

        /// <summary>
        /// IsActive gates almost every action and enablement decision here, and AccessChecker plus
        /// the session's module access list decide per-module buttons.
        /// </summary>
        private readonly SuiteCRMClient.CRMProxy _crmProxy;

        private readonly clsSettings _settings;

        /// <summary>
        /// Created lazily by ShowNotifierPanel and recreated when null or when its hosted control
        /// has been disposed.
        /// </summary>
        private Microsoft.Office.Tools.CustomTaskPane _customTaskPane;

        private ItemsSynchronizationNotificationPanel _itemsRefreshingPanel;

        public CommandBarPopup CRMMenuBar2007;
        public CommandBarButton BtnArchive;
        public CommandBarButton BtnSync;
        public CommandBarButton BtnSettings;
        public CommandBarButton BtnRefreshMail;
        public CommandBarButton BtnAboutUs;

        /// <summary>
        /// Keys are module names that SetEnablement passes to the access checker. setButtons fills
        /// it with Add, so a second call on the same dictionary throws on the duplicate keys.
        /// </summary>
        public Dictionary<string, CommandBarButton> ButtonsStorage { get; set; }
        /// <summary>
        /// Reset on every context menu display, so it only holds that menu's buttons.
        /// </summary>
        public Dictionary<string, CommandBarButton> ContextMenuButtonsStorage { get; set; }


        public CommandBarPopup ObjMainMenuAddEntry;
        public CommandBar MenuBar;

        /// <summary>
        /// Raised through OnNotificationWindowVisibilityChanged;
        /// SetDependencyOfMailCheckingForButton hooks it to re-evaluate a button.
        /// </summary>
        public EventHandler NotificationPanelVisibleChanged { get; set; }

        /// <summary>
        /// Mirrors the task pane's Visible state as of its last VisibleChanged event; invalidated
        /// reads it.
        /// </summary>
        public bool IsPanelVisible { get; set; }

        /// <summary>
        /// ShowDialog blocks until the form closes, which lets RestrictLoggedInAction re-check the
        /// session right afterwards.
        /// </summary>
        public void ShowSettings()
        {
            frmSettings form = new frmSettings(_proxyObject, _crmProxy, _settings);
            form.ShowDialog();
        }

        /// <summary>
        /// Gives the user one chance to sign in through settings; action runs only if the session
        /// is active afterwards. otherwiseAction, when given, runs only if it is not.
        /// </summary>
        public void RestrictLoggedInAction(Action action, Action otherwiseAction = null)
        {
            if (!_crmProxy.IsActive())
                ShowSettings();

            // Checked again because a login in the settings dialog may have activated the session.
            if (_crmProxy.IsActive())
            {
                action.Invoke();
            }
            else if (otherwiseAction != null)
            {
                otherwiseAction.Invoke();
            }
        }

        public void HideNotifierPanel()
        {
            try
            {
                if (_customTaskPane != null)
                {
                    _customTaskPane.Visible = false;
                    // Height is zeroed as well as hidden; ShowNotifierPanel restores it to 70.
                    // Failures are logged, never thrown to the caller.
                    _customTaskPane.Height = 0;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception<OutlookProxyObject>("hide notifier panel error", ex);
            }
        }

        /// <summary>
        /// Shows the panel at once, but starts a refresh only when the mail checking service is not
        /// already running.
        /// </summary>
        private void cbtnRefreshSent_Click()
        {
            _proxyObject.ShowNotifierPanel();
            if (!_proxyObject.MailCheckingService.IsStarted)
            {
                // The async lambda is passed as an Action, so it runs as async void; its own
                // try/catch is the only place its failures are handled.
                RestrictLoggedInAction(async () =>
                {
                    // A login in the settings rebuilds the add-in, so the refresh runs on its current proxy object.
                    var proxyObject = Globals.ThisAddIn.ProxyObject;
                    proxyObject.ShowNotifierPanel();
                    try
                    {
                        // ConfigureAwait(false) lets the rest of the lambda resume off the UI
                        // thread; only logging follows, so no Outlook or UI object is touched
                        // there.
                        await proxyObject.MailCheckingService.RefreshCrmEmails()
                            .ConfigureAwait(false);
                    }
                    catch (ThreadAbortException)
                    {
                        Logger.Message<OutlookProxyObject>("Refresh sent is aborted");
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception<OutlookProxyObject>("Refresh sent error in background thread", ex);
                    }
                });
            }
        }

        public void ShowNotifierPanel()
        {
            try
            {
                // A disposed control means the pane can no longer be shown, so a fresh one
                // replaces it.
                if (_customTaskPane == null || _customTaskPane.Control.IsDisposed)
                {
                    _customTaskPane = createNotifierPanel();
                }

                if (_customTaskPane != null)
                {
                    _customTaskPane.Height = 70;
                    _customTaskPane.Visible = true;
                }
                else
                {
                    // No exception is thrown here; a NullReferenceException is built only so the
                    // log records the failure in the usual form.
                    Logger.Exception<OutlookProxyObject>("show notifier panel error, custom task pane is null",
                        new NullReferenceException("show notifier panel error, custom task pane is null"));
                }
            }
            catch (Exception ex)
            {
                Logger.Exception<OutlookProxyObject>("show notifier panel error", ex);
            }
        }

        /// <summary>
        /// With no active session the access list stays empty, Any returns false and every stored
        /// Add button is disabled. With an active session, the "Lead" button is enabled if at least
        /// one access entry passes GetEnabledValueForAddRecord("Lead", entry).
        /// </summary>
        public void SetEnablement()
        {
            var userModulesAccess = new List<ModuleAccess>();

            if (_crmProxy.IsActive())
                userModulesAccess.AddRange(_crmProxy.CrmUserSession.ModulesAccessList);

            if (BtnArchive != null)
            {
                BtnArchive.Enabled = _crmProxy.IsActive();
            }

            if (BtnSync != null)
            {
                BtnSync.Enabled = _crmProxy.IsActive();
            }

            if (ObjMainMenuAddEntry != null)
            {
                ObjMainMenuAddEntry.Enabled = _crmProxy.IsActive();
            }

            // ButtonsStorage must already be set, as this loop does not check it for null.
            foreach (var commandBarButton in ButtonsStorage)
            {
                var enabled = userModulesAccess.Any(x =>
                    _crmProxy.AccessChecker.GetEnabledValueForAddRecord(commandBarButton.Key, x));
                commandBarButton.Value.Enabled = enabled;
            }
        }

        /// <summary>
        /// Each key matches the button caption and is the module name SetEnablement later checks.
        /// </summary>
        private void setButtons(CommandBarPopup addEntryPopup)
        {
            //Account
            ButtonsStorage.Add("Account", AddCreationFormButton<frmCreateAccount>(addEntryPopup, "Account", () => new frmCreateAccount(_crmProxy)));

            //Bug
            ButtonsStorage.Add("Bug", AddCreationFormButton<frmCreateBug>(addEntryPopup, "Bug", () => new frmCreateBug(_crmProxy)));

            //Call
            ButtonsStorage.Add("Call", AddCreationFormButton<frmCreateCall>(addEntryPopup, "Call", () => new frmCreateCall(_crmProxy)));

            //Case
            ButtonsStorage.Add("Case", AddCreationFormButton<frmCreateCase>(addEntryPopup, "Case", () => new frmCreateCase(_crmProxy)));

            //Contact
            ButtonsStorage.Add("Contact", AddCreationFormButton<frmCreateContact>(addEntryPopup, "Contact", () => new frmCreateContact(_crmProxy)));

            //Lead
            ButtonsStorage.Add("Lead", AddCreationFormButton<frmCreateLead>(addEntryPopup, "Lead", () => new frmCreateLead(_crmProxy)));

            //Meeting
            ButtonsStorage.Add("Meeting", AddCreationFormButton<frmCreateMeeting>(addEntryPopup, "Meeting", () => new frmCreateMeeting(_crmProxy)));

            //Opportunity
            ButtonsStorage.Add("Opportunity", AddCreationFormButton<frmCreateOpportunity>(addEntryPopup, "Opportunity", () => new frmCreateOpportunity(_crmProxy)));

            //Target
            ButtonsStorage.Add("Target", AddCreationFormButton<frmCreateTarget>(addEntryPopup, "Target", () => new frmCreateTarget(_crmProxy)));
        }

        public void ClearPopupButtonsStorage()
        {
            ContextMenuButtonsStorage = new Dictionary<string, CommandBarButton>();
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated name, and the storage must first be created by
        /// ClearPopupButtonsStorage.
        /// </summary>
        public void SaveButton(string name, CommandBarButton button)
        {
            ContextMenuButtonsStorage.Add(name, button);
        }


        private void addClick<T>(CommandBarButton ctrl, ref bool canceldefault, Func<T> createFunc)
            where T : CreationForm
        {
            AddEntry(ctrl, ref canceldefault, createFunc);
        }

        /// <summary>
        /// The form is built only after the login check passes; creation and display errors are
        /// logged rather than raised into the Office click event.
        /// </summary>
        private void AddEntry<T>(CommandBarButton ctrl, ref bool canceldefault, Func<T> createFunc) where T : CreationForm
        {
            RestrictLoggedInAction(() =>
            {
                try
                {
                    var form = createFunc();
                    // The current proxy object is read when the event fires, so a login that
                    // rebuilt the add-in still writes the created entity's id back onto the
                    // Outlook item.
                    form.EntitySendingDone += (sender, args) => Globals.ThisAddIn.ProxyObject.HostItemUpdatingService.SetOutlookItemFromResult(args.Entity, args.Id);
                    // The email info is read from the current Outlook selection and set before
                    // ShowWithResult, so it is already in place when the form opens.
                    form.EmailInfoContainer = OutlookItemsInterpretator.GetCurrentEmailInfoContainer();
                    form.ShowWithResult();

                }
                catch (Exception ex)
                {
                    Logger.Exception<OutlookProxyObject>("add entry error", ex);
                }
            });
        }

        public VelteNor.SynchronizationModule.SentMailsSynchronizationModule.ISentItemsRefreshingNotifier GetNotifierPanel()
        {
            return _itemsRefreshingPanel;
        }

        /// <summary>
        /// Each button is enabled only when the session is active and the user has edit access to
        /// the module's plural name. The fixed storage keys make a second call within one storage
        /// lifetime throw.
        /// </summary>
        public void AddButtonsToPopUp(CommandBarPopup popup)
        {
            var contactButton = AddCreationFormButton<frmCreateContact>(popup, CrmModulesConfig.Contacts.Singular,
                () => new frmCreateContact(_crmProxy));
            contactButton.Enabled = _crmProxy.IsActive() && _crmProxy.AccessChecker.CheckEditModuleAccess(CrmModulesConfig.Contacts.Plural);
            SaveButton("ContactPopup", contactButton);

            var leadButton = AddCreationFormButton<frmCreateLead>(popup, CrmModulesConfig.Leads.Singular,
            () => new frmCreateLead(_crmProxy));
            leadButton.Enabled = _crmProxy.IsActive() && _crmProxy.AccessChecker.CheckEditModuleAccess(CrmModulesConfig.Leads.Plural);
            SaveButton("LeadPopup", leadButton);

            var targetButton = AddCreationFormButton<frmCreateTarget>(popup, CrmModulesConfig.Targets.Singular,
                       () => new frmCreateTarget(_crmProxy));
            targetButton.Enabled = _crmProxy.IsActive() && _crmProxy.AccessChecker.CheckEditModuleAccess(CrmModulesConfig.Targets.Plural);
            SaveButton("TargetPopup", targetButton);
        }

        /// <summary>
        /// The new() constraint lets the form be built without arguments; it is shown modally and
        /// only after the login check.
        /// </summary>
        public void OpenServiceForm<T>() where T : Form, IServiceForm, new()
        {
            RestrictLoggedInAction(() =>
            {
                var form = new T();
                form.ShowDialog();
            });
        }

        /// <summary>
        /// Recomputes IsPanelVisible, then raises NotificationPanelVisibleChanged, which makes each
        /// subscribed mail button re-evaluate.
        /// </summary>
        private void CustomTaskPaneOnVisibleChanged(object sender, EventArgs eventArgs)
        {
            IsPanelVisible = _customTaskPane != null && _customTaskPane.Visible;
            OnNotificationWindowVisibilityChanged();
        }

        public void OnNotificationWindowVisibilityChanged()
        {
            NotificationPanelVisibleChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Unlike SetEnablement, this does no null checks, so all five buttons must exist before it
        /// is called.
        /// </summary>
        public void SetButtonsPictures()
        {
            BtnAboutUs.Picture = RibbonImageHelper.Convert(Resources.about);
            BtnSettings.Picture = RibbonImageHelper.Convert(Resources.Settings);
            BtnRefreshMail.Picture = RibbonImageHelper.Convert(Resources.download);
            BtnArchive.Picture = RibbonImageHelper.Convert(Resources.button_archive);
            BtnSync.Picture = RibbonImageHelper.Convert(Resources.button_synchronize);
        }


        /// <summary>
        /// The record info is read inside Load, so it reflects the selection when the form opens. A
        /// form shown with ShowDialog is not disposed on close, hence the explicit Dispose.
        /// </summary>
        private void recordInfoClick(CommandBarButton ctrl, ref bool canceldefault)
        {
            var form = new frmRecordInfo();
            form.Load += (sender, args) =>
            {
                form.RecordInfoContainer = OutlookItemsInterpretator.GetCurrentRecordInfoContainer();
            };

            form.ShowDialog();
            form.Dispose();
        }

        private void Application_ItemContextMenuDisplay(CommandBar commandBar, Selection selection)
        {
            // Clearing first lets SaveButton reuse the same keys on every display without
            // duplicates.
            ClearPopupButtonsStorage();
            // Outlook selections are 1-based, so this is the first selected item; the cast gives
            // null for anything that is not a mail item.
            var msg = selection[1] as MailItem;
            var popup = (CommandBarPopup)commandBar.Controls.Add(MsoControlType.msoControlPopup,
                System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
            popup.Caption = MiroRenCRMContentConfig.AddInName;

            // Archive and Add are offered only for mail items, while Record Info is added for
            // every selection.
            if (msg != null)
            {
                var archivePopupBtn = addServiceFormButton<frmArchive>(popup, "Archive", Resources.SuiteCRM2);
                SaveButton("ArchivePopUp", archivePopupBtn);

                var addPopup = (CommandBarPopup)popup.Controls.Add(MsoControlType.msoControlPopup, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                addPopup.Caption = @"Add";
                addPopup.Visible = true;

                AddButtonsToPopUp(addPopup);
            }

            getRecordInfoButton(popup, "Record Info");
        }

        private void contextMenuButton_Click<T>(CommandBarButton Ctrl, ref bool CancelDefault) where T : Form, IServiceForm, new()
        {
            OpenServiceForm<T>();
        }

        private CommandBarPopup getAddEntryCommandBarPopup()
        {
            // The fifth argument sets Temporary to true for the new popup. Its enabled state
            // reflects the session only at creation time; SetEnablement updates it later.
            var popup = (CommandBarPopup)CRMMenuBar2007.Controls.Add(MsoControlType.msoControlPopup,
                System.Type.Missing, System.Type.Missing, System.Type.Missing, true);
            popup.Caption = "Add";
            popup.Visible = true;
            popup.BeginGroup = true;
            popup.TooltipText = "Add";
            popup.Enabled = _crmProxy.IsActive();
            CRMMenuBar2007.Visible = true;
            return popup;
        }

        /// <summary>
        /// Every call adds three more handlers, so calling it twice for one button makes
        /// invalidated run twice per event.
        /// </summary>
        public void SetDependencyOfMailCheckingForButton(CommandBarButton button)
        {
            NotificationPanelVisibleChanged += (s, a) => invalidated(button);
            _proxyObject.MailCheckingService.MailSyncStarted += (s, a) => invalidated(button);
            _proxyObject.MailCheckingService.MailSyncFinished += (s, a) => invalidated(button);
        }

        private void invalidated(CommandBarButton button)
        {
            try
            {
                // Enabled only when the session is active, the mail check is not cancelled, and
                // either no check is running or the panel is hidden. With a check running and the
                // panel visible it is disabled; once the panel is hidden it is enabled again.
                button.Enabled = _crmProxy.IsActive() &&
                                 !_proxyObject.MailCheckingService.IsCancelled &&
                                 (!_proxyObject.MailCheckingService.IsStarted || !IsPanelVisible);
            }
            catch (Exception ex)
            {
                Logger.Exception<OutlookProxyObject>("set mail checking button enabled = false error", ex);
            }
        }

        private void BtnAboutUsOnClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            new AboutUsForm(_proxyObject.UpdatesChecker).ShowDialog();
        }

        private void btnSyncClick(CommandBarButton ctrl, ref bool canceldefault)
        {
            // A factory is passed so the updating service is looked up after the login check.
            OpenSyncForm(() => Globals.ThisAddIn.ProxyObject.HostItemUpdatingService);
        }

        private void OpenServiceForm<T>(CommandBarButton ctrl, ref bool canceldefault) where T : Form, IServiceForm, new()
        {
            OpenServiceForm<T>();
        }

        /// <summary>
        /// The updating service is asked for after the login check, which may rebuild the add-in.
        /// </summary>
        public void OpenSyncForm(Func<IHostItemUpdatingService> updatingService)
        {
            RestrictLoggedInAction(() =>
            {
                var syncForm = new SynchronizationForm(_crmProxy);
                syncForm.Open(updatingService());
            });
        }

        private void cbtnSettings_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ShowSettings();
        }

        private void clearStorage(Dictionary<string, CommandBarButton> buttonsStorage)
        {
            try
            {
                // A null or empty storage is a no-op.
                if ((buttonsStorage != null) && (buttonsStorage.Count > 0))
                {
                    foreach (KeyValuePair<string, CommandBarButton> keyValuePair in buttonsStorage)
                    {
                        // Each button is cleared in its own try, so one failure is logged and the
                        // rest are still cleared.
                        try
                        {
                            CleaningUtil.Clear(keyValuePair.Value, "button");
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception<OutlookProxyObject>("button cleaning error", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception<OutlookProxyObject>("storage cleaning error", ex);
            }
        }
    }
}
