/*
 * Integration tests of synchronization through a running add-in and the shared CRM fixture,
 * followed by MergingRulesTests, which check the merge rules on plain objects. Most tests seed
 * records through a RecordsManager on a proxy logged in as a fixture user, then start Outlook.
 * They build one processing unit per module with ServiceProcessingUnitBuilder from the add-in's
 * CrmUserSession and HostItemUpdatingService, choose the directions to run and call Process.
 * Finally they read Outlook folders or the fixture server's tables. Runs toward the CRM set the
 * static SYNC_IS_IN_PROCESS flag and clear it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ElveRen.OutlookOriented;
using ElveRen.Synchronization;
using ElveRen.SynchronizationModule;
using Microsoft.Office.Interop.Outlook;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Entities.CRM;
using SyriBex.Entities.OUTLOOK;
using SyriBex.Strategies;
using SyriBex.SynchronizationDirections;
using SyriBex.SynchronizationRanges;
using Utils;
using VelteNor.Synchronization;
using VelteNor.SynchronizationModule;
using Xunit;

namespace ElveRen.Tests
{
    [Collection("CRM")]
    public class SyncTests
    {
        private readonly CrmFixture _crm;

        public SyncTests(CrmFixture crm)
        {
            _crm = crm;
        }

        [Fact]
        public async Task CrmContactsComeToOutlookAndALaterChangeUpdatesTheSameItem()
        {
            // Eight hex characters from a new Guid, appended to names so that lookups by name in
            // the shared CRM find only this test's records.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var proxy = await _crm.Login("ivan", "pw");
            var records = new RecordsManager<Contact>(proxy);
            // The phone is stored raw in the CRM; the assertion below expects Outlook to show it
            // masked.
            var contact = new Contact(proxy.GetUserId()) { first_name = "Ann", last_name = "Lee " + tag, title = "Buyer", email1 = "ann" + tag + "@example.com", phone_work = "5551234567", description = "met at the fair" };
            // SetRecord's ResultString is the new record's id, kept so the Outlook item's CRM id
            // mark can be compared with it.
            contact.id = (await records.SetRecord(contact)).ResultString;

            using (var outlook = await RunningAddIn.Start(_crm, "ivan", "pw"))
            {
                var session = outlook.AddIn.ProxyObject.CrmUserSession;
                // Builds a new contacts unit on each call, running a full synchronization in the
                // CRM-to-Outlook direction only, so the same pass can be repeated.
                Func<Task> sync = () => new ServiceProcessingUnitBuilder(session, outlook.AddIn.ProxyObject.HostItemUpdatingService)
                    .CreateContactsProcessingUnit(new FullSynchronizationSetting(), new List<ISynchronizationDirection> { new CrmToOutlookDirection(session) }).Process();
                var folder = outlook.Folder(OlDefaultFolders.olFolderContacts, "Elroren CRM Contacts");
                await sync();

                ContactItem item = folder.Items.OfType<ContactItem>().Single(x => x.LastName == "Lee " + tag);
                Assert.Equal("Ann", item.FirstName);
                Assert.Equal("Buyer", item.JobTitle);
                Assert.Equal("ann" + tag + "@example.com", item.Email1Address);
                Assert.Equal("(555) 123-4567", item.BusinessTelephoneNumber);
                Assert.Equal("met at the fair", item.Body);
                // The item carries the CRM id as its mark, and its Categories string is exactly
                // the contacts category, with nothing joined to it.
                Assert.Equal(contact.id, OutlookItemsMarkingHelper.GetCRMIdMark(item));
                Assert.Equal("Elroren CRM Contacts", item.Categories);

                contact.title = "Head of buying";
                // date_modified is set a minute past the current time before saving. The second
                // pass must then change the existing item; Single below would throw if it made a
                // second one.
                contact.date_modified = DateTime.UtcNow.AddMinutes(1).ToMySqlDateString();
                await records.SetRecord(contact);
                await sync();

                Assert.Equal("Head of buying", folder.Items.OfType<ContactItem>().Single(x => x.LastName == "Lee " + tag).JobTitle);
            }
        }

        [Fact]
        public async Task AnOutlookContactWithoutCrmIdIsMatchedByNameAndEmailNotCopied()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var proxy = await _crm.Login("ivan", "pw");
            using (var outlook = await RunningAddIn.Start(_crm, "ivan", "pw"))
            {
                var folder = outlook.Folder(OlDefaultFolders.olFolderContacts, "Elroren CRM Contacts");
                // Saved in the CRM contacts folder without any CRM id mark, before the matching
                // CRM record exists.
                ContactItem own = folder.Items.Add(OlItemType.olContactItem);
                own.FirstName = "Bo";
                own.LastName = "Ray " + tag;
                own.Email1Address = "bo" + tag + "@example.com";
                own.Save();
                // The pause puts the CRM record created next in a later second than the Outlook
                // save.
                await Task.Delay(1000);
                var id = (await new RecordsManager<Contact>(proxy).SetRecord(new Contact(proxy.GetUserId()) { first_name = "Bo", last_name = "Ray " + tag, email1 = "bo" + tag + "@example.com", title = "Engineer" })).ResultString;

                var session = outlook.AddIn.ProxyObject.CrmUserSession;
                await new ServiceProcessingUnitBuilder(session, outlook.AddIn.ProxyObject.HostItemUpdatingService)
                    .CreateContactsProcessingUnit(new FullSynchronizationSetting(), new List<ISynchronizationDirection> { new CrmToOutlookDirection(session) }).Process();

                // Exactly one item with that last name must remain, and it must be own itself, now
                // carrying the CRM title and id mark; a copy would have made two.
                Assert.Same(own, Assert.Single(folder.Items.OfType<ContactItem>(), x => x.LastName == "Ray " + tag));
                Assert.Equal("Engineer", own.JobTitle);
                Assert.Equal(id, OutlookItemsMarkingHelper.GetCRMIdMark(own));
            }
        }

        [Fact]
        public async Task HeldCallsComeToTheCalendarWhenTheFilterAsksForThem()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var proxy = await _crm.Login("ivan", "pw");
            var records = new RecordsManager<Call>(proxy);
            // A held and a planned call share the tag; only the held one passes the status filter
            // handed to the unit.
            var heldId = (await records.SetRecord(new Call(proxy.GetUserId()) { name = "Held " + tag, status = "Held", date_start = "2024-03-01 10:00:00", duration_minutes = "25", description = "agreed terms" })).ResultString;
            await records.SetRecord(new Call(proxy.GetUserId()) { name = "Planned " + tag, status = "Planned", date_start = "2024-03-02 10:00:00", duration_minutes = "15" });
            // The unit receives this filter through the function passed as its last argument.
            var held = new List<SyncFilterParameter> { new SyncFilterParameter { Parameter = "status", Type = typeof(Call), Values = new List<string> { "Held" } } };

            using (var outlook = await RunningAddIn.Start(_crm, "ivan", "pw"))
            {
                var session = outlook.AddIn.ProxyObject.CrmUserSession;
                await new ServiceProcessingUnitBuilder(session, outlook.AddIn.ProxyObject.HostItemUpdatingService)
                    .CreateCallsProcessingUnit(new FullSynchronizationSetting(), new List<ISynchronizationDirection> { new CrmToOutlookDirection(session) }, () => held).Process();

                // Selecting by the tag suffix catches either call, so Assert.Single fails if the
                // planned one also came through.
                var calls = outlook.Folder(OlDefaultFolders.olFolderCalendar).Items.OfType<AppointmentItem>().Where(x => x.Subject.EndsWith(tag)).ToList();
                var call = Assert.Single(calls);
                Assert.Equal("Held " + tag, call.Subject);
                Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0), call.Start);
                Assert.Equal(25, call.Duration);
                Assert.Equal("agreed terms", call.Body);
                Assert.Equal(heldId, OutlookItemsMarkingHelper.GetCRMIdMark(call));
                Assert.Equal("Elroren CRM Calls", call.Categories);
            }
        }

        [Fact]
        public async Task ACalendarItemInTheCallsCategoryBecomesACall()
        {
            using (var outlook = await RunningAddIn.Start(_crm, "ivan", "pw"))
            {
                // The item is never saved; GetCrmEntityContainer below is handed it as it is in
                // memory.
                AppointmentItem call = outlook.Folder(OlDefaultFolders.olFolderCalendar).Items.Add(OlItemType.olAppointmentItem);
                call.Subject = "Rang Dan";
                // The Calls category, looked up by the module's plural name, is what this test
                // relies on to have the calendar item read as a call.
                call.Categories = CrmCategoriesConfig.ModuleToCategory[CrmModulesConfig.Calls.Plural];

                // Converts one Outlook item into a container holding a CRM module name and an
                // entity, without running a synchronization.
                var record = ((OutlookHostItemsUpdatingService)outlook.AddIn.ProxyObject.HostItemUpdatingService).GetCrmEntityContainer(call, CRMFoldersNamesConfig.ElrorenCalendar);

                Assert.Equal(CrmModulesConfig.Calls.Plural, record.Module);
                Assert.Equal("Rang Dan", Assert.IsType<Call>(record.Entity).name);
            }
        }

        [Fact]
        public async Task ATaskItemBecomesATaskRecordWithItsStatusText()
        {
            using (var outlook = await RunningAddIn.Start(_crm, "ivan", "pw"))
            {
                TaskItem task = outlook.Folder(OlDefaultFolders.olFolderTasks, CRMFoldersNamesConfig.ElrorenTasks).Items.Add(OlItemType.olTaskItem);
                task.Subject = "Ship it";
                task.Status = OlTaskStatus.olTaskInProgress;

                var record = ((OutlookHostItemsUpdatingService)outlook.AddIn.ProxyObject.HostItemUpdatingService).GetCrmEntityContainer(task, CRMFoldersNamesConfig.ElrorenTasks);

                // The COM status olTaskInProgress comes out as the CRM text "In Progress".
                Assert.Equal("In Progress", Assert.IsType<CrmTask>(record.Entity).status);
            }
        }

        [Fact]
        public async Task NewAndChangedOutlookItemsGoToTheCrm()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var proxy = await _crm.Login("ivan", "pw");
            // Seeded as Not Started with low priority, so a Completed status found later can only
            // come from the Outlook edit.
            var changedId = (await new RecordsManager<CrmTask>(proxy).SetRecord(new CrmTask(proxy.GetUserId()) { name = "Changed " + tag, status = "Not Started", priority = "Low", date_start = "2024-03-01 09:00:00", date_due = "2024-03-04 17:00:00" })).ResultString;

            using (var outlook = await RunningAddIn.Start(_crm, "ivan", "pw"))
            {
                var session = outlook.AddIn.ProxyObject.CrmUserSession;
                var builder = new ServiceProcessingUnitBuilder(session, outlook.AddIn.ProxyObject.HostItemUpdatingService);
                var folder = outlook.Folder(OlDefaultFolders.olFolderTasks, "Elroren CRM Tasks");
                // Pulls the task into Outlook first, with an empty filter list, so the item to
                // change exists there with its CRM marks.
                await builder.CreateTasksProcessingUnit(new FullSynchronizationSetting(), new List<ISynchronizationDirection> { new CrmToOutlookDirection(session) }, () => new List<SyncFilterParameter>()).Process();
                // An Outlook change counts as newer only from the next whole second (see
                // AnOutlookChangeCountsAsNewerOnlyFromTheNextSecond), so this pause lets the edit
                // below count as newer.
                await Task.Delay(1000);
                TaskItem changed = folder.Items.OfType<TaskItem>().Single(x => x.Subject == "Changed " + tag);
                changed.Status = OlTaskStatus.olTaskComplete;
                changed.Save();
                // Created without a status or CRM mark. The CRM row must get High priority, the
                // default Not Started status, the exact dates and the body as its description.
                TaskItem created = folder.Items.Add(OlItemType.olTaskItem);
                created.Subject = "New " + tag;
                created.Importance = OlImportance.olImportanceHigh;
                created.StartDate = new DateTime(2024, 3, 5, 9, 0, 0);
                created.DueDate = new DateTime(2024, 3, 8, 17, 0, 0);
                created.Body = "call the supplier";
                created.Save();
                AppointmentItem meeting = outlook.Folder(OlDefaultFolders.olFolderCalendar).Items.Add(OlItemType.olAppointmentItem);
                meeting.Subject = "Review " + tag;
                meeting.Start = new DateTime(2024, 3, 6, 14, 0, 0);
                meeting.End = new DateTime(2024, 3, 6, 15, 30, 0);
                meeting.Location = "Room 4";
                meeting.Save();

                // Cleared in finally so a failing run does not leave the static flag set; a later
                // test asserts that it is false.
                SynchronizationProcessStatus.SYNC_IS_IN_PROCESS = true;
                try
                {
                    await builder.CreateTasksProcessingUnit(new FullSynchronizationSetting(), new List<ISynchronizationDirection> { new OutlookToCrmDirection(session) }, () => new List<SyncFilterParameter>()).Process();
                    await builder.CreateMeetingProcessingUnit(new FullSynchronizationSetting(), new List<ISynchronizationDirection> { new OutlookToCrmDirection(session) }, () => new List<SyncFilterParameter>()).Process();
                }
                finally
                {
                    SynchronizationProcessStatus.SYNC_IS_IN_PROCESS = false;
                }

                // The fixture server's table is read as rows; Select takes a filter expression,
                // built here from the id or the tagged name.
                var tasks = _crm.Server.Table("Tasks");
                Assert.Equal("Completed", tasks.Select("id = '" + changedId + "'").Single()["status"]);
                // Only one row carries the changed name, so the edit updated the seeded record
                // rather than adding one.
                Assert.Single(tasks.Select("name = 'Changed " + tag + "'"));
                var row = tasks.Select("name = 'New " + tag + "'").Single();
                Assert.Equal("High", row["priority"]);
                Assert.Equal("Not Started", row["status"]);
                Assert.Equal("2024-03-05 09:00:00", row["date_start"]);
                Assert.Equal("2024-03-08 17:00:00", row["date_due"]);
                Assert.Equal("call the supplier", row["description"]);
                Assert.Equal(proxy.GetUserId(), row["assigned_user_id"]);
                // After sending, the created item holds the new row's id and its date_modified as
                // marks.
                Assert.Equal(row["id"], OutlookItemsMarkingHelper.GetCRMIdMark(created));
                Assert.Equal(row["date_modified"], OutlookItemsMarkingHelper.GetLastModificationTimeMark(created));
                var review = _crm.Server.Table("Meetings").Select("name = 'Review " + tag + "'").Single();
                Assert.Equal("2024-03-06 14:00:00", review["date_start"]);
                Assert.Equal("2024-03-06 15:30:00", review["date_end"]);
                Assert.Equal("Room 4", review["location"]);
                Assert.Equal(review["id"], OutlookItemsMarkingHelper.GetCRMIdMark(meeting));
            }
        }

        [Fact]
        public async Task AMultiLineNoteChangedInOutlookReachesTheCrmWhole()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var proxy = await _crm.Login("ivan", "pw");
            // A three-line description. For Notes, the COM-to-Outlook body contract drops the
            // first line (see RulesTests), so this test checks that the whole text survives the
            // way back.
            var id = (await new RecordsManager<Note>(proxy).SetRecord(new Note(proxy.GetUserId()) { name = "Note two " + tag, description = "line A\nline B\nline C" })).ResultString;

            using (var outlook = await RunningAddIn.Start(_crm, "ivan", "pw"))
            {
                var session = outlook.AddIn.ProxyObject.CrmUserSession;
                // Takes the directions as an argument, so the same unit setup serves the pull, the
                // push and the two-way pass.
                Func<ISynchronizationDirection[], Task> sync = directions => new ServiceProcessingUnitBuilder(session, outlook.AddIn.ProxyObject.HostItemUpdatingService)
                    .CreateNotesProcessingUnit(new FullSynchronizationSetting(), directions.ToList()).Process();
                await sync(new ISynchronizationDirection[] { new CrmToOutlookDirection(session) });
                await Task.Delay(1000);
                NoteItem note = outlook.Folder(OlDefaultFolders.olFolderNotes).Items.OfType<NoteItem>().Single(x => x.Subject == "Note two " + tag);
                note.Body = "line A\nline B changed\nline C";
                note.Save();

                SynchronizationProcessStatus.SYNC_IS_IN_PROCESS = true;
                try
                {
                    await sync(new ISynchronizationDirection[] { new OutlookToCrmDirection(session) });
                    var row = _crm.Server.Table("Notes").Select("id = '" + id + "'").Single();
                    // The CRM gets the whole three-line body, and the name stays the subject the
                    // note was pulled with.
                    Assert.Equal("line A\nline B changed\nline C", row["description"]);
                    Assert.Equal("Note two " + tag, row["name"]);
                    var modified = row["date_modified"];

                    // A two-way pass right after the push must change nothing: the CRM record
                    // keeps the same date_modified, and Outlook still holds one such note.
                    await sync(new ISynchronizationDirection[] { new CrmToOutlookDirection(session), new OutlookToCrmDirection(session) });
                    Assert.Equal(modified, _crm.Server.Table("Notes").Select("id = '" + id + "'").Single()["date_modified"]);
                    Assert.Single(outlook.Folder(OlDefaultFolders.olFolderNotes).Items.OfType<NoteItem>(), x => x.Subject == "Note two " + tag);
                }
                finally
                {
                    SynchronizationProcessStatus.SYNC_IS_IN_PROCESS = false;
                }
            }
        }

        [Fact]
        public async Task AnItemSentByOneUserIsLeftAloneByTheNextUserOfTheMailbox()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Sends as ivan, then logs the same session in as bob and sends again, as the next
            // user of the mailbox would.
            using (var outlook = await RunningAddIn.Start(_crm, "ivan", "pw"))
            {
                ContactItem contact = outlook.Folder(OlDefaultFolders.olFolderContacts, "Elroren CRM Contacts").Items.Add(OlItemType.olContactItem);
                contact.FirstName = "Di";
                contact.LastName = "Moss " + tag;
                contact.Save();
                Func<Task> send = () => new ServiceProcessingUnitBuilder(outlook.AddIn.ProxyObject.CrmUserSession, outlook.AddIn.ProxyObject.HostItemUpdatingService)
                    .CreateContactsProcessingUnit(new FullSynchronizationSetting(), new List<ISynchronizationDirection> { new OutlookToCrmDirection(outlook.AddIn.ProxyObject.CrmUserSession) }).Process();

                SynchronizationProcessStatus.SYNC_IS_IN_PROCESS = true;
                try
                {
                    await send();
                    // Login on the session's CrmProxy changes the user without restarting Outlook
                    // or the add-in.
                    await outlook.AddIn.ProxyObject.CrmUserSession.CrmProxy.Login(_crm.Url, "bob", "pw");
                    await send();
                }
                finally
                {
                    SynchronizationProcessStatus.SYNC_IS_IN_PROCESS = false;
                }

                // One row only, still assigned to ivan, and the Outlook contact still marks that
                // row; bob's pass neither copied nor reassigned it.
                var row = Assert.Single(_crm.Server.Table("Contacts").Select("last_name = 'Moss " + tag + "'"));
                Assert.Equal(_crm.UserId("ivan"), row["assigned_user_id"]);
                Assert.Equal(row["id"], OutlookItemsMarkingHelper.GetCRMIdMark(contact));
            }
        }

        /// <summary>
        /// The synchronisation form with its messages kept instead of shown.
        /// </summary>
        private class SyncForm : SynchronizationForm
        {
            public SyncForm(CRMProxy crmProxy) : base(crmProxy)
            {
            }

            /// <summary>
            /// Holds only the latest message; each ShowMessage call replaces it.
            /// </summary>
            public string Told { get; private set; }

            /// <summary>
            /// Checks the module boxes whose names are given and unchecks the others, leaving the
            /// two direction boxes as they are. Controls holds direct children only, so nested
            /// checkboxes are not reached.
            /// </summary>
            public void Choose(params string[] modules)
            {
                foreach (var box in Controls.OfType<System.Windows.Forms.CheckBox>().Where(x => x.Name != "chkCrmToOutlook" && x.Name != "chkOutlookToCrm"))
                {
                    box.Checked = modules.Contains(box.Name);
                }
            }

            protected override void ShowMessage(string text)
            {
                Told = text;
            }
        }

        [Fact]
        public async Task TheFormSkipsAModuleTheUserHasNoRightsToAndSaysSo()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Both records are seeded as bob; the form run as bob must skip Notes and still
            // synchronize Contacts.
            var proxy = await _crm.Login("bob", "pw");
            await new RecordsManager<Note>(proxy).SetRecord(new Note(proxy.GetUserId()) { name = "Note " + tag, description = "kept in the CRM" });
            await new RecordsManager<Contact>(proxy).SetRecord(new Contact(proxy.GetUserId()) { first_name = "Cy", last_name = "Fox " + tag });

            using (var outlook = await RunningAddIn.Start(_crm, "bob", "pw"))
            {
                var form = new SyncForm(outlook.AddIn.ProxyObject.CrmUserSession.CrmProxy);
                form.Choose("chkNotes", "chkContacts");
                // Told keeps only the last message, so both module results must appear in that one
                // message.
                await form.Start(outlook.AddIn.ProxyObject.HostItemUpdatingService);

                Assert.Contains("Notes: skipped", form.Told);
                Assert.Contains("Contacts: done", form.Told);
                Assert.DoesNotContain(outlook.Folder(OlDefaultFolders.olFolderNotes).Items.OfType<NoteItem>(), x => x.Subject == "Note " + tag);
                Assert.Contains(outlook.Folder(OlDefaultFolders.olFolderContacts, "Elroren CRM Contacts").Items.OfType<ContactItem>(), x => x.LastName == "Fox " + tag);
                Assert.False(SynchronizationProcessStatus.SYNC_IS_IN_PROCESS);
            }
        }

        /// <summary>
        /// The form closes with a filter list left open; a click anywhere afterwards passes the
        /// application's message filter.
        /// </summary>
        [Fact]
        public void AClickAfterTheFormClosedWithAFilterListOpenIsLeftAlone()
        {
            // The form is built on a new CRMProxy with no login.
            var form = new SynchronizationForm(new CRMProxy());
            var textBox = form.Controls.Find("innerTextBox", true).First();
            // Reading Handle creates the form's window handle before the click is simulated.
            Assert.NotEqual(IntPtr.Zero, form.Handle);
            // OnClick is protected, so reflection raises the text box's Click as a user click
            // would.
            typeof(System.Windows.Forms.Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(textBox, new object[] { EventArgs.Empty });
            form.Close();
            Assert.True(form.IsDisposed);

            // The click message has no window handle and empty parameters; the test passes if
            // FilterMessage returns without throwing.
            var click = System.Windows.Forms.Message.Create(IntPtr.Zero, 0x201, IntPtr.Zero, IntPtr.Zero);
            System.Windows.Forms.Application.FilterMessage(ref click);
        }
    }

    public class MergingRulesTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own session from a new
        /// CRMProxy that is never logged in.
        /// </summary>
        private readonly CRMUsersession _session = new CRMProxy().CrmUserSession;

        [Fact]
        public void ItemsWithoutCommonIdAreCopiesWhenEveryRuleFieldAgrees()
        {
            var strategy = SynchronizationStrategyBuilder.GetContactSynchronizationStrategy();
            var crm = new Contact("u") { id = "c1", first_name = "Ann", last_name = "O'Neil", email1 = "ann@example.com", title = "Buyer" };
            // EntryID "" gives the two items no common id, so only the rule fields decide. The
            // last names differ by an apostrophe and the titles differ, yet the items count as
            // copies.
            var outlook = new OutlookContact(null) { EntryID = "", FirstName = "Ann", LastName = "ONeil", Email1Address = "ann@example.com", JobTitle = "Head of buying" };

            Assert.True(MergingHelper<OutlookContact, Contact>.isCopies(outlook, crm, strategy));
            outlook.Email1Address = "ann@example.org";
            // A different email makes them differ; setting EntryID to the CRM id "c1" makes them
            // copies again despite the email.
            Assert.False(MergingHelper<OutlookContact, Contact>.isCopies(outlook, crm, strategy));
            outlook.EntryID = "c1";
            Assert.True(MergingHelper<OutlookContact, Contact>.isCopies(outlook, crm, strategy));
        }

        [Fact]
        public void ARuleFieldEmptyOnOneSideIsComparedAsEmpty()
        {
            var strategy = SynchronizationStrategyBuilder.GetContactSynchronizationStrategy();
            var crm = new Contact("u") { id = "c1", first_name = "Ann", last_name = "Lee" };
            // The CRM side has no email, so against the Outlook email the items are not copies;
            // with both emails empty, they are.
            var outlook = new OutlookContact(null) { EntryID = "", FirstName = "Ann", LastName = "Lee", Email1Address = "ann@example.com" };

            Assert.False(MergingHelper<OutlookContact, Contact>.isCopies(outlook, crm, strategy));
            outlook.Email1Address = null;
            Assert.True(MergingHelper<OutlookContact, Contact>.isCopies(outlook, crm, strategy));
        }

        [Fact]
        public void AnOutlookChangeCountsAsNewerOnlyFromTheNextSecond()
        {
            var merger = new MergingHelper<OutlookContact, Contact>(_session);
            var strategy = SynchronizationStrategyBuilder.GetContactSynchronizationStrategy();
            var crm = new List<Contact> { new Contact("u") { id = "c1", first_name = "Ann", last_name = "Lee", date_modified = "2024-03-01 10:00:05" } };
            var outlook = new OutlookContact(null) { EntryID = "c1", FirstName = "Ann", LastName = "Lee", JobTitle = "Buyer", LastModificationTime = new DateTime(2024, 3, 1, 10, 0, 5, 900) };

            // CRM modified at 10:00:05 and Outlook at 10:00:05.900: the fraction does not count,
            // so nothing is sent. At 10:00:06 the contact is sent once, as record c1 with the
            // Outlook title.
            Assert.Empty(merger.MergeIn(new List<OutlookContact> { outlook }, crm, strategy, new FullSynchronizationSetting()));
            outlook.LastModificationTime = new DateTime(2024, 3, 1, 10, 0, 6);
            var sent = Assert.Single(merger.MergeIn(new List<OutlookContact> { outlook }, crm, strategy, new FullSynchronizationSetting()));
            Assert.Equal("c1", sent.id);
            Assert.Equal("Buyer", sent.title);
        }

        [Fact]
        public void FilterValuesAreOredAndFiltersAnded()
        {
            // Every call shares its start and modification times, so only status and direction
            // decide.
            Func<string, string, string, Call> call = (id, status, direction) => new Call("u") { id = id, status = status, direction = direction, date_start = "2024-03-01 10:00:00", date_modified = "2024-03-01 10:00:00" };
            var calls = new List<Call> { call("a", "Held", "Inbound"), call("b", "Held", "Outbound"), call("c", "Planned", "Inbound"), call("d", "Not Held", "Inbound") };
            // Values within a filter are ORed and the filters are ANDed. The direction filter with
            // no values and the filter typed for Appointment leave the result unchanged.
            var filters = new List<SyncFilterParameter>
            {
                new SyncFilterParameter { Parameter = "status", Type = typeof(Call), Values = { "Held", "Not Held" } },
                new SyncFilterParameter { Parameter = "direction", Type = typeof(Call), Values = { "Inbound" } },
                new SyncFilterParameter { Parameter = "direction", Type = typeof(Call) },
                new SyncFilterParameter { Parameter = "status", Type = typeof(Appointment), Values = { "Planned" } }
            };

            // No Outlook calls exist, so the result lists the CRM calls to bring into Outlook,
            // each with the call's CRM id as EntryID.
            var result = new MergingHelper<OutlookCall, Call>(_session).MergeOut(new List<OutlookCall>(), calls,
                SynchronizationStrategyBuilder.GetCallsSynchronizationStrategy(), new FullSynchronizationSetting(), filters);

            // Tracing the four calls: a (Held, Inbound) and d (Not Held, Inbound) pass, b fails on
            // direction and c fails on status.
            Assert.Equal(new[] { "a", "d" }, result.Select(x => x.EntryID).OrderBy(x => x));
        }
    }
}
