/*
 * Keeps Outlook category text in line with CRM modules. The constructor runs Init, which makes
 * sure every configured CRM category exists in each account's delivery store with its configured
 * color. Categorize then rewrites one item's Categories text so that the module's category
 * replaces any other configured one. Item properties are read and written through COMHelper by
 * property name, so the code works on any item that has a Categories property.
 */
using System.Linq;
using System.Text;

using Outlook = Microsoft.Office.Interop.Outlook;
using SolmeDor.Configs;
using Utils;
using MessageBox = System.Windows.Forms.MessageBox;


namespace ElveRen.OutlookOriented
{
    public class CategorizingHelper
    {

        public CategorizingHelper(Outlook.Application application)
        {
            Init(application);
        }

        public static string GetCategories(object olItem)
        { 
            // An item with no Categories value gives an empty text.
            return (new COMHelper().GetProperty(olItem, "Categories") ?? "").ToString();
        }

        /// <summary>
        /// Does nothing when the module has no configured category or when the item's text already
        /// contains that category. Otherwise each configured category found in the text is cut out
        /// by plain substring replacement, the comma list is rebuilt and the module's category is
        /// appended. For example, take old text "Red, X", where X belongs to another module and Y
        /// to this one: removal gives "Red, ", cleanup gives "Red" and the result is "Red, Y".
        /// Failures are logged and not rethrown.
        /// </summary>
        public static void Categorize(object olItem, string module)
        {
            try
            {
                var com = new COMHelper();
                var category = CrmCategoriesConfig.ModuleToCategory.ContainsKey(module) ?
                    CrmCategoriesConfig.ModuleToCategory[module] : "";
                var oldCategories = (com.GetProperty(olItem, "Categories") ?? "").ToString();
                var newCategories = new StringBuilder(oldCategories);

                if (category != string.Empty && oldCategories.IndexOf(category) == -1)
                {
                    foreach (var c in CrmCategoriesConfig.ModuleToCategory.Values)
                    {
                        if (oldCategories.IndexOf(c) > -1)
                        {
                            newCategories.Replace(c, "");
                        }
                    }

                    // Separators that removal left behind are dropped, e.g. "Red, " gives "Red".
                    newCategories = new StringBuilder(string.Join(", ", newCategories.ToString().Split(',').Select(x => x.Trim()).Where(x => x != "")));
                    newCategories = AddCategory(newCategories, category);
                    com.SetProperty(olItem, "Categories", newCategories.ToString());
                }
            }
            catch (System.Exception e)
            {
                Logger.Exception<CategorizingHelper>("Categorizing error", e, true);
            }
            
        }

        /// <summary>
        /// Adds ", " only between existing text and the new name, so "" gives "Y" and "Red" gives
        /// "Red, Y". Text that ends in a comma gets no extra separator.
        /// </summary>
        private static StringBuilder AddCategory(StringBuilder categories, string category)
        {
            if (categories.Length > 0 && categories[categories.Length-1] != ',')
            {
                categories.Append(", ");
            }
            categories.Append(category);
            return categories;
        }

        /// <summary>
        /// A failure on one account skips only that account. The finally block still clears that
        /// account's Categories and the Account itself, even when continue runs.
        /// </summary>
        public void Init(Outlook.Application application)
        {
            foreach (var account in application.Session.Accounts.OfType<Outlook.Account>())
            {
                Outlook.Categories categories = null;
                try
                {
                    categories = account.DeliveryStore.Categories;

                    foreach (var categoryPair in CrmCategoriesConfig.CategoryToColor)
                    {
                        createCategory(categories, categoryPair.Key, (Outlook.OlCategoryColor)categoryPair.Value);
                    }
                }
                catch (System.Exception)
                {
                    continue;
                }
                finally
                {
                    CleaningUtil.Clear(categories, "Categories");
                    CleaningUtil.Clear(account, "Account");
                }
            }
        }

        /// <summary>
        /// Names are matched with case-sensitive Equals. An existing category only has its color
        /// changed, and only when the color differs; a missing one is added. Every Category
        /// visited, and the one Add returns, is cleared.
        /// </summary>
        private static void createCategory(Outlook.Categories categoryList, string name, Outlook.OlCategoryColor color)
        {
            foreach (Outlook.Category category in categoryList)
            {
                if (category.Name.Equals(name))
                {
                    if (category.Color != color) category.Color = color;
                    CleaningUtil.Clear(category, "Category");
                    return;
                }
                CleaningUtil.Clear(category, "Category");
            }
            CleaningUtil.Clear(categoryList.Add(name, color), "Category");
        }
    }
}
