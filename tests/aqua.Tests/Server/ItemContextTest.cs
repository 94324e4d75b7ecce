/*
 * Tests what belongs around items: labels, discussion posts and their mentions, folder
 * descriptions and info-center entries. Projects and requirements come from TestItems on the
 * shared ServerFixture. Each test checks both that writes read back and that a refused call throws
 * a specific exception. After a refusal, the stored data is read again to show it is unchanged.
 * Two tests create an extra user with UsersAndRolesTest.NewUser to check calls made for or by
 * another user.
 */
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Discussions;
using aqua.Dto.InfoCenter;
using aqua.Dto.ItemDescription;
using aqua.Dto.Label;
using aqua.Dto.RightsManagement;
using aqua.Dto.UserView;
using aqua.Exceptions;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// What surrounds items, made and read over remoting: labels, discussions, folder descriptions,
    /// the info center.
    /// </summary>
    [Collection("Server")]
    public class ItemContextTest
    {
        /// <summary>
        /// Service calls act for whoever the fixture last logged in. The posts test relies on this
        /// when it switches users with Login.
        /// </summary>
        private readonly ServerFixture _Server;

        public ItemContextTest(ServerFixture _server)
        {
            _Server = _server;
        }

        [Fact]
        public void LabelsAreMadeReadRenamedAndDeleted()
        {
            Assert.True(_Server.Login());
            int projectId = TestItems.Project(_Server, "Labels").ProjectId;
            var labels = _Server.Service<LabelManager>("LabelManager.soap");

            LabelInfo first = labels.CreateLabel(new Label { ProjectId = projectId, Name = "Urgent", TypeMask = ObjectTypeMask.Requirement });
            LabelInfo second = labels.CreateLabel(new Label { ProjectId = projectId, Name = "Later", TypeMask = ObjectTypeMask.Requirement });
            // The lookup is limited to the two new ids, so labels from other tests do not appear,
            // and sorting removes any order dependence.
            Assert.Equal(new[] { "Later", "Urgent" }, labels.GetLabelsWithSubLabels(projectId, ObjectTypeMask.Requirement, new List<int> { first.Id, second.Id }).Select(l => l.Name).OrderBy(n => n));

            Label renamed = labels.GetLabel(second.Id);
            renamed.Name = "Urgent";
            // Renaming the second label to the first one's name in the same project and type is
            // refused.
            Assert.Throws<ObjectNameNotUniqueException>(() => labels.UpdateLabel(renamed));
            renamed.Name = "Soon";
            labels.UpdateLabel(renamed);
            labels.DeleteLabel(first.Id);
            // After the delete only the renamed label remains, so Single also proves the deleted
            // one is gone from the list.
            Assert.Equal("Soon", labels.GetLabelList(projectId, ObjectTypeMask.Requirement).Single().Name);
        }

        [Fact]
        public void PostsAreWrittenReadEditedAndDeletedPerItem()
        {
            Assert.True(_Server.Login());
            int[] ids = TestItems.Requirements(_Server, "Discussions", 2);
            var discussions = _Server.Service<DiscussionManager>("DiscussionManager.soap");

            // SavePostBaseObject returns the stored post. Its Id is kept for the delete checks at
            // the end.
            int postId = discussions.SavePostBaseObject(ids[0], new Post { Content = "First", ContentPlainText = "First" }).Id;
            // Two posts are saved at once on the second item. They are read back sorted, since
            // their order is not checked.
            discussions.SaveNewPostsBaseObject(ids[1], new List<Post> { new Post { Content = "One", ContentPlainText = "One" }, new Post { Content = "Two", ContentPlainText = "Two" } });

            Post first = discussions.GetPostsByBaseObjectId(ids[0]).Single();
            Assert.Equal("First", first.Content);
            // Screenshots come back as an empty list, not null.
            Assert.Empty(first.ScreenShots);
            first.Content = first.ContentPlainText = "First, edited";
            // Saving a post that has an Id edits it in place; the read with paging below still
            // finds a single post.
            discussions.SavePostBaseObject(ids[0], first);
            Assert.Equal("First, edited", discussions.GetPostsByBaseObjectIdWithPagination(ids[0], 0, 10, true).Posts.Single().Content);
            Assert.Equal(new[] { "One", "Two" }, discussions.GetPostsByBaseObjectId(ids[1]).Select(p => p.Content).OrderBy(c => c));

            // The post belongs to the first item, so deleting it through the second item's id
            // throws an ArgumentException.
            Assert.Throws<System.ArgumentException>(() => discussions.DeletePost(ids[1], postId));
            discussions.DeletePost(ids[0], postId);
            // The delete marks the post as deleted: it is still listed, with Deleted set.
            Assert.True(discussions.GetPostsByBaseObjectId(ids[0]).Single().Deleted);
        }

        [Fact]
        public void MentionsInPostsAreListedForTheMentionedUser()
        {
            Assert.True(_Server.Login());
            int itemId = TestItems.Requirements(_Server, "Mentions", 1)[0];
            int userId = _Server.Service<UserManager>("UserManager.soap").GetCurrentUserId();
            var discussions = _Server.Service<DiscussionManager>("DiscussionManager.soap");

            // The mention names the logged-in user by id alone, which is enough for it to be
            // stored.
            int postId = discussions.SavePostBaseObject(itemId, new Post { Content = "Hi", ContentPlainText = "Hi", Mentions = new List<PostMention> { new PostMention { User = new User { Id = userId } } } }).Id;
            Assert.Contains(discussions.GetPostMentionsForUser(userId, true), m => m.Post.Id == postId);
        }

        [Fact]
        public void MentionsOfAnotherUserAreNotListed()
        {
            Assert.True(_Server.Login());
            // Spaces are removed so the unique string can serve as a user name.
            string name = ProjectsAndFoldersTest.Unique("mentioned").Replace(" ", "");
            // The new user is created with no project assignments, since all the assignment
            // arguments are null.
            _Server.Service<ProjectManager>("ProjectManager.soap").SaveUsersAndProjectAssignments(new List<UserWithProfile> { UsersAndRolesTest.NewUser(name) }, null, null, null, null, false);
            int otherId = _Server.Service<UserManager>("UserManager.soap").GetUsers().Single(u => u.UserName == name).Id;

            // The logged-in user may not list another user's mentions.
            Assert.Throws<PermissionException>(() => _Server.Service<DiscussionManager>("DiscussionManager.soap").GetPostMentionsForUser(otherId, true));
        }

        [Fact]
        public void PostsOfAnotherUserAreNotOverwritten()
        {
            string name = ProjectsAndFoldersTest.Unique("poster").Replace(" ", "");
            Assert.True(_Server.Login());
            var project = TestItems.Project(_Server, "Posts of others");
            int itemId = TestItems.Requirements(_Server, project, "Posts of others", 1)[0];
            var users = _Server.Service<UserManager>("UserManager.soap");
            int myId = users.GetCurrentUserId();
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            projects.SaveUsersAndProjectAssignments(new List<UserWithProfile> { UsersAndRolesTest.NewUser(name) }, null, null, null, null, false);
            User poster = users.GetUsers().Single(u => u.UserName == name);
            // A password is set so the fixture can log in as the new user below.
            projects.SetUserPassword(poster.Id, "Poster-Secret-2026");
            // Assigning the first project role to the new user gives them access to the project,
            // which lets them post on its item.
            projects.SaveUsersAndProjectAssignments(new List<UserWithProfile>(), new List<ProjectUserAssignment> { new ProjectUserAssignment(project.ProjectId, 0, poster, projects.GetProjectRoles().First()) }, null, null, null, false);
            Assert.True(_Server.Login(name, "Poster-Secret-2026"));
            int postId = _Server.Service<DiscussionManager>("DiscussionManager.soap").SavePostBaseObject(itemId, new Post { Content = "Theirs", ContentPlainText = "Theirs" }).Id;

            // Logging back in as the default user makes the next calls act for them.
            Assert.True(_Server.Login());
            var discussions = _Server.Service<DiscussionManager>("DiscussionManager.soap");
            // Reusing the other user's post Id while naming oneself as Creator is refused, not
            // treated as an edit.
            Assert.Throws<PermissionException>(() => discussions.SavePostBaseObject(itemId, new Post { Id = postId, Creator = new User { Id = myId }, Content = "Mine", ContentPlainText = "Mine", Mentions = new List<PostMention>() }));
            // The other user's text is still stored, so the refused save changed nothing.
            Assert.Equal("Theirs", discussions.GetPostsByBaseObjectId(itemId).Single().Content);
        }

        [Fact]
        public void FolderDescriptionsAreSavedPerProject()
        {
            Assert.True(_Server.Login());
            var first = TestItems.Project(_Server, "Descriptions A");
            var second = TestItems.Project(_Server, "Descriptions B");
            var descriptions = _Server.Service<ItemDescriptionManager>("ItemDescriptionManager.soap");

            foreach (var (project, text) in new[] { (first, "About A"), (second, "About B") })
            {
                // Each project's root folder gets its own description.
                descriptions.SaveItemDescription(new ItemDescription { ProjectId = project.ProjectId, ProjectFolderId = project.FolderId, ItemType = ItemDescriptionItemType.Folder, Content = text, ScreenShots = new List<ScreenShotInfo>() });
            }
            // Saving again for the same folder replaces the description; Single below shows no
            // second one was added.
            descriptions.SaveItemDescription(new ItemDescription { ProjectId = first.ProjectId, ProjectFolderId = first.FolderId, ItemType = ItemDescriptionItemType.Folder, Content = "About A, changed", ScreenShots = new List<ScreenShotInfo>() });

            IDictionary<int, IList<ItemDescription>> read = descriptions.GetFolderDescriptionsInProjects(new[] { first.ProjectId, second.ProjectId });
            Assert.Equal("About A, changed", read[first.ProjectId].Single().Content);
            Assert.Equal("About B", read[second.ProjectId].Single().Content);
            // A description with a default-constructed screenshot is refused with an
            // ArgumentException, and the read below shows the stored text was kept.
            Assert.Throws<System.ArgumentException>(() => descriptions.SaveItemDescription(new ItemDescription { ProjectId = second.ProjectId, ProjectFolderId = second.FolderId, ItemType = ItemDescriptionItemType.Folder, Content = "Image lost", ScreenShots = new List<ScreenShotInfo> { new ScreenShotInfo() } }));
            Assert.Equal("About B", descriptions.GetFolderDescriptionsInProjects(new[] { second.ProjectId })[second.ProjectId].Single().Content);
        }

        [Fact]
        public void InfoCenterItemsOfProjectsAreSavedAndRead()
        {
            Assert.True(_Server.Login());
            int[] projectIds = { TestItems.Project(_Server, "Info A").ProjectId, TestItems.Project(_Server, "Info B").ProjectId };
            var infoCenter = _Server.Service<InfoCenterManager>("InfoCenterManager.soap");

            foreach (int projectId in projectIds)
            {
                // Each project gets one entry, whose content includes the project id so they can
                // be told apart.
                infoCenter.SaveUserProjectInfoCenterItem(projectId, new InfoCenterItem { Content = "News of " + projectId, ScreenShots = new List<ScreenShotInfo>() });
            }

            IList<InfoCenterItemInfo> projectItems = infoCenter.GetInfoCenterProjectsItems("en");
            // The project list may hold entries from other tests, so only containment is checked.
            Assert.All(projectIds, id => Assert.Contains(projectItems, i => i.ProjectId == id));
            // Global entries are the ones with no project.
            Assert.All(infoCenter.GetInfoCenterGlobalItems("en"), i => Assert.Null(i.ProjectId));
            Assert.Throws<System.ArgumentException>(() => infoCenter.SaveUserProjectInfoCenterItem(projectIds[0], new InfoCenterItem { Content = "Image lost", ScreenShots = new List<ScreenShotInfo> { new ScreenShotInfo() } }));
            // The refused save left the first project's entry as it was.
            Assert.Equal("News of " + projectIds[0], infoCenter.GetUserProjectInfoCenterItem(projectIds[0], "en").Content);
        }
    }
}
