/*
 * Wraps the running Outlook Application for the add-in. The constructor reads Outlook's major
 * version, sets up categorizing and MAPI access, registers events, creates the mail-checking,
 * host-item updating and sent-mail saving services, and builds a notification task pane docked at
 * the bottom. The mail and calendar add handlers act only while the CRM session is active; they
 * categorize items, stamp CRM marks through OutlookItemsMarkingHelper and save them. Sent-folder
 * containers and their Items collections are released and loaded again as a pair. Dispose stops
 * mail checking, disposes the pane and unloads the MAPI wrapper, then Unload releases the COM
 * references and forces a garbage collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ElveRen.MailSync;
using ElveRen.Forms;
using ElveRen.Synchronization;
using ElveRen.SynchronizationModule;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using SuiteCRMClient;
using Application = Microsoft.Office.Interop.Outlook.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using Microsoft.Office.Tools;
using Microsoft.Office.Core;
using Utils;
using Items = Microsoft.Office.Interop.Outlook.Items;
using MAPIFolder = Microsoft.Office.Interop.Outlook.MAPIFolder;
using SolmeDor.Configs;
using SyriBex.Services;
using Microsoft.Office.Interop.Outlook;
using VelteNor.Services;
using FolderAddEventHandler = Microsoft.Office.Interop.Outlook.FoldersEvents_FolderAddEventHandler;
using Exception = System.Exception;
using Action = System.Action;

namespace ElveRen.OutlookOriented
{
	public partial class OutlookProxyObject : IDisposable
	{
		#region variables
		/// <summary>
		/// The control hosted inside _customTaskPane. It is recreated together with the pane in
		/// createNotifierPanel, and it is handed to MailCheckingService as its notifier.
		/// </summary>
		private ItemsSynchronizationNotificationPanel _itemsRefreshingPanel;
		public Stores Stores;
		public List<Items> SentItems;
		public Explorer ObjectsExplorer;
		public List<Folder> OutlookFoldersList;
		public int CurrentVersion;
		/// <summary>
		/// Entry id of the item whose change itemChange last stamped. It lets the handler ignore
		/// the next change event for that same item.
		/// </summary>
		public string LockedItemId = string.Empty;
		private readonly Utils.COMHelper _comHelper;

		#endregion variables

		#region properties

		public bool IsPanelVisible { get; set; }
		public EventHandler NotificationPanelVisibleChanged { get; set; }
		public Application Application { get; set; }
		public Items CalendarItems { get; set; }
		public Items NotesItems { get; set; }
		public Items TasksItems { get; set; }
		public Items ContactItems { get; set; }
		public Items AccountsItems { get; set; }
		public Items TargetsItems { get; set; }
		public Items LeadsItems { get; set; }
		public Items TaskRootItems { get; set; }
		public bool ItemAdding { get; set; }
		
		public List<FolderContainer> SentFoldersContainers { get; set; }
		public HashSet<string> Ignore { get; set; }
		public CategorizingHelper CategorizingHelper { get; set; }
		public AbstractMailCheckingService MailCheckingService { get; set; }
		public SyriBex.Services.IHostItemUpdatingService HostItemUpdatingService { get; set; }
		public CRMUsersession CrmUserSession { get; set; }
		public ElveRen.MailSync.OutlookCurrentSentMailSavingService OutlookCurrentSentMailSavingService { get; set; }
		#endregion properties

		#region EventHandlers
		public OutlookProxyObject(Application application, CRMUsersession crmUserSession)
		{
			_comHelper = new Utils.COMHelper();
			this.Application = application;
			this.CrmUserSession = crmUserSession;
			
			// For a version string such as "16.0.0.1234", the text before the first dot, 16,
			// becomes CurrentVersion; a non-numeric first part throws out of the constructor.
			this.CurrentVersion = Convert.ToInt32(this.Application.Version.Split(new char[]{'.'})[0]);
			
			this.CategorizingHelper = new CategorizingHelper(this.Application);
			this.ObjectsExplorer = this.Application.ActiveExplorer();

			
			MAPIProxy.Init(this.Application);
			RegisterMapiEvents(Application);

			MailCheckingService = new OutlookMailCheckingService(this, CrmUserSession);
			HostItemUpdatingService = new OutlookHostItemsUpdatingService(this, CrmUserSession);
			// This must come after MailCheckingService is created, because createNotifierPanel
			// assigns its Notifier; otherwise the exception is logged and the pane stays null.
			_customTaskPane = createNotifierPanel();

			OutlookCurrentSentMailSavingService = new OutlookCurrentSentMailSavingService(CrmUserSession);
		}

		public void ShowSettings()
		{
			frmSettings sForm = new frmSettings(CrmUserSession);
			
			sForm.ShowDialog();
		}
		
		/// <summary>
		/// When the session is inactive, the modal settings form is shown and the session is
		/// checked again. The action runs only if the user is now active; otherwise the optional
		/// fallback runs.
		/// </summary>
		public void RestrictLoggedInAction(Action action, Action otherwiseAction = null)
		{
			if(!CrmUserSession.IsActive())
			{
				ShowSettings();
			}
			
			if(CrmUserSession.IsActive())
			{
				action();
			}
			else if(otherwiseAction != null)
			{
				otherwiseAction();
			}
		}

		private void ApplicationObject_Quit()
		{
			Globals.ThisAddIn.OnShutdown_External();
		}

		/// <summary>
		/// Skips items whose categories already contain the Emails category, using an ordinal
		/// match, as well as non-mail items and senders in Ignore. Ignore is filled only by
		/// loadSentFoldersContainers, so before that the Contains call throws and the error is
		/// logged. Saving to the CRM goes to OutlookCurrentSentMailSavingService, with
		/// MailItemAddDone as its callback.
		/// </summary>
		public void mailItemAdd(object item)
		{
			try
			{
				Logger.Message<OutlookProxyObject>("mailItemAdd method is started");
				String categories = CategorizingHelper.GetCategories(item);
				bool isActive = CrmUserSession.IsActive();
				int moduleCategoryIndex = categories.IndexOf(CrmCategoriesConfig.ModuleToCategory[CrmModulesConfig.Emails.Plural],StringComparison.Ordinal);
				Logger.Message<OutlookProxyObject>("is active: " + isActive.ToString() + "; index: " + moduleCategoryIndex.ToString());
				if (isActive && moduleCategoryIndex == -1)
				{
					Logger.Message<OutlookProxyObject>("mail item adding is started");
					if (item is MailItem)
					{

						MailItem mailItem = item as MailItem;
						string senderEmailAddress = EmailsExtractor.GetSender(mailItem);

						if (!string.IsNullOrEmpty(senderEmailAddress) && Ignore.Contains(senderEmailAddress))
						{
							Logger.Message<OutlookProxyObject>("MailItem add : this mailitem is ingored by emailaddress ");
							return;
						}

						if (senderEmailAddress != "") 
						{
							
							OutlookCurrentSentMailSavingService.DoWork(mailItem, MailItemAddDone);

						}
					}
				}
			}
			catch (Exception exception)
			{
				Logger.Exception<OutlookProxyObject>("mail item add error", exception);
			}
		}

		/// <summary>
		/// The category and both sets of marks are applied with save set to false, so the item is
		/// saved once, by the explicit call that follows.
		/// </summary>
		public void MailItemAddDone(EmailItemAddedEventArgs e)
		{
			try
			{
				var item = e.Item;
				var recordId = e.RecordId;
				Logger.Message<OutlookProxyObject>("mail item add done is fired");
				CategorizingHelper.Categorize(item, CrmModulesConfig.Emails.Plural);
				OutlookItemsMarkingHelper.SetCRMIdMark(item, recordId,false);
				OutlookItemsMarkingHelper.SetCrmUserMarks(item, this.CrmUserSession, false);
				_comHelper.InvokeMethodSave(item);
				
				Logger.Message<OutlookProxyObject>("mail item is marked and saved");
				
			}
			catch (Exception exception)
			{
				Logger.Exception<OutlookProxyObject>("mail item add done error", exception);
			}
		}

		
		
		/// <summary>
		/// Only writes the new folder's name, address book name and default item type to the
		/// console.
		/// </summary>
		private void FoldersOnFolderAdd(MAPIFolder folder)
		{
			var name = folder.Name;
			var addressBookName = folder.AddressBookName;
			var type = folder.DefaultItemType.ToString();
			Console.WriteLine(name + " " + addressBookName + " " + type);
		}

		
		
		
		/// <summary>
		/// Each sent folder's Items collection is sorted by ReceivedTime in ascending order. The
		/// ignored addresses from the same discovery result replace Ignore.
		/// </summary>
		private void loadSentFoldersContainers()
		{
			var discoveringResult = MAPIProxy.Instance.SentEmailsFolders();
			SentFoldersContainers = discoveringResult.AvailableContainers;
			this.Ignore = new HashSet<string>(discoveringResult.Ignored);
			SentItems = SentFoldersContainers.Select(x => x.Folder.Items).ToList();
			SentItems.ForEach(sentItems => sentItems.Sort("[ReceivedTime]"));
		}

		public void RefreshFoldersContainers()
		{
			// The old containers are disposed and the Items lists are cleared before new ones are
			// discovered, so references from the previous load are not kept.
			unloadSentFoldersContainers();
			loadSentFoldersContainers();
		}

		private void taskRootAdd(object item)
		{
			try
			{
				// The modification time is stamped and saved before any move, so the mark travels
				// with the item.
				lastModificationMarking(item);

				var task = item as TaskItem;
				
				var categories = CategorizingHelper.GetCategories(task);
				// An item carrying the Tasks category is moved into the folder that MAPIProxy
				// returns for tasks.
				if (categories.IndexOf(CrmCategoriesConfig.ModuleToCategory[CrmModulesConfig.Tasks.Plural]) > -1)
				{
					task.Move(MAPIProxy.Instance.TasksFolder());
				}

			}
			catch (Exception exception)
			{
				Logger.Exception<OutlookProxyObject>("unable to move task to Elroren CRM Tasks directory", exception);
			}
		}

		/// <summary>
		/// Trace: the first change event for item A, outside sync, sets LockedItemId to A and
		/// stamps A with a save. The next event for A finds A locked, so it skips stamping and
		/// resets LockedItemId to empty. While a sync is in process, every event only clears the
		/// lock.
		/// </summary>
		private void itemChange(object item)
		{
			string entryId = _comHelper.GetProperty(item, "EntryID").ToString();
			if (!SynchronizationProcessStatus.SYNC_IS_IN_PROCESS && LockedItemId != entryId)
			{
				LockedItemId = entryId;
				lastModificationMarking(item);
				return;
			}
			LockedItemId = "";
		}

		private void calendarItemAdd(object item)
		{
			bool isItemCategorized = CategorizingHelper.GetCategories(item) != string.Empty;
			// ItemAdding is reset at the end of every call that gets past the null check, so
			// setting it suppresses categorizing for just the next added item.
			if (CrmUserSession.IsActive() && !isItemCategorized && !ItemAdding)
			{
				AppointmentItem calendarItem = item as AppointmentItem;

				if (calendarItem == null)
				{
					// This return skips both the modification mark and the reset of ItemAdding.
					Logger.Message<OutlookProxyObject>("CalendarItem adding error, appointment item = null");
					return;
				}
				CategorizingHelper.Categorize(calendarItem, "Meetings");
				_comHelper.InvokeMethodSave(calendarItem);
			}
			lastModificationMarking(item);
			ItemAdding = false;
		}
		private void lastModificationMarking(object item)
		{
			// The modification time is read by late binding and stored as a MySQL-style date
			// string. The mark is saved immediately, since save is true.
			DateTime modificationTime = (DateTime)_comHelper.GetProperty(item, "LastModificationTime");
			string modificationTimeString = DateHelper.ToMySqlDateString(modificationTime);
			OutlookItemsMarkingHelper.SetLastModificationTimeMark(item,modificationTimeString, true);
		}

		#endregion Event Handlers

		private void unloadSentFoldersContainers()
		{
			try
			{
				Logger.Message<OutlookProxyObject>("Folders releasing");
				// A null list is replaced with an empty one so the ForEach calls below cannot fail
				// on a first unload.
				if (SentFoldersContainers == null)
				{
					SentFoldersContainers = new List<FolderContainer>();
				}
				SentFoldersContainers.ForEach(folderContainer => 
				{
					// Each container is disposed inside its own try block, so one failure is
					// logged and does not stop the rest from being disposed.
					try
					{
						if(folderContainer != null)
						{
							folderContainer.Dispose();
						}
					}
					catch (Exception exception)
					{
						Logger.Exception<OutlookProxyObject>("folder container disposing error", exception);
					}
				});
				SentFoldersContainers.Clear();
				if (SentItems == null)
				{
					SentItems = new List<Items>();
				}
				SentItems.ForEach(CleaningUtil.ClearComObject);
				SentItems.ForEach(CleaningUtil.Clear);
				Logger.Message<OutlookProxyObject>("Clear sent");
				foreach (var item in SentItems)
				{
					CleaningUtil.Clear(item, "sent items");
				}
				SentItems.Clear();
			}
			catch (Exception exception)
			{
				Logger.Exception<OutlookProxyObject>("unload sent folders error", exception);
			}
		}
		
		public void Unload(Application application)
		{
			// Objects are released in a set order: sent folders, events, folders, item
			// collections, stores, the explorer, and the Application last. Any error is logged and
			// rethrown, and the finally block forces a collection and waits for finalizers in
			// every case.
			try
			{
				Logger.Message<OutlookProxyObject>("Unloading outlook proxy");

				Logger.Message<OutlookProxyObject>("Unregister events");
				unloadSentFoldersContainers();
				UnregisterEvents(application);

				if (OutlookFoldersList != null && OutlookFoldersList.Count > 0)
				{
					foreach (var folder in OutlookFoldersList)
					{
						Logger.Message<OutlookProxyObject>(" - release folder " + folder.Name);
						CleaningUtil.Clear(folder, "folder");
					}
				}

				Logger.Message<OutlookProxyObject>("Clear calendar");
				CleaningUtil.Clear(CalendarItems, "calendar items");
				Logger.Message<OutlookProxyObject>("Clear stores");
				CleaningUtil.Clear(Stores, "stores");
				CleaningUtil.Clear(NotesItems, "notes items");
				CleaningUtil.Clear(ContactItems, "contacts items");
				CleaningUtil.Clear(LeadsItems, "leads items");
				CleaningUtil.Clear(AccountsItems, "accounts items");
				CleaningUtil.Clear(TasksItems, "tasks items");
				CleaningUtil.Clear(TaskRootItems, "tasks root items");

				Logger.Message<OutlookProxyObject>("Unloading application");
				CleaningUtil.Clear(ObjectsExplorer, "object explorer");
				
				CleaningUtil.Clear(Application, "application");
				Logger.Message<OutlookProxyObject>("Outlook is unloaded");
			}
			catch (Exception exception)
			{
				Logger.Exception<OutlookProxyObject>("Unloading outlook proxy error", exception);
				throw;
			}
			finally
			{
				Logger.Message<OutlookProxyObject>("Finalizing");
				GC.Collect();
				GC.WaitForPendingFinalizers();
				Logger.Message<OutlookProxyObject>("Finalized");
			}
		}

		/// <summary>
		/// Mail checking is stopped before the pane and the MAPI wrapper go away. An exception from
		/// Unload is logged here and not passed on.
		/// </summary>
		public void Dispose()
		{
			try
			{
				Logger.Message<ThisAddIn>("Unload outlook proxy object");
				Logger.Message<ThisAddIn>("Mail checking stop");
				MailCheckingService.Dispose();
				
				Logger.Message<ThisAddIn>("Unload view");
				if (_itemsRefreshingPanel != null && _customTaskPane != null)
				{
					_customTaskPane.Dispose();
				}
				
				Logger.Message<ThisAddIn>("Unload mapi wrapper");
				MAPIProxy.Unload();
				Unload(Application);
			}
			catch (Exception exception)
			{
				Logger.Exception<ThisAddIn>("Unloading outlook proxy error", exception);
			}
		}

		
		/// <summary>
		/// Besides hiding the pane, its height is set to zero.
		/// </summary>
		public void HideNotifierPanel()
		{
			try
			{
				if(_customTaskPane != null)
				{
					_customTaskPane.Visible = false;
					_customTaskPane.Height = 0;
				}
			}
			catch (Exception exception)
			{
				Logger.Exception<OutlookProxyObject>("hide notifier panel error", exception);
			}
		}
		
		/// <summary>
		/// The pane is rebuilt when it was never created or its control has been disposed, then
		/// shown at a height of 70. If creation failed, the error is only logged, using a
		/// NullReferenceException built for the purpose.
		/// </summary>
		public void ShowNotifierPanel()
		{
			try
			{
				if(_customTaskPane == null || _customTaskPane.Control.IsDisposed)
				{
					_customTaskPane = createNotifierPanel();
				}

				if(_customTaskPane != null)
				{
					_customTaskPane.Height = 70;
					_customTaskPane.Visible = true;
				}
				else
				{
					Logger.Exception<OutlookProxyObject>("show notifier panel error, custom task pane is null", new NullReferenceException("show notifier panel error, custom task pane is null"));
				}
				
			}
			catch (Exception exception)
			{
				Logger.Exception<OutlookProxyObject>("show notifier panel error", exception);
			}
		}
		
		/// <summary>
		/// Returns null if any step fails. The pane is docked at the bottom, its dock position is
		/// locked, and its visibility changes are forwarded through CustomTaskPaneOnVisibleChanged.
		/// </summary>
		private Microsoft.Office.Tools.CustomTaskPane createNotifierPanel()
		{
			Microsoft.Office.Tools.CustomTaskPane customTaskPane = null;
			try
			{
				_itemsRefreshingPanel = new ItemsSynchronizationNotificationPanel(this);
				customTaskPane =
	       		Globals.ThisAddIn.CustomTaskPanes.Add(_itemsRefreshingPanel, "Elroren CRM Sent Synchronization");
				customTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionBottom;
				customTaskPane.VisibleChanged += CustomTaskPaneOnVisibleChanged;
				customTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
				MailCheckingService.Notifier = _itemsRefreshingPanel;
			}
			catch (Exception exception)
			{
				Logger.Exception<OutlookProxyObject>("create notifier panel error", exception);
			}

			return customTaskPane;
		}

		private void CustomTaskPaneOnVisibleChanged(object sender, EventArgs eventArgs)
		{
			// IsPanelVisible follows the pane's actual visibility and counts as false when no pane
			// exists. Subscribers are then notified, with this object as the sender.
			IsPanelVisible = _customTaskPane != null && _customTaskPane.Visible;
			OnNotificationWindowVisibilityChanged();
		}
		public void OnNotificationWindowVisibilityChanged()
		{
			NotificationPanelVisibleChanged?.Invoke(this, new EventArgs());
		}

	}
}
