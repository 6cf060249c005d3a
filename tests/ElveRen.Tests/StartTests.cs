/*
 * Starts Outlook with the add-in, passing no credentials, and expects a CRM session that is
 * already active. It also expects the four CRM contact subfolders, the CRM tasks folder, each
 * configured category with its configured colour, and a single custom task pane.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using SolmeDor.Configs;
using Xunit;

namespace ElveRen.Tests
{
    [Collection("CRM")]
    public class StartTests
    {
        private readonly CrmFixture _crm;

        public StartTests(CrmFixture crm)
        {
            _crm = crm;
        }

        [Fact]
        public async Task StartCreatesTheCrmFoldersAndCategoriesAndLogsInFromSavedSettings()
        {
            using (var outlook = await RunningAddIn.Start(_crm))
            {
                Assert.True(outlook.AddIn.ProxyObject.CrmUserSession.IsActive());
                var contactFolders = outlook.Folder(OlDefaultFolders.olFolderContacts).Folders.OfType<MAPIFolder>().Select(x => x.Name);
                // Assert.Subset takes the superset first, so all four configured names must be
                // among the contacts subfolders, and other folders may exist.
                Assert.Subset(contactFolders.ToHashSet(), new[] { CRMFoldersNamesConfig.ElrorenContacts, CRMFoldersNamesConfig.ElrorenLeads, CRMFoldersNamesConfig.ElrorenTargets, CRMFoldersNamesConfig.ElrorenAccounts }.ToHashSet());
                Assert.NotNull(outlook.Folder(OlDefaultFolders.olFolderTasks, CRMFoldersNamesConfig.ElrorenTasks));
                var categories = outlook.Application.Session.DefaultStore.Categories.OfType<Category>().ToDictionary(x => x.Name, x => (int)x.Color);
                // categories[x.Key] throws for a missing category, so an uncreated category fails
                // here as well as a wrong colour.
                Assert.All(CrmCategoriesConfig.CategoryToColor, x => Assert.Equal(x.Value, categories[x.Key]));
                Assert.Single(outlook.TaskPanes.OfType<Microsoft.Office.Tools.CustomTaskPane>());
            }
        }
    }
}
