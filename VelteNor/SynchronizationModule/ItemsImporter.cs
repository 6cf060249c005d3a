/*
 * Pages through the CRM records of T's module that are assigned to the session user, newest
 * entered first, and reads each record with its related files. Records not already in the mail
 * client go to the strategy's Insert one at a time. Loading reports progress per page and
 * importing reports it per item through the same listener, so the listener sees two runs toward
 * 100. The token is checked before each page and before each insert, so cancelling leaves the
 * items already inserted in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Common;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.RESTObjects;
using Utils;

namespace VelteNor.SynchronizationModule
{
    /// <summary>
    /// Brings the user's CRM records of one kind into the mail client, skipping those the mail
    /// client already holds.
    /// </summary>
    public class ItemsImporter<T> where T : class, ICrmItem
    {
        private readonly CRMUsersession _crmUserSession;
        private readonly IItemsImporterStrategy<T> _strategy;
        private readonly Action<string, int> _progressListener;

        public ItemsImporter(CRMUsersession crmUserSession, IItemsImporterStrategy<T> strategy, Action<string, int> progressListener)
        {
            _crmUserSession = crmUserSession;
            _strategy = strategy;
            _progressListener = progressListener;
        }

        /// <summary>
        /// Inserts, earliest first, every record assigned to the user whose id is not among
        /// existingIds; withRelationships also reads the files attached to each record.
        /// </summary>
        public async Task<ImportResult> Import(List<string> existingIds, bool withRelationships, CancellationToken token)
        {
            var containers = await load(withRelationships, token).ConfigureAwait(false);
            var existing = new HashSet<string>(existingIds);
            // Ids are matched exactly through a HashSet, so duplicate ids collapse. Records arrive
            // newest first and are sorted ascending by the strategy's key before insertion.
            var toImport = containers.Where(x => !existing.Contains(x.Item.id)).OrderBy(x => _strategy.OrderingExpression(x.Item)).ToList();
            // Total counts only the new records. An Insert that returns false lowers Success but
            // does not stop the loop.
            var result = new ImportResult { Total = toImport.Count };
            for (var i = 0; i < toImport.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                if (await _strategy.Insert(toImport[i]).ConfigureAwait(false))
                {
                    result.Success++;
                }
                // Progress after each item uses integer division, e.g. 3 of 8 gives 37. When
                // nothing is new the loop does not run, so there is no division by zero.
                ListenerCaller.Progress(_progressListener, MessagesConfig.GetCRMItemsFullMessage, 100 * (i + 1) / toImport.Count);
            }
            return result;
        }

        private async Task<List<CrmItemToSyncContainer<T>>> load(bool withRelationships, CancellationToken token)
        {
            // T must appear in ModuleEntries, otherwise First throws.
            var module = CrmModulesConfig.ModuleEntries.First(x => x.CrmItemType == typeof(T)).Plural;
            // Single quotes in the user id are doubled so the id stays inside the quoted value of
            // the where clause.
            var where = module.ToLower() + ".assigned_user_id = '" + _crmUserSession.UserId.Replace("'", "''") + "'";
            // Relationships are requested only when both the caller and the strategy want them;
            // null requests none.
            var relationships = withRelationships && _strategy.IncludeRelationships ? _strategy.RelationshipParameter : null;
            var helper = new clsSuiteCRMHelper(_crmUserSession);
            var serializer = new CRMItemSerializer(_crmUserSession);
            var properties = typeof(T).GetProperties().ToDictionary(x => x.Name);
            var result = new List<CrmItemToSyncContainer<T>>();
            var page = await helper.GetEntryList(module, where, "date_entered DESC", 0, false, _strategy.Fields, relationships).ConfigureAwait(false);
            // Paging stops at the first empty page. Each page's next_offset is the offset of the
            // next request.
            while (page.result_count > 0)
            {
                token.ThrowIfCancellationRequested();
                for (var i = 0; i < page.entry_list.Length; i++)
                {
                    // relationship_list may be shorter than entry_list, and entries past its end
                    // get no files.
                    var related = i < page.relationship_list.Count ? page.relationship_list[i].Values.SelectMany(x => x) : new eEntryValue[0];
                    result.Add(new CrmItemToSyncContainer<T>
                    {
                        Item = serializer.Deserialize<T>(page.entry_list[i], properties, _strategy.Fields),
                        Files = related.Select(x => toFile(helper, x)).Where(x => x != null).ToList()
                    });
                }
                // e.g. next_offset 40 of total_count 100 reports 40; a total of zero reports 100.
                ListenerCaller.Progress(_progressListener, MessagesConfig.GetCRMItemsShortcutsMessage, page.total_count > 0 ? 100 * page.next_offset / page.total_count : 100);
                page = await helper.GetEntryList(module, where, "date_entered DESC", page.next_offset, false, _strategy.Fields, relationships).ConfigureAwait(false);
            }
            return result;
        }

        /// <summary>
        /// A related record with a file name is a file, downloaded into the user's attachment
        /// folder under the record's id.
        /// </summary>
        private ILazyDownloading toFile(clsSuiteCRMHelper helper, eEntryValue related)
        {
            var fileName = helper.GetValueByKey(related, "filename");
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            var folder = Path.Combine(PathConfig.GetAttachmentFolderForUser(_crmUserSession.UserId), related.id);
            return new LazyDownloading(related.id, Path.Combine(folder, Path.GetFileName(fileName)));
        }
    }
}
