/*
 * Gives a text box drop-down suggestions taken from a fixed array of strings.
 */
using System.Windows.Forms;

namespace VelteNor.Helpers
{
    internal static class AutocompleteHelper
    {
        public static void PrepareAutoComplete(TextBox textBox, string[] values)
        {
            var options = new AutoCompleteStringCollection();
            options.AddRange(values);
            textBox.AutoCompleteCustomSource = options;
            // Suggest lists matching entries without auto-filling the text in the box.
            textBox.AutoCompleteMode = AutoCompleteMode.Suggest;
            textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
        }
    }
}
