/*
 * Stores CRM bookkeeping on Outlook items as named text user properties: the assigned user id,
 * user name and CRM domain from a session, a CRM record id and a last-modification time string.
 * Every public setter and getter goes through the private setMark or getMark, which fetch the
 * item's ItemProperties collection by late binding through COMHelper and then scan it by name.
 * Setters create a property on first use and can save the item. Getters return an empty string
 * when the property is missing, holds null or the lookup throws, so callers cannot tell those
 * cases apart.
 */
using Microsoft.Office.Interop.Outlook;
using SuiteCRMClient;
using Utils;

namespace ElveRen.OutlookOriented
{
	public class OutlookItemsMarkingHelper
	{
		#region custom property names
		public static string AssignedUserPropertyName = "AssignedUser";
		public static string AssignedUserNamePropertyName = "AssignedUserName";
		public static string LastModificationTimePropertyName = "LastSynchronizationTime";
		public static string DomainPropertyName = "CrmDomain";	
		public static string CRMIDPropertyName = "CrmId";
		#endregion
		
		#region methods

		/// <summary>
		/// Each of the three marks goes through its own setMark call, so save set to true saves the
		/// item up to three times. A null CrmUri throws here before any mark is written, because
		/// only setMark and getMark catch exceptions.
		/// </summary>
		public static void SetCrmUserMarks(object olItem, CRMUsersession crmUserSession, bool save)
		{
			Logger.Message<OutlookItemsMarkingHelper>("set user marks");
			string userId = crmUserSession.UserId;
		
			Logger.Message<OutlookItemsMarkingHelper>("user id is ok");
			
			string domain = crmUserSession.CrmUri.AbsoluteUri;
			
			Logger.Message<OutlookItemsMarkingHelper>("domain is ok");
			
			string userName = crmUserSession.ElrorenCrmUsername;
			
			Logger.Message<OutlookItemsMarkingHelper>("username is ok");
			
			setMark(olItem, userId, AssignedUserPropertyName, save);
			setMark(olItem, userName, AssignedUserNamePropertyName, save);
			setMark(olItem, domain, DomainPropertyName, save);
		}

		public static void SetCRMIdMark(object olItem, string crmIdMark, bool save)
		{
			setMark(olItem, crmIdMark, CRMIDPropertyName, save);
		}
		
		public static void SetLastModificationTimeMark(object olItem, string lastModificationTime, bool save)
		{
			setMark(olItem, lastModificationTime, LastModificationTimePropertyName, save);
		}



		/// <summary>
		/// Creates the named text property when absent and writes it only when the value differs;
		/// a failure is logged and not passed on to the caller.
		/// </summary>
		private static void setMark(object olItem, string value, string markName, bool save)
		{
			try
			{

				ItemProperties itemProperties = (ItemProperties)new COMHelper().GetProperty(olItem, "ItemProperties");
				ItemProperty customProperty = getMark(markName, itemProperties);
				if(customProperty == null)
				{
					// Passing false as the third argument keeps the new property off the folder's
					// field list; the value is set on the returned property object.
					var newItemProperty = itemProperties.Add(markName, OlUserPropertyType.olText, false, 1);
					newItemProperty.Value = value;
				}
				else
				{
					// Both sides are compared as text, so a stored null counts as an empty string,
					// and an unchanged value is not written again.
					if ((customProperty.Value ?? "").ToString() != value.ToString())
					{
						customProperty.Value = value;
					}
				}

				// The save runs whether or not a value was written.
				if (save == true)
				{
					var comHelper = new COMHelper();
					comHelper.InvokeMethodSave(olItem);
				}
			}
			catch (System.Exception exception)
			{
				Logger.Exception<OutlookItemsMarkingHelper>("Mark setting error", exception);
			}

		}
		
		public static string GetAssignedUserMark(object olItem)
		{
			return getMark(olItem, AssignedUserPropertyName);
		}

		public static string GetCRMIdMark(object olItem)
		{
			return getMark(olItem, CRMIDPropertyName);
		}

		public static string GetCrmDomainMark(object item)
		{
			return getMark(item, DomainPropertyName);
		}

		public static string GetCrmUserNameMark(object item)
		{
			return getMark(item, AssignedUserNamePropertyName);
		}

		public static string GetLastModificationTimeMark(object item)
		{
			return getMark(item, LastModificationTimePropertyName);
		}

		private static string getMark(object olItem, string markName)
		{
			try
			{
				ItemProperties itemProperties =
					(ItemProperties)new COMHelper().GetProperty(olItem, "ItemProperties");
				ItemProperty customProperty = getMark(markName, itemProperties);

				// A missing property and a property holding null both give an empty string.
				return customProperty == null ? "" : (customProperty.Value ?? "").ToString();
			}
			catch (System.Exception exception)
			{
				Logger.Exception<OutlookItemsMarkingHelper>("Mark getting error", exception);
				return "";
			}
		}
		
		/// <summary>
		/// A linear scan that returns the first property whose name matches exactly, using
		/// case-sensitive string equality, or null when none matches.
		/// </summary>
		private static ItemProperty getMark(string markName, ItemProperties customProperties)
		{
			foreach (ItemProperty currentProp in customProperties)
			{
				if(currentProp.Name == markName)
				{
					return  currentProp;
				}
			}

			return null;
		}
		#endregion
	}
}
