/*
 * Builds the add-in's menu bar popup and context menu buttons when an OutlookView is constructed,
 * and takes them down in Dispose. The constructor stores the proxy, CRM proxy and settings, finds
 * the notifier task pane, and adds a popup to the active explorer's menu bar with five buttons and
 * an add-entry submenu. It then subscribes to the application's item context menu event. Every
 * button is made by addButton, which attaches its click handler. Dispose removes the two
 * subscriptions, releases the stored buttons and deletes the popup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElveRen.Menus;
using ElveRen.SynchronizationModule;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SolmeDor.Configs;
using SuiteCRMClient;
using Utils;
using VelteNor.Forms;
using VelteNor.Forms.Creating;
using VelteNor.Forms.Interfaces;
using Exception = System.Exception;

namespace ElveRen.OutlookOriented
{
    /// <summary>
    /// The "ElrorenCRM" menu on the explorer's menu bar and the entries of the item context menu,
    /// each wired to its handler.
    /// </summary>
    public partial class OutlookView
    {
        public OutlookView(OutlookProxyObject proxyObject, CRMProxy crmProxy, clsSettings settings)
        {
            _proxyObject = proxyObject;
            _crmProxy = crmProxy;
            _settings = settings;
            ButtonsStorage = new Dictionary<string, CommandBarButton>();
            ContextMenuButtonsStorage = new Dictionary<string, CommandBarButton>();
            _customTaskPane = createNotifierPanel();
            _proxyObject.NotificationPanelVisibleChanged += CustomTaskPaneOnVisibleChanged;

            MenuBar = (CommandBar)_proxyObject.Application.ActiveExplorer().CommandBars.ActiveMenuBar;
            // The final true makes the popup temporary, so the mail client does not keep it in its
            // menu bar after it closes.
            CRMMenuBar2007 = (CommandBarPopup)MenuBar.Controls.Add(MsoControlType.msoControlPopup, System.Type.Missing, System.Type.Missing, System.Type.Missing, true);
            CRMMenuBar2007.Caption = MiroRenCRMContentConfig.AddInName;
            BtnArchive = addButton(CRMMenuBar2007, "Archive", OpenServiceForm<frmArchive>);
            BtnSync = addButton(CRMMenuBar2007, "Synchronize", btnSyncClick);
            BtnRefreshMail = addButton(CRMMenuBar2007, "Refresh sent mail", (CommandBarButton ctrl, ref bool cancelDefault) => cbtnRefreshSent_Click());
            SetDependencyOfMailCheckingForButton(BtnRefreshMail);
            BtnSettings = addButton(CRMMenuBar2007, "Settings", cbtnSettings_Click);
            BtnAboutUs = addButton(CRMMenuBar2007, "About", BtnAboutUsOnClick);
            ObjMainMenuAddEntry = getAddEntryCommandBarPopup();
            setButtons(ObjMainMenuAddEntry);
            // A failure while setting the pictures is only logged, so the menu still appears
            // without icons.
            try
            {
                SetButtonsPictures();
            }
            catch (Exception ex)
            {
                Logger.Exception<OutlookView>("button pictures setting error", ex);
            }
            _proxyObject.Application.ItemContextMenuDisplay += itemContextMenuDisplay;
            SetEnablement();
        }

        /// <summary>
        /// Removes the menu and the context menu hook; the buttons are released.
        /// </summary>
        public void Dispose()
        {
            // Unhooks the same delegates the constructor added, so no handler runs against a
            // disposed view.
            _proxyObject.Application.ItemContextMenuDisplay -= itemContextMenuDisplay;
            _proxyObject.NotificationPanelVisibleChanged -= CustomTaskPaneOnVisibleChanged;
            clearStorage(ButtonsStorage);
            clearStorage(ContextMenuButtonsStorage);
            CRMMenuBar2007.Delete();
        }

        /// <summary>
        /// There is one notifier pane, the proxy object's, whose panel is the mail checking
        /// service's Notifier.
        /// </summary>
        private Microsoft.Office.Tools.CustomTaskPane createNotifierPanel()
        {
            // The direct cast throws when the Notifier is another kind of control.
            _itemsRefreshingPanel = (ItemsSynchronizationNotificationPanel)_proxyObject.MailCheckingService.Notifier;
            // Finds the pane whose Control is this same panel object; the result is null when no
            // pane holds it.
            return Globals.ThisAddIn.CustomTaskPanes.OfType<Microsoft.Office.Tools.CustomTaskPane>().FirstOrDefault(x => x.Control == _itemsRefreshingPanel);
        }

        private void itemContextMenuDisplay(object commandBar, Selection selection)
        {
            // The event passes the command bar as object, so it is cast here before
            // Application_ItemContextMenuDisplay receives it.
            Application_ItemContextMenuDisplay((CommandBar)commandBar, selection);
        }

        public CommandBarButton AddCreationFormButton<T>(CommandBarPopup popup, string caption, Func<T> createFunc) where T : CreationForm
        {
            // Wraps the factory so the shared addClick handler gets it along with the click's
            // arguments.
            return addButton(popup, caption, (CommandBarButton ctrl, ref bool cancelDefault) => addClick(ctrl, ref cancelDefault, createFunc));
        }

        private CommandBarButton addServiceFormButton<T>(CommandBarPopup popup, string caption, Image image) where T : Form, IServiceForm, new()
        {
            var button = addButton(popup, caption, contextMenuButton_Click<T>);
            try
            {
                // When the image fails to convert, the error is logged and the button is still
                // returned without a picture.
                button.Picture = RibbonImageHelper.Convert(image);
            }
            catch (Exception ex)
            {
                Logger.Exception<OutlookView>("button picture setting error", ex);
            }
            return button;
        }

        private CommandBarButton getRecordInfoButton(CommandBarPopup popup, string caption)
        {
            return addButton(popup, caption, recordInfoClick);
        }

        private static CommandBarButton addButton(CommandBarPopup popup, string caption, _CommandBarButtonEvents_ClickEventHandler click)
        {
            // Type.Missing is passed for the optional id, parameter and position, so the button is
            // appended at the end, and true makes it temporary.
            var button = (CommandBarButton)popup.Controls.Add(MsoControlType.msoControlButton, System.Type.Missing, System.Type.Missing, System.Type.Missing, true);
            button.Caption = caption;
            button.Click += click;
            return button;
        }
    }
}
