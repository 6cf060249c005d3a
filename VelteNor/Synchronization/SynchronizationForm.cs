/*
 * Lets the user tick CRM modules and directions and pick filter values, then runs each ticked
 * module's processing unit in turn while a status line and a progress bar follow it. Filter
 * options load asynchronously when the form loads. FiltersMap ties each drop-down to its module,
 * entity type and filter, so a unit reads the chosen values only when it asks for them. Start
 * raises the global SYNC_IS_IN_PROCESS flag for the whole run and clears it in a finally block.
 * Open must come before the Start button is used, because the button passes the service that Open
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElveRen.Synchronization;
using ElveRen.SynchronizationModule;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Entities.CRM;
using SyriBex.MiroRenExceptions;
using SyriBex.Services;
using SyriBex.Strategies;
using SyriBex.SynchronizationDirections;
using SyriBex.SynchronizationRanges;
using Utils;
using MessagesConfig = SolmeDor.Configs.MessagesConfig;

namespace VelteNor.Synchronization
{
    /// <summary>
    /// Synchronises the modules the user picks in the directions the user picks, one module after
    /// another; the filters limit what comes from the CRM. A module the user has no rights to is
    /// skipped.
    /// </summary>
    public class SynchronizationForm : Form
    {
        private readonly CRMProxy _crmProxy;
        /// <summary>
        /// Filled in the constructor after InitializeComponent, because it needs the drop-downs to
        /// exist. Calls and leads each have two filters, so they are added twice.
        /// </summary>
        private readonly FiltersMap _filtersMap = new FiltersMap();
        private IHostItemUpdatingService _updatingService;
        /// <summary>
        /// Built in InitializeComponent. Each box's Tag holds the module's plural name, which is
        /// the key into the units dictionary in Start.
        /// </summary>
        private List<CheckBox> _moduleBoxes;
        private CheckBox chkCrmToOutlook;
        private CheckBox chkOutlookToCrm;
        private DropDownControl ddMeetingsStatus;
        private DropDownControl ddCallsStatus;
        private DropDownControl ddCallsDirection;
        private DropDownControl ddTasksStatus;
        private DropDownControl ddAccountsType;
        private DropDownControl ddLeadsStatus;
        private DropDownControl ddLeadsCategory;
        private Label lblFiltersNote;
        private Label lblStatus;
        private ProgressBar progressBar;
        private Button btnStart;

        public SynchronizationForm(CRMProxy crmProxy)
        {
            _crmProxy = crmProxy;
            InitializeComponent();
            _filtersMap.Add(CrmModulesConfig.Meetings.Plural, typeof(Appointment), FiltersConfig.MeetingsStatusFilter, ddMeetingsStatus);
            _filtersMap.Add(CrmModulesConfig.Calls.Plural, typeof(Call), FiltersConfig.CallsStatusFilter, ddCallsStatus);
            _filtersMap.Add(CrmModulesConfig.Calls.Plural, typeof(Call), FiltersConfig.CallsDirectionFilter, ddCallsDirection);
            _filtersMap.Add(CrmModulesConfig.Tasks.Plural, typeof(CrmTask), FiltersConfig.TasksStatusFilter, ddTasksStatus);
            _filtersMap.Add(CrmModulesConfig.Accounts.Plural, typeof(Account), FiltersConfig.AccountsTypeFilter, ddAccountsType);
            _filtersMap.Add(CrmModulesConfig.Leads.Plural, typeof(Lead), FiltersConfig.LeadsStatusFilter, ddLeadsStatus);
            _filtersMap.Add(CrmModulesConfig.Leads.Plural, typeof(Lead), FiltersConfig.LeadsCategoryFilter, ddLeadsCategory);
            // Load is raised before the form is first displayed, so the options are fetched then
            // rather than while the constructor runs.
            Load += async (s, e) => await loadFilters();
        }

        public void Open(IHostItemUpdatingService updatingService)
        {
            _updatingService = updatingService;
            // Blocks until the dialog closes; the Start button does its work inside this modal
            // loop.
            ShowDialog();
        }

        /// <summary>
        /// Runs the checked modules in the checked directions, then tells what was done, skipped or
        /// failed; a failed module does not stop the others. Modules with filters read their
        /// drop-downs through the form's window, so they need the form shown.
        /// </summary>
        public async Task Start(IHostItemUpdatingService updatingService)
        {
            var session = _crmProxy.CrmUserSession;
            var builder = new ServiceProcessingUnitBuilder(session, updatingService);
            var setting = new FullSynchronizationSetting();
            // Lambdas, so the check boxes are read when a unit is built and the drop-downs only
            // when the unit asks for its filters, not when Start begins.
            Func<List<ISynchronizationDirection>> directions = () => getDirections(session);
            Func<string, Func<List<SyncFilterParameter>>> filters = module => () => _filtersMap.GetFilters(module);
            // Holds factories, not units, so only ticked modules with rights are built. Notes,
            // contacts and targets take no filters.
            var units = new Dictionary<string, Func<IServiceProcessingUnit>>
            {
                { CrmModulesConfig.Meetings.Plural, () => builder.CreateMeetingProcessingUnit(setting, directions(), filters(CrmModulesConfig.Meetings.Plural)) },
                { CrmModulesConfig.Calls.Plural, () => builder.CreateCallsProcessingUnit(setting, directions(), filters(CrmModulesConfig.Calls.Plural)) },
                { CrmModulesConfig.Notes.Plural, () => builder.CreateNotesProcessingUnit(setting, directions()) },
                { CrmModulesConfig.Tasks.Plural, () => builder.CreateTasksProcessingUnit(setting, directions(), filters(CrmModulesConfig.Tasks.Plural)) },
                { CrmModulesConfig.Accounts.Plural, () => builder.CreateAccountsProcessingUnit(setting, directions(), filters(CrmModulesConfig.Accounts.Plural)) },
                { CrmModulesConfig.Contacts.Plural, () => builder.CreateContactsProcessingUnit(setting, directions()) },
                { CrmModulesConfig.Leads.Plural, () => builder.CreateLeadsProcessingUnit(setting, directions(), filters(CrmModulesConfig.Leads.Plural)) },
                { CrmModulesConfig.Targets.Plural, () => builder.CreateTargetsProcessingUnit(setting, directions()) }
            };
            var report = new List<string> { "Synchronization is done." };
            btnStart.Enabled = false;
            SynchronizationProcessStatus.SYNC_IS_IN_PROCESS = true;
            try
            {
                foreach (var moduleBox in _moduleBoxes.Where(x => x.Checked))
                {
                    var module = (string)moduleBox.Tag;
                    // Both edit and view rights are needed; missing either one skips the module
                    // and adds a line to the report.
                    if (!_crmProxy.AccessChecker.CheckEditModuleAccess(module) || !_crmProxy.AccessChecker.CheckViewModuleAccess(module))
                    {
                        report.Add(moduleBox.Text + ": skipped, you have no rights to this module");
                        continue;
                    }
                    var unit = units[module]();
                    // Each handler captures this unit. The handlers may be called from worker
                    // threads, so showStatus moves them onto the UI thread.
                    unit.DirectionStartEventHandler = (s, e) => showStatus(unit.Caption + ": " + e.Message, 0);
                    unit.ProgressChangedHandler = (s, e) => showStatus(null, e.ProgressPercentage);
                    unit.DirectionEndEventHandler = (s, e) => showStatus(unit.Caption + ": " + e.Message + " is done", 100);
                    // Only SugarOperationException is caught per module. Any other exception
                    // leaves the loop, skips the report, and propagates after the finally block.
                    try
                    {
                        await unit.Process();
                        report.Add(moduleBox.Text + ": done");
                    }
                    catch (SugarOperationException exception)
                    {
                        // The inner exception goes to the log, while the outer message goes into
                        // the report.
                        Logger.Exception<SynchronizationForm>(module + " synchronization error", exception.InnerException, true);
                        report.Add(moduleBox.Text + ": " + exception.Message);
                    }
                }
            }
            finally
            {
                SynchronizationProcessStatus.SYNC_IS_IN_PROCESS = false;
                // onUiThread makes this work whichever thread finishes the run.
                onUiThread(() => btnStart.Enabled = true);
            }
            // report[0] is the fixed opening line, so the status line shows that line, not the
            // last module's result.
            showStatus(report[0], 100);
            ShowMessage(string.Join(Environment.NewLine, report));
        }

        /// <summary>
        /// An override changes how the closing summary is shown.
        /// </summary>
        protected virtual void ShowMessage(string text)
        {
            MessageBox.Show(this, text, Text);
        }

        private List<ISynchronizationDirection> getDirections(CRMUsersession session)
        {
            var directions = new List<ISynchronizationDirection>();
            // With both boxes unticked the list is empty.
            if (chkCrmToOutlook.Checked)
            {
                directions.Add(new CrmToOutlookDirection(session) { Caption = chkCrmToOutlook.Text });
            }
            if (chkOutlookToCrm.Checked)
            {
                directions.Add(new OutlookToCrmDirection(session) { Caption = chkOutlookToCrm.Text });
            }
            return directions;
        }

        /// <summary>
        /// The units report from worker threads; a null text leaves the status line as it is.
        /// </summary>
        private void showStatus(string text, int percents)
        {
            onUiThread(() =>
            {
                if (text != null)
                {
                    lblStatus.Text = text;
                }
                // Clamped to the bar's range; with the default 0 to 100, a value of 120 becomes
                // 100 and -5 becomes 0.
                progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, percents));
            });
        }

        private void onUiThread(Action action)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the action without waiting, so a worker that reports progress
                // does not block on the UI thread.
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// A data source selects its first option, so each list is cleared after it is filled.
        /// </summary>
        private async Task loadFilters()
        {
            var filtersBag = new FiltersBag(_crmProxy);
            await filtersBag.Load(_crmProxy.AccessChecker);
            fill(ddMeetingsStatus, filtersBag.MeetingStatuses);
            fill(ddCallsStatus, filtersBag.CallsStatuses);
            fill(ddCallsDirection, filtersBag.CallsDirections);
            fill(ddTasksStatus, filtersBag.TasksStatuses);
            fill(ddAccountsType, filtersBag.AccountsTypes);
            fill(ddLeadsStatus, filtersBag.LeadsStatuses);
            fill(ddLeadsCategory, filtersBag.LeadsCategories);
            // On errors the note keeps the direction text and adds the loading error on a second
            // line.
            if (filtersBag.WithErrors)
            {
                lblFiltersNote.Text = MessagesConfig.FiltersWorksDirection + Environment.NewLine + MessagesConfig.FiltersOptionsLoadingError;
            }
        }

        private static void fill(DropDownControl dropDown, object options)
        {
            dropDown.DataSource = options;
            dropDown.ClearSelection();
        }

        /// <summary>
        /// Every module box and both direction boxes start ticked, so pressing Start without
        /// changes runs all eight modules in both directions.
        /// </summary>
        private void InitializeComponent()
        {
            Text = MiroRenCRMContentConfig.AddInName + ": Synchronization";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(440, 470);

            Controls.Add(new Label { Text = "Modules", Location = new Point(12, 12), Size = new Size(120, 20) });
            Controls.Add(new Label { Text = "Filters", Location = new Point(140, 12), Size = new Size(280, 20) });
            _moduleBoxes = new List<CheckBox>
            {
                addModule("chkMeetings", "Meetings", CrmModulesConfig.Meetings.Plural, 36),
                addModule("chkCalls", "Calls", CrmModulesConfig.Calls.Plural, 64),
                addModule("chkNotes", "Notes", CrmModulesConfig.Notes.Plural, 92),
                addModule("chkTasks", "Tasks", CrmModulesConfig.Tasks.Plural, 120),
                addModule("chkAccounts", "Accounts", CrmModulesConfig.Accounts.Plural, 148),
                addModule("chkContacts", "Contacts", CrmModulesConfig.Contacts.Plural, 176),
                addModule("chkLeads", "Leads", CrmModulesConfig.Leads.Plural, 204),
                addModule("chkTargets", "Targets", CrmModulesConfig.Targets.Plural, 232)
            };
            ddMeetingsStatus = addFilter("ddMeetingsStatus", 140, 34);
            ddCallsStatus = addFilter("ddCallsStatus", 140, 62);
            ddCallsDirection = addFilter("ddCallsDirection", 290, 62);
            ddTasksStatus = addFilter("ddTasksStatus", 140, 118);
            ddAccountsType = addFilter("ddAccountsType", 140, 146);
            ddLeadsStatus = addFilter("ddLeadsStatus", 140, 202);
            ddLeadsCategory = addFilter("ddLeadsCategory", 290, 202);

            chkCrmToOutlook = new CheckBox { Name = "chkCrmToOutlook", Text = "ElrorenCRM to Outlook", Checked = true, Location = new Point(12, 268), Size = new Size(200, 22) };
            chkOutlookToCrm = new CheckBox { Name = "chkOutlookToCrm", Text = "Outlook to ElrorenCRM", Checked = true, Location = new Point(220, 268), Size = new Size(200, 22) };
            lblFiltersNote = new Label { Name = "lblFiltersNote", Text = MessagesConfig.FiltersWorksDirection, Location = new Point(12, 298), Size = new Size(416, 50) };
            lblStatus = new Label { Name = "lblStatus", Location = new Point(12, 356), Size = new Size(416, 20) };
            progressBar = new ProgressBar { Name = "progressBar", Location = new Point(12, 380), Size = new Size(416, 20) };
            btnStart = new Button { Name = "btnStart", Text = "Start", Location = new Point(272, 432), Size = new Size(75, 25) };
            btnStart.Click += async (s, e) => await Start(_updatingService);
            var btnClose = new Button { Name = "btnClose", Text = "Close", Location = new Point(353, 432), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            CancelButton = btnClose;
            Controls.AddRange(new Control[] { chkCrmToOutlook, chkOutlookToCrm, lblFiltersNote, lblStatus, progressBar, btnStart, btnClose });
        }

        private CheckBox addModule(string name, string caption, string module, int top)
        {
            // The top values from InitializeComponent go 28 pixels apart, from 36 to 232. A filter
            // on the same row sits 2 pixels higher, e.g. the calls box at 64 and its drop-downs at
            // 62.
            var checkBox = new CheckBox { Name = name, Text = caption, Tag = module, Checked = true, Location = new Point(12, top), Size = new Size(120, 22) };
            Controls.Add(checkBox);
            return checkBox;
        }

        private DropDownControl addFilter(string name, int left, int top)
        {
            // Only the height is set; the width stays at the control's default.
            var dropDown = new DropDownControl { Name = name, Location = new Point(left, top), Height = 24 };
            Controls.Add(dropDown);
            return dropDown;
        }
    }
}
