/*
 * Tests that sign in through the shared server fixture, make fresh requirements with TestItems and
 * check links between them through the remoting services. They cover dependencies and how they
 * follow the parent hierarchy, lookup of items by GUID, relations to items outside the server, and
 * screenshots embedded in descriptions and posts. Each test gets its own project, because
 * TestItems.Project adds a new GUID to the project name. So one test's items never show up in
 * another test's queries, and exact counts such as Count == 2 stay valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Discussions;
using aqua.Dto.Relations;
using aqua.Dto.Requirements;
using aqua.Dto.Tree;
using aqua.Exceptions;
using aqua.Utils;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// Links between items made and read over remoting: dependencies, relations to external items,
    /// screenshots in item texts.
    /// </summary>
    [Collection("Server")]
    public class ItemLinksTest
    {
        /// <summary>
        /// Fixture shared by every class in the "Server" collection; each test calls Login on it
        /// before it asks for any service.
        /// </summary>
        private readonly ServerFixture _Server;

        /// <summary>
        /// xUnit passes in the collection's single fixture instance.
        /// </summary>
        public ItemLinksTest(ServerFixture _server)
        {
            _Server = _server;
        }

        [Fact]
        public void DependenciesLinkItemsBothWaysAndFollowTheHierarchy()
        {
            Assert.True(_Server.Login());
            // ids[0], ids[1] and ids[2] are three new requirements in one new project.
            int[] ids = TestItems.Requirements(_Server, "Dependencies", 3);
            var dependencies = _Server.Service<DependencyManager>("DependencyManager.soap");

            // A duplication link with ids[0] as ItemA and ids[1] as ItemB, saved from a Dependency
            // whose items carry only their ids.
            dependencies.SaveDependency(new Dependency { ItemA = new aquaThinBaseObject { Id = ids[0] }, ItemB = new aquaThinBaseObject { Id = ids[1] }, DependencyType = DependencyType.Duplication });
            // Here the ids, as strings, stand in for GUIDs, giving a cause link with ids[2] as
            // ItemA and ids[0] as ItemB.
            dependencies.CreateDependencyByGUID(ids[2].ToString(), ids[0].ToString(), DependencyType.IsCausedBy);
            // Linking an item to itself returns null, and the count below shows that nothing was
            // stored.
            Assert.Null(dependencies.CreateDependencyByGUID(ids[0].ToString(), ids[0].ToString(), DependencyType.IsCausedBy));

            // ids[0] takes part in two links: the duplication with ids[1] and the cause link from
            // ids[2].
            Assert.Equal(2, dependencies.GetDependencyInfoByObject(ids[0]).Count);
            // From ids[1] only the duplication is seen, and ids[0] is still its ItemA.
            Assert.Equal(ids[0], dependencies.GetFirstLevelDependencyInfoByObject(ids[1]).Single().ItemA.Id);

            // The arguments are given in the reverse order of the saved link, yet the link goes
            // away, leaving only the ids[2] link on ids[0] and none on ids[1].
            dependencies.DeleteDependencyBidirectional(ids[1], ids[0]);
            Assert.Equal(ids[2], dependencies.GetDependencyInfoByObject(ids[0]).Single().ItemA.Id);
            Assert.Empty(dependencies.GetDependencyInfoByObject(ids[1]));

            // ids[1] and ids[2] become children of ids[0].
            _Server.Service<RequirementManager>("RequirementManager.soap").SetParentRequirement(new List<int> { ids[1], ids[2] }, ids[0]);
            // Asked from one child, the hierarchy info lists both siblings, each as a link from
            // the parent ids[0].
            IList<Dependency> hierarchy = dependencies.GetRequirementHierarchyDependencyInfo(ids[1]);
            Assert.All(hierarchy, d => Assert.Equal(ids[0], d.ItemA.Id));
            // Sorted because the test does not rely on the order in which the service returns the
            // links.
            Assert.Equal(new[] { ids[1], ids[2] }, hierarchy.Select(d => d.ItemB.Id).OrderBy(id => id));
        }

        [Fact]
        public void ItemsAreFoundByTheirGuid()
        {
            Assert.True(_Server.Login());
            int[] ids = TestItems.Requirements(_Server, "Guids", 2);
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            // GUID of each requirement, in the same order as ids.
            string[] guids = ids.Select(id => requirements.GetRequirementById(id).Guid).ToArray();

            // Each GUID maps back to its own id; Select keeps the order, so the arrays line up.
            Assert.Equal(ids, guids.Select(guid => _Server.Service<BaseObjectManager>("BaseObjectManager.soap").GetIdForBaseObjectGUID(guid)));
            // ItemA and ItemB follow the order of the GUID arguments.
            Dependency dependency = _Server.Service<DependencyManager>("DependencyManager.soap").CreateDependencyByGUID(guids[0], guids[1], DependencyType.Duplication);
            Assert.Equal(new[] { ids[0], ids[1] }, new[] { dependency.ItemA.Id, dependency.ItemB.Id });
        }

        [Fact]
        public void RelationsToExternalItemsAreMadeReadAndDeleted()
        {
            Assert.True(_Server.Login());
            int[] ids = TestItems.Requirements(_Server, "Relations", 2);
            var relations = _Server.Service<RelationManager>("RelationManager.soap");
            // New random keys, so rows from earlier runs can't match the target lookups below.
            string[] targets = { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };

            // The first relation's id is kept so that this relation can be deleted later.
            int first = relations.CreateRelationBaseObjectToExternalItem(ids[0], RelationItemType.JiraIssue, targets[0]);
            relations.CreateRelationBaseObjectToExternalItem(ids[1], RelationItemType.JiraIssue, targets[1]);

            // Looked up by source, with both requirement ids passed as strings.
            IList<Relation> bySource = relations.GetRelationsBySource(RelationType.DependencyBaseObjectExternal, RelationItemType.aquaBaseObjectInstance, ids.Select(id => id.ToString()).ToList());
            Assert.Equal(targets.OrderBy(t => t), bySource.Select(r => r.TargetId).OrderBy(t => t));

            relations.DeleteRelation(first);
            // A lookup by both targets now finds only the relation of ids[1].
            Assert.Equal(ids[1].ToString(), relations.GetRelationsByTarget(RelationType.DependencyBaseObjectExternal, RelationItemType.JiraIssue, targets).Single().SourceId);
            // Deleting an id that is already gone throws rather than passing silently.
            Assert.Throws<ObjectNotFoundException>(() => relations.DeleteRelation(first));
        }

        [Fact]
        public void ScreenShotsInItemTextsAreReadBackByItem()
        {
            Assert.True(_Server.Login());
            // Two different 16-byte images.
            var images = new[] { Guid.NewGuid().ToByteArray(), Guid.NewGuid().ToByteArray() };
            // The third item shows the first item's image again: the one stored image is listed for both.
            int[] ids = TestItems.Requirements(_Server, "Screenshots", 3, (i, requirement) =>
            {
                // Every description is the same RTF with an embedded local screenshot marker.
                requirement.Description = @"{\rtf1 Shown {\*\aqualocalscreenshot 0}}";
                // i % 2 gives images 0, 1, 0 for i = 0, 1, 2, and each screenshot carries the MD5
                // of its bytes.
                requirement.ScreenShots.Add(new ScreenShot { Image = images[i % 2], CheckSum = HashUtil.GetCorrectMD5Hash(images[i % 2]), FileName = "shot" + i, FileExtension = ".png" });
            });
            var attachments = _Server.Service<AttachmentManager>("AttachmentManager.soap");

            // Three items but two distinct images, so two infos are returned.
            IList<ScreenShotInfo> shots = attachments.GetScreenShotInfos(ids.ToList());
            Assert.Equal(2, shots.Count);
            for (int i = 0; i < 3; i++)
            {
                // Each item belongs to exactly one info; Single fails if it is in none or in both.
                ScreenShotInfo shot = shots.Single(s => s.BaseObjects.Contains(ids[i]));
                // Image is fetched by info id plus checksum and matches the bytes that were saved.
                Assert.Equal(images[i % 2], attachments.GetScreenShotImage(shot.Id, shot.CheckSum));
            }
            // The id of one info with the checksum of the other is refused.
            Assert.Throws<ObjectNotFoundException>(() => attachments.GetScreenShotImage(shots[0].Id, shots[1].CheckSum));
        }

        [Fact]
        public void ScreenShotInPostsOfTwoItemsIsListedForBoth()
        {
            Assert.True(_Server.Login());
            // One image used for both posts.
            byte[] image = Guid.NewGuid().ToByteArray();
            int[] ids = TestItems.Requirements(_Server, "Post screenshots", 2);
            var discussions = _Server.Service<DiscussionManager>("DiscussionManager.soap");

            foreach (int id in ids)
            {
                // The same post content and image are saved on each of the two items.
                discussions.SavePostBaseObject(id, new Post { Content = @"{\rtf1 See {\*\aqualocalscreenshot 0}}", ContentPlainText = "See", ScreenShots = new List<ScreenShotInfo> { new ScreenShot { Image = image, CheckSum = HashUtil.GetCorrectMD5Hash(image), FileName = "shot", FileExtension = ".png" } } });
            }
            // Each item ends up with exactly one post, and that post has exactly one screenshot
            // with the image's checksum.
            Assert.All(ids, id => Assert.Equal(HashUtil.GetCorrectMD5Hash(image), discussions.GetPostsByBaseObjectId(id).Single().ScreenShots.Single().CheckSum));
        }
    }

    /// <summary>Items that the tests make through the services.</summary>
    internal static class TestItems
    {
        /// <summary>A new project with one folder.</summary>
        public static (int ProjectId, int FolderId) Project(ServerFixture _server, string _name)
        {
            // The GUID in the name makes every call create a separate project.
            var projects = _server.Service<ProjectManager>("ProjectManager.soap");
            int projectId = projects.CreateProject(_name + " " + Guid.NewGuid(), 0, false, false).ProjectId;
            return (projectId, projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" }));
        }

        /// <summary>Requirements in a new project, each set up further by the caller if it likes.</summary>
        public static int[] Requirements(ServerFixture _server, string _name, int _count, Action<int, Requirement> _setUp = null)
        {
            // Makes a project named after _name, then fills it through the overload below.
            return Requirements(_server, Project(_server, _name), _name, _count, _setUp);
        }

        /// <summary>
        /// Saves _count requirements named "_name 0", "_name 1", … in the given project folder and
        /// returns their ids in index order; _setUp, if given, gets the index and the requirement
        /// before each save.
        /// </summary>
        public static int[] Requirements(ServerFixture _server, (int ProjectId, int FolderId) _project, string _name, int _count, Action<int, Requirement> _setUp = null)
        {
            var requirements = _server.Service<RequirementManager>("RequirementManager.soap");
            // ToArray forces the saves to happen here; without it the lazy Select would save again
            // on each enumeration.
            return Enumerable.Range(0, _count).Select(i =>
            {
                var requirement = new Requirement { Name = _name + " " + i, ProjectId = _project.ProjectId, ProjectFolderId = _project.FolderId };
                _setUp?.Invoke(i, requirement);
                // SaveRequirement returns the new item's id.
                return requirements.SaveRequirement(requirement, true);
            }).ToArray();
        }
    }
}
