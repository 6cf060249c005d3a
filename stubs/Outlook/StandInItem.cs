// Stand-in for the Outlook host's object model: what all Outlook items share (ids, times,
// subject, body, categories, user properties, the property accessor, Save/Delete/Move).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// An item created by Items.Add belongs to that folder (its Parent) but joins it only at its
    /// first Save: ItemAdd is raised there then, and ItemChange on every later Save.
    /// </summary>
    public abstract class StandInItem
    {
        /// <summary>
        /// Outlook's value for a date that is not set.
        /// </summary>
        internal static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        private string _subject = "";
        private string _categories = "";
        private ItemProperties _itemProperties;
        private PropertyAccessor _propertyAccessor;

        protected StandInItem(string messageClass)
        {
            MessageClass = messageClass;
            EntryID = "";
            CreationTime = Now();
            LastModificationTime = CreationTime;
        }

        /// <summary>
        /// Empty until the item is first saved.
        /// </summary>
        public string EntryID { get; internal set; }

        public DateTime CreationTime { get; internal set; }

        public DateTime LastModificationTime { get; internal set; }

        public string MessageClass { get; set; }

        public string Subject
        {
            get { return _subject; }
            set { _subject = value ?? ""; }
        }

        public virtual string Body { get; set; } = "";

        /// <summary>
        /// Comma-separated names, e.g. "Red, CRM Emails".
        /// </summary>
        public string Categories
        {
            get { return _categories; }
            set { _categories = value ?? ""; }
        }

        public ItemProperties ItemProperties
        {
            get { return _itemProperties ?? (_itemProperties = new ItemProperties()); }
        }

        public PropertyAccessor PropertyAccessor
        {
            get { return _propertyAccessor ?? (_propertyAccessor = new PropertyAccessor(this)); }
        }

        /// <summary>
        /// The folder that holds the item, or will hold it once saved.
        /// </summary>
        public dynamic Parent
        {
            get { return (object)Folder ?? Home; }
        }

        /// <summary>
        /// Where the item belongs.
        /// </summary>
        internal Folder Home { get; set; }

        /// <summary>
        /// Where the item is now; null until it joins a folder.
        /// </summary>
        internal Folder Folder { get; set; }

        public virtual void Save()
        {
            Stamp();
            if (Folder != null)
                Folder.Items.RaiseItemChange(this);
            else if (Home != null)
                Home.Items.Join(this);
        }

        public virtual void Delete()
        {
            Folder?.Items.Leave(this);
        }

        /// <summary>
        /// The item leaves its folder and joins DestFolder (ItemAdd there); the moved item is
        /// returned.
        /// </summary>
        public virtual object Move(MAPIFolder DestFolder)
        {
            var destination = DestFolder as Folder;
            if (destination == null)
                throw new COMException("The destination folder is not a folder of this mailbox.", unchecked((int)0x80070057));
            if (EntryID == "")
                Stamp();
            Folder?.Items.Leave(this);
            destination.Items.Join(this);
            return this;
        }

        /// <summary>
        /// SaveMode is an OlInspectorClose value: 0 (olSave) saves, the others discard.
        /// </summary>
        public void Close(object SaveMode)
        {
            if (SaveMode != null && !(SaveMode is Missing) && Convert.ToInt32(SaveMode) == 0)
                Save();
        }

        /// <summary>
        /// Gives the item an id at its first save and a new modification time at every save.
        /// </summary>
        internal void Stamp()
        {
            if (EntryID == "")
                EntryID = StandInIds.New();
            LastModificationTime = Now();
        }

        /// <summary>
        /// PropertyAccessor tags that stand for one of the item's own properties.
        /// </summary>
        internal virtual bool TrySetMapped(string schemaName, object value)
        {
            return false;
        }

        internal virtual bool TryGetMapped(string schemaName, out object value)
        {
            value = null;
            return false;
        }

        /// <summary>
        /// A public property by name, or null when the item has none.
        /// </summary>
        internal static object ReadProperty(object item, string name)
        {
            var property = item.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            return property == null || property.GetIndexParameters().Length > 0 ? null : property.GetValue(item, null);
        }

        /// <summary>
        /// Outlook keeps times to the second.
        /// </summary>
        internal static DateTime Now()
        {
            var now = DateTime.Now;
            return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        }
    }

    public class PropertyAccessor
    {
        internal const string SentOnTag = "http://schemas.microsoft.com/mapi/proptag/0x00390040";
        internal const string SenderEmailAddressTag = "http://schemas.microsoft.com/mapi/proptag/0x0065001E";
        internal const string SenderNameTag = "http://schemas.microsoft.com/mapi/proptag/0x0042001E";

        private readonly StandInItem _owner;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal PropertyAccessor(StandInItem owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The sent time, sender address and sender name tags write the item's own properties (a
        /// time is taken as UTC, as MAPI keeps it); other tags are kept as given.
        /// </summary>
        public void SetProperty(string SchemaName, object Value)
        {
            if (_owner.TrySetMapped(SchemaName, Value))
                return;
            lock (_values)
            {
                _values[SchemaName] = Value;
            }
        }

        /// <summary>
        /// Throws a COMException for a tag that was never set.
        /// </summary>
        public object GetProperty(string SchemaName)
        {
            object value;
            if (_owner.TryGetMapped(SchemaName, out value))
                return value;
            lock (_values)
            {
                if (_values.TryGetValue(SchemaName, out value))
                    return value;
            }
            throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", unchecked((int)0x8004010F));
        }

        internal List<KeyValuePair<string, object>> Values()
        {
            lock (_values)
            {
                return new List<KeyValuePair<string, object>>(_values);
            }
        }
    }

    public class ItemProperties : StandInCollection<ItemProperty>
    {
        internal ItemProperties()
        {
        }

        public ItemProperty this[object Index]
        {
            get
            {
                var name = Index as string;
                return name == null ? ItemAt(Index) : Find(name);
            }
        }

        /// <summary>
        /// A user property; an olText one starts as "". Adding a name that exists returns the
        /// existing property.
        /// </summary>
        public ItemProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            lock (Sync)
            {
                var property = Find(Name);
                if (property == null)
                {
                    property = new ItemProperty(Name, Type);
                    AddInternal(property);
                }
                return property;
            }
        }

        /// <summary>
        /// By exact name; null when absent.
        /// </summary>
        public ItemProperty Find(string Name)
        {
            return Snapshot().Find(x => x.Name == Name);
        }

        public void Remove(int Index)
        {
            RemoveInternal(ItemAt(Index));
        }
    }

    public class ItemProperty
    {
        internal ItemProperty(string name, OlUserPropertyType type)
        {
            Name = name;
            Type = type;
            switch (type)
            {
                case OlUserPropertyType.olText:
                case OlUserPropertyType.olKeywords:
                    Value = "";
                    break;
                case OlUserPropertyType.olNumber:
                case OlUserPropertyType.olInteger:
                case OlUserPropertyType.olCurrency:
                case OlUserPropertyType.olPercent:
                case OlUserPropertyType.olDuration:
                    Value = 0;
                    break;
                case OlUserPropertyType.olYesNo:
                    Value = false;
                    break;
                case OlUserPropertyType.olDateTime:
                    Value = StandInItem.NoDate;
                    break;
            }
        }

        public string Name { get; }

        public OlUserPropertyType Type { get; }

        public object Value { get; set; }
    }
}
