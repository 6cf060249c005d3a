// Stand-in for the Outlook host: the one window. It draws the menu bar from the command bars the
// add-in builds, the folder tree, the selected folder's items (whose right-click context menu
// the add-in fills; a double-click opens one), "New mail" and "New item" actions and a bottom
// dock for the add-in's task panes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Exception = System.Exception;
using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookHost
{
    internal sealed class MainForm : Form
    {
        private readonly OutlookApplication _application;
        private readonly CustomTaskPaneCollection _taskPanes;
        private readonly AddInLoader _addIn;
        private readonly Explorer _explorer;

        private readonly MenuStrip _menu = new MenuStrip();
        private readonly ToolStripMenuItem _fileMenu = new ToolStripMenuItem("&File");
        private readonly TreeView _tree = new TreeView();
        private readonly ListView _list = new ListView();
        private readonly Panel _dock = new Panel();
        private readonly StatusStrip _status = new StatusStrip();
        private readonly ToolStripStatusLabel _statusText = new ToolStripStatusLabel();

        private readonly HashSet<Folders> _watchedFolders = new HashSet<Folders>();
        private readonly ItemsEvents_ItemAddEventHandler _itemAdd;
        private readonly ItemsEvents_ItemChangeEventHandler _itemChange;
        private readonly ItemsEvents_ItemRemoveEventHandler _itemRemove;
        private readonly Coalesced _itemsRefresh;
        private readonly Coalesced _treeRefresh;
        private readonly Coalesced _menuRefresh;

        private MAPIFolder _shownFolder;
        private bool _closed;

        internal MainForm(OutlookApplication application, CustomTaskPaneCollection taskPanes, AddInLoader addIn)
        {
            _application = application;
            _taskPanes = taskPanes;
            _addIn = addIn;
            _explorer = application.ActiveExplorer();
            _itemsRefresh = new Coalesced(this, refreshItems);
            _treeRefresh = new Coalesced(this, refreshTree);
            _menuRefresh = new Coalesced(this, refreshTopMenu);
            _itemAdd = item => _itemsRefresh.Request();
            _itemChange = item => _itemsRefresh.Request();
            _itemRemove = () => _itemsRefresh.Request();

            Text = "Outlook (stand-in)";
            Size = new Size(1000, 700);
            StartPosition = FormStartPosition.CenterScreen;

            buildMenu();
            buildBody();

            _explorer.CommandBars.MenuBar.Controls.Changed += (sender, e) => _menuRefresh.Request();
            _taskPanes.PaneAdded += pane => onUi(() => dockPane(pane));
            _taskPanes.PaneRemoved += pane => onUi(layoutDock);

            refreshTree();
            _statusText.Text = "Loading the add-in...";
            Shown += (sender, e) => startAddIn();
            FormClosing += (sender, e) => shutdownAddIn();
        }

        private void buildMenu()
        {
            var newMail = new ToolStripMenuItem("&New mail...");
            newMail.Click += (sender, e) => writeNewMail();
            var newItem = new ToolStripMenuItem("New &item in this folder...");
            newItem.Click += (sender, e) => openItem(_shownFolder.Items.Add(_shownFolder.DefaultItemType));
            var exit = new ToolStripMenuItem("E&xit");
            exit.Click += (sender, e) => Close();
            _fileMenu.DropDownItems.Add(newMail);
            _fileMenu.DropDownItems.Add(newItem);
            _fileMenu.DropDownItems.Add(new ToolStripSeparator());
            _fileMenu.DropDownItems.Add(exit);
            _menu.Items.Add(_fileMenu);
            MainMenuStrip = _menu;
        }

        private void buildBody()
        {
            _tree.Dock = DockStyle.Fill;
            _tree.HideSelection = false;
            _tree.AfterSelect += (sender, e) => showFolder(e.Node.Tag as MAPIFolder);

            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.FullRowSelect = true;
            _list.HideSelection = false;
            _list.Columns.Add("Subject", 300);
            _list.Columns.Add("From", 160);
            _list.Columns.Add("To", 160);
            _list.Columns.Add("Date", 130);
            _list.Columns.Add("Categories", 150);
            _list.SelectedIndexChanged += (sender, e) => selectInExplorer();
            _list.MouseUp += onListMouseUp;
            _list.DoubleClick += (sender, e) => openItem(_list.SelectedItems.Count > 0 ? _list.SelectedItems[0].Tag : null);

            var split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            split.Panel1.Controls.Add(_tree);
            split.Panel2.Controls.Add(_list);

            _dock.Dock = DockStyle.Bottom;
            _dock.Visible = false;
            _dock.BorderStyle = BorderStyle.FixedSingle;

            _status.Items.Add(_statusText);

            Controls.Add(split);
            Controls.Add(_dock);
            Controls.Add(_status);
            Controls.Add(_menu);
            // Set once the window has its size; earlier the split would clamp it.
            Load += (sender, e) => split.SplitterDistance = 220;
        }

        private void startAddIn()
        {
            _statusText.Text = _addIn.Start(_application, _taskPanes);
            refreshTopMenu();
            refreshTree();
        }

        private void shutdownAddIn()
        {
            if (_closed)
                return;
            _closed = true;
            _addIn.Shutdown();
        }

        #region menu bar and context menus

        /// <summary>
        /// The top menus after File are the menu bar's controls; each drop-down is drawn anew as it
        /// opens, so captions, Enabled and Visible follow what the add-in set.
        /// </summary>
        private void refreshTopMenu()
        {
            while (_menu.Items.Count > 1)
                _menu.Items.RemoveAt(1);
            foreach (var item in toMenuItems(_explorer.CommandBars.MenuBar.Controls))
                _menu.Items.Add(item);
        }

        private List<ToolStripItem> toMenuItems(CommandBarControlsObject controls)
        {
            var items = new List<ToolStripItem>();
            foreach (CommandBarControl control in controls)
            {
                if (!control.Visible)
                    continue;
                if (control.BeginGroup && items.Count > 0)
                    items.Add(new ToolStripSeparator());

                var menuItem = new ToolStripMenuItem(control.Caption)
                {
                    Enabled = control.Enabled,
                    ToolTipText = control.TooltipText
                };
                var popup = control as CommandBarPopup;
                var button = control as CommandBarButton;
                if (popup != null)
                {
                    var children = (CommandBarControlsObject)popup.Controls;
                    menuItem.DropDownItems.Add(new ToolStripMenuItem("(empty)") { Enabled = false });
                    menuItem.DropDownOpening += (sender, e) =>
                    {
                        menuItem.DropDownItems.Clear();
                        var built = toMenuItems(children);
                        if (built.Count == 0)
                            built.Add(new ToolStripMenuItem("(empty)") { Enabled = false });
                        menuItem.DropDownItems.AddRange(built.ToArray());
                    };
                }
                else if (button != null)
                {
                    menuItem.Click += (sender, e) => execute(button);
                }
                items.Add(menuItem);
            }
            return items;
        }

        private void execute(CommandBarButton button)
        {
            try
            {
                button.Execute();
            }
            catch (Exception ex)
            {
                Log.Error("add-in failed on " + button.Caption, ex);
            }
        }

        private void onListMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            var hit = _list.HitTest(e.Location).Item;
            if (hit == null)
                return;
            if (!hit.Selected)
            {
                _list.SelectedItems.Clear();
                hit.Selected = true;
            }
            selectInExplorer();

            CommandBarObject bar;
            try
            {
                bar = (CommandBarObject)_explorer.ShowItemContextMenu();
            }
            catch (Exception ex)
            {
                Log.Error("add-in failed on ItemContextMenuDisplay", ex);
                return;
            }

            var menu = new ContextMenuStrip();
            var items = toMenuItems(bar.Controls);
            if (items.Count == 0)
                items.Add(new ToolStripMenuItem("(no actions)") { Enabled = false });
            menu.Items.AddRange(items.ToArray());
            menu.Show(_list, e.Location);
        }

        private void selectInExplorer()
        {
            _explorer.ClearSelection();
            foreach (ListViewItem item in _list.SelectedItems)
                _explorer.AddToSelection(item.Tag);
        }

        #endregion

        #region folder tree and item list

        private void refreshTree()
        {
            string shownId = _shownFolder?.EntryID;
            TreeNode toSelect = null;
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            foreach (Store store in _application.Session.Stores)
            {
                var root = store.GetRootFolder();
                var node = new TreeNode(store.DisplayName) { Tag = root };
                _tree.Nodes.Add(node);
                toSelect = addFolders(node, root, shownId) ?? toSelect;
                node.ExpandAll();
            }
            _tree.EndUpdate();

            if (toSelect == null)
                toSelect = findNode(_tree.Nodes, _application.Session.DefaultStore.GetDefaultFolder(OlDefaultFolders.olFolderInbox).EntryID);
            _tree.SelectedNode = toSelect;
        }

        private TreeNode addFolders(TreeNode parent, MAPIFolder folder, string shownId)
        {
            TreeNode found = null;
            if (_watchedFolders.Add(folder.Folders))
                folder.Folders.FolderAdd += added => _treeRefresh.Request();

            foreach (MAPIFolder child in folder.Folders)
            {
                var node = new TreeNode(child.Name) { Tag = child };
                parent.Nodes.Add(node);
                if (child.EntryID == shownId)
                    found = node;
                found = addFolders(node, child, shownId) ?? found;
            }
            return found;
        }

        private static TreeNode findNode(TreeNodeCollection nodes, string entryId)
        {
            foreach (TreeNode node in nodes)
            {
                if (((MAPIFolder)node.Tag).EntryID == entryId)
                    return node;
                var found = findNode(node.Nodes, entryId);
                if (found != null)
                    return found;
            }
            return null;
        }

        private void showFolder(MAPIFolder folder)
        {
            if (folder == null || folder == _shownFolder)
                return;
            if (_shownFolder != null)
            {
                _shownFolder.Items.ItemAdd -= _itemAdd;
                _shownFolder.Items.ItemChange -= _itemChange;
                _shownFolder.Items.ItemRemove -= _itemRemove;
            }
            _shownFolder = folder;
            folder.Items.ItemAdd += _itemAdd;
            folder.Items.ItemChange += _itemChange;
            folder.Items.ItemRemove += _itemRemove;
            _explorer.CurrentFolder = folder;
            _explorer.ClearSelection();
            refreshItems();
        }

        private void refreshItems()
        {
            if (_shownFolder == null)
                return;
            var selected = new HashSet<object>(_list.SelectedItems.Cast<ListViewItem>().Select(x => x.Tag));
            _list.BeginUpdate();
            _list.Items.Clear();
            foreach (object item in _shownFolder.Items)
            {
                var row = new ListViewItem(describe(item)) { Tag = item };
                _list.Items.Add(row);
                row.Selected = selected.Contains(item);
            }
            _list.EndUpdate();
            Text = _explorer.Caption.Replace(" - Outlook", "") + " - Outlook (stand-in)";
        }

        /// <summary>
        /// Subject, From, To, Date and Categories of one item.
        /// </summary>
        private static string[] describe(object item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                var from = mail.SenderName != "" && mail.SenderName != mail.SenderEmailAddress
                    ? mail.SenderName + " <" + mail.SenderEmailAddress + ">"
                    : mail.SenderEmailAddress;
                return row(mail.Subject, from, mail.To, mail.SentOn.Year < 4501 ? mail.SentOn : mail.LastModificationTime, mail.Categories);
            }
            var appointment = item as AppointmentItem;
            if (appointment != null)
                return row(appointment.Subject, "", appointment.Location, appointment.Start, appointment.Categories);
            var contact = item as ContactItem;
            if (contact != null)
                return row(contact.FullName, contact.CompanyName, contact.Email1Address, contact.LastModificationTime, contact.Categories);
            var task = item as TaskItem;
            if (task != null)
                return row(task.Subject, "", "", task.DueDate.Year < 4501 ? task.DueDate : task.LastModificationTime, task.Categories);
            var other = item as StandInItem;
            if (other != null)
                return row(other.Subject, "", "", other.LastModificationTime, other.Categories);
            return row(item.ToString(), "", "", DateTime.MinValue, "");
        }

        private static string[] row(string subject, string from, string to, DateTime date, string categories)
        {
            return new[] { subject, from, to, date == DateTime.MinValue ? "" : date.ToString("yyyy-MM-dd HH:mm"), categories };
        }

        #endregion

        #region new mail

        /// <summary>
        /// The mail is made in Drafts, filled, given its attachment and sent, which puts it into
        /// Sent Items as sending would.
        /// </summary>
        private void writeNewMail()
        {
            using (var dialog = new NewMailForm())
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    var drafts = _application.Session.DefaultStore.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
                    MailItem mail = drafts.Items.Add(OlItemType.olMailItem);
                    mail.To = dialog.To;
                    mail.CC = dialog.CC;
                    mail.Subject = dialog.Subject;
                    mail.Body = dialog.Body;
                    if (!string.IsNullOrWhiteSpace(dialog.AttachmentPath))
                        mail.Attachments.Add(dialog.AttachmentPath.Trim(), OlAttachmentType.olByValue);
                    mail.Send();
                    _statusText.Text = "Sent: " + mail.Subject;
                }
                catch (Exception ex)
                {
                    Log.Error("sending failed", ex);
                    _statusText.Text = "Sending failed: " + ex.Message;
                }
            }
        }

        #endregion

        #region opened items

        /// <summary>
        /// Opens an item of the list, or a new one, in its window; a new item joins its folder
        /// when saved there.
        /// </summary>
        private void openItem(object item)
        {
            var standIn = item as StandInItem;
            if (standIn == null)
                return;
            using (var dialog = new ItemForm(standIn))
            {
                try
                {
                    dialog.ShowDialog(this);
                }
                catch (Exception ex)
                {
                    Log.Error("saving the item failed", ex);
                }
            }
        }

        #endregion

        #region task panes

        private void dockPane(CustomTaskPane pane)
        {
            if (pane.Control.IsDisposed)
                return;
            // Every pane goes into the one dock at the bottom of the window, whatever its
            // DockPosition. Office instead docks a custom task pane on the side its DockPosition
            // names, on the right by default.
            pane.Control.Dock = DockStyle.Top;
            _dock.Controls.Add(pane.Control);
            pane.VisibleChanged += (sender, e) => onUi(layoutDock);
            pane.LayoutChanged += (sender, e) => onUi(layoutDock);
            layoutDock();
        }

        /// <summary>
        /// Each docked pane shows while it is Visible, at its Height; the dock is as tall as the
        /// visible panes together.
        /// </summary>
        private void layoutDock()
        {
            int height = 0;
            foreach (var pane in _taskPanes)
            {
                if (pane.Control.IsDisposed)
                    continue;
                bool visible = pane.Visible && pane.Height > 0;
                pane.Control.Visible = visible;
                pane.Control.Height = pane.Height;
                if (visible)
                    height += pane.Height;
            }
            _dock.Height = height + 2;
            _dock.Visible = height > 0;
        }

        #endregion

        /// <summary>
        /// Runs the action on the window's thread and returns when it is done, as Outlook carries out
        /// a task pane's change on its own thread before the caller goes on.
        /// </summary>
        private void onUi(Action action)
        {
            if (IsDisposed)
                return;
            if (!InvokeRequired)
            {
                action();
                return;
            }
            post(action, true);
        }

        private void post(Action action, bool wait = false)
        {
            try
            {
                if (wait)
                    Invoke(action);
                else
                    BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // The window is closing or gone (ObjectDisposedException is one of these).
            }
        }

        /// <summary>
        /// Posts an action to the window's thread, from whichever thread raised the event, once
        /// for however many requests come before it runs.
        /// </summary>
        private sealed class Coalesced
        {
            private readonly MainForm _form;
            private readonly Action _action;
            private int _pending;

            internal Coalesced(MainForm form, Action action)
            {
                _form = form;
                _action = action;
            }

            internal void Request()
            {
                if (!_form.IsHandleCreated || _form.IsDisposed)
                    return;
                if (Interlocked.Exchange(ref _pending, 1) == 1)
                    return;
                _form.post(() =>
                {
                    Interlocked.Exchange(ref _pending, 0);
                    _action();
                });
            }
        }
    }
}
