/*
 * Walks an Outlook folder tree recursively and collects mail items sent after a cutoff into a
 * container. Items with no CRM id mark go to the container as new mails, and marked items assigned
 * to the given CRM user add their CRM id. Progress from 0 to 100 is split evenly between a
 * folder's own items and each of its subfolders, and it is reported per item. Every subfolder
 * visited is kept in a set and released by Dispose, so Dispose belongs after GetMailItems. An
 * error inside a folder is logged and the walk carries on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ElveRen.LocalStore;
using ElveRen.MailSync;
using ElveRen.Properties;
using Microsoft.Office.Interop.Outlook;
using SuiteCRMClient;
using Utils;
using Exception = System.Exception;

namespace ElveRen.OutlookOriented
{
	public class OutlookMailItemInterpretator : IDisposable
	{
		private readonly CRMUsersession _crmUserSession;
		/// <summary>
		/// Subfolders collected during the walk, held until Dispose releases them.
		/// </summary>
		private readonly HashSet<MAPIFolder> _folders = new HashSet<MAPIFolder>();
		public OutlookMailItemInterpretator(CRMUsersession crmUserSession)
		{
			_crmUserSession = crmUserSession;
		}

		public OutlookMailItemsContainer GetMailItems(OutlookMailItemsContainer container, MAPIFolder rootFolder, string crmUserId, ContainersManager manager, Action<int> progressListener = null)
		{
			recurrentSearchInFolder(container, rootFolder, crmUserId, 0, 100, manager, progressListener);
			return container;
		}
		private double recurrentSearchInFolder(OutlookMailItemsContainer container, MAPIFolder rootFolder,
			string crmUserId, double shift, double percentsPerFolder, ContainersManager manager,
			Action<int> progressListener = null)
		{
			try
			{
				var items = getItems(rootFolder);
				var folders = getFolders(rootFolder).ToList();
				folders.ForEach(x => _folders.Add(x));
				// A folder's share is split into folders.Count + 1 equal parts: one for its own
				// items and one for each subfolder. For example, 100 with 3 subfolders gives 25
				// each, so the items cover 0 to 25 and the subfolders start at 25.
				double currentPercentsPerFolder = percentsPerFolder / (folders.Count + 1);
				enumerateItems(container, crmUserId, shift, currentPercentsPerFolder, items, progressListener);
				enumerateFolders(container, crmUserId, shift + currentPercentsPerFolder, folders, currentPercentsPerFolder, manager,
					progressListener);
			}
			catch (Exception ex)
			{
				Logger.Exception<OutlookMailItemInterpretator>("recurrent folder running error", ex, true);
			}
			// Returns the shift past this folder's whole share, where the next sibling folder
			// starts its progress.
			return shift + percentsPerFolder;
		}
		private void enumerateFolders(OutlookMailItemsContainer container, string crmUserId, double shift,
			List<MAPIFolder> folders, double currentPercentsPerFolder, ContainersManager manager,
			Action<int> progressListener = null)
		{
			try
			{
				Logger.Message<OutlookMailItemInterpretator>("reworking subfolders (" + folders.Count().ToString() + ")");
				foreach (MAPIFolder folder in folders)
				{
					CancellationRaiser.MayBeAborted(this);
					Logger.Message<OutlookMailItemInterpretator>("rework folder: " + folder.Name);
					// Each call returns shift advanced by one subfolder's share, so sibling
					// folders get consecutive ranges.
					shift = recurrentSearchInFolder(container, folder, crmUserId, shift, currentPercentsPerFolder,
						manager, progressListener);
				}
			}
			catch (Exception ex)
			{
				Logger.Exception<OutlookMailItemInterpretator>("enumerate folders error", ex, true);
			}
		}

		private void enumerateItems(OutlookMailItemsContainer container, string crmUserId, double shift,
			double currentPercentsPerFolder, List<MailItem> items, Action<int> progressListener = null)
		{
			try
			{
				// Each item advances progress by an equal slice. For example, 25 points over 50
				// items is 0.5 per item. An empty folder gives 0 and avoids dividing by zero.
				var currentFolderPart = items.Count > 0 ? currentPercentsPerFolder / items.Count : 0;
				foreach (var item in items)
				{
					CancellationRaiser.MayBeAborted(this);
					var id = OutlookItemsMarkingHelper.GetCRMIdMark(item);
					// Marked items assigned to a different user are neither new nor counted.
					if (string.IsNullOrEmpty(id))
					{
						container.NewMailsDetected.Add(item);
					}
					else if (OutlookItemsMarkingHelper.GetAssignedUserMark(item) == crmUserId)
					{
						container.Ids.Add(id);
					}
					// Progress is reported before this item's slice is added, so the last item
					// reports one slice short of the folder's end.
					ListenerCaller.Progress(progressListener, shift, 100);
					shift += currentFolderPart;
				}
			}
			catch (Exception ex)
			{
				Logger.Exception<OutlookMailItemInterpretator>("enumerate items error", ex, true);
			}
		}
		private IEnumerable<MAPIFolder> getFolders(MAPIFolder rootFolder)
		{
			try
			{
				return rootFolder.Folders.OfType<MAPIFolder>();
			}
			catch (Exception)
			{
				return new List<MAPIFolder>();
			}
		}

		private List<MailItem> getItems(MAPIFolder rootFolder)
		{
			// When the setting is off, the cutoff stays at the default DateTime (year 1), so the
			// filter admits practically every sent date.
			var lastSync = new DateTime();
			try
			{
				if (Settings.Default.SyncSentEmailsAfterLastSync)
				{
					lastSync = _crmUserSession.Preferences.Get(PublicPreferencesKeys.LastSentItemsSynchronizationAt, new DateTime());
				}
				return RestrictBySentOn(rootFolder, lastSync);
			}
			catch (Exception)
			{
				return new List<MailItem>();
			}
		}

		private List<MailItem> RestrictBySentOn(MAPIFolder rootFolder, DateTime lastSync)
		{
			Items restrictedItems = null;
			try
			{
				var dateStr = DateHelper.ToDaslDateString(lastSync.Date);
				// lastSync.Date drops the time of day, so the filter compares against midnight and
				// keeps mail sent on the same day as the last sync.
				var filter = "[SentOn] > '" + dateStr + "'";
				restrictedItems = rootFolder.Items.Restrict(filter);
				return restrictedItems.OfType<MailItem>().ToList();
			}
			finally
			{
				// The restricted collection is released in every case, after its MailItems have
				// been copied into the returned list.
				if (restrictedItems != null)
					CleaningUtil.Clear(restrictedItems, "restricted items");
			}
		}

		public void Dispose()
		{
			foreach (var mapiFolder in _folders)
			{
				CleaningUtil.Clear(mapiFolder, "folder");
			}
		}
	}
}
