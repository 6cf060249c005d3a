/*
 * Hooks and unhooks the mailbox events the proxy object reacts to. RegisterMapiEvents reads the
 * stores and sent folders, then subscribes to new mail in each sent folder, new subfolders of the
 * default contacts folder, new calendar items and root tasks, and changes in the tracked item
 * collections. UnregisterEvents removes the same handlers. Holding the Items and Folders objects
 * in fields keeps them referenced for as long as their handlers are attached.
 */
using System.Collections.Generic;
using System.Linq;
using AutoUpdatingModule.AutoUpdate.AutoUpdateHelper;
using Microsoft.Office.Interop.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace ElveRen.OutlookOriented
{
    /// <summary>
    /// The mailbox events the add-in follows: mail arriving in the sent folders, new calendar
    /// items and tasks, changes to the items of the CRM folders, new folders and quitting.
    /// </summary>
    public partial class OutlookProxyObject
    {
        private Microsoft.Office.Tools.CustomTaskPane _customTaskPane;
        private readonly List<Items> _sentItemsWithEvents = new List<Items>();
        private Folders _contactsFolders;

        public IAutoUpdater UpdatesChecker { get; } = new UpdatesChecker();


        private void RegisterMapiEvents(Application application)
        {
            application.Quit += ApplicationObject_Quit;
            Stores = application.Session.Stores;

            RefreshFoldersContainers();
            // The sent folder collections are copied into a private list, so the exact objects
            // that got the handler are the ones unhooked later.
            _sentItemsWithEvents.AddRange(SentItems);
            _sentItemsWithEvents.ForEach(x => x.ItemAdd += mailItemAdd);

            var mapi = MAPIProxy.Instance;
            _contactsFolders = mapi.DefaultContactsFolder.Folders;
            _contactsFolders.FolderAdd += FoldersOnFolderAdd;

            OutlookFoldersList = new[]
            {
                mapi.CalendarFolder, mapi.TasksRootFolder, mapi.TasksFolder(), mapi.NotesFolder(),
                mapi.ContactsFolder(), mapi.AccountsFolder(), mapi.TargetsFolder(), mapi.LeadsFolder()
            }.Cast<Folder>().ToList();
            // These indexes follow the order of the array above; reordering it changes which
            // folder each property points to.
            CalendarItems = OutlookFoldersList[0].Items;
            TaskRootItems = OutlookFoldersList[1].Items;
            TasksItems = OutlookFoldersList[2].Items;
            NotesItems = OutlookFoldersList[3].Items;
            ContactItems = OutlookFoldersList[4].Items;
            AccountsItems = OutlookFoldersList[5].Items;
            TargetsItems = OutlookFoldersList[6].Items;
            LeadsItems = OutlookFoldersList[7].Items;

            CalendarItems.ItemAdd += calendarItemAdd;
            TaskRootItems.ItemAdd += taskRootAdd;
            trackedItems().ForEach(x => x.ItemChange += itemChange);
        }

        /// <summary>
        /// Safe on a partly registered proxy: what was never hooked is skipped.
        /// </summary>
        private void UnregisterEvents(Application application)
        {
            application.Quit -= ApplicationObject_Quit;
            _sentItemsWithEvents.ForEach(x => x.ItemAdd -= mailItemAdd);
            // Cleared so a later registration starts from an empty list and nothing is unhooked
            // twice.
            _sentItemsWithEvents.Clear();
            if (_contactsFolders != null)
            {
                _contactsFolders.FolderAdd -= FoldersOnFolderAdd;
            }
            if (CalendarItems != null)
            {
                CalendarItems.ItemAdd -= calendarItemAdd;
            }
            if (TaskRootItems != null)
            {
                TaskRootItems.ItemAdd -= taskRootAdd;
            }
            trackedItems().ForEach(x => x.ItemChange -= itemChange);
        }

        /// <summary>
        /// Rebuilt from the current properties on each call. TaskRootItems is not in it, so root
        /// tasks get no change handler.
        /// </summary>
        private List<Items> trackedItems()
        {
            return new[] { CalendarItems, TasksItems, NotesItems, ContactItems, AccountsItems, TargetsItems, LeadsItems }
                .Where(x => x != null).ToList();
        }
    }
}
