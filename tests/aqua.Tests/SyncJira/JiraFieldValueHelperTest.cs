/*
 * Checks how the Jira sync helper turns Jira dictionary values into aqua field value ids and back,
 * and which unknown Jira values it reports for creation. The constructor puts a fake NHibernate
 * session into the static service locator, so Init finds no sprints and no users. Every test then
 * works on the same template of status and version values and on the two mappings held in fields.
 * A test that switches a mapping's dictionary type changes only its own copy, because xUnit builds
 * a new instance of the class for each test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using aqua.DataAccess;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Customization;
using aqua.SyncJira.Common;
using aqua.SyncJira.Common.Exceptions;
using aqua.SyncJira.Configuration;
using aqua.SyncJira.Dto;
using aqua.Utils;
using aqua.Utils.TextExtraction;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Criterion.Lambda;
using NHibernate.Impl;
using Xunit;

namespace aqua.Tests.SyncJira
{
    /// <summary>
    /// The value rules of the Jira sync (JiraFieldValueHelper) for dictionary fields: values are mapped
    /// both ways by the configured element mappings, "-1" stands for "no value" on both sides, and
    /// AutoMap dictionaries match unmapped values by name, once per sync run.
    /// </summary>
    [Collection(ServiceLocatorCollection.Name)]
    public class JiraFieldValueHelperTest
    {
        /// <summary>
        /// The helper keeps state for the run, such as the mappings it discovers, and Init resets
        /// that state.
        /// </summary>
        private readonly JiraFieldValueHelper _helper = new JiraFieldValueHelper(1, 0, "PRJ", ObjectType.Defect, typeof(Defect), new JiraUserHelper(),
            new JiraRtfHelper(null, new JiraHtmlParserService(new ScreenshotHelper()), new HtmlUtil()), new RtfHelper(), null, null, null);

        /// <summary>
        /// Status ids 13 and 14 are marked deleted. Pulling Jira "6", which is mapped to 13, fails,
        /// and the name "Rejected" never matches 14.
        /// </summary>
        private readonly ProjectTemplate _template = new ProjectTemplate
        {
            DefectTemplate = new BaseObjectTemplate
            {
                StatusFieldValueSet = Values(V(10, "New"), V(11, "In Progress"), V(12, "Done"), V(13, "Obsolete", true), V(14, "Rejected", true)),
                ItemVersionFieldValueSet = Values(V(20, "1.0"), V(21, "2.0"))
            }
        };

        // aqua New is Jira Open (1), the deleted aqua Obsolete is Jira Closed (6), no value is no value.
        private readonly JiraFieldMapping _status = Mapping("Status", "status", M(10, "1"), M(13, "6"), M(-1, "-1"));

        /// <summary>
        /// Aqua 21 ("2.0") is left unmapped here, and the drop-down test uses it both for the
        /// refused write and for the name match against Jira 101.
        /// </summary>
        private readonly JiraFieldMapping _version = Mapping("ItemVersion", "customfield_10020", M(20, "100"), M(-1, "-1"));

        public JiraFieldValueHelperTest()
        {
            // Init reads the project's sprints and users; the project has none.
            InterfaceFake<IQueryOver<Sprint, Sprint>> sprints = null;
            // sprints starts as null so the lambda can refer to its own fake. WhereRestrictionOn
            // gets a real NHibernate restriction builder over that fake, List returns no sprints,
            // and every other call returns null.
            sprints = new InterfaceFake<IQueryOver<Sprint, Sprint>>((m, a) => m.Name == "WhereRestrictionOn"
                ? new IQueryOverRestrictionBuilder<Sprint, Sprint>(sprints.Instance, ExpressionProcessor.FindMemberProjection(((LambdaExpression)a[0]).Body))
                : m.Name == "List" ? new List<Sprint>() : (object)null);
            var users = new InterfaceFake<IQuery>((m, a) => m.Name == "List" ? new List<User>() : null);
            // QueryOver leads to the sprint query and GetNamedQuery to the user query, and both
            // list nothing.
            var session = new InterfaceFake<ISession>((m, a) => m.Name == "QueryOver" ? sprints.Instance : m.Name == "GetNamedQuery" ? users.Instance : (object)null);
            var services = new ServiceCollection();
            services.AddSingleton(new InterfaceFake<INHibernateHelper>((m, a) => m.Name == "GetCurrentSession" ? session.Instance : null).Instance);
            // SetServiceProvider changes static state, which is why the class sits in the shared
            // ServiceLocator collection.
            ServiceLocator.SetServiceProvider(services.BuildServiceProvider());
            Init();
        }

        private void Init()
        {
            // Init receives the template whose value sets the mapped ids are checked against.
            // Calling it again drops the mappings discovered so far, as the AutoMap test shows.
            _helper.Init(null, _template, new User { Id = 1, UserName = "sync" }, null);
        }

        private static FieldValue V(int id, string name, bool deleted = false) => new FieldValue { Id = id, Name = name, Position = id, Deleted = deleted };

        private static FieldValueSet Values(params FieldValue[] values) => new FieldValueSet { FieldValues = values.ToList() };

        private static JiraDictionaryElementMapping M(int aquaId, string jiraId) => new JiraDictionaryElementMapping { AquaFieldValueId = aquaId, JiraFieldValueId = jiraId };

        private static JiraFieldMapping Mapping(string property, string jiraField, params JiraDictionaryElementMapping[] values) => new JiraFieldMapping
        {
            AquaItemFieldProperty = property,
            JiraItemFieldId = jiraField,
            DictionaryItemMappings = new JiraDictionaryMapping { JiraDictionaryElementMappings = values.ToList() }
        };

        /// <summary>A dictionary value as the REST client reads it from the issue JSON.</summary>
        private static Dictionary<string, object> Jira(string id, string name) => new Dictionary<string, object> { ["id"] = id, ["name"] = name };

        /// <summary>
        /// Every pull goes through the status mapping with a "status" schema, so the Jira values in
        /// these tests are status ids and names.
        /// </summary>
        private object Pull(object jiraValue) => _helper.MapJiraValueToAqua(null, _status, new JiraFieldSchema { type = "status" }, jiraValue);

        [Fact]
        public void JiraValueMapsToTheConfiguredAquaValue()
        {
            var defect = new Defect { Status = 11 };
            var status = typeof(Defect).GetProperty("Status");

            // Jira "1" maps to aqua 10, which differs from the defect's 11, so the value is set
            // and true is returned. The second pull gives 10 again, and nothing changes.
            Assert.True(_helper.SetValueInAquaIfChanged(status, defect, Pull(Jira("1", "Open"))));
            Assert.Equal(10, defect.Status);
            Assert.False(_helper.SetValueInAquaIfChanged(status, defect, Pull(Jira("1", "Open"))));
            // A null Jira value follows the -1 to -1 mapping and comes back as 0.
            Assert.Equal(0, Pull(null));
            // A mapping to an aqua value deleted since, and a Jira value without mapping, stop the item.
            Assert.Throws<JiraSyncUnexpectedValueException>(() => Pull(Jira("6", "Closed")));
            Assert.Throws<KeyNotFoundException>(() => Pull(Jira("3", "In Progress")));
        }

        [Fact]
        public void AutoMapMatchesNewJiraValuesByNameToFreeAquaValues()
        {
            _status.DictionaryItemMappings.JiraDictionaryType = JiraDictionaryType.AutoMapNewValues;

            // "In progress" finds aqua 11 "In Progress" although the case differs, because 11 is
            // neither mapped nor deleted.
            Assert.Equal(11, Pull(Jira("3", "In progress")));
            // The match is kept by Jira id for the run (the sync then saves it into the configuration).
            Assert.Equal(11, Pull(Jira("3", "Renamed")));
            // Discovered mappings are keyed by the Jira field id, here "status", and hold the pair
            // only once.
            var found = Assert.Single(_helper.DiscoveredDictionaryElementMappingsDuringSync["status"]);
            Assert.Equal(new object[] { 11, "3" }, new object[] { found.AquaFieldValueId, found.JiraFieldValueId });
            // aqua values already mapped (In Progress now, New by the configuration) or deleted are not matched again.
            Assert.Throws<KeyNotFoundException>(() => Pull(Jira("4", "In Progress")));
            Assert.Throws<KeyNotFoundException>(() => Pull(Jira("5", "New")));
            Assert.Throws<KeyNotFoundException>(() => Pull(Jira("9", "Rejected")));

            // Starting a new run with Init empties the discovered mappings.
            Init();
            Assert.Empty(_helper.DiscoveredDictionaryElementMappingsDuringSync);
        }

        [Fact]
        public void OnlyJiraValuesWithoutMappingOrNameMatchAreToBeCreatedInAqua()
        {
            // Of these five values only Jira "8" lacks both a mapping and a name match. "1" is
            // configured, "3" matches In Progress by name, null takes the -1 mapping, and "8"
            // occurs twice.
            var issues = new[] { Jira("1", "Open"), Jira("3", "In progress"), Jira("8", "Blocked"), null, Jira("8", "Blocked") }
                .Select(v => new JiraIssue { fields = new Dictionary<string, object> { ["status"] = v } }).ToList();

            // Under the default dictionary type nothing is reported, not even "8", and the out
            // value stays null.
            Assert.False(_helper.CheckForUnknownDictionaryEntries(issues, new List<JiraFieldMapping> { _status }, out var created));
            Assert.Null(created);

            _status.DictionaryItemMappings.JiraDictionaryType = JiraDictionaryType.AutoMapAndCreateNewValues;
            Assert.True(_helper.CheckForUnknownDictionaryEntries(issues, new List<JiraFieldMapping> { _status }, out created));
            // The result is keyed by the aqua property name rather than the Jira field id, and it
            // lists "8" once despite the two issues.
            Assert.Equal("Status", created.Keys.Single());
            Assert.Equal(new[] { "8" }, created["Status"].Select(e => e.id));
        }

        [Fact]
        public void EmptyJiraValuesAreNotToBeCreatedInAquaWithoutANullMapping()
        {
            // Unlike _status, this mapping has no -1 entry.
            var status = Mapping("Status", "status", M(10, "1"));
            status.DictionaryItemMappings.JiraDictionaryType = JiraDictionaryType.AutoMapAndCreateNewValues;
            var issues = new[] { null, Jira("8", "Blocked"), null }
                .Select(v => new JiraIssue { fields = new Dictionary<string, object> { ["status"] = v } }).ToList();

            Assert.True(_helper.CheckForUnknownDictionaryEntries(issues, new List<JiraFieldMapping> { status }, out var created));
            Assert.Equal(new[] { "8" }, created["Status"].Select(e => e.id));
            // With only the empty values left nothing is reported, so a null without a -1 mapping
            // never counts as a Jira value to create.
            Assert.False(_helper.CheckForUnknownDictionaryEntries(issues.Where(i => i.fields["status"] == null).ToList(), new List<JiraFieldMapping> { status }, out created));
        }

        [Fact]
        public void AquaDropDownValueMapsToTheConfiguredOrSameNamedJiraValue()
        {
            var meta = new JiraFieldMeta { schema = new JiraFieldSchema { type = "version" }, allowedValues = new List<object> { Jira("100", "1.0"), Jira("101", "2.0") } };

            // Aqua 20 reads its mapping "100", and the result is the allowed Jira entry with that
            // id.
            Assert.Equal("100", ((JiraGenericDictionaryEntry)_helper.MapAquaValueToJira(_version, meta, new Defect { ItemVersion = 20 })).id);
            // "No value" is written as 0 in the history and clears the Jira field.
            Assert.Null(_helper.MapAquaStringValueToJira(_version, meta, "0", new Defect(), null, null, null));
            // Aqua 21 has no mapping, and without AutoMap there is no name lookup, so the write is
            // refused.
            Assert.Throws<JiraSyncInvalidFieldOperationException>(() => _helper.MapAquaValueToJira(_version, meta, new Defect { ItemVersion = 21 }));

            _version.DictionaryItemMappings.JiraDictionaryType = JiraDictionaryType.AutoMapNewValues;
            // With AutoMap, the name "2.0" of aqua 21 equals the name of allowed value 101, and
            // the pair is recorded under the Jira field id "customfield_10020".
            Assert.Equal("101", ((JiraGenericDictionaryEntry)_helper.MapAquaValueToJira(_version, meta, new Defect { ItemVersion = 21 })).id);
            var found = Assert.Single(_helper.DiscoveredDictionaryElementMappingsDuringSync["customfield_10020"]);
            Assert.Equal(new object[] { 21, "101" }, new object[] { found.AquaFieldValueId, found.JiraFieldValueId });
        }

        [Fact]
        public void AquaStatusMapsToTheStatusOfAnAllowedTransition()
        {
            // Each transition id is "t" plus its target status id, so the asserted ids are those
            // of target statuses, not transitions.
            var transitions = new[] { ("1", "Open"), ("3", "In Work"), ("5", "Done") }
                .Select(s => new JiraTransition { id = "t" + s.Item1, to = new JiraStatus { id = s.Item1, name = s.Item2 } }).ToList();

            // The aqua value is passed as an id string. "10" maps to Jira "1", and a transition
            // reaches that status.
            Assert.Equal("1", _helper.MapAquaStatusValueToJira(_status, transitions, "10").id);
            // "12" (Done) has no configured mapping.
            Assert.Throws<JiraSyncInvalidFieldOperationException>(() => _helper.MapAquaStatusValueToJira(_status, transitions, "12"));

            _status.DictionaryItemMappings.JiraDictionaryType = JiraDictionaryType.AutoMapNewValues;
            // Under AutoMap, "12" resolves by name to the transition leading to status 5 "Done".
            Assert.Equal("5", _helper.MapAquaStatusValueToJira(_status, transitions, "12").id);
            // A name that is only somewhat alike ("In Work" for "In Progress") is no match.
            Assert.Throws<JiraSyncInvalidFieldOperationException>(() => _helper.MapAquaStatusValueToJira(_status, transitions, "11"));
        }
    }
}
