// Stand-in for the Outlook host's object model: the MAPI session with its stores, accounts and
// recipients, and the one-based collections they are held in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Base of the stand-in's one-based collections; enumeration walks a snapshot, so handlers may
    /// change the collection meanwhile.
    /// </summary>
    public abstract class StandInCollection<T> : IEnumerable where T : class
    {
        private readonly List<T> _list = new List<T>();

        internal readonly object Sync = new object();

        public int Count
        {
            get
            {
                lock (Sync)
                {
                    return _list.Count;
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Snapshot().GetEnumerator();
        }

        internal virtual List<T> Snapshot()
        {
            lock (Sync)
            {
                return new List<T>(_list);
            }
        }

        internal void AddInternal(T element)
        {
            lock (Sync)
            {
                _list.Add(element);
            }
        }

        internal bool RemoveInternal(T element)
        {
            lock (Sync)
            {
                return _list.Remove(element);
            }
        }

        internal T ItemAt(object index)
        {
            var all = Snapshot();
            int position = Convert.ToInt32(index);
            if (position < 1 || position > all.Count)
                throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
            return all[position - 1];
        }
    }

    internal static class StandInIds
    {
        private static int _counter;

        /// <summary>
        /// A unique upper-case hex string in the shape of a MAPI entry id.
        /// </summary>
        internal static string New()
        {
            int number = Interlocked.Increment(ref _counter);
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant() + number.ToString("X8");
        }

        internal static COMException NotFound(string what)
        {
            return new COMException("The operation failed. An object could not be found: " + what, unchecked((int)0x8004010F));
        }
    }

    public class NameSpace
    {
        internal NameSpace(Application application, string accountAddress)
        {
            Application = application;
            var store = new Store(this, accountAddress);
            Stores = new Stores();
            Stores.AddInternal(store);
            CurrentUser = new Recipient(accountAddress, accountAddress, (int)OlMailRecipientType.olOriginator, StandInIds.New());
            var accountUser = new Recipient(accountAddress, accountAddress, (int)OlMailRecipientType.olOriginator, CurrentUser.EntryID);
            Accounts = new Accounts();
            Accounts.AddInternal(new Account(accountAddress, store, accountUser));
        }

        public Application Application { get; }

        public Accounts Accounts { get; }

        public Stores Stores { get; }

        public Store DefaultStore
        {
            get { return Stores[1]; }
        }

        public Recipient CurrentUser { get; }

        public Categories Categories
        {
            get { return DefaultStore.Categories; }
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return DefaultStore.GetDefaultFolder(FolderType);
        }

        /// <summary>
        /// Searches every folder of every store (or of the given store); throws a COMException
        /// when no item has that id.
        /// </summary>
        public dynamic GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            string storeId = EntryIDStore as string;
            if (!string.IsNullOrEmpty(EntryIDItem))
            {
                foreach (Store store in Stores)
                {
                    if (!string.IsNullOrEmpty(storeId) && store.StoreID != storeId)
                        continue;
                    foreach (var folder in store.RootFolder.SelfAndDescendants())
                    {
                        var item = folder.Items.FindByEntryID(EntryIDItem);
                        if (item != null)
                            return item;
                    }
                }
            }
            throw StandInIds.NotFound("item " + EntryIDItem);
        }

        public Recipient CreateRecipient(string RecipientName)
        {
            return new Recipient(RecipientName, RecipientName, (int)OlMailRecipientType.olTo, StandInIds.New());
        }
    }

    public class Stores : StandInCollection<Store>
    {
        internal Stores()
        {
        }

        public Store this[object Index]
        {
            get { return ItemAt(Index); }
        }
    }

    public class Store
    {
        private readonly Dictionary<OlDefaultFolders, Folder> _defaultFolders = new Dictionary<OlDefaultFolders, Folder>();

        internal Store(NameSpace session, string displayName)
        {
            Session = session;
            DisplayName = displayName;
            StoreID = StandInIds.New();
            Categories = new Categories();
            RootFolder = new Folder(this, null, displayName, OlItemType.olMailItem);
            addDefault(OlDefaultFolders.olFolderInbox, "Inbox");
            addDefault(OlDefaultFolders.olFolderSentMail, "Sent Items");
            addDefault(OlDefaultFolders.olFolderOutbox, "Outbox");
            addDefault(OlDefaultFolders.olFolderDrafts, "Drafts");
            addDefault(OlDefaultFolders.olFolderCalendar, "Calendar");
            addDefault(OlDefaultFolders.olFolderContacts, "Contacts");
            addDefault(OlDefaultFolders.olFolderTasks, "Tasks");
            addDefault(OlDefaultFolders.olFolderNotes, "Notes");
        }

        public NameSpace Session { get; }

        public string StoreID { get; }

        public string DisplayName { get; }

        public Categories Categories { get; }

        internal Folder RootFolder { get; }

        public MAPIFolder GetRootFolder()
        {
            return RootFolder;
        }

        /// <summary>
        /// Throws a COMException for a kind of folder that this mailbox does not have, e.g. the
        /// public folders of a POP3 store.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            Folder folder;
            if (_defaultFolders.TryGetValue(FolderType, out folder))
                return folder;
            throw StandInIds.NotFound("default folder " + FolderType);
        }

        private void addDefault(OlDefaultFolders kind, string name)
        {
            var folder = new Folder(this, RootFolder, name, Folder.ItemTypeOf(kind));
            RootFolder.Folders.AddInternal(folder);
            _defaultFolders.Add(kind, folder);
        }
    }

    public class Accounts : StandInCollection<Account>
    {
        internal Accounts()
        {
        }

        public Account this[object Index]
        {
            get { return ItemAt(Index); }
        }
    }

    public class Account
    {
        internal Account(string address, Store deliveryStore, Recipient currentUser)
        {
            SmtpAddress = address;
            DisplayName = address;
            UserName = address;
            AccountType = OlAccountType.olPop3;
            DeliveryStore = deliveryStore;
            CurrentUser = currentUser;
        }

        public Store DeliveryStore { get; }

        public Recipient CurrentUser { get; }

        public OlAccountType AccountType { get; }

        public string SmtpAddress { get; }

        public string DisplayName { get; }

        public string UserName { get; }
    }

    public class Recipients : StandInCollection<Recipient>
    {
        internal Recipients()
        {
        }

        public Recipient this[object Index]
        {
            get { return ItemAt(Index); }
        }

        /// <summary>
        /// A new To recipient.
        /// </summary>
        public Recipient Add(string Name)
        {
            var recipient = new Recipient(Name, Name, (int)OlMailRecipientType.olTo, StandInIds.New());
            AddInternal(recipient);
            return recipient;
        }

        public void Remove(int Index)
        {
            RemoveInternal(ItemAt(Index));
        }
    }

    public class Recipient
    {
        internal Recipient(string address, string name, int type, string entryId)
        {
            Address = address;
            Name = name;
            Type = type;
            EntryID = entryId;
            AddressEntry = new AddressEntry(address, name);
        }

        public string Address { get; }

        public string Name { get; }

        /// <summary>
        /// An OlMailRecipientType value.
        /// </summary>
        public int Type { get; set; }

        public AddressEntry AddressEntry { get; }

        public string EntryID { get; }
    }

    public class AddressEntry
    {
        internal AddressEntry(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }

        public string Name { get; }
    }
}
