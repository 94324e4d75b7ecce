/*
 * Tests finding items and their records over the shared ServerFixture: name search, item history,
 * the sprint's item history, files kept per project in the document repository, and temporary
 * uploads. Each test creates its own projects and items, reads them back, and then asks for an id
 * that does not exist. The search and history calls raise ObjectNotFoundException for a missing
 * id, while a search in project -1 returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Attachments;
using aqua.Dto.TemporaryUploads;
using aqua.Exceptions;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// Finding items and what was done to them, and the files kept beside them, over remoting:
    /// search, item and sprint history, the document repository, temporary uploads.
    /// </summary>
    [Collection("Server")]
    public class ItemFindAndHistoryTest
    {
        private readonly ServerFixture _Server;

        public ItemFindAndHistoryTest(ServerFixture _server)
        {
            _Server = _server;
        }

        [Fact]
        public void SearchFindsItemsByName()
        {
            Assert.True(_Server.Login());
            // Eight hex characters of a new Guid make the word unique, so only this test's
            // requirements can match it.
            string word = "Findme" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var project = TestItems.Project(_Server, "Search");
            int[] ids = TestItems.Requirements(_Server, project, word, 2);
            TestItems.Requirements(_Server, project, "Other", 1);
            var search = _Server.Service<SearchManager>("SearchManager.soap");
            // Searching only the Name field of requirements keeps the item named "Other" out of
            // the result.
            var byName = new Dictionary<ObjectType, List<string>> { { ObjectType.Requirement, new List<string> { "Name" } } };

            IList<aquaBaseObject> found = search.Search(new[] { word }, null, null, new[] { ObjectType.Requirement }, 0, project.ProjectId, true, byName, false);
            Assert.Equal(ids, found.Select(r => r.Id).OrderBy(id => id));
            // The same search with project id -1 finds nothing.
            Assert.Empty(search.Search(new[] { word }, null, null, new[] { ObjectType.Requirement }, 0, -1, true, byName, false));
        }

        [Fact]
        public void ItemHistoryTellsOfChanges()
        {
            Assert.True(_Server.Login());
            int[] ids = TestItems.Requirements(_Server, "History", 2);
            // The dependency is created from the two ids as strings, which also writes an event
            // into both items' histories.
            _Server.Service<DependencyManager>("DependencyManager.soap").CreateDependencyByGUID(ids[0].ToString(), ids[1].ToString(), DependencyType.Duplication);
            var history = _Server.Service<HistoryManager>("HistoryManager.soap");

            // Each item's history must hold at least one entry for that item.
            Assert.All(ids, id => Assert.Contains(history.GetHistoryByObject(id, ObjectType.Requirement), e => e.ObjectId == id));
            Assert.Throws<ObjectNotFoundException>(() => history.GetHistoryByObject(-1, ObjectType.Requirement));
        }

        [Fact]
        public void SprintHistoryListsTheItemsOfTheSprint()
        {
            Assert.True(_Server.Login());
            var project = TestItems.Project(_Server, "Sprint history");
            var sprint = new Sprint { Name = "Sprint 1", ProjectId = project.ProjectId, Active = true };
            // The id returned by SaveSprint is stored on the object before the requirements
            // reference it.
            sprint.Id = _Server.Service<ProjectManager>("ProjectManager.soap").SaveSprint(sprint);
            int[] ids = TestItems.Requirements(_Server, project, "In sprint", 2, (i, requirement) => requirement.Sprint = sprint);
            var simpleHistory = _Server.Service<SimpleHistoryManager>("SimpleHistoryManager.soap");

            // Sorted item ids in the sprint's history must match the two requirements created in
            // it.
            Assert.Equal(ids, simpleHistory.GetSimpleHistoryItemsForSprint(sprint.Id).Select(h => h.ItemId).OrderBy(id => id));
            Assert.Throws<ObjectNotFoundException>(() => simpleHistory.GetSimpleHistoryItemsForSprint(-1));
        }

        [Fact]
        public void DocumentRepositoryKeepsFilesPerProject()
        {
            Assert.True(_Server.Login());
            // The customer id comes from the current user's reloaded rights and is needed on every
            // repository item.
            int customerId = _Server.Service<UserManager>("UserManager.soap").ReloadUserRights().CustomerId;
            int[] projectIds = { TestItems.Project(_Server, "Documents A").ProjectId, TestItems.Project(_Server, "Documents B").ProjectId };
            var attachments = _Server.Service<AttachmentManager>("AttachmentManager.soap");

            attachments.SaveDocumentRepositoryItems(projectIds.Select(id => new DocumentRepositoryItem
            {
                CustomerId = customerId,
                ProjectId = id,
                HostedFile = new HostedFile { FileName = "Plan " + id + ".txt", FileExtension = ".txt", FileSize = 4, FileDate = DateTime.Now, Data = BitConverter.GetBytes(id) }
            }).ToList());

            IList<DocumentRepositoryItem> items = attachments.GetAvailableDocumentRepositoryItems(projectIds);
            Assert.Equal(projectIds, items.Select(i => i.ProjectId.Value).OrderBy(id => id));
            // Each stored file's bytes, read by the hosted file id, must equal the id bytes saved
            // for its project.
            Assert.All(items, i => Assert.Equal(BitConverter.GetBytes(i.ProjectId.Value), attachments.GetFileData(i.HostedFile.Id)));
            Assert.All(items, i => Assert.Equal(("Plan " + i.ProjectId + ".txt", 4L), (i.HostedFile.FileName, i.HostedFile.FileSize)));
            // A file id of -1 does not exist.
            Assert.Throws<ObjectNotFoundException>(() => attachments.GetFileData(-1));
        }

        [Fact]
        public void TemporaryUploadsAreTheirCreators()
        {
            Assert.True(_Server.Login());
            var uploads = _Server.Service<TemporaryUploadManager>("TemporaryUploadManager.soap");

            TemporaryUpload first = uploads.CreateTemporaryUpload(new TemporaryUploadNew { FileName = "first.txt", FileSize = 1 });
            TemporaryUpload second = uploads.CreateTemporaryUpload(new TemporaryUploadNew { FileName = "second.txt", FileSize = 2 });

            // Looking up both new ids by the creator finds both uploads.
            Assert.Equal(new[] { "first.txt", "second.txt" }, uploads.GetAccessibleTemporaryUploads(new List<Guid> { first.Id, second.Id }).Select(u => u.FileName).OrderBy(n => n));
            Assert.Equal(2, uploads.GetTemporaryUploadById(second.Id).FileSize);
            // A freshly generated Guid names no upload, so the lookup throws.
            Assert.Throws<ObjectNotFoundException>(() => uploads.GetTemporaryUploadById(Guid.NewGuid()));
        }
    }
}
