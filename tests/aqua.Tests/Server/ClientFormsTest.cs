/*
 * Runs the desktop sync client's real WinForms and DevExpress forms through the ClientUi helpers
 * against the server from ServerFixture, then checks what was saved through the services the
 * fixture hands out. The helpers create syncs directly through those services, find grid rows by
 * the text of the "Name" column, and click browser buttons by matching a WindowsUIButton field to
 * the Tag of a rendered Button. Most tests log in first and do their UI steps inside ClientUi.Run.
 * A dialog's handler is registered with ClientUi.WhenShown before the click that opens the dialog,
 * and the saved configuration is read back after the forms have closed. The Jira wizard pages talk
 * to a separate server process that listens on a free loopback port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using aqua.BusinessLogic;
using aqua.Dto.DataSynchronization;
using aqua.Dto.Sync;
using aqua.Dto.Tree;
using aqua.Interfaces;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using aqua.Dto;
using aquaSyncConfiguration.Common.Jira;
using aquaSyncConfiguration.Controls.Wizard.Jira;
using aquaSyncConfiguration.Data;
using aquaSyncConfiguration.Do.Jira;
using JIRC.Domain;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Newtonsoft.Json.Linq;
using aqua.Exceptions;
using aqua.SyncJira.Configuration;
using aquaSyncConfiguration;
using aquaSyncConfiguration.Connectivity.Remote;
using aquaSyncConfiguration.Forms.Exceptions;
using aquaSyncConfiguration.Forms.Remote;
using aquaSyncConfiguration.Forms;
using aquaSyncConfiguration.ManagerClasses;
using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraEditors;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// The desktop client's jobs, each through its real forms with the values a user types and
    /// the buttons a user clicks, against the server the fixture started.
    /// </summary>
    [Collection("Server")]
    public class ClientFormsTest
    {
        /// <summary>
        /// Injected by xUnit for the "Server" collection; it supplies the services, the login, the
        /// port and the server object that adds failed items.
        /// </summary>
        private readonly ServerFixture _Server;

        public ClientFormsTest(ServerFixture _server)
        {
            _Server = _server;
        }

        /// <summary>
        /// An expression-bodied property, so each use asks the fixture for the service again
        /// instead of caching it.
        /// </summary>
        private ISyncConfigurationManager Syncs => _Server.Service<ISyncConfigurationManager>("SyncConfigurationManager.soap");

        /// <summary>Syncs of the Jira module type made through the services, each in a project of its own, with a Jira project as every Jira sync has.</summary>
        private string[] CreateSyncs(params bool[] _active)
        {
            // Only the Jira project key is set; every other configuration field keeps its default.
            return CreateSyncs(new JiraSyncConfiguration { JiraProjectKey = "OTH" }.ToXml(), _active);
        }

        /// <summary>
        /// Creates one sync for each entry of _active and uses the entry as the sync's Active flag,
        /// keeping the order; for example, CreateSyncs(false, true) returns two names, the first
        /// paused and the second active.
        /// </summary>
        private string[] CreateSyncs(string _configurationXml, params bool[] _active)
        {
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            // Single fails the test unless the service offers exactly one module type with this
            // name.
            SyncModuleType jira = Syncs.GetAvaliableModuleTypes().Single(t => t.Name == "Jira Rest");
            return _active.Select(active =>
            {
                // The Guid keeps names unique, so the SingleOrDefault in Sync finds only this
                // sync. The project gets the same name, which the edit test relies on when it
                // reads the aqua project combo.
                string name = "Sync " + Guid.NewGuid();
                int projectId = projects.CreateProject(name, 0, false, false).ProjectId;
                // The folder is always named "Synced"; the wizard and the copy dialog look it up
                // by that name, and the browser's "Local Path" column ends with it.
                int folderId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Synced" });
                // The interval starts at 60; the edit test later types 120 over it.
                Syncs.SaveSync(new SyncModuleConfiguration { Name = name, SyncModuleType = jira, ProjectId = projectId, FolderId = folderId, Active = active, SyncInterval = 60, ConfigurationXml = _configurationXml });
                // ToArray runs the Select once, at this point; a lazy sequence would create a new
                // set of syncs on every enumeration.
                return name;
            }).ToArray();
        }

        private SyncModuleConfiguration Sync(string _name)
        {
            // Returns null once the sync is deleted or not visible, which the delete test asserts;
            // two visible syncs with the same name would make it throw.
            return Syncs.GetVisibleSyncModuleConfigurations().SingleOrDefault(s => s.Name == _name);
        }

        private static FormSyncBrowser OpenBrowser(string _name)
        {
            // The caller owns and disposes the returned form.
            var browser = new FormSyncBrowser();
            browser.Show();
            // Waits until the named sync appears among the rows, so callers can address that row
            // as soon as this returns.
            ClientUi.WaitFor(() => Rows(browser).Contains(_name));
            return browser;
        }

        /// <summary>
        /// Takes whichever grid ClientUi.All yields first, so on forms with several grids the order
        /// of that enumeration decides.
        /// </summary>
        private static DataGridView Grid(Control _form) => ClientUi.All<DataGridView>(_form).First();

        private static string Cell(Control _form, int _row, string _header)
        {
            DataGridView grid = Grid(_form);
            // Finds the column by its header text, so column order does not matter; First throws
            // if no header matches. FormattedValue is the text the user sees, not the bound value.
            return Convert.ToString(grid.Rows[_row].Cells[grid.Columns.Cast<DataGridViewColumn>().First(c => c.HeaderText == _header).Index].FormattedValue);
        }

        /// <summary>The names of the syncs the browser shows.</summary>
        private static List<string> Rows(Control _form)
        {
            // The list index equals the grid row index, which is what Cell and ClickOnSync expect.
            return Enumerable.Range(0, Grid(_form).RowCount).Select(row => Cell(_form, row, "Name")).ToList();
        }

        /// <summary>Clicks the sync's row (if one is named), then the browser's button.</summary>
        private static void ClickOnSync(FormSyncBrowser _browser, string _name, string _button)
        {
            DataGridView grid = Grid(_browser);
            if (_name != null)
            {
                // Setting CurrentCell selects the row that the browser's buttons act on. If the
                // name is missing, IndexOf gives -1 and the row lookup throws.
                grid.CurrentCell = grid.Rows[Rows(_browser).IndexOf(_name)].Cells[0];
            }
            // The WindowsUIButton in the form's field only describes the button; the clickable
            // Button is the one whose Tag refers to it, and First throws if there is none.
            var button = ClientUi.Field<WindowsUIButton>(_browser, _button);
            ClientUi.All<Button>(_browser).First(b => b.Tag == button).PerformClick();
        }

        /// <summary>
        /// The Jira stand-in (stubs/JiraServer), a process of its own on a free port, with one
        /// project of the given key; disposing stops it.
        /// </summary>
        private sealed class Jira : IDisposable
        {
            private readonly Process _Process;

            public Jira(string _projectKey)
            {
                // Binding to port 0 lets the operating system pick a free port; the listener is
                // stopped so the new process can bind that port.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                Url = "http://127.0.0.1:" + port + "/";
                // Starts JiraServer.exe from the test output folder under mono, with the port as
                // its only argument, and redirects both standard streams for the start and stop
                // handshake.
                _Process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JiraServer.exe") + "\" " + port)
                    { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
                // The process's first output line is read before any request is sent to it.
                _Process.StandardOutput.ReadLine();
                using (var client = new WebClient())
                {
                    // HTTP Basic authentication: the base64 form of user and password joined by a
                    // colon.
                    client.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:admin"));
                    client.Headers["Content-Type"] = "application/json";
                    // Creates the single project with the given key, named "Project " plus the
                    // key; the wizard later picks it by that text and CreateJiraSync stores the
                    // same name.
                    client.UploadString(Url + "rest/api/2/project", "POST", new JObject { ["key"] = _projectKey, ["name"] = "Project " + _projectKey }.ToString());
                }
            }

            public string Url { get; }

            public void Dispose()
            {
                // An empty line on standard input asks the process to stop. If it has not exited
                // within 10000 ms it is killed, so a test cannot hang here.
                _Process.StandardInput.WriteLine();
                if (!_Process.WaitForExit(10000))
                {
                    _Process.Kill();
                }
            }
        }

        /// <summary>Types into an editor and leaves it, which writes the value into its binding.</summary>
        private static void Enter(BaseEdit _edit, object _value)
        {
            _edit.EditValue = _value;
            // Setting EditValue alone does not run validation; DoValidate runs it the way leaving
            // the editor would.
            _edit.DoValidate();
        }

        /// <summary>Picks the entry of a drop-down whose text starts with the given text.</summary>
        private static void Choose(ImageComboBoxEdit _edit, string _text)
        {
            // FindIndex returns -1 when no description starts with the text, and -1 clears the
            // selection instead of throwing. StartsWith is case-sensitive and culture-sensitive.
            _edit.SelectedIndex = _edit.Properties.Items.Cast<DevExpress.XtraEditors.Controls.ImageComboBoxItem>().ToList().FindIndex(i => i.Description.StartsWith(_text));
        }

        /// <summary>Waits until the wizard lets the user on, then goes on.</summary>
        private static void Next(Form _wizard)
        {
            Button next = ClientUi.Button(_wizard, "Next >");
            // Clicking a disabled button does nothing, so the helper waits until the page enables
            // Next.
            ClientUi.WaitFor(() => next.Enabled);
            next.PerformClick();
        }

        /// <summary>
        /// Single fails unless the wizard holds exactly one control of type T.
        /// </summary>
        private static T Page<T>(Form _wizard) where T : Control => ClientUi.All<T>(_wizard).Single();

        [Fact]
        public void NewSyncWizardSavesAJiraSyncThroughEveryPage()
        {
            Assert.True(_Server.Login());
            // This sync only provides a name that is already taken; the completion page must
            // refuse that name.
            string taken = CreateSyncs(false)[0];
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            string projectName = "Wizard " + Guid.NewGuid();
            int projectId = projects.CreateProject(projectName, 0, false, false).ProjectId;
            int folderId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Synced" });
            string name = "Wizard sync " + Guid.NewGuid();
            // Collects the text of each message box answered during the walk; the final
            // Assert.Single expects exactly one.
            var shown = new List<string>();
            using (var jira = new Jira("WIZ"))
            {
                ClientUi.Run(() =>
                {
                    using (FormSyncBrowser browser = OpenBrowser(taken))
                    {
                        // The whole wizard walk runs inside this handler, which is armed before
                        // the New Sync click further down opens the wizard.
                        ClientUi.WhenShown(f => f is NewSyncWizardForm, wizard =>
                        {
                            // The first Next leaves the wizard's opening page; the credentials
                            // page comes after it.
                            Next(wizard);
                            var credentials = Page<WizardJiraPage1Credentials>(wizard);
                            Enter(ClientUi.Field<TextEdit>(credentials, "_TextEditServerUri"), jira.Url);
                            Enter(ClientUi.Field<TextEdit>(credentials, "_TextEditUser"), "admin");
                            Enter(ClientUi.Field<TextEdit>(credentials, "_TextEditPassword"), "admin");
                            Next(wizard);
                            // These two clicks pass the credentials page and the page after it,
                            // landing on the project page.
                            Next(wizard);
                            var project = Page<WizardJiraPage3Project>(wizard);
                            Choose(ClientUi.Field<ImageComboBoxEdit>(project, "_ComboBoxEditJiraProject"), "Project WIZ");
                            Choose(ClientUi.Field<ImageComboBoxEdit>(project, "_ComboBoxJiraIssueType"), "Task");
                            Choose(ClientUi.Field<ImageComboBoxEdit>(project, "_ComboBoxItemType"), "Requirement");
                            Choose(ClientUi.Field<ImageComboBoxEdit>(project, "_ComboBoxAquaProject"), projectName);
                            TreeList folders = ClientUi.Field<TreeList>(ClientUi.Field<Control>(project, "_ProjectTreePopup"), "_TreeListProjects");
                            // The folder tree sits in a popup, which is opened before a node is
                            // focused in it.
                            ClientUi.Field<PopupContainerEdit>(project, "_PopupContainerTree").ShowPopup();
                            // All flattens the tree; this project has only one folder named
                            // "Synced".
                            folders.FocusedNode = All(folders.Nodes).First(n => (string)n["Name"] == "Synced");
                            // Arms an OK answer for the next message box and records its text in
                            // shown.
                            ClientUi.AnswerMessageBox("OK", shown);
                            Choose(ClientUi.Field<ImageComboBoxEdit>(project, "_ComboBoxAquaUser"), ServerFixture.UserName);
                            // Jira project, field and value mappings as the wizard suggests them.
                            for (int page = 4; page <= 7; page++)
                            {
                                // Four clicks go from page 3 to page 7, the value mappings page
                                // that is read just below.
                                Next(wizard);
                            }
                            // A value's drop-down opened and left without a choice keeps the value it had.
                            DataGridView values = Grid(ClientUi.Field<Control>(Page<WizardJiraPage7Dictionaries>(wizard), "_GridControlDictionaryMapping"));
                            // Clicks 20 by 8 pixels inside the top-left corner of row 0, column 1,
                            // which opens that value's drop-down.
                            ClientUi.Click(values, values.GetCellDisplayRectangle(1, 0, false).Location + new System.Drawing.Size(20, 8));
                            // A real click on Next, not PerformClick, so the open drop-down is
                            // left the way a user would leave it.
                            ClientUi.Click(ClientUi.Button(wizard, "Next >"));
                            var completion = Page<WizardJiraPage9Completion>(wizard);
                            Button finish = ClientUi.Button(wizard, "Finish");
                            Enter(ClientUi.Field<TextEdit>(completion, "_TextEditSyncName"), taken);
                            // Finish stays disabled while the typed name belongs to an existing
                            // sync.
                            ClientUi.WaitFor(() => !finish.Enabled);
                            Enter(ClientUi.Field<TextEdit>(completion, "_TextEditSyncName"), name);
                            ClientUi.WaitFor(() => finish.Enabled);
                            finish.PerformClick();
                        });
                        // A null name clicks no row, because New Sync does not need a selection.
                        ClickOnSync(browser, null, "_WindowsUIButtonNewSync");
                        // The browser lists the new sync once the wizard has closed.
                        Assert.Contains(name, Rows(browser));
                    }
                });
            }
            Assert.Single(shown);
            SyncModuleConfiguration saved = Sync(name);
            // The sync is saved into the project and folder picked in the popup, not into the
            // project of the taken sync.
            Assert.Equal(new[] { projectId, folderId }, new[] { saved.ProjectId.Value, saved.FolderId });
            JiraSyncConfiguration configuration = JiraSyncConfiguration.FromXml(saved.ConfigurationXml);
            Assert.Equal("WIZ", configuration.JiraProjectKey);
            Assert.Equal(ServerFixture.UserName, configuration.AquaUserLogin);
            Assert.Equal(ObjectType.Requirement, configuration.JiraIssueTypeSyncConfiguration.aquaObjectType);
            Assert.Contains(configuration.JiraIssueTypeSyncConfiguration.FieldMappings, m => m.JiraItemFieldId == "summary" && m.AquaItemFieldProperty == "Name");
        }

        /// <summary>
        /// A paused sync of the Jira project's tasks with requirements of a project of its own,
        /// names with summaries, made through the services.
        /// </summary>
        private string CreateJiraSync(Jira _jira, string _projectKey, params JiraFieldMapping[] _more)
        {
            // The server URL points at the Jira process, so the wizard can load projects and
            // fields from it when the sync is edited.
            var configuration = new JiraSyncConfiguration { AquaUserLogin = ServerFixture.UserName, JiraServer = _jira.Url, JiraProjectKey = _projectKey,
                JiraProjectName = "Project " + _projectKey, JiraLogin = "admin", JiraPassword = "admin" };
            configuration.JiraIssueTypeSyncConfiguration.aquaObjectType = ObjectType.Requirement;
            configuration.JiraIssueTypeSyncConfiguration.JiraIssueTypeId = 3;
            configuration.JiraIssueTypeSyncConfiguration.JiraIssueTypeName = "Task";
            configuration.JiraIssueTypeSyncConfiguration.FieldMappings.Add(new JiraFieldMapping { AquaItemFieldProperty = "Name", JiraItemFieldId = "summary",
                JiraItemFieldName = "Summary", FieldSyncDirection = JiraFieldSyncDirection.Bidirectional });
            // Extra mappings are appended after the summary-to-Name mapping.
            configuration.JiraIssueTypeSyncConfiguration.FieldMappings.AddRange(_more);
            // Passing false creates the sync paused.
            return CreateSyncs(configuration.ToXml(), false)[0];
        }

        [Fact]
        public void CopiedJiraSyncGoesToAnotherProjectOnceRenamed()
        {
            Assert.True(_Server.Login());
            using (var jira = new Jira("CPY"))
            {
                string name = CreateJiraSync(jira, "CPY");
                // This sync exists only to supply a second project with its own "Synced" folder;
                // the project has the sync's name, so Choose can pick it by that name.
                string target = CreateSyncs(false)[0];
                int targetProjectId = Sync(target).ProjectId.Value;
                string copy = "Copy " + Guid.NewGuid();
                // Set inside the dialog handler and asserted after the UI has closed.
                bool refused = false;
                ClientUi.Run(() =>
                {
                    using (FormSyncBrowser browser = OpenBrowser(name))
                    {
                        ClientUi.WhenShown(f => f is FormCopySyncConfiguration, dialog =>
                        {
                            var content = ClientUi.Field<Control>(dialog, "_CopyDialogContent");
                            Button save = ClientUi.Field<SimpleButton>(dialog, "_SimpleButtonSave");
                            Choose(ClientUi.Field<ImageComboBoxEdit>(content, "_ComboBoxAquaProject"), target);
                            TreeList folders = ClientUi.Field<TreeList>(ClientUi.Field<Control>(content, "_ProjectTreePopup"), "_TreeListProjects");
                            ClientUi.Field<PopupContainerEdit>(content, "_PopupContainerTree").ShowPopup();
                            folders.FocusedNode = All(folders.Nodes).First(n => (string)n["Name"] == "Synced");
                            Choose(ClientUi.Field<ImageComboBoxEdit>(content, "_ComboBoxAquaUser"), ServerFixture.UserName);
                            // The copy still has the name of its original.
                            refused = !save.Enabled;
                            ClientUi.Click(ClientUi.Field<TextEdit>(content, "_TextEditSyncName"));
                            ClientUi.Key(dialog, Keys.End);
                            // Deletes the whole name one backspace at a time before typing; "Sync
                            // " plus a 36-character Guid makes 41 backspaces.
                            ClientUi.Type(dialog, new string('\b', name.Length) + copy);
                            // Tab leaves the field, so the new name is validated before Save is
                            // awaited.
                            ClientUi.Key(dialog, Keys.Tab);
                            ClientUi.WaitFor(() => save.Enabled);
                            ClientUi.Click(save);
                        });
                        ClickOnSync(browser, name, "_WindowsUIButtonCopySync");
                        Assert.Contains(copy, Rows(browser));
                    }
                });
                Assert.True(refused);
                SyncModuleConfiguration saved = Sync(copy);
                Assert.Equal(new[] { targetProjectId, Sync(target).FolderId }, new[] { saved.ProjectId.Value, saved.FolderId });
                // The copy is paused even though its settings come from the original.
                Assert.False(saved.Active);
                JiraSyncConfiguration configuration = JiraSyncConfiguration.FromXml(saved.ConfigurationXml);
                Assert.Equal(new[] { "CPY", ServerFixture.UserName }, new[] { configuration.JiraProjectKey, configuration.AquaUserLogin });
                // Copying leaves the original sync in place.
                Assert.NotNull(Sync(name));
            }
        }

        [Fact]
        public void EditedJiraSyncComesBackReadableAndKeepsItsProjects()
        {
            Assert.True(_Server.Login());
            using (var jira = new Jira("EDT"))
            {
                string name = CreateJiraSync(jira, "EDT");
                // Project and folder are recorded before editing so the test can check afterwards
                // that the edit kept them.
                int projectId = Sync(name).ProjectId.Value;
                int folderId = Sync(name).FolderId;
                ClientUi.Run(() =>
                {
                    using (FormSyncBrowser browser = OpenBrowser(name))
                    {
                        ClientUi.WhenShown(f => f is NewSyncWizardForm, wizard =>
                        {
                            // The edit wizard opens on the credentials page with the stored server
                            // URL filled in, so no Next click comes first here.
                            Assert.Equal(jira.Url, ClientUi.Field<TextEdit>(Page<WizardJiraPage1Credentials>(wizard), "_TextEditServerUri").Text);
                            Next(wizard);
                            Next(wizard);
                            var project = Page<WizardJiraPage3Project>(wizard);
                            foreach (string combo in new[] { "_ComboBoxEditJiraProject", "_ComboBoxAquaProject" })
                            {
                                // While a sync is edited, neither the Jira project nor the aqua
                                // project can be changed.
                                Assert.True(ClientUi.Field<ImageComboBoxEdit>(project, combo).Properties.ReadOnly);
                            }
                            Assert.StartsWith("Project EDT", ClientUi.Field<ImageComboBoxEdit>(project, "_ComboBoxEditJiraProject").Text);
                            // Matches the sync name because CreateSyncs named the project after
                            // the sync.
                            Assert.Equal(name, ClientUi.Field<ImageComboBoxEdit>(project, "_ComboBoxAquaProject").Text);
                            // Three clicks go from page 3 to page 6, the field mappings page.
                            for (int page = 4; page <= 6; page++)
                            {
                                Next(wizard);
                            }
                            // Each row of the field mappings names its Jira field.
                            var mappings = Page<WizardJiraPage6FieldMappings>(wizard);
                            Assert.Contains("Assignee (assignee)", Enumerable.Range(0, Grid(mappings).RowCount).Select(row => Cell(mappings, row, "Jira Field")));
                            Next(wizard);
                            // Two clicks from the field mappings page reach the completion page.
                            Next(wizard);
                            // The interval nudged by its spin button, then typed over and left by Tab.
                            var interval = ClientUi.Field<SpinEdit>(Page<WizardJiraPage9Completion>(wizard), "_SpinEditInterval");
                            // The point 5 pixels from the right edge and 4 from the top lies on
                            // the spin button.
                            ClientUi.Click(interval, new System.Drawing.Point(interval.Width - 5, 4));
                            ClientUi.Key(wizard, Keys.End);
                            // After End, two backspaces clear a two-digit value; the final
                            // assertion expects exactly 120.
                            ClientUi.Type(wizard, "\b\b120");
                            ClientUi.Key(wizard, Keys.Tab);
                            ClientUi.Click(ClientUi.Button(wizard, "Finish"));
                        });
                        ClickOnSync(browser, name, "_WindowsUIButtonEditSync");
                    }
                });
                SyncModuleConfiguration saved = Sync(name);
                // Only the interval changes; project and folder stay the same.
                Assert.Equal(new[] { 120, projectId, folderId }, new[] { saved.SyncInterval, saved.ProjectId.Value, saved.FolderId });
                JiraSyncConfiguration savedConfiguration = JiraSyncConfiguration.FromXml(saved.ConfigurationXml);
                Assert.Equal(new[] { "EDT", ServerFixture.UserName }, new[] { savedConfiguration.JiraProjectKey, savedConfiguration.AquaUserLogin });
                Assert.Contains(savedConfiguration.JiraIssueTypeSyncConfiguration.FieldMappings, m => m.JiraItemFieldId == "summary" && m.AquaItemFieldProperty == "Name");
            }
        }

        /// <summary>
        /// A status mapping saved without value mappings (as the save writes one when it has none
        /// to write) opens in the value mappings page, each Jira status not mapped.
        /// </summary>
        [Fact]
        public void EditedJiraSyncOpensAStatusMappingSavedWithoutValues()
        {
            Assert.True(_Server.Login());
            using (var jira = new Jira("NOV"))
            {
                // A status mapping toward aqua only, with no value mappings added.
                string name = CreateJiraSync(jira, "NOV", new JiraFieldMapping { AquaItemFieldProperty = "Status", JiraItemFieldId = "status",
                    JiraItemFieldName = "Status", FieldSyncDirection = JiraFieldSyncDirection.ToAquaOnly });
                ClientUi.Run(() =>
                {
                    using (FormSyncBrowser browser = OpenBrowser(name))
                    {
                        ClientUi.WhenShown(f => f is NewSyncWizardForm, wizard =>
                        {
                            // Six clicks from the credentials page reach page 7, the value
                            // mappings page.
                            for (int page = 1; page <= 6; page++)
                            {
                                Next(wizard);
                            }
                            var values = ClientUi.Field<Control>(Page<WizardJiraPage7Dictionaries>(wizard), "_GridControlDictionaryMapping");
                            // The Jira statuses come from the Jira process, in the order it
                            // reports them.
                            Assert.Equal(new[] { "Open", "In Progress", "Resolved", "Closed" }, Enumerable.Range(0, Grid(values).RowCount).Select(row => Cell(values, row, "Jira Field Value")));
                            // With no value mappings saved, every row shows the not-mapped entry.
                            Assert.All(Enumerable.Range(0, Grid(values).RowCount), row => Assert.Equal("(not mapped)", Cell(values, row, "aqua Field Value")));
                            Next(wizard);
                            ClientUi.Click(ClientUi.Button(wizard, "Finish"));
                        });
                        ClickOnSync(browser, name, "_WindowsUIButtonEditSync");
                    }
                });
            }
        }

        /// <summary>
        /// A Jira field paired with an aqua field where one side is read-only syncs into the
        /// writable side: Jira's creation date into aqua, an aqua field that cannot be written
        /// into Jira's due date.
        /// </summary>
        [Fact]
        public void FieldMappingWithAReadOnlySideSyncsIntoTheWritableSide()
        {
            var created = new DoJiraFieldMappingEdit(new Field("created", "Created", Field.Type.System, null), false);
            var dueDate = new DoJiraFieldMappingEdit(new Field("duedate", "Due Date", Field.Type.System, null), false);
            // Jira's creation date paired with a writable aqua date gives ToAquaOnly; the due date
            // paired with a read-only aqua date gives ToJiraOnly.
            Assert.Equal(JiraFieldSyncDirection.ToAquaOnly, JiraConfigurationHelper.ValidMappingDirection(created, new MappingAquaFieldHolder { FieldCategory = JiraFieldCategory.DateTime }));
            Assert.Equal(JiraFieldSyncDirection.ToJiraOnly, JiraConfigurationHelper.ValidMappingDirection(dueDate, new MappingAquaFieldHolder { FieldCategory = JiraFieldCategory.DateTime, ReadOnly = true }));
        }

        /// <summary>
        /// Depth-first traversal: each node comes before its children, and the recursion reaches
        /// every level.
        /// </summary>
        private static IEnumerable<TreeListNode> All(IEnumerable<TreeListNode> _nodes) => _nodes.SelectMany(n => new[] { n }.Concat(All(n.Nodes)));

        [Fact]
        public void LoginFormRefusesAWrongPasswordAndLogsInWithTheRightOne()
        {
            ClientUi.Run(() =>
            {
                using (var login = new SimpleLogin())
                {
                    login.Show();
                    ClientUi.Field<TextEdit>(login, "_TextEditUser").EditValue = ServerFixture.UserName;
                    ClientUi.Field<TextEdit>(login, "_TextEditPassword").EditValue = "wrong";
                    ClientUi.Field<TextEdit>(login, "_TextEditServer").EditValue = "127.0.0.1";
                    // The login goes to the fixture's server on loopback, at the port the fixture
                    // uses.
                    ClientUi.Field<SpinEdit>(login, "_SpinEditPort").EditValue = _Server.Port;

                    var shown = new List<string>();
                    // The wrong password must produce exactly one message box, which is answered
                    // with OK.
                    ClientUi.AnswerMessageBox("OK", shown);
                    ClientUi.Field<SimpleButton>(login, "_SimpleButtonLogin").PerformClick();
                    Assert.Single(shown);
                    Assert.False(login.LoggedIn);
                    // A refused login leaves the form open for another try.
                    Assert.True(login.Visible);

                    ClientUi.Field<TextEdit>(login, "_TextEditPassword").EditValue = ServerFixture.Password;
                    ClientUi.Field<SimpleButton>(login, "_SimpleButtonLogin").PerformClick();
                    Assert.True(login.LoggedIn);
                    Assert.Equal(DialogResult.OK, login.DialogResult);
                    // A successful login sets the client's current user.
                    Assert.Equal(ServerFixture.UserName, SecurityManager.CurrentUser.UserName);
                }
            });
        }

        [Fact]
        public void SyncBrowserListsTheVisibleSyncsWithTheirModuleType()
        {
            Assert.True(_Server.Login());
            string[] names = CreateSyncs(true, false);
            ClientUi.Run(() =>
            {
                // The browser is opened once the second of the two names is listed.
                using (FormSyncBrowser browser = OpenBrowser(names[1]))
                {
                    foreach (string name in names)
                    {
                        int row = Rows(browser).IndexOf(name);
                        Assert.Equal("Jira Rest", Cell(browser, row, "Sync Type"));
                        // "Local Path" ends with the sync's folder, named "Synced" by CreateSyncs.
                        Assert.EndsWith("Synced", Cell(browser, row, "Local Path"));
                    }
                }
            });
        }

        [Fact]
        public void SyncBrowserActivatesAndPausesSyncs()
        {
            Assert.True(_Server.Login());
            // One paused and one active sync, so each click checks one direction of the toggle.
            string[] names = CreateSyncs(false, true);
            ClientUi.Run(() =>
            {
                using (FormSyncBrowser browser = OpenBrowser(names[1]))
                {
                    ClickOnSync(browser, names[0], "_WindowsUIButtonToggleActiveSync");
                    ClickOnSync(browser, names[1], "_WindowsUIButtonToggleActiveSync");
                }
            });
            // Each click flipped its sync: the paused one is now active and the active one paused.
            Assert.True(Sync(names[0]).Active);
            Assert.False(Sync(names[1]).Active);
        }

        [Fact]
        public void SyncBrowserDeletesAPausedSyncButNotAnActiveOne()
        {
            Assert.True(_Server.Login());
            string[] names = CreateSyncs(false, true);
            var shown = new List<string>();
            ClientUi.Run(() =>
            {
                using (FormSyncBrowser browser = OpenBrowser(names[1]))
                {
                    ClientUi.AnswerMessageBox("OK", shown);
                    // The paused sync is deleted and leaves the list.
                    ClickOnSync(browser, names[0], "_WindowsUIButtonDeleteSync");
                    Assert.DoesNotContain(names[0], Rows(browser));

                    ClientUi.AnswerMessageBox("OK", shown);
                    // The active sync is refused and stays in the list; one message box comes from
                    // each of the two clicks.
                    ClickOnSync(browser, names[1], "_WindowsUIButtonDeleteSync");
                    Assert.Contains(names[1], Rows(browser));
                }
            });
            Assert.Equal(2, shown.Count);
            Assert.Null(Sync(names[0]));
            Assert.NotNull(Sync(names[1]));
        }

        [Fact]
        public void SyncErrorsListTheFailedItemsAndMergeTheCheckedOnesByForce()
        {
            Assert.True(_Server.Login());
            string name = CreateSyncs(false)[0];
            // Three failed items for this sync, expected as three rows in the errors form.
            _Server.Server.AddFailedItems(name, "1", "2", "3");
            var shown = new List<string>();
            ClientUi.Run(() =>
            {
                using (FormSyncBrowser browser = OpenBrowser(name))
                {
                    ClickOnSync(browser, name, "_WindowsUIButtonShowErrors");
                    // The errors form is found by its title, which ends with the sync's name.
                    using (Form errors = Application.OpenForms.OfType<FormSyncErrors>().Single(f => f.Text.EndsWith(name)))
                    {
                        ClientUi.WaitFor(() => Grid(errors).RowCount == 3);
                        ClientUi.AnswerMessageBox("OK", shown);
                        // Clicked with nothing checked, this shows the message box counted later
                        // by Assert.Single.
                        ClientUi.Button(errors, "Force Merge").PerformClick();

                        DataGridView grid = Grid(errors);
                        grid.Rows[0].Cells[0].Value = true;
                        // Rows 0 and 2 are checked, so two of the three items get flagged.
                        grid.Rows[2].Cells[0].Value = true;
                        // The confirmation dialog is accepted through its AcceptButton.
                        ClientUi.WhenShown(f => f is FormForceMergeLegacy, f => ((Button)f.AcceptButton).PerformClick());
                        ClientUi.Button(errors, "Force Merge").PerformClick();
                    }
                }
            });
            Assert.Single(shown);
            IList<FailedSynchronizationItem> items = Syncs.GetFailedSynchronizationItems(name, 10);
            // Only the two checked items are flagged, out of the 10 the query allows.
            Assert.Equal(2, items.Count(i => i.ForceMerge));
        }

        [Fact]
        public void ForceMergeOfASyncLeavesTheFailedItemsOfAnotherSync()
        {
            Assert.True(_Server.Login());
            string[] names = CreateSyncs(false, false);
            _Server.Server.AddFailedItems(names[0], "1");
            _Server.Server.AddFailedItems(names[1], "2");
            int own = Syncs.GetFailedSynchronizationItems(names[0], 10).Single().Id;
            int other = Syncs.GetFailedSynchronizationItems(names[1], 10).Single().Id;

            // Passes one id of each sync, but under the first sync's name.
            Syncs.ForceMergeOfFailedSynchronizationItems(names[0], new List<int> { own, other });

            Assert.True(Syncs.GetFailedSynchronizationItems(names[0], 10).Single().ForceMerge);
            // The other sync's item stays unflagged, so ids of another sync are ignored.
            Assert.False(Syncs.GetFailedSynchronizationItems(names[1], 10).Single().ForceMerge);
        }
    
        [Fact]
        public void ASlowServerCallShowsTheWaitDialogUntilItIsDone()
        {
            Assert.True(_Server.Login());
            ClientUi.Run(() =>
            {
                bool shown = false;
                ClientUi.WhenShown(f => f is RemoteCallDialog, f => shown = true);
                IList<SyncModuleType> types = RemoteCall.Execute(() =>
                {
                    // A server busy until the user has been shown that it is.
                    SpinWait.SpinUntil(() => shown, 20000);
                    return InterfaceManager.SyncConfigurationManager.GetAvaliableModuleTypes();
                });
                // True only if the dialog appeared while the call was still running.
                Assert.True(shown);
                Assert.Contains(types, t => t.Name == "Jira Rest");
                // The wait dialog closes once the call returns.
                Assert.Empty(Application.OpenForms.OfType<RemoteCallDialog>());
            });
        }

        /// <summary>
        /// The program as its user starts it: the login form first, the browser behind it with the
        /// session kept alive; an error nobody expected (the errors of a sync deleted since the list
        /// was read) is reported in its dialog, which copies the details; on exit it logs out.
        /// </summary>
        [Fact]
        public void ProgramKeepsTheSessionAliveReportsUnexpectedErrorsAndLogsOutOnExit()
        {
            Assert.True(_Server.Login());
            string name = CreateSyncs(false)[0];
            // MaxValue keeps the activity wait below from passing before the login time is
            // recorded.
            DateTime loggedIn = DateTime.MaxValue;
            string copied = null;
            ClientUi.Run(() =>
            {
                ClientUi.WhenShown(f => f is SimpleLogin, login =>
                {
                    ClientUi.Field<TextEdit>(login, "_TextEditUser").EditValue = ServerFixture.UserName;
                    ClientUi.Field<TextEdit>(login, "_TextEditPassword").EditValue = ServerFixture.Password;
                    ClientUi.Field<TextEdit>(login, "_TextEditServer").EditValue = "127.0.0.1";
                    ClientUi.Field<SpinEdit>(login, "_SpinEditPort").EditValue = _Server.Port;
                    ClientUi.Field<SimpleButton>(login, "_SimpleButtonLogin").PerformClick();
                    loggedIn = DateTime.Now;
                });
                ClientUi.WhenShown(f => f is FormSyncBrowser, f =>
                {
                    var browser = (FormSyncBrowser)f;
                    ClientUi.WaitFor(() => Rows(browser).Contains(name));
                    // Deletes the sync behind the browser's back, so opening its errors later
                    // fails in a way the client does not expect.
                    Syncs.DeleteSync(Sync(name).Id);
                    // Armed before the click that raises the error; it checks the copy box,
                    // confirms, and reads the clipboard.
                    ClientUi.WhenShown(p => p is FormUnexpectedProblem, problem =>
                    {
                        ClientUi.Field<CheckEdit>(problem, "_CheckEditCopyToClipboard").Checked = true;
                        ClientUi.Field<SimpleButton>(problem, "_SimpleButtonOK").PerformClick();
                        copied = Clipboard.GetText();
                    });
                    ClientUi.Input(() => ClickOnSync(browser, name, "_WindowsUIButtonShowErrors"));
                    // The browser handler waits here until the problem dialog has been answered.
                    ClientUi.WaitFor(() => copied != null);
                    // Exactly one error was recorded, the one from the deleted sync.
                    Assert.Single(ClientUi.TakeErrors());
                    Application.OpenForms.OfType<FormSyncErrors>().Single(e => e.Text.EndsWith(name)).Close();

                    var users = _Server.Service<UserManager>("UserManager.soap");
                    // Waits until the server records activity after the login time, which shows
                    // the session is being kept alive.
                    ClientUi.WaitFor(() => users.GetAllUsersLastActivityInfo().Single(u => u.UserId == SecurityManager.CurrentUser.Id).LastActivity > loggedIn);
                    // Closing the browser ends Main.
                    browser.Close();
                });
                // Main is private and static, so it is reached by reflection and run as the
                // program would start.
                Type.GetType("aquaSyncConfiguration.Program, aquaSyncConfiguration").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            });
            // The copied details name an exception.
            Assert.Contains("Exception", copied);
            InterfaceManager.SetSession();
            // A keep-alive is now refused with PermissionException, which shows that exiting the
            // program logged the session out.
            Assert.Throws<PermissionException>(() => InterfaceManager.UserManager.KeepAlive());
        }
    }
}
