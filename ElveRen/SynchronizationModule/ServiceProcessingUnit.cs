/*
 * Runs the synchronization of one CRM module against one Outlook folder. Process reads the filters
 * and checks the user's view and edit rights. It then loads the folder's items and the user's CRM
 * records once each. Both sets go to each configured direction in turn, which merges them through
 * the updating service, strategy and setting given to the constructor. Each direction's start, end
 * and progress events are passed on to the handler properties, with this unit as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyriBex.Services;
using ElveRen.OutlookOriented;
using Utils;
using SyriBex.Entities.CRM.Interfaces;
using Microsoft.Office.Interop.Outlook;
using SyriBex.Entities.OUTLOOK;
using SyriBex.Entities.OUTLOOK.Interfaces;
using SuiteCRMClient;
using SyriBex.SynchronizationDirections;
using System.Threading.Tasks;
using SyriBex.EventArgs;
using SyriBex;
using System.ComponentModel;
using SyriBex.SynchronizationRanges;
using SyriBex.Strategies;
using SyriBex.MiroRenExceptions;

namespace ElveRen.SynchronizationModule
{
    public class ServiceProcessingUnit<TComType, TOutlookType, TCrmType> : IServiceProcessingUnit 
        where TCrmType : class, ICrmItem
        where TComType : class
        where TOutlookType : class, IOutlookItem
    {
        private MAPIFolder _folder;
        private IHostItemUpdatingService _updatingService;
        private AbstractSynchronizationSetting _setting;
        private readonly CRMUsersession _crmUserSession;
        private SynchronizationStrategy _strategy;
        private IEnumerable<ISynchronizationDirection> _directions;
        public string Caption { get; set; }
        public Func<List<SyncFilterParameter>> FiltersFunctor { get; set; }
        public EventHandler<ProgressChangedEventArgs> ProgressChangedHandler { get; set; }
        public EventHandler<MessageEventArgs> DirectionEndEventHandler { get; set; }
        public EventHandler<MessageEventArgs> DirectionStartEventHandler { get; set; }

        public IEnumerable<ISynchronizationDirection> Directions { get { return _directions; } }

        /// <summary>
        /// Raises DirectionStartEventHandler with the caption when one is attached; DirectionEnd
        /// does the same for the end handler.
        /// </summary>
        public void DirectionBegin(string caption)
        {
            if (DirectionStartEventHandler != null)
            {
                DirectionStartEventHandler(this, new MessageEventArgs() { Message = caption });
            }
        }
        
        public void DirectionEnd(string caption)
        {
            if (DirectionEndEventHandler != null)
            {
                DirectionEndEventHandler(this, new MessageEventArgs() { Message = caption });
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// Stores its arguments without checks. A null filtersFunctor or strategy makes Process
        /// fail with SugarOperationException.
        /// </summary>
        public ServiceProcessingUnit(string name, string caption, CRMUsersession crmUserSession, SynchronizationStrategy strategy, AbstractSynchronizationSetting setting, MAPIFolder folder, IEnumerable<ISynchronizationDirection> directions, IHostItemUpdatingService updatingService, Func<List<SyncFilterParameter>> filtersFunctor)
        {
            FiltersFunctor = filtersFunctor;
            Name = name;
            this.Caption = caption;
            _crmUserSession = crmUserSession;
            _strategy = strategy;
            _setting = setting;
            _folder = folder;
            _directions = directions;
            _updatingService = updatingService;
        }

        public async Task Process()
        {
            try
            {
                // The filters are read once, and the same list goes to every direction.
                var filters = FiltersFunctor();
                // Rights are checked once per run. A direction runs only when the user can both
                // view and edit the module; otherwise it is logged as disabled.
                var access = GetAccess();
                // Without a session, the items are loaded with an empty user id.
                var id = _crmUserSession != null ? _crmUserSession.UserId : string.Empty;
                // The container holds the folder's items for the whole run and is disposed after
                // the last direction has finished.
                using (var outlookItemsContainer = OutlookItemsInterpretator.GetOutlookItemsContainer<TComType, TOutlookType>(_folder, id, _strategy.Module, _crmUserSession))
                {
                        Logger.Message<ServiceProcessingUnit<TComType, TOutlookType, TCrmType>>("from outlook count: " + outlookItemsContainer.Items.Count);
                        // ConfigureAwait(false) lets the rest of Process, including the event
                        // relays, continue on a thread-pool thread rather than in the caller's
                        // context.
                        var fromCrm = await GetFromCrm(id, filters).ConfigureAwait(false);
                        Logger.Message<ServiceProcessingUnit<TComType, TOutlookType, TCrmType>>("from crm count: " + fromCrm.Count);
                    foreach (var synchronizationDirection in _directions)
                    {
                        if (access.Write && access.Read)
                        {
                            await reworkDirection(synchronizationDirection, outlookItemsContainer, fromCrm, filters).ConfigureAwait(false);
                        }
                        else
                        {
                            Logger.Message<ServiceProcessingUnit<TComType, TOutlookType, TCrmType>>(synchronizationDirection.GetType().Name + " is disabled for " + _strategy.Module);
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // A thread abort ends the run quietly; any other failure is wrapped in
                // SugarOperationException for the caller.
                return;
            }
            catch (System.Exception e) 
            {
                throw new SugarOperationException(e);
            }

        }

        private async Task<List<TCrmType>> GetFromCrm(String crmUserId, List<SyncFilterParameter> filters)
        {
            // getQuery limits records to those assigned to the user. For example, module Contacts
            // and id a'b give contacts.assigned_user_id = 'a''b'.
            var requestQuery = getQuery(_strategy.Module, crmUserId, filters).ToString();
            Logger.Message<ServiceProcessingUnit<TComType, TOutlookType, TCrmType>>("query: " + requestQuery);
            return await (new RecordsManager<TCrmType>(_crmUserSession).FindItems(requestQuery));
        }
        
        private async Task reworkDirection(ISynchronizationDirection synchronizationDirection,
            OutlookItemsContainer fromOutlook, List<TCrmType> fromCrm, List<SyncFilterParameter> filters)
        {
            DirectionBegin(synchronizationDirection.Caption);
            var type = synchronizationDirection.GetType();
            Logger.Message<ServiceProcessingUnit<TComType, TOutlookType, TCrmType>>("direction type: " + type.Name);
            Logger.Message<ServiceProcessingUnit<TComType, TOutlookType, TCrmType>>(type.Name + " is enabled for " + _strategy.Module);
            
            // Each direction gets its own list of the loaded items, cast to TOutlookType, so
            // changes a direction makes to the list do not reach the next one. The cast throws if
            // an item is not of that type.
            var fromOutlookList = new List<TOutlookType>(fromOutlook.Items.Select(x => (TOutlookType)x));

            // The handler is removed before it is added, so running the same direction object
            // again forwards each progress event only once.
            synchronizationDirection.ProgressEventHandler -= ProgressEventHandler;
            synchronizationDirection.ProgressEventHandler += ProgressEventHandler;

            // The merge is awaited before DirectionEnd runs, so the end event follows all of that
            // direction's work.
            await synchronizationDirection.Merge<TOutlookType, TCrmType, TComType>(_updatingService, fromOutlookList, fromCrm, _strategy, _setting, filters).ConfigureAwait(false);

            DirectionEnd(synchronizationDirection.Caption);
        }

        /// <summary>
        /// Both checks ask the session about the strategy's module and are logged. Read holds the
        /// view right and Write the edit right.
        /// </summary>
        private Access GetAccess()
        {
            var edit = _crmUserSession.CheckEditModuleAccess(_strategy.Module);
            Logger.Message<ServiceProcessingUnit<TComType, TOutlookType, TCrmType>>("edit: " + edit);
            var view = _crmUserSession.CheckViewModuleAccess(_strategy.Module);
            Logger.Message<ServiceProcessingUnit<TComType, TOutlookType, TCrmType>>("view: " + view);
            return new Access() { Read = view, Write = edit };
        }

        /// <summary>
        /// Passes a direction's progress on with this unit as sender, and only when a handler is
        /// set.
        /// </summary>
        private void ProgressEventHandler(object sender, ProgressChangedEventArgs progressChangedEventArgs)
        {
            if (ProgressChangedHandler != null)
            {
                ProgressChangedHandler(this, progressChangedEventArgs);
            }
        }

        private StringBuilder getQuery(string module, string userId, List<SyncFilterParameter> filters)
        {
            // The module name is lower-cased to form the table prefix of the condition.
            StringBuilder query = new StringBuilder(module.ToLower());
            query.Append(".assigned_user_id = '").Append(escapeSqlValue(userId)).Append("'");
            return query;
        }

        private StringBuilder appendParamValue(StringBuilder sb, string moduleItem, string parameter, SyncFilterParameter filter, int index)
        {
            var value = filter.Values[index];
            sb.Append(moduleItem).Append('.').Append(parameter);
            if (value != string.Empty)
            {
                sb.Append(" = '").Append(escapeSqlValue(value)).Append("'");
            }
            else
            {
                sb.Append(" is null or ").Append(moduleItem).Append('.').Append(parameter).Append(" = '").Append(value).Append("'");
            }
            return sb;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted literal; null gives null.
        /// </summary>
        private static string escapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
                
        /// <summary>
        /// Carries the two rights that GetAccess reads.
        /// </summary>
        private class Access
        {
            public bool Read { get; set; }
            public bool Write { get; set; }
        }
    }
}
