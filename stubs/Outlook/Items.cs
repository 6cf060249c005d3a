// Stand-in for the Outlook host's object model: the items of a folder, with the ItemAdd,
// ItemChange and ItemRemove events, sorting and Restrict filters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);

    public delegate void ItemsEvents_ItemRemoveEventHandler();

    /// <summary>
    /// A folder's own Items raises the events; the result of Restrict is a detached copy that
    /// raises none.
    /// </summary>
    public class Items : StandInCollection<StandInItem>
    {
        private static readonly Regex FilterPattern = new Regex(@"^\s*\[(\w+)\]\s*(>=|<=|<>|=|>|<)\s*'([^']*)'\s*$");

        private static readonly string[] DateFormats = { "MM/dd/yyyy HH:mm", "MM/dd/yyyy hh:mm tt", "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy" };

        private readonly Folder _folder;
        private readonly bool _detached;
        private string _sortProperty;
        private bool _sortDescending;

        internal Items(Folder folder)
        {
            _folder = folder;
        }

        private Items(Folder folder, IEnumerable<StandInItem> items)
        {
            _folder = folder;
            _detached = true;
            foreach (var item in items)
                AddInternal(item);
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public event ItemsEvents_ItemChangeEventHandler ItemChange;

        public event ItemsEvents_ItemRemoveEventHandler ItemRemove;

        public dynamic Parent
        {
            get { return _folder; }
        }

        /// <summary>
        /// One-based, in the current sort order.
        /// </summary>
        public dynamic this[object Index]
        {
            get { return ItemAt(Index); }
        }

        /// <summary>
        /// Deletes the item at that one-based position from its folder.
        /// </summary>
        public void Remove(int Index)
        {
            ItemAt(Index).Delete();
        }

        /// <summary>
        /// Property is written as "[ReceivedTime]" (the brackets are optional); orders this
        /// collection from now on.
        /// </summary>
        public void Sort(string Property, object Descending = null)
        {
            lock (Sync)
            {
                _sortProperty = (Property ?? "").Trim().TrimStart('[').TrimEnd(']');
                _sortDescending = Descending is bool && (bool)Descending;
            }
        }

        /// <summary>
        /// A new item of the given OlItemType (by default the folder's kind). It belongs to this
        /// folder but joins it only when it is first saved.
        /// </summary>
        public dynamic Add(object Type = null)
        {
            var type = Type == null || Type is Missing ? _folder.DefaultItemType : (OlItemType)Convert.ToInt32(Type);
            StandInItem item;
            switch (type)
            {
                case OlItemType.olMailItem:
                    item = new MailItem();
                    break;
                case OlItemType.olAppointmentItem:
                    item = new AppointmentItem();
                    break;
                case OlItemType.olContactItem:
                    item = new ContactItem();
                    break;
                case OlItemType.olTaskItem:
                    item = new TaskItem();
                    break;
                case OlItemType.olNoteItem:
                    item = new NoteItem();
                    break;
                case OlItemType.olPostItem:
                    item = new PostItem();
                    break;
                default:
                    throw new COMException("The stand-in cannot create items of type " + type + ".", unchecked((int)0x80004001));
            }
            item.Home = _folder;
            return item;
        }

        /// <summary>
        /// Supports one condition: [Property] op 'value' with op one of &gt; &gt;= &lt; &lt;= = &lt;&gt;.
        /// A value written as a date (MM/dd/yyyy HH:mm, invariant culture) compares as a date,
        /// anything else as text (ignoring case). Items lacking the property, or whose date is
        /// Outlook's "none" (1/1/4501), never match.
        /// </summary>
        public Items Restrict(string Filter)
        {
            var match = FilterPattern.Match(Filter ?? "");
            if (!match.Success)
                throw new COMException("Cannot parse condition. Error at \"" + Filter + "\".", unchecked((int)0x80020009));

            string property = match.Groups[1].Value;
            string op = match.Groups[2].Value;
            string text = match.Groups[3].Value;
            DateTime date;
            bool isDate = DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

            var selected = Snapshot().Where(item =>
            {
                var value = StandInItem.ReadProperty(item, property);
                int comparison;
                if (value is DateTime && isDate)
                {
                    if (((DateTime)value).Year >= 4501)
                        return false;
                    comparison = ((DateTime)value).CompareTo(date);
                }
                else if (value != null)
                {
                    comparison = string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    return false;
                }
                return Satisfies(comparison, op);
            });
            var result = new Items(_folder, selected.ToList());
            lock (Sync)
            {
                result._sortProperty = _sortProperty;
                result._sortDescending = _sortDescending;
            }
            return result;
        }

        internal override List<StandInItem> Snapshot()
        {
            var items = base.Snapshot();
            string property;
            bool descending;
            lock (Sync)
            {
                property = _sortProperty;
                descending = _sortDescending;
            }
            if (string.IsNullOrEmpty(property))
                return items;
            var comparer = Comparer<object>.Default;
            return (descending
                ? items.OrderByDescending(x => StandInItem.ReadProperty(x, property), comparer)
                : items.OrderBy(x => StandInItem.ReadProperty(x, property), comparer)).ToList();
        }

        internal StandInItem FindByEntryID(string entryId)
        {
            return base.Snapshot().Find(x => x.EntryID == entryId);
        }

        /// <summary>
        /// The item enters this folder; ItemAdd is raised after it is in place.
        /// </summary>
        internal void Join(StandInItem item)
        {
            item.Home = _folder;
            item.Folder = _folder;
            AddInternal(item);
            ItemAdd?.Invoke(item);
        }

        internal void Leave(StandInItem item)
        {
            if (RemoveInternal(item))
            {
                item.Folder = null;
                ItemRemove?.Invoke();
            }
        }

        internal void RaiseItemChange(StandInItem item)
        {
            if (!_detached)
                ItemChange?.Invoke(item);
        }

        private static bool Satisfies(int comparison, string op)
        {
            switch (op)
            {
                case ">":
                    return comparison > 0;
                case ">=":
                    return comparison >= 0;
                case "<":
                    return comparison < 0;
                case "<=":
                    return comparison <= 0;
                case "<>":
                    return comparison != 0;
                default:
                    return comparison == 0;
            }
        }
    }
}
