using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SuiteCRMClient;
using SyriBex.Entities.CRM;
using SyriBex.RESTObjects;
using Xunit;

namespace ElveRen.Tests
{
    /// <summary>
    /// Shares the single CrmFixture server of the "CRM" collection.
    /// </summary>
    [Collection("CRM")]
    public class CrmClientTests
    {
        private readonly CrmFixture _crm;

        public CrmClientTests(CrmFixture crm)
        {
            _crm = crm;
        }

        [Fact]
        public async Task LoginReadsTheUserAndRightsAndLogoutLeavesAnEmptySession()
        {
            var loggedIn = new List<LoggedInEventArgs>();
            var proxy = new CRMProxy();
            proxy.OnLoggedIn += (s, e) => loggedIn.Add(e);
            await proxy.Login(_crm.Url, "bob", "pw");

            Assert.True(proxy.IsActive());
            var bobId = _crm.Server.Table("Users").Select("user_name = 'bob'").Single()["id"];
            Assert.Equal(bobId, proxy.GetUserId());
            // Bob's fixture rights cover Contacts only, so editing Contacts is allowed and viewing
            // Calls is not.
            Assert.True(proxy.AccessChecker.CheckEditModuleAccess("Contacts"));
            Assert.False(proxy.AccessChecker.CheckViewModuleAccess("Calls"));
            // GetEnabledValueForAddRecord judges a record type against one module's access entry:
            // a Contact may be added under the Contacts module, a Lead may not.
            Assert.True(proxy.AccessChecker.GetEnabledValueForAddRecord("Contact", proxy.CrmUserSession.ModulesAccessList.Single(x => x.Name == "Contacts")));
            Assert.False(proxy.AccessChecker.GetEnabledValueForAddRecord("Lead", proxy.CrmUserSession.ModulesAccessList.Single(x => x.Name == "Contacts")));
            Assert.True(loggedIn.Single().Success);

            // Logout raises OnLoggedIn again with Success false, which is why the last event is
            // checked.
            await proxy.Logout();
            Assert.False(proxy.IsActive());
            // After logout the user id is an empty string rather than null, and rights checks
            // fail.
            Assert.Equal("", proxy.GetUserId());
            Assert.False(proxy.AccessChecker.CheckEditModuleAccess("Contacts"));
            Assert.False(loggedIn.Last().Success);
        }

        [Fact]
        public async Task AWrongPasswordLeavesTheProxyInactive()
        {
            var before = 0;
            LoggedInEventArgs loggedIn = null;
            var proxy = new CRMProxy();
            proxy.BeforeLogin += (s, e) => before++;
            proxy.OnLoggedIn += (s, e) => loggedIn = e;
            // A wrong password does not throw; the outcome is reported through the events and
            // IsActive.
            await proxy.Login(_crm.Url, "alice", "wrong");

            Assert.False(proxy.IsActive());
            // BeforeLogin fires exactly once even though the login fails.
            Assert.Equal(1, before);
            Assert.False(loggedIn.Success);
            // The failed event still carries the user name that was tried.
            Assert.Equal("alice", loggedIn.User);
        }

        [Fact]
        public async Task SetRecordCreatesThenUpdatesTheSameRecord()
        {
            var proxy = await _crm.Login();
            var manager = new RecordsManager<Contact>(proxy);
            var contact = new Contact(proxy.GetUserId()) { first_name = "Ada", last_name = "Created" + Guid.NewGuid().ToString("N") };

            var created = await manager.SetRecord(contact);
            // Copying the returned id onto the entity makes the next SetRecord update the same
            // record instead of creating a second one; the equal ResultStrings prove it.
            contact.id = created.ResultString;
            contact.last_name += "-updated";
            var updated = await manager.SetRecord(contact);

            Assert.Null(updated.Error);
            Assert.Equal(created.ResultString, updated.ResultString);
            var row = _crm.Server.Table("Contacts").Select("id = '" + created.ResultString + "'").Single();
            Assert.Equal(contact.last_name, row["last_name"]);
            // assigned_user_id comes from the user id passed to the Contact constructor.
            Assert.Equal(proxy.GetUserId(), row["assigned_user_id"]);
        }

        [Fact]
        public async Task ARequestWithAnUnknownSessionIsRefused()
        {
            var proxy = await _crm.Login();
            // A session id the server does not know makes later requests fail while the proxy
            // still thinks it is logged in.
            proxy.CrmUserSession.id = "expired";

            var result = await new RecordsManager<Contact>(proxy).SetRecord(new Contact(proxy.GetUserId()) { last_name = "Never" });

            // A refused request yields an empty ResultString and a non-null Error instead of
            // throwing.
            Assert.Equal("", result.ResultString);
            Assert.NotNull(result.Error);
        }

        [Fact]
        public async Task FindItemsPagesThroughMoreRecordsThanOnePageAndReportsProgress()
        {
            var proxy = await _crm.Login("carol", "pw");
            var manager = new RecordsManager<Call>(proxy);
            // Creates 25 calls, more than fit in one page of results.
            for (var i = 0; i < 25; i++)
            {
                await manager.SetRecord(new Call(proxy.GetUserId()) { name = "call " + i, status = "Held", date_start = "2024-03-01 10:00:00" });
            }
            var progress = new List<int>();

            // The filter limits the search to calls assigned to this user; progress.Add collects
            // each reported percentage.
            var calls = await manager.FindItems("calls.assigned_user_id = '" + proxy.GetUserId() + "'", null, progress.Add);

            Assert.Equal(25, calls.Count);
            Assert.Equal(Enumerable.Range(0, 25).Select(i => "call " + i).OrderBy(x => x), calls.Select(x => x.name).OrderBy(x => x));
            Assert.All(calls, x => Assert.Equal("Held", x.status));
            Assert.All(calls, x => Assert.False(string.IsNullOrEmpty(x.id)));
            // 80 is 20 of 25 records after the first page, 100 after the remaining 5, then a final
            // 100.
            Assert.Equal(new[] { 80, 100, 100 }, progress);
        }

        [Fact]
        public async Task FindAccountsMatchesThePrefixQuotesIncludedAndAllWithoutOne()
        {
            var proxy = await _crm.Login();
            var manager = new RecordsManager<Account>(proxy);
            // Eight hex digits are enough to keep these names apart from other tests' accounts.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            foreach (var name in new[] { tag + "O'Neil Ltd", tag + "Orbit", "Other " + tag })
            {
                await manager.SetRecord(new Account(proxy.GetUserId()) { name = name });
            }
            var accounts = new AccountsManager(proxy);

            var byPrefix = await accounts.FindAccounts(tag + "O");
            // The prefix contains a single quote, which the search must handle; only the O'Neil
            // account matches.
            var withQuote = await accounts.FindAccounts(tag + "O'N");
            // With no prefix, every account is returned, including the one that does not start
            // with the tag.
            var all = await accounts.FindAccounts();

            // Ordinal order is culture-independent: after the shared "O", the quote (0x27) sorts
            // before "r" (0x72), giving O'Neil before Orbit.
            Assert.Equal(new[] { tag + "O'Neil Ltd", tag + "Orbit" }, byPrefix.Select(x => x.value).OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal(tag + "O'Neil Ltd", withQuote.Single().value);
            var row = _crm.Server.Table("Accounts").Select("name = '" + tag + "Orbit'").Single();
            // In the returned eNameValue items, name carries the account id and value carries the
            // account name.
            Assert.Equal(row["id"], byPrefix.Single(x => x.value == tag + "Orbit").name);
            Assert.Contains(all, x => x.value == "Other " + tag);
        }

        [Fact]
        public async Task FiltersBagLoadsOptionsOnlyForModulesTheUserMayUse()
        {
            var alice = await _crm.Login();
            var withRights = new FiltersBag(alice);
            // Alice has every right, so every option list is loaded.
            await withRights.Load(alice.AccessChecker);
            var carol = await _crm.Login("carol", "pw");
            var withoutRights = new FiltersBag(carol);
            // Carol has no rights, so her lists stay empty instead of failing.
            await withoutRights.Load(carol.AccessChecker);
            var loggedOut = new CRMProxy();
            var withoutSession = new FiltersBag(loggedOut);
            // A proxy that never logged in also loads empty lists.
            await withoutSession.Load(loggedOut.AccessChecker);

            Assert.Equal(new[] { "Planned", "Held", "Not Held" }, withRights.CallsStatuses);
            Assert.Equal(new[] { "Inbound", "Outbound" }, withRights.CallsDirections);
            Assert.Contains("Hot", withRights.LeadsCategories);
            Assert.Contains("Customer", withRights.AccountsTypes);
            Assert.Contains("Pending Input", withRights.TasksStatuses);
            // WithErrors stays false when every list loaded normally.
            Assert.False(withRights.WithErrors);
            Assert.Empty(withoutRights.CallsStatuses);
            Assert.Empty(withoutRights.MeetingStatuses);
            Assert.Empty(withoutSession.LeadsStatuses);
        }
    }
}
