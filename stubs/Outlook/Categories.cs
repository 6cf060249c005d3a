// Stand-in for the Outlook host's object model: a store's master list of colour categories.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class Categories : StandInCollection<Category>
    {
        internal Categories()
        {
        }

        /// <summary>
        /// One-based, or by name.
        /// </summary>
        public Category this[object Index]
        {
            get
            {
                var name = Index as string;
                if (name == null)
                    return ItemAt(Index);
                var category = Snapshot().Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (category == null)
                    throw StandInIds.NotFound("category " + name);
                return category;
            }
        }

        /// <summary>
        /// Color is an OlCategoryColor (none when missing). A name already in the list throws.
        /// </summary>
        public Category Add(string Name, object Color = null, object ShortcutKey = null)
        {
            var color = Color == null || Color is Missing ? OlCategoryColor.olCategoryColorNone : (OlCategoryColor)Convert.ToInt32(Color);
            lock (Sync)
            {
                if (Snapshot().Exists(x => string.Equals(x.Name, Name, StringComparison.OrdinalIgnoreCase)))
                    throw new COMException("A category named " + Name + " already exists.", unchecked((int)0x80070057));
                var category = new Category(Name, color);
                AddInternal(category);
                return category;
            }
        }
    }

    public class Category
    {
        internal Category(string name, OlCategoryColor color)
        {
            Name = name;
            Color = color;
            CategoryID = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
        }

        public string Name { get; }

        public OlCategoryColor Color { get; set; }

        public string CategoryID { get; }
    }
}
