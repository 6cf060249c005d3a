/*
 * Wraps the Outlook MAPI namespace and one chosen store behind a singleton that Init creates and
 * Unload releases. Construction resolves the namespace, then the account whose user matches the
 * session user, then the store that is that account's delivery store, or the default store if none
 * matches. The CRM folder accessors go through getFolder, which finds or creates a named subfolder
 * and refreshes the static _foldersCache entry for that name. GetFolders gathers all sync folders,
 * deduplicated by EntryID, and GetEntriesCount and Clear walk that list.
 */
using ElveRen.MailSync;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Utils;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

namespace ElveRen.OutlookOriented
{
    public class MAPIProxy
    {
        /// <summary>
        /// Result of sent-mail discovery: containers for stores that pass isPop3, plus the display
        /// names of stores that were skipped.
        /// </summary>
        public class ContainersDiscoveryResult
        {
            public List<FolderContainer> AvailableContainers { get; set; }

            public List<string> Ignored { get; set; }

            public ContainersDiscoveryResult()
            {
                this.AvailableContainers = new List<FolderContainer>();
                this.Ignored = new List<string>();
            }
        }
        private NameSpace _nameSpace;
        private Application _application;
        private Store _store;
        /// <summary>
        /// Set by Init and reset to null by Unload; GetEntriesCount and Clear go through this
        /// instance rather than through this.
        /// </summary>
        public static MAPIProxy Instance { get; set; }

        /// <summary>
        /// SetProgress raises this handler with a percentage and an empty user-state object.
        /// </summary>
        public EventHandler<System.ComponentModel.ProgressChangedEventArgs> Progress { get; set; }

        /// <summary>
        /// The constructor must resolve _store first, because CheckFolders reads it.
        /// </summary>
        public static void Init(Application application)
        {
            Instance = new MAPIProxy(application);
            Instance.CheckFolders();
        }

        public void SetProgress(int percents) => this.Progress?.Invoke(this, new System.ComponentModel.ProgressChangedEventArgs(percents, new object()));

        /// <summary>
        /// Releases the store, namespace and application in that order. If one of them throws, the
        /// rest are skipped, but Instance is still nulled. If called before Init, the null
        /// dereference is caught and logged.
        /// </summary>
        public static void Unload()
        {
            try
            {
                CleaningUtil.Clear(Instance._store, "store");
                CleaningUtil.Clear(Instance._nameSpace, "namespace");
                CleaningUtil.Clear(Instance._application, "application");
            }
            catch (Exception exception)
            {
                Logger.Exception<MAPIProxy>("unloading error", exception);
            }
            Instance = null;
        }

        /// <summary>
        /// The namespace is assigned before getStore runs, because getStore and getAccount read the
        /// _nameSpace field, not their parameter.
        /// </summary>
        private MAPIProxy(Application application)
        {
            this._application = application;
            this._nameSpace = this.getMapiNameSpace(application);
            this._store = this.getStore(this._nameSpace);
        }

        /// <summary>
        /// Returns the store whose StoreID equals the matched account's DeliveryStore ID. A store
        /// that throws is logged and skipped. With no account or no match, it falls back to the
        /// namespace's DefaultStore.
        /// </summary>
        private Store getStore(NameSpace nameSpace)
        {
            Account account = this.getAccount(this._nameSpace);
            if (account != null)
            {
                foreach (Store store in this._nameSpace.Stores.OfType<Store>())
                {
                    try
                    {
                        if (account.DeliveryStore.StoreID == store.StoreID)
                        {
                            return store;
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Exception<MAPIProxy>("delivery store id getting error", exception);
                    }
                }
            }
            return this._nameSpace.DefaultStore;
        }

        /// <summary>
        /// Returns the first account whose CurrentUser EntryID equals the session user's EntryID.
        /// Any exception ends the search and yields null, which sends getStore to the default
        /// store.
        /// </summary>
        private Account getAccount(NameSpace nameSpace)
        {
            try
            {
                foreach (Account account in this._nameSpace.Accounts.OfType<Account>())
                {
                    if (account.CurrentUser.EntryID == this._nameSpace.CurrentUser.EntryID)
                    {
                        return account;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Exception<MAPIProxy>("account getting error", exception);
            }
            return null;
        }


        /// <summary>
        /// A folder whose count throws is logged and adds nothing to the total. For example, counts
        /// 5, error and 7 sum to 12.
        /// </summary>
        public int GetEntriesCount()
        {
            int entriesCount = 0;
            List<MAPIFolder> folders = Instance.GetFolders();
            Logger.Message<MAPIProxy>("Get entries count");
            foreach (MAPIFolder folder in folders)
            {
                try
                {
                    int folderEntriesCount = Instance.GetFolderEntriesCount(folder);
                    Logger.Message<MAPIProxy>(folder.Name + ": " + folderEntriesCount);
                    entriesCount += folderEntriesCount;
                }
                catch (Exception exception)
                {
                    Logger.Exception<MAPIProxy>("get entries count error in iteration", exception);
                }
            }
            return entriesCount;
        }

        /// <summary>
        /// Each folder is emptied in turn, and progress is reported after each one. With 8 folders,
        /// the third gives Math.Round(37.5), which is 38, and the last gives 100. An exception from
        /// ClearFolder itself is not caught here.
        /// </summary>
        public void Clear()
        {
            List<MAPIFolder> folders = Instance.GetFolders();
            int clearedCount = 0;
            foreach (MAPIFolder folder in folders)
            {
                Instance.ClearFolder(folder);
                ++clearedCount;
                int percents = (int)Math.Round(100.0 * clearedCount / folders.Count);
                this.SetProgress(percents);
            }
        }

        /// <summary>
        /// Ensures the four contact-type CRM folders exist under the default contacts folder and
        /// the tasks folder exists under the default tasks folder. It then switches the active
        /// explorer to the folder-list module. If a creation fails, getFolder has already shown a
        /// message and rethrown, so the remaining folders and the module switch are skipped and
        /// only the log records it.
        /// </summary>
        protected void CheckFolders()
        {
            try
            {
                MAPIFolder defaultFolder = this._store.GetDefaultFolder(OlDefaultFolders.olFolderTasks);

                this.getFolder(SolmeDor.Configs.CRMFoldersNamesConfig.ElrorenContacts, this.DefaultContactsFolder, OlDefaultFolders.olFolderContacts);
                this.getFolder(SolmeDor.Configs.CRMFoldersNamesConfig.ElrorenLeads, this.DefaultContactsFolder, OlDefaultFolders.olFolderContacts);
                this.getFolder(SolmeDor.Configs.CRMFoldersNamesConfig.ElrorenTargets, this.DefaultContactsFolder, OlDefaultFolders.olFolderContacts);
                this.getFolder(SolmeDor.Configs.CRMFoldersNamesConfig.ElrorenAccounts, this.DefaultContactsFolder, OlDefaultFolders.olFolderContacts);
                this.getFolder(SolmeDor.Configs.CRMFoldersNamesConfig.ElrorenTasks, defaultFolder, OlDefaultFolders.olFolderTasks);
                NavigationModule navigationModule = this._application.ActiveExplorer().NavigationPane.Modules.GetNavigationModule(OlNavigationModuleType.olModuleFolderList);
                this._application.ActiveExplorer().NavigationPane.CurrentModule = navigationModule;
            }
            catch (Exception exception)
            {
                Logger.Exception<MAPIProxy>("checkfolders error", exception);
            }
        }

        /// <summary>
        /// Each accessor call also refreshes _foldersCache for its name. Folders that appear twice,
        /// such as a sent folder from both discovery and the default store, keep only their first
        /// instance.
        /// </summary>
        public List<MAPIFolder> GetFolders()
        {
            Dictionary<string, MAPIFolder> dictionary = new Dictionary<string, MAPIFolder>();
            this.addIfNotExists(dictionary, this.TasksFolder());
            this.addIfNotExists(dictionary, this.TasksRootFolder);
            this.addIfNotExists(dictionary, this.ContactsFolder());
            this.addIfNotExists(dictionary, this.AccountsFolder());
            this.addIfNotExists(dictionary, this.TargetsFolder());
            this.addIfNotExists(dictionary, this.LeadsFolder());
            this.addIfNotExists(dictionary, this.DefaultContactsFolder);
            this.addIfNotExists(dictionary, this.NotesFolder());

            // Runs a full store discovery, so every non-IMAP delivery store contributes its
            // sent-mail folder.
            var sentEmailFolders = this.SentEmailsFolders().AvailableContainers.Select(x => x.Folder);
            foreach (var folder in sentEmailFolders)
            {
                this.addIfNotExists(dictionary, folder);
            }
            this.addIfNotExists(dictionary, this.DefaultSentEmailFolder());
            this.addIfNotExists(dictionary, this.OutboxMailFolder);
            this.addIfNotExists(dictionary, this.DraftsMailFolder);
            this.addIfNotExists(dictionary, this.CalendarFolder);
            return dictionary.Values.ToList();
        }

        /// <summary>
        /// Keys folders by EntryID. A later object for an already-present folder is handed to
        /// CleaningUtil.Clear instead of being kept. A null folder throws on EntryID.
        /// </summary>
        private void addIfNotExists(
          Dictionary<string, MAPIFolder> dictionary,
          MAPIFolder folder)
        {
            if (!dictionary.ContainsKey(folder.EntryID))
            {
                dictionary.Add(folder.EntryID, folder);
                Logger.Message<MAPIProxy>("folder is added: " + folder.Name);
            }
            else
            {
                Logger.Message<MAPIProxy>("folder already exists: " + folder.Name);
                Utils.CleaningUtil.Clear(folder, "existing folder");
            }
        }

        /// <summary>
        /// Items is 1-based, and removing an item shifts the later ones down, so the loop runs from
        /// Count down to 1. For 3 items it removes index 3, then 2, then 1. A forward loop would
        /// skip every other item. A failed removal is logged and the loop goes on.
        /// </summary>
        public void ClearFolder(MAPIFolder folder)
        {
            Items items = folder.Items;
            for (int index = items.Count; index >= 1; --index)
            {
                try
                {
                    items.Remove(index);
                }
                catch (Exception ex)
                {
                    Logger.Exception<MAPIProxy>("Unable to remove item", ex);
                }
            }
        }

        public int GetFolderEntriesCount(MAPIFolder folder)
        {
            return folder.Items.Count;
        }

        /// <summary>
        /// Matches only direct subfolders, using exact, case-sensitive equality on Name. It returns
        /// the first match, or null.
        /// </summary>
        private MAPIFolder searchFolder(string name, MAPIFolder parentFolder)
        {
            foreach (MAPIFolder folder in parentFolder.Folders.OfType<MAPIFolder>())
            {
                if (folder.Name == name)
                    return folder;
            }
            return null;
        }

        /// <summary>
        /// Finds or creates the named folder under parentFolder, where type is the boxed
        /// OlDefaultFolders kind for a new folder. A null from Add is turned into an exception. Any
        /// creation failure shows a message box and is rethrown to the caller.
        /// </summary>
        private MAPIFolder getFolder(
          string name,
          MAPIFolder parentFolder,
          object type)
        {
            MAPIFolder mapiFolder = this.searchFolder(name, parentFolder);
            if (mapiFolder == null)
            {
                try
                {
                    MAPIFolder createdFolder = parentFolder.Folders.Add(name, type);
                    if (createdFolder == null)
                        throw new NullReferenceException();
                    else
                        mapiFolder = createdFolder;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to create folder: " + name + "; " + ex.Message);
                    throw;
                }
            }
            // The old entry is removed first so that repeated calls for the same name don't throw
            // on Add. The cache is keyed by name alone, not by parent.
            if (MAPIProxy._foldersCache.ContainsKey(name))
                MAPIProxy._foldersCache.Remove(name);
            MAPIProxy._foldersCache.Add(name, mapiFolder.Items);
            return mapiFolder;
        }

        private NameSpace getMapiNameSpace(Application application) => application.GetNamespace("MAPI");

        /// <summary>
        /// Reads accounts and stores from _application.Session. Accounts are collected once so that
        /// every store is checked against the same set. If enumeration fails part way, the
        /// containers found so far are still returned. The finally block passes the accounts to
        /// cleanup in every case.
        /// </summary>
        private ContainersDiscoveryResult GetListOfSentMailFolders()
        {
            ContainersDiscoveryResult containersDiscoveryResult = new ContainersDiscoveryResult();
            NameSpace session = this._application.Session;
            var accounts = new HashSet<Account>();
            try
            {
                foreach (Account account in session.Accounts.OfType<Account>())
                {
                    accounts.Add(account);
                }
                foreach (Store store in session.Stores)
                {
                    containersDiscoveryResult = this.reworkStore(containersDiscoveryResult, accounts, store);
                }
            }
            catch (Exception exception)
            {
                Logger.Exception<MAPIProxy>("GetListOfSentMailFolders big error", exception);
            }
            finally
            {
                this.cleanUpAfterDiscovery(accounts);
            }
            return containersDiscoveryResult;
        }

        /// <summary>
        /// Each collected account goes to CleaningUtil.ClearComObject. An exception there stops the
        /// loop and is logged.
        /// </summary>
        private void cleanUpAfterDiscovery(HashSet<Account> accounts)
        {
            try
            {
                foreach (Account account in accounts)
                {
                    CleaningUtil.ClearComObject(account);
                }
            }
            catch (Exception exception)
            {
                Logger.Exception<MAPIProxy>("session cleaning error" + exception.Message, exception);
            }
        }

        /// <summary>
        /// Adds to and returns the same result object it is given. The store is passed to
        /// CleaningUtil.Clear in the finally block whichever branch runs, including on error.
        /// </summary>
        private ContainersDiscoveryResult reworkStore(
            ContainersDiscoveryResult discoveryResult,
            HashSet<Account> accounts,
            Store store)
        {
            try
            {
                if (this.isPop3(accounts, store))
                {
                    string displayName = store.DisplayName;
                    MAPIFolder defaultFolder = store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
                    Logger.Message<MAPIProxy>(displayName);
                    // Recipient is created from the full display name only when EmailsExtractor
                    // finds something in it; otherwise Recipient is null.
                    var folderContainer = new FolderContainer()
                    {
                        Folder = defaultFolder,
                        DisplayName = EmailsExtractor.Extract(displayName),
                        Recipient = string.IsNullOrEmpty(EmailsExtractor.Extract(displayName)) ? null : Globals.ThisAddIn.Application.Session.CreateRecipient(displayName)
                    };
                    Logger.Message<MAPIProxy>(defaultFolder.DumpCom(new[] { "Name" }));
                    discoveryResult.AvailableContainers.Add(folderContainer);
                    Logger.Message<MAPIProxy>("sent folder is added to list");
                }
                else
                {
                    discoveryResult.Ignored.Add(store.DisplayName);
                    Logger.Message<MAPIProxy>(store.DisplayName + " imap store is synchronized without addin");
                }
            }
            catch (Exception exception)
            {
                Logger.Exception<MAPIProxy>("GetListOfSentMailFolders inside iteration error"+exception.Message, exception);
            }
            finally
            {
                CleaningUtil.Clear(store, "store");
            }
            return discoveryResult;
        }

        /// <summary>
        /// True when any account that is not of IMAP type has a DeliveryStore with this store's ID.
        /// An account that throws counts as no match, and an outer exception yields false.
        /// </summary>
        private bool isPop3(HashSet<Account> accounts, Store store)
        {
            try
            {
                string storeId = store.StoreID;
                return accounts.Where(x =>
                {
                    try
                    {
                        return x.AccountType != OlAccountType.olImap && x.DeliveryStore != null && x.DeliveryStore.StoreID == storeId;
                    }
                    catch (Exception exception)
                    {
                        Logger.Exception<MAPIProxy>("where error in ispop3", exception);
                        return false;
                    }
                }).Any();
            }
            catch (Exception exception)
            {
                Logger.Exception<MAPIProxy>("error in sentfolder resolving", exception);
            }

            return false;
        }

        /// <summary>
        /// Runs a fresh discovery on every call; nothing is cached.
        /// </summary>
        public ContainersDiscoveryResult SentEmailsFolders()
        {
            return this.GetListOfSentMailFolders();
        }

        /// <summary>
        /// These default-folder accessors query _store on every call and return a new object each
        /// time.
        /// </summary>
        public MAPIFolder DefaultSentEmailFolder() => this._store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);

        public MAPIFolder OutboxMailFolder => this._store.GetDefaultFolder(OlDefaultFolders.olFolderOutbox);

        public MAPIFolder DraftsMailFolder => this._store.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);

        public MAPIFolder AllPublicFoldersFolder => this._store.GetDefaultFolder(OlDefaultFolders.olPublicFoldersAllPublicFolders);

        public MAPIFolder NotesFolder() => this._store.GetDefaultFolder(OlDefaultFolders.olFolderNotes);
        public MAPIFolder DefaultContactsFolder => this._store.GetDefaultFolder(OlDefaultFolders.olFolderContacts);

        public MAPIFolder CalendarFolder => this._store.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);

        public MAPIFolder TasksRootFolder => this._store.GetDefaultFolder(OlDefaultFolders.olFolderTasks);

        /// <summary>
        /// Goes through getFolder, so the folder may be created and its _foldersCache entry is
        /// replaced on each call.
        /// </summary>
        public MAPIFolder LeadsFolder() => this.getFolder(SolmeDor.Configs.CRMFoldersNamesConfig.ElrorenLeads, this.DefaultContactsFolder, OlDefaultFolders.olFolderContacts);

        public MAPIFolder TargetsFolder() => this.getFolder(SolmeDor.Configs.CRMFoldersNamesConfig.ElrorenTargets, this.DefaultContactsFolder, OlDefaultFolders.olFolderContacts);

        public MAPIFolder AccountsFolder() => this.getFolder(SolmeDor.Configs.CRMFoldersNamesConfig.ElrorenAccounts, this.DefaultContactsFolder, OlDefaultFolders.olFolderContacts);

        /// <summary>
        /// Meetings and calls both map to the store's default calendar folder.
        /// </summary>
        public MAPIFolder MeetingsFolder() => this.CalendarFolder;

        public MAPIFolder CallsFolder() => this.CalendarFolder;

        public MAPIFolder ContactsFolder() => this.getFolder(SolmeDor.Configs.CRMFoldersNamesConfig.ElrorenContacts, this.DefaultContactsFolder, OlDefaultFolders.olFolderContacts);

        public MAPIFolder TasksFolder()
        {
            MAPIFolder defaultFolder = this._store.GetDefaultFolder(OlDefaultFolders.olFolderTasks);
            return this.getFolder(SolmeDor.Configs.CRMFoldersNamesConfig.ElrorenTasks, defaultFolder, OlDefaultFolders.olFolderTasks);
        }

        /// <summary>
        /// Static, so it is shared across instances and kept through Unload. It maps a configured
        /// folder name to the Items collection of the folder last resolved under that name.
        /// </summary>
        public static Dictionary<string, Items> _foldersCache = new Dictionary<string, Items>();
    }
}
