// Stand-in for the Outlook host's object model: folders and the folder tree of a store.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void FoldersEvents_FolderAddEventHandler(MAPIFolder Folder);

    public interface MAPIFolder
    {
        string Name { get; }

        string AddressBookName { get; set; }

        OlItemType DefaultItemType { get; }

        string EntryID { get; }

        Folders Folders { get; }

        Items Items { get; }

        dynamic Parent { get; }

        Store Store { get; }

        string FolderPath { get; }
    }

    /// <summary>
    /// Every folder the stand-in hands out is one of these.
    /// </summary>
    public class Folder : MAPIFolder
    {
        private readonly Folder _parent;

        internal Folder(Store store, Folder parent, string name, OlItemType defaultItemType)
        {
            Store = store;
            _parent = parent;
            Name = name;
            DefaultItemType = defaultItemType;
            AddressBookName = "";
            EntryID = StandInIds.New();
            Folders = new Folders(this);
            Items = new Items(this);
        }

        public string Name { get; }

        public string AddressBookName { get; set; }

        public OlItemType DefaultItemType { get; }

        public string EntryID { get; }

        public Folders Folders { get; }

        /// <summary>
        /// Always the same object, so that event handlers stay attached.
        /// </summary>
        public Items Items { get; }

        /// <summary>
        /// The parent folder, or the NameSpace for a store's root folder.
        /// </summary>
        public dynamic Parent
        {
            get { return _parent != null ? (object)_parent : Store.Session; }
        }

        public Store Store { get; }

        public string FolderPath
        {
            get { return _parent == null ? "\\\\" + Name : _parent.FolderPath + "\\" + Name; }
        }

        internal IEnumerable<Folder> SelfAndDescendants()
        {
            yield return this;
            foreach (Folder child in Folders.Snapshot())
            {
                foreach (var folder in child.SelfAndDescendants())
                    yield return folder;
            }
        }

        internal static OlItemType ItemTypeOf(OlDefaultFolders kind)
        {
            switch (kind)
            {
                case OlDefaultFolders.olFolderCalendar:
                    return OlItemType.olAppointmentItem;
                case OlDefaultFolders.olFolderContacts:
                    return OlItemType.olContactItem;
                case OlDefaultFolders.olFolderJournal:
                    return OlItemType.olJournalItem;
                case OlDefaultFolders.olFolderNotes:
                    return OlItemType.olNoteItem;
                case OlDefaultFolders.olFolderTasks:
                    return OlItemType.olTaskItem;
                case OlDefaultFolders.olPublicFoldersAllPublicFolders:
                    return OlItemType.olPostItem;
                default:
                    return OlItemType.olMailItem;
            }
        }

        public override string ToString()
        {
            return FolderPath;
        }
    }

    public class Folders : StandInCollection<Folder>
    {
        private readonly Folder _owner;

        internal Folders(Folder owner)
        {
            _owner = owner;
        }

        public event FoldersEvents_FolderAddEventHandler FolderAdd;

        public MAPIFolder Parent
        {
            get { return _owner; }
        }

        /// <summary>
        /// One-based, or by folder name.
        /// </summary>
        public MAPIFolder this[object Index]
        {
            get
            {
                var name = Index as string;
                if (name == null)
                    return ItemAt(Index);
                var folder = Snapshot().Find(x => x.Name == name);
                if (folder == null)
                    throw StandInIds.NotFound("folder " + name);
                return folder;
            }
        }

        /// <summary>
        /// Type is an OlDefaultFolders value that gives the kind of items the folder holds; when
        /// missing the folder holds the parent's kind. A name already used here throws.
        /// </summary>
        public MAPIFolder Add(string Name, object Type = null)
        {
            if (string.IsNullOrEmpty(Name))
                throw new COMException("A folder needs a name.", unchecked((int)0x80070057));

            var itemType = Type == null || Type is Missing
                ? _owner.DefaultItemType
                : Folder.ItemTypeOf((OlDefaultFolders)Convert.ToInt32(Type));
            Folder folder;
            lock (Sync)
            {
                if (Snapshot().Exists(x => string.Equals(x.Name, Name, StringComparison.OrdinalIgnoreCase)))
                    throw new COMException("Cannot create the folder: a folder named " + Name + " already exists.", unchecked((int)0x80040604));
                folder = new Folder(_owner.Store, _owner, Name, itemType);
                AddInternal(folder);
            }
            FolderAdd?.Invoke(folder);
            return folder;
        }
    }
}
