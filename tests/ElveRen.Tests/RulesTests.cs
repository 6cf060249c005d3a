/*
 * Unit tests that need neither Outlook nor the CRM fixture. They cover the value contracts of
 * ConvertationModule, DefaultConvertationConfig, TaskBatchRunner, SynchronizedStorage and
 * Preferences. Each ConvertationModule config serves one conversion direction, and
 * GetContract(field, module) returns a function that converts one value. Outlook-side lookups use
 * property names such as "Status", while CRM-side ones use field names such as "status".
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElveRen.LocalStore;
using SolmeDor.Configs;
using SuiteCRMClient;
using Utils;
using Xunit;

namespace ElveRen.Tests
{
    public class RulesTests
    {
        [Fact]
        public void StatusContractsMapBetweenCrmTextOutlookTextAndComNumbers()
        {
            // CRM "Pending Input" and Outlook "Waiting" map to each other, and COM numbers map to
            // Outlook text. Null gives "Not Started" in both directions, and an unmapped CRM text
            // throws KeyNotFoundException instead of passing through.
            Assert.Equal("Waiting", ConvertationModule.CrmToOutlookConfig.GetContract("Status", "Tasks")("Pending Input"));
            Assert.Equal("Pending Input", ConvertationModule.OutlookToCrmConfig.GetContract("status", "Tasks")("Waiting"));
            Assert.Equal(1, ConvertationModule.OutlookToComConfig.GetContract("Status", "Tasks")("In Progress"));
            Assert.Equal("Completed", ConvertationModule.ComToOutlookConfig.GetContract("Status", "Tasks")(2));
            Assert.Equal("Not Started", ConvertationModule.OutlookToCrmConfig.GetContract("status", "Tasks")(null));
            Assert.Equal("Not Started", ConvertationModule.CrmToOutlookConfig.GetContract("Status", "Tasks")(null));
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => ConvertationModule.CrmToOutlookConfig.GetContract("Status", "Tasks")("Unknown"));
        }

        [Fact]
        public void PriorityContractsRoundTripThroughImportance()
        {
            // Round trip: "High" becomes importance 2, and 2 maps back to "High" through the CRM
            // field "priority"; an empty priority gives 0.
            var importance = ConvertationModule.CrmToOutlookConfig.GetContract("Importance", "Tasks")("High");
            Assert.Equal(2, importance);
            Assert.Equal("High", ConvertationModule.OutlookToCrmConfig.GetContract("priority", "Tasks")(importance));
            Assert.Equal(0, ConvertationModule.CrmToOutlookConfig.GetContract("Importance", "Tasks")(""));
        }

        [Fact]
        public void PhonesAreMaskedBeforeSendingAndWhatTheMaskRejectsOrEmptyStaysAsTyped()
        {
            var contract = ConvertationModule.BeforeCmsSendingConfig.GetContract("phone_work", "Contacts");
            // Ten digits are formatted as "(555) 123-4567", a number with a country code comes
            // back unchanged, and null becomes an empty string.
            Assert.Equal("(555) 123-4567", contract("5551234567"));
            Assert.Equal("+44 20 7946 0001", contract("+44 20 7946 0001"));
            Assert.Equal("", contract(null));
        }

        [Fact]
        public void DateContractsUseTheCrmMySqlFormatAndTheNoneYear()
        {
            var start = new DateTime(2024, 3, 1, 10, 15, 42);
            // Going to the CRM, the 42 seconds are dropped ("10:15:00"), while the CRM-to-Outlook
            // contract keeps them and returns start exactly. Year 4501 is written as "none", and a
            // duration that is not a number gives 0.
            Assert.Equal("2024-03-01 10:15:00", ConvertationModule.OutlookToCrmConfig.GetContract("date_start", "Calls")(start));
            Assert.Equal("none", ConvertationModule.OutlookToCrmConfig.GetContract("date_due", "Tasks")(new DateTime(4501, 1, 1)));
            Assert.Equal(start, ConvertationModule.CrmToOutlookConfig.GetContract("Start", "Calls")("2024-03-01 10:15:42"));
            Assert.Equal(0, ConvertationModule.CrmToOutlookConfig.GetContract("Duration", "Calls")("soon"));
        }

        [Fact]
        public void NotesDropTheirFirstLineOnlyForTheNotesModule()
        {
            // Only for the Notes module does the COM body lose its first line; Calls keep both
            // lines, and the description sent for a note keeps every line.
            Assert.Equal("body", ConvertationModule.ComToOutlookConfig.GetContract("Body", "Notes")("title\nbody"));
            Assert.Equal("title\nbody", ConvertationModule.ComToOutlookConfig.GetContract("Body", "Calls")("title\nbody"));
            Assert.Equal("line A\nline B", ConvertationModule.BeforeCmsSendingConfig.GetContract("description", "Notes")("line A\nline B"));
        }

        [Fact]
        public void DefaultConvertationConfigKeepsTheFirstContractAndFallsBackToIdentity()
        {
            var config = new DefaultConvertationConfig();
            config.AddContract("x", "Calls", o => "first");
            config.AddContract("x", "", o => "second");
            config.AddContract("y", "", o => "any");
            // Tracing the three adds: ("x","Calls") is first for x and answers for Calls. The
            // later ("x","") does not apply, so x for Meetings falls back to identity and returns
            // 5. y's first contract has an empty module, so it answers for Meetings too.
            Assert.Equal("first", config.GetContract("x", "Calls")(1));
            Assert.Equal(5, config.GetContract("x", "Meetings")(5));
            Assert.Equal("any", config.GetContract("y", "Meetings")(5));
        }

        [Fact]
        public async Task TaskBatchRunnerRunsEveryItemInBatchesOfTheLimit()
        {
            var seen = new ConcurrentBag<int>();
            var running = 0;
            var maxRunning = 0;
            var runner = new TaskBatchRunner<int>(Enumerable.Range(0, 10).ToArray(), 4);
            // Each call raises a shared counter with Interlocked and records the peak under a
            // lock; the 20 ms sleep makes calls overlap, so the peak reflects real concurrency.
            await runner.Run((item, index) =>
            {
                var now = System.Threading.Interlocked.Increment(ref running);
                lock (seen) maxRunning = Math.Max(maxRunning, now);
                System.Threading.Thread.Sleep(20);
                seen.Add(index);
                System.Threading.Interlocked.Decrement(ref running);
            });
            // Comparing the sorted indexes with 0..9 proves each item ran exactly once, with none
            // missing or repeated. The peak stays within 4, and a limit of 0 is raised to 1.
            Assert.Equal(Enumerable.Range(0, 10), seen.OrderBy(x => x));
            Assert.True(maxRunning <= 4);
            Assert.Equal(1, new TaskBatchRunner<int>(new[] { 1 }, 0).MaxDegreeOfParallelism);
        }

        [Fact]
        public void SynchronizedStorageKeepsTheFirstItemPerIdAndPopsUntilEmpty()
        {
            var storage = new SynchronizedStorage<string>();
            // A second Add under "a" keeps "first". Remove returns it and then null, and
            // PopItemOrNull returns the one item left, then null once the store is empty.
            storage.Add("a", "first");
            storage.Add("a", "second");
            storage.Add("b", "other");
            Assert.Equal("first", storage.Remove("a"));
            Assert.Null(storage.Remove("a"));
            Assert.Equal("other", storage.PopItemOrNull());
            Assert.True(storage.IsEmpty());
            Assert.Null(storage.PopItemOrNull());
        }

        [Fact]
        public void PreferencesSurviveANewStoreOnTheSameFolderAndMissingKeysGiveTheDefault()
        {
            // A fresh folder per run under the temp path. The value is written through one
            // Preferences and read through a new one on the same folder, so it must have been
            // persisted; a key never set returns the given default.
            var folder = Path.Combine(Path.GetTempPath(), "elveren-prefs-" + Guid.NewGuid().ToString("N"));
            var syncedAt = new DateTime(2024, 5, 6, 7, 8, 9);
            new Preferences(folder).Set(PublicPreferencesKeys.LastSentItemsSynchronizationAt, syncedAt);
            var reopened = new Preferences(folder);
            Assert.Equal(syncedAt, reopened.Get(PublicPreferencesKeys.LastSentItemsSynchronizationAt, DateTime.MinValue));
            Assert.Equal(42, reopened.Get("missing", 42));
        }
    }
}
