/*
 * Builds, once, the lookup tables that tie the program's types together. They map Outlook wrapper
 * types to Outlook item kinds, to interop interfaces and to folder getters; CRM entity types to
 * wrapper types; and a folder name plus a category to a wrapper type. A further set lists the CRM
 * types that are synchronized. The static constructor fills every table before any member of the
 * class is first used, and callers read the public fields directly. Several wrapper types share
 * one Outlook item kind, so the kind alone does not tell which wrapper an item belongs to; folder
 * and category can.
 */
using System;
using System.Collections.Generic;
using SyriBex.Entities;
using SyriBex.Entities.CRM;
using Outlook = Microsoft.Office.Interop.Outlook;
using SyriBex.Entities.OUTLOOK;
using SolmeDor.Configs;
using Utils;

namespace ElveRen.OutlookOriented
{
    public static class ItemsTypesRelationship
    {

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so the keys within each table must be distinct,
        /// and this includes the configured folder names. A clash makes the type initializer fail,
        /// and every later use of the class then throws TypeInitializationException.
        /// </summary>
        static ItemsTypesRelationship()
        {
            // Calls are stored as appointment items like meetings, and leads, targets and accounts
            // as contact items like contacts.
            OutlookToComItemEnumerationRelations = new Dictionary<Type, Outlook.OlItemType>();
                  OutlookToComItemEnumerationRelations.Add(typeof(OutlookAppointment), Outlook.OlItemType.olAppointmentItem);
                  OutlookToComItemEnumerationRelations.Add(typeof(OutlookCall), Outlook.OlItemType.olAppointmentItem);
                  OutlookToComItemEnumerationRelations.Add(typeof(OutlookContact), Outlook.OlItemType.olContactItem);
                  OutlookToComItemEnumerationRelations.Add(typeof(OutlookTask), Outlook.OlItemType.olTaskItem);
                  OutlookToComItemEnumerationRelations.Add(typeof(OutlookNote), Outlook.OlItemType.olNoteItem);
                  OutlookToComItemEnumerationRelations.Add(typeof(OutlookEmail), Outlook.OlItemType.olMailItem);
                  OutlookToComItemEnumerationRelations.Add(typeof(OutlookLead), Outlook.OlItemType.olContactItem);
                  OutlookToComItemEnumerationRelations.Add(typeof(OutlookTarget), Outlook.OlItemType.olContactItem);
                  OutlookToComItemEnumerationRelations.Add(typeof(OutlookAccount), Outlook.OlItemType.olContactItem);

            // Pairs each wrapper type with the interop interface that matches its item kind in the
            // table above.
            OutlookToComItemTypesRelations = new Dictionary<Type, Type>();
                  OutlookToComItemTypesRelations.Add(typeof(OutlookAppointment), typeof(Outlook.AppointmentItem));
                  OutlookToComItemTypesRelations.Add(typeof(OutlookCall), typeof(Outlook.AppointmentItem));
                  OutlookToComItemTypesRelations.Add(typeof(OutlookContact), typeof(Outlook.ContactItem));
                  OutlookToComItemTypesRelations.Add(typeof(OutlookTask), typeof(Outlook.TaskItem));
                  OutlookToComItemTypesRelations.Add(typeof(OutlookNote), typeof(Outlook.NoteItem));
                  OutlookToComItemTypesRelations.Add(typeof(OutlookEmail), typeof(Outlook.MailItem));
                  OutlookToComItemTypesRelations.Add(typeof(OutlookLead), typeof(Outlook.ContactItem));
                  OutlookToComItemTypesRelations.Add(typeof(OutlookTarget), typeof(Outlook.ContactItem));
                  OutlookToComItemTypesRelations.Add(typeof(OutlookAccount), typeof(Outlook.ContactItem));

            // Each entry is a lambda, so the folder is looked up through MAPIProxy.Instance when a
            // caller invokes it, not when the table is built. Emails map to the default sent-mail
            // folder.
            FoldersGetters = new Dictionary<Type, Func<Outlook.MAPIFolder>>();
                  FoldersGetters.Add(typeof(OutlookAppointment), () => MAPIProxy.Instance.MeetingsFolder());
                  FoldersGetters.Add(typeof(OutlookCall), () => MAPIProxy.Instance.CallsFolder());
                  FoldersGetters.Add(typeof(OutlookContact), () => MAPIProxy.Instance.ContactsFolder());
                  FoldersGetters.Add(typeof(OutlookTask), () => MAPIProxy.Instance.TasksFolder());
                  FoldersGetters.Add(typeof(OutlookNote), () => MAPIProxy.Instance.NotesFolder());
                  FoldersGetters.Add(typeof(OutlookEmail), () => MAPIProxy.Instance.DefaultSentEmailFolder());
                  FoldersGetters.Add(typeof(OutlookLead), () => MAPIProxy.Instance.LeadsFolder());
                  FoldersGetters.Add(typeof(OutlookTarget), () => MAPIProxy.Instance.TargetsFolder());
                  FoldersGetters.Add(typeof(OutlookAccount), () => MAPIProxy.Instance.AccountsFolder());
            
            // Covers seven CRM types; emails and notes have wrapper types above but no CRM entry
            // here.
            CrmToOutlookItemTypesRelations = new Dictionary<Type, Type>();
                  CrmToOutlookItemTypesRelations.Add(typeof(Contact), typeof(OutlookContact));
                  CrmToOutlookItemTypesRelations.Add(typeof(Account), typeof(OutlookAccount));
                  CrmToOutlookItemTypesRelations.Add(typeof(Call), typeof(OutlookCall));
                  CrmToOutlookItemTypesRelations.Add(typeof(Lead), typeof(OutlookLead));
                  CrmToOutlookItemTypesRelations.Add(typeof(Target), typeof(OutlookTarget));
                  CrmToOutlookItemTypesRelations.Add(typeof(CrmTask), typeof(OutlookTask));
                  CrmToOutlookItemTypesRelations.Add(typeof(Appointment), typeof(OutlookAppointment));

            // Holds six CRM types: contacts, accounts, calls, leads, targets and appointments.
            SynchronizedItems = new HashSet<Type>();
                  SynchronizedItems.Add(typeof(Contact));
                  SynchronizedItems.Add(typeof(Account));
                  SynchronizedItems.Add(typeof(Call));
                  SynchronizedItems.Add(typeof(Lead));
                  SynchronizedItems.Add(typeof(Target));
                  SynchronizedItems.Add(typeof(Appointment));

            // The outer key is a configured folder name and the inner key a category name. "" is
            // the inner key where a folder holds a single wrapper type. Reading a folder that was
            // not added here through the indexer throws KeyNotFoundException.
            FolderNameToOutlookTypeRelations = new Dictionary<string, Dictionary<string, Type>>();
            FolderNameToOutlookTypeRelations.Add(CRMFoldersNamesConfig.ElrorenAccounts,
                new Dictionary<string, Type>
                {
                    { "", typeof(OutlookAccount) },
                });
            // Meetings and calls share the calendar; an item's category tells them apart.
            FolderNameToOutlookTypeRelations.Add(CRMFoldersNamesConfig.ElrorenCalendar,
                new Dictionary<string, Type>
                {
                    { "CRM Meetings", typeof(OutlookAppointment) },
                    { "CRM Calls", typeof(OutlookCall) },
                });
            FolderNameToOutlookTypeRelations.Add(CRMFoldersNamesConfig.ElrorenContacts,
                new Dictionary<string, Type>
                {
                    { "", typeof(OutlookContact) },
                });
            FolderNameToOutlookTypeRelations.Add(CRMFoldersNamesConfig.ElrorenLeads,
                new Dictionary<string, Type>
                {
                    { "", typeof(OutlookLead) },
                });
            FolderNameToOutlookTypeRelations.Add(CRMFoldersNamesConfig.ElrorenTargets,
                new Dictionary<string, Type>
                {
                    { "", typeof(OutlookTarget) },
                });
            FolderNameToOutlookTypeRelations.Add(CRMFoldersNamesConfig.ElrorenTasks,
                new Dictionary<string, Type>
                {
                    { "", typeof(OutlookTask) },
                });
        }

        /// <summary>
        /// These are public, writable fields, so changing them changes the mapping for every caller
        /// in the process.
        /// </summary>
        public static Dictionary<Type, Outlook.OlItemType> OutlookToComItemEnumerationRelations;
        public static Dictionary<string, Dictionary<string, Type>> FolderNameToOutlookTypeRelations;
        public static Dictionary<Type, Type> OutlookToComItemTypesRelations;

        /// <summary>
        /// Keys are CRM entity types, and values are the wrapper types that represent them in
        /// Outlook.
        /// </summary>
        public static Dictionary<Type, Type> CrmToOutlookItemTypesRelations;

        public static Dictionary<Type, Func<Outlook.MAPIFolder>> FoldersGetters;

        public static HashSet<Type> SynchronizedItems;

    }
}
