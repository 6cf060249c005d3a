using SuiteCRMClient;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SyriBex.RESTObjects;
using VelteNor.Forms;

namespace VelteNor.Helpers
{
	public static class AccountSelectionHelper
	{
		/// <summary>
		/// Returns the chosen account's id, or an empty string when the dialog yields no
		/// selection; the text box receives the account's name, not its id.
		/// </summary>
		public static string SelectAccount(List<eNameValue> accounts, TextBox accountTextBox)
		{
			var result = string.Empty;
			///Default value

			var frmSelectAccount = new frmSelectAccount();
			frmSelectAccount.SetAccounts(accounts);

			var selectedAccount = frmSelectAccount.ShowWithResult();
			if (!string.IsNullOrEmpty(selectedAccount.ResultString))
			{
				// Each entry's name holds the account id and its value the account name; the
				// dialog's result is the id.
				var selectedAccountName = accounts.FirstOrDefault(x => x.name == selectedAccount.ResultString).value;
				result = selectedAccount.ResultString;
				accountTextBox.Text = selectedAccountName;
			}
			return result;
		}
	}
}
