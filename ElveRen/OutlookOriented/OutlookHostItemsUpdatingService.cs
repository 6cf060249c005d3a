/*
 * Converts Outlook COM items to typed Outlook wrappers and CRM entities, and back again.
 * GetCrmEntityContainer picks the wrapper type for a folder and reads the COM item into a wrapper
 * through GetOutlookItem, called by reflection. It then builds a CRM item from that wrapper and
 * converts its tokens. SetOutlookItemFromResult runs the other way: it builds a wrapper from a CRM
 * entity and converts its tokens. It then calls CreateOutlookItem by reflection to add and save a
 * new COM item. SetOutlookItem updates the COM item found by EntryID in a caller's dictionary, or
 * adds a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using SuiteCRMClient;
using Utils;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.Entities.OUTLOOK.Interfaces;
using SyriBex.Factories;
using SyriBex.Services;
using VelteNor.Helpers;
using VelteNor.SynchronizationModule;
using Exception = System.Exception;
using SyriBex.Containers;
using SyriBex.Strategies;

namespace ElveRen.OutlookOriented
{
	public class OutlookHostItemsUpdatingService : IHostItemUpdatingService
	{
		/// <summary>
		/// Shared proxy. Its ItemAdding flag is set to true before Items.Add and set back to false
		/// after Save.
		/// </summary>
		private readonly OutlookProxyObject _outlookProxyObject;
		private readonly CRMUsersession _crmUserSession;
		/// <summary>
		/// Reads and writes item properties by name, on both COM items and wrapper objects.
		/// </summary>
		private readonly COMHelper _comHelper;

		public OutlookHostItemsUpdatingService(OutlookProxyObject outlookProxyObject, CRMUsersession crmUserSession)
		{
			_outlookProxyObject = outlookProxyObject;
			_crmUserSession = crmUserSession;
			_comHelper = new COMHelper();
		}


		public CrmModuleEntityContainer GetCrmEntityContainer(object olItem, string folderName)
		{
			// Finds the generic GetOutlookItem by name so that it can be closed over the wrapper
			// and COM types chosen at runtime. GetMethods() with no binding flags returns only
			// public methods, so GetOutlookItem must stay public.
			var outlookItemCreator = typeof(OutlookHostItemsUpdatingService).GetMethods().FirstOrDefault(x => x.Name == nameof(GetOutlookItem));
			try
			{
				Type outlookType = null;
				// The indexer throws KeyNotFoundException when the folder name has no mapping.
				var outlookTypeDictionary = ItemsTypesRelationship.FolderNameToOutlookTypeRelations[folderName];
				// A folder mapped to a single type uses that type directly. A folder mapped to
				// several types chooses one from the item's categories.
				if (outlookTypeDictionary.Count == 1)
				{
					outlookType = outlookTypeDictionary.FirstOrDefault().Value;
				}
				else
				{
					outlookType = getTypeByCategory(olItem, outlookTypeDictionary);
				}
				var comItemExpectedType = ItemsTypesRelationship.OutlookToComItemTypesRelations[outlookType];
				var syncStrategy = SynchronizationStrategyBuilder.GetSynchronizationStrategy(outlookType);
				// The OutlookKey values from the strategy's mapping are the property names to
				// copy. The strategy's Module selects the conversion contracts.
				var outlookItem = (IOutlookItem)outlookItemCreator.MakeGenericMethod(outlookType, comItemExpectedType).Invoke(this, new object[] { olItem,
				syncStrategy.PropertiesMapping.Select(x => x.OutlookKey).ToArray(),
				syncStrategy.Module });
				// Reverse lookup of the CRM type whose mapped Outlook type is outlookType. With no
				// session, the user id passed is an empty string.
				var crmItem = (ICrmItem)CrmItemsFactory.GetCrmItem(ItemsTypesRelationship.CrmToOutlookItemTypesRelations.FirstOrDefault(x => x.Value == outlookType).Key, _crmUserSession != null ? _crmUserSession.UserId : string.Empty, outlookItem);
				EntityTokensConverter.ConvertFromOutlookToCrmToken(outlookItem, crmItem, syncStrategy, _crmUserSession);
				return new CrmModuleEntityContainer()
				{
					Entity = (IObnelioCrmEntity)crmItem,
					Module = syncStrategy.Module
				};
			}
			catch (Exception)
			{
				throw;
			}
		}
		/// <summary>
		/// Returns the first entry, in dictionary enumeration order, whose key IndexOf finds in the
		/// item's categories. If no key matches, it falls back to the first entry. For example,
		/// categories that hold "B" with entries {A, B} return the type under B.
		/// </summary>
		private Type getTypeByCategory(object olItem, Dictionary<string, Type> outlookTypeDictionary)
		{
			var itemCategories = CategorizingHelper.GetCategories(olItem);
			foreach (KeyValuePair<string, Type> outlookType in outlookTypeDictionary)
			{
				if (itemCategories.IndexOf(outlookType.Key) > -1)
				{
					return outlookType.Value;
				}
			}
			return outlookTypeDictionary.FirstOrDefault().Value;
		}

		public void SetOutlookItemFromResult(IObnelioCrmEntity entity, string id)
		{
			var modelType = entity.GetType();
			var crmItem = entity as ICrmItem;
			// An entity whose type is not in SynchronizedItems, or that is not an ICrmItem, is
			// skipped without any action.
			if (ItemsTypesRelationship.SynchronizedItems.Contains(modelType) && crmItem != null)
			{
				var outlookType = ItemsTypesRelationship.CrmToOutlookItemTypesRelations[modelType];
				// The wrapper is created with no COM item behind it. The given id becomes its
				// EntryID, which CreateOutlookItem then writes as the CRM id mark on the new COM
				// item.
				var outlookItem = OutlookItemsFactory.GetOutlookItem(outlookType, null);
				outlookItem.EntryID = id;
				var syncStrategy = SynchronizationStrategyBuilder.GetSynchronizationStrategy(outlookType);
				EntityTokensConverter.ConvertFromCrmToOutlookToken(outlookItem, crmItem, syncStrategy, _crmUserSession);
				var comItemExpectedType = ItemsTypesRelationship.OutlookToComItemTypesRelations[outlookType];
				var outlookItemInitializer = typeof(OutlookHostItemsUpdatingService).GetMethods().FirstOrDefault(x => x.Name == nameof(CreateOutlookItem)).MakeGenericMethod(outlookType, comItemExpectedType);
				try
				{
					// Reflection wraps any exception thrown by CreateOutlookItem in a
					// TargetInvocationException, so that wrapper is what gets logged and rethrown.
					outlookItemInitializer.Invoke(this, new object[] { outlookItem, syncStrategy.PropertiesMapping.Select(x => x.OutlookKey).ToArray(), syncStrategy.Module });
				}
				catch (Exception ex)
				{
					Logger.Exception<OutlookHostItemsUpdatingService>("Result to outlook item convertation error", ex, true);
					throw;
				}
			}
		}

		/// <summary>
		/// Adds a new COM item to the folder for TOutlook and copies each mapped property through
		/// the module's OutlookToComConfig contract. It then categorizes the item, sets the CRM
		/// user and id marks, and saves it.
		/// </summary>
		public TCom CreateOutlookItem<TOutlook, TCom>(TOutlook outlookItem, string[] properties, string module) where TOutlook : IOutlookItem
		{
			var type = typeof(TOutlook);
			var comItemExpectedType = ItemsTypesRelationship.OutlookToComItemEnumerationRelations[type];
			var folder = ItemsTypesRelationship.FoldersGetters[type].Invoke();
			// The flag is set to true before Items.Add and set back to false after Save, so the
			// add and the save both run with it true.
			_outlookProxyObject.ItemAdding = true;
			var comItem = (TCom)folder.Items.Add(comItemExpectedType);
			for (int i = 0; i < properties.Length; i++)
			{
				var propName = properties[i];
				// A null property value is replaced with an empty string before the contract
				// converts it.
				var outlookValue = _comHelper.GetProperty(outlookItem, propName) ?? string.Empty;
				var result = SuiteCRMClient.ConvertationModule.OutlookToComConfig.GetContract(propName, module).Invoke(outlookValue);
				_comHelper.SetProperty(comItem, propName, result);
			}
			CategorizingHelper.Categorize(comItem, module);
			OutlookItemsMarkingHelper.SetCrmUserMarks(comItem, _crmUserSession, false);
			// Here outlookItem.EntryID holds the CRM id, not the new COM item's own EntryID.
			OutlookItemsMarkingHelper.SetCRMIdMark(comItem, outlookItem.EntryID, false);
			_comHelper.InvokeMethodSave(comItem);
			_outlookProxyObject.ItemAdding = false;
			return comItem;
		}

		/// <summary>
		/// Copies the mapped properties from the COM item onto a fresh wrapper through the
		/// ComToOutlookConfig contracts, the reverse of the write path.
		/// </summary>
		public TOutlook GetOutlookItem<TOutlook, TCom>(TCom comItem, string[] properties, string module) where TOutlook : IOutlookItem
		{
			// The factory receives the COM item, unlike the write path, which passes null.
			var outlookItem = (TOutlook)OutlookItemsFactory.GetOutlookItem(typeof(TOutlook), comItem);
			for (int i = 0; i < properties.Length; i++)
			{
				var propName = properties[i];
				var comValue = _comHelper.GetProperty(comItem, propName) ?? string.Empty;
				var result = SuiteCRMClient.ConvertationModule.ComToOutlookConfig.GetContract(propName, module).Invoke(comValue);
				_comHelper.SetProperty(outlookItem, propName, result);
			}
			return outlookItem;
		}

		/// <summary>
		/// Reuses the COM item found by the wrapper's EntryID, or adds a new one to folder.
		/// Properties are rewritten only when ChangesHelper.Compare reports a difference, but
		/// marks, categories and the save are applied in every case. Returns default when TOutlook
		/// has no COM enumeration mapping.
		/// </summary>
		public TCom SetOutlookItem<TOutlook, TCom>(TOutlook outlookItem, string[] properties,
			ComparationRulesMap comparationRulesMap,
			string module, Dictionary<string, TCom> comContainers, object folder)
			where TOutlook : IOutlookItem
			where TCom : class
		{
			// Declared outside the try so that the catch block can log the last property and
			// converted value.
			var propName = "";
			object value = "";
			var type = typeof(TOutlook);
			if (ItemsTypesRelationship.OutlookToComItemEnumerationRelations.ContainsKey(type))
			{
				var comItemExpectedType = ItemsTypesRelationship.OutlookToComItemEnumerationRelations[type];
				var existedComItem = Find(outlookItem, folder, comparationRulesMap, comContainers);
				if (existedComItem == null)
				{
					_outlookProxyObject.ItemAdding = true;
					// folder must be a MAPIFolder. ItemAdding is set to true only on this add
					// path.
					existedComItem = (TCom)((MAPIFolder)folder).Items.Add(comItemExpectedType);
				}
				try
				{
					// The CRM id mark is written before the comparison, so a reused item is
					// re-marked even when nothing else changes.
					OutlookItemsMarkingHelper.SetCRMIdMark(existedComItem, outlookItem.EntryID, false);
					if (!ChangesHelper.Compare(existedComItem, outlookItem, properties))
					{
						for (int i = 0; i < properties.Length; i++)
						{
							propName = properties[i];
							var outlookValue = _comHelper.GetProperty(outlookItem, propName) ?? string.Empty;
							value = SuiteCRMClient.ConvertationModule.OutlookToComConfig.GetContract(propName, module).Invoke(outlookValue);
							_comHelper.SetProperty(existedComItem, propName, value);
						}
					}
					CategorizingHelper.Categorize(existedComItem, module);
					OutlookItemsMarkingHelper.SetCrmUserMarks(existedComItem, _crmUserSession, false);
					_comHelper.InvokeMethodSave(existedComItem);
					// Only the calendar's ItemAdd clears the flag; an add to another folder would
					// leave it set for the user's next meeting.
					_outlookProxyObject.ItemAdding = false;
					return existedComItem;
				}
				catch (Exception ex)
				{
					Logger.Exception<OutlookHostItemsUpdatingService>($"setting outlook item error: {propName} = {value ?? ""}", ex, true);
					throw;
				}
			}


			return default(TCom);
		}

		public TCom Find<TOutlook, TCom>(TOutlook item, object folder, ComparationRulesMap comparationRulesMap, Dictionary<string, TCom> comContainers) where TOutlook : IOutlookItem where TCom : class
		{
			// Looks up only the wrapper's EntryID in comContainers. The folder and the rules map
			// are not consulted.
			if (comContainers.ContainsKey(item.EntryID))
			{
				return comContainers[item.EntryID];
			}
			return default(TCom);
		}
	}
}
