/*
 * Creates the per-module synchronization units. Each method builds a ServiceProcessingUnit typed
 * by the Outlook item type, an Outlook-side entity and a CRM entity. It passes two module names,
 * the stored session, a strategy from SynchronizationStrategyBuilder, the caller's setting and
 * directions, the module's folder from the MAPIProxy singleton and the shared host-item updating
 * service. The notes, contacts and targets methods take no filter argument and pass a function
 * that returns a new empty filter list. Every unit made by one builder shares the same session and
 * updating service instances.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using SuiteCRMClient;
using SolmeDor.Configs;
using SyriBex.Entities.CRM;
using SyriBex.Entities.OUTLOOK;
using SyriBex.Services;
using SyriBex.SynchronizationDirections;
using SyriBex.SynchronizationRanges;
using SyriBex.Strategies;
using VelteNor.SynchronizationModule;
using AccountItem = SyriBex.Entities.CRM.Account;
using AppointmentItem = Microsoft.Office.Interop.Outlook.AppointmentItem;
using CallItem = SyriBex.Entities.CRM.Call;
using ContactItem = Microsoft.Office.Interop.Outlook.ContactItem;
using LeadItem = SyriBex.Entities.CRM.Lead;
using MAPIProxy = ElveRen.OutlookOriented.MAPIProxy;
using NoteItem = Microsoft.Office.Interop.Outlook.NoteItem;
using TargetItem = SyriBex.Entities.CRM.Target;
using TaskItem = Microsoft.Office.Interop.Outlook.TaskItem;

namespace ElveRen.SynchronizationModule
{
    public class ServiceProcessingUnitBuilder
    {
        private readonly CRMUsersession _crmUserSession;
        private IHostItemUpdatingService _hostItemUpdatingService;

        /// <summary>
        /// Both arguments are stored and passed unchanged into every unit this builder creates.
        /// </summary>
        public ServiceProcessingUnitBuilder(CRMUsersession crmUserSession,IHostItemUpdatingService hostItemUpdatingService)
        {
            _crmUserSession = crmUserSession;
            _hostItemUpdatingService = hostItemUpdatingService;
        }
        /// <summary>
        /// The meetings unit maps Outlook appointments to the CRM Appointment entity. Its first
        /// name is the literal "Calendar", where the other units pass the module's configured
        /// plural. The filter function is passed on as it is, not called here.
        /// </summary>
        public IServiceProcessingUnit CreateMeetingProcessingUnit(AbstractSynchronizationSetting setting, List<ISynchronizationDirection> directions,
            System.Func<List<SyncFilterParameter>> filters)
        {
            return new ServiceProcessingUnit<AppointmentItem, OutlookAppointment, Appointment>(
                "Calendar", CrmModulesConfig.Meetings.Plural,
                this._crmUserSession, SynchronizationStrategyBuilder.GetAppointmentSynchronizationStrategy(), setting,
                ElveRen.OutlookOriented.MAPIProxy.Instance.MeetingsFolder(), directions, _hostItemUpdatingService, filters);
        }

        /// <summary>
        /// Calls also use Outlook AppointmentItem, but they have their own folder, a separate
        /// Outlook-side entity and a separate strategy.
        /// </summary>
        public IServiceProcessingUnit CreateCallsProcessingUnit(AbstractSynchronizationSetting setting, List<ISynchronizationDirection> directions,
            System.Func<List<SyncFilterParameter>> filters)
        {
            return new ServiceProcessingUnit<AppointmentItem, OutlookCall, CallItem>(CrmModulesConfig.Calls.Plural, CrmModulesConfig.Calls.Plural,
                this._crmUserSession, SynchronizationStrategyBuilder.GetCallsSynchronizationStrategy(), setting, ElveRen.OutlookOriented.MAPIProxy.Instance.CallsFolder(), directions,
                _hostItemUpdatingService, filters);
        }

        /// <summary>
        /// Notes take no filters; the unit gets a function that returns an empty list.
        /// </summary>
        public IServiceProcessingUnit CreateNotesProcessingUnit(AbstractSynchronizationSetting setting, List<ISynchronizationDirection> directions)
        {
            return new ServiceProcessingUnit<NoteItem, OutlookNote, Note>(CrmModulesConfig.Notes.Plural, CrmModulesConfig.Notes.Plural,
                this._crmUserSession, SynchronizationStrategyBuilder.GetNoteSynchronizationStrategy(), setting, ElveRen.OutlookOriented.MAPIProxy.Instance.NotesFolder(), directions,
                _hostItemUpdatingService, () => new List<SyncFilterParameter>());
        }

        /// <summary>
        /// Tasks pass the module's plural for both names, with the caller's filter function.
        /// </summary>
        public IServiceProcessingUnit CreateTasksProcessingUnit(AbstractSynchronizationSetting setting, List<ISynchronizationDirection> directions,
            System.Func<List<SyncFilterParameter>> filters)
        {
            return new ServiceProcessingUnit<TaskItem, OutlookTask, CrmTask>(CrmModulesConfig.Tasks.Plural, CrmModulesConfig.Tasks.Plural,
                this._crmUserSession, SynchronizationStrategyBuilder.GetTaskSynchronizationStrategy(), setting, ElveRen.OutlookOriented.MAPIProxy.Instance.TasksFolder(), directions,
                _hostItemUpdatingService, filters);
        }

        /// <summary>
        /// Accounts, contacts, leads and targets all use Outlook ContactItem. Each has its own
        /// folder, entity pair and strategy.
        /// </summary>
        public IServiceProcessingUnit CreateAccountsProcessingUnit(AbstractSynchronizationSetting setting, List<ISynchronizationDirection> directions,
            System.Func<List<SyncFilterParameter>> filters)
        {
            return new ServiceProcessingUnit<ContactItem, OutlookAccount, AccountItem>(CrmModulesConfig.Accounts.Plural, CrmModulesConfig.Accounts.Plural,
                this._crmUserSession, SynchronizationStrategyBuilder.GetAccountsSynchronizationStrategy(), setting, ElveRen.OutlookOriented.MAPIProxy.Instance.AccountsFolder(), directions,
                _hostItemUpdatingService, filters);
        }

        /// <summary>
        /// Contacts take no filters and get the same empty-list function as notes.
        /// </summary>
        public IServiceProcessingUnit CreateContactsProcessingUnit(AbstractSynchronizationSetting setting, List<ISynchronizationDirection> directions)
        {
            return new ServiceProcessingUnit<ContactItem, OutlookContact, Contact>(CrmModulesConfig.Contacts.Plural,
                CrmModulesConfig.Contacts.Plural,
                this._crmUserSession, SynchronizationStrategyBuilder.GetContactSynchronizationStrategy(), setting,
                ElveRen.OutlookOriented.MAPIProxy.Instance.ContactsFolder(), directions, _hostItemUpdatingService,() =>  new List<SyncFilterParameter>());
        }
        /// <summary>
        /// Leads pass the caller's filter function through unchanged.
        /// </summary>
        public IServiceProcessingUnit CreateLeadsProcessingUnit(AbstractSynchronizationSetting setting, List<ISynchronizationDirection> directions,
            System.Func<List<SyncFilterParameter>> filters)
        {
            return new ServiceProcessingUnit<ContactItem, OutlookLead, LeadItem>(CrmModulesConfig.Leads.Plural,
                CrmModulesConfig.Leads.Plural,
                this._crmUserSession, SynchronizationStrategyBuilder.GetLeadsSynchronizationStrategy(), setting,
                ElveRen.OutlookOriented.MAPIProxy.Instance.LeadsFolder(), directions,_hostItemUpdatingService, filters);
        }
        /// <summary>
        /// Targets pass the literal "Targets" as the second name, where the other units pass the
        /// configured plural. They take no filters and get the empty-list function.
        /// </summary>
        public IServiceProcessingUnit CreateTargetsProcessingUnit(AbstractSynchronizationSetting setting, List<ISynchronizationDirection> directions)
        {
            return new ServiceProcessingUnit<ContactItem, OutlookTarget, TargetItem>(CrmModulesConfig.Targets.Plural,
                "Targets",
                this._crmUserSession, SynchronizationStrategyBuilder.GetTargetsSynchronizationStrategy(), setting,
                ElveRen.OutlookOriented.MAPIProxy.Instance.TargetsFolder(), directions, _hostItemUpdatingService,
                () => new List<SyncFilterParameter>());
        }
    }
}
