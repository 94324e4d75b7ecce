using System.Collections.Generic;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.Private;

namespace aqua.SyncJira.Rest
{
    /// <summary>
    /// Generic interface that specifies methods to communicate with jira
    /// </summary>
    public interface IJiraSyncRestClient
    {
        /// <summary>
        /// Base address; content and attachment links are resolved against it.
        /// </summary>
        string JiraBaseUrl { get; }
        /// <summary>
        /// Set up by InitAuthenticatedRestClient, so it should not be used before that call.
        /// </summary>
        IJiraSyncRestAuthentication Authentication { get; }

        /// <summary>
        /// Adds the given comment to the issue with the given id
        /// </summary>
        /// <param name="_issueIdOrKey"></param>
        /// <param name="_comment"></param>
        JiraComment AddCommentToIssue(string _issueIdOrKey, JiraComment _comment);

        /// <summary>
        /// Gets all sprints for the given project.
        /// </summary>
        /// <param name="projectKeyOrId"></param>
        /// <returns></returns>
        IList<JiraSprint> GetAllSprints(string projectKeyOrId);

        /// <summary>
        /// Sprints are listed per board; a project's sprints come from its boards.
        /// </summary>
        IList<JiraSprint> GetAllSprintsOfBoard(int boardId);

        /// <summary>
        /// Gets all boards for the given project.
        /// </summary>
        /// <param name="projectKeyOrId"></param>
        /// <returns></returns>
        IList<JiraBoard> GetAllBoards(string projectKeyOrId);

        /// <summary>
        /// Gets the workflow with the given name
        /// </summary>
        /// <param name="_workflowName"></param>
        /// <returns></returns>
        JiraWorkflow GetWorkflow(string _workflowName);

        /// <summary>
        /// Gets the workflow ids for the given project and issuetype.
        /// </summary>
        /// <param name="_projectKey"></param>
        /// <param name="_issueTypeId"></param>
        /// <returns></returns>
        JiraWorkflowInfo GetWorkflowInfoForIssueTypeAndProject(string _projectKey, string _issueTypeId);

        /// <summary>
        /// Gets a transition by its issueKey and id.
        /// </summary>
        /// <param name="_issueKey"></param>
        /// <param name="_transitionId"></param>
        /// <returns></returns>
        JiraTransition GetTransition(string _issueKey, string _transitionId);

        /// <summary>
        /// Initializes the rest client and instantiates the authentication service depending on
        /// the authentication type chosen in the preferences
        /// </summary>
        bool InitAuthenticatedRestClient(out string _loginError);

        /// <summary>
        /// Returns the rights of the current jira REST User for the given project.
        /// </summary>
        /// <returns></returns>
        JiraPermissions GetMyPermissions(IList<string> _permissions);

        /// <summary>
        /// Gets a project by either its id or key.
        /// </summary>
        /// <param name="_projectKey"></param>
        /// <returns></returns>

        JiraProject GetProject(string _projectKey);

        /// <summary>
        /// Issue types that can be created in the project, with their create metadata.
        /// </summary>
        IList<JiraIssuetype> GetIssuesCreateMeta(string _projectKey);

        /// <summary>
        /// Retrieves the createMeta for the given project and issuetype
        /// </summary>
        /// <param name="_projectKey"></param>
        /// <param name="_issueType"></param>
        /// <returns></returns>
        IList<JiraFieldMeta> GetCreateMeta(string _projectKey, int _issueType);

        /// <summary>
        /// Performs a JQL search with the given paramaters
        /// </summary>
        /// <param name="_projectName"></param>
        /// <param name="_fieldString"></param>
        /// <param name="_issueType"></param>
        /// <param name="_maxResults"></param>
        JiraIssueSearchResult GetJqlSearchResult(string _projectName, string _fieldString, int _issueType, int _maxResults);

        /// <summary>
        /// Performs a JQL search with the given paramaters and startAt
        /// </summary>
        /// <param name="_projectName"></param>
        /// <param name="_fieldString"></param>
        /// <param name="_issueType"></param>
        /// <param name="_maxResults"></param>
        /// <param name="_startAt"></param>
        /// <param name="_lastQuery"></param>
        JiraIssueSearchResult GetJqlSearchResult(string _projectName, string _fieldString, int _issueType, 
                                                 int _maxResults, int _startAt, System.DateTime _lastQuery);

        /// <summary>
        /// Gets the jira issue by its identifier, optionally including fields, transitions and edit meta
        /// </summary>
        /// <param name="_jiraId"></param>
        /// <param name="fetchFieldsTransitionsAndEditMeta"></param>
        JiraIssue GetJiraIssueLastModifiedById(string _jiraId, bool fetchFieldsTransitionsAndEditMeta = false);

        /// <summary>
        /// Gets the jira issue by its identifier.
        /// WARNING: The issue will be checked out exclusively form jira as long as you dont upload it again
        /// This method should be used when you want to upload a changed issue.
        /// </summary>
        /// <param name="_jiraId"></param>
        /// <param name="_fieldString"></param>
        JiraIssue GetJiraIssueSafeForUpdate(string _jiraId, string _fieldString);

        /// <summary>
        /// Gets the jira issue by its identifier.
        /// WARNING: The issue will be checked out exclusively form jira as long as you dont upload it again
        /// Use this method when you want to read the issue attributes but not update them.
        /// </summary>
        /// <param name="_jiraId"></param>
        /// <param name="_fieldString"></param>
        JiraIssue GetJiraIssueSafeForReading(string _jiraId, string _fieldString);

        /// <summary>
        /// Also checks out the issue (see GetJiraIssueByIdSafe) but prevents returning customfield
        /// meta data containing all available dictionary entries
        /// </summary>
        /// <param name="_jiraId"></param>
        /// <param name="_fieldString"></param>
        JiraIssue GetJiraIssueSafeForMerge(string _jiraId, string _fieldString);

        /// <summary>
        /// Gets the sprint infos belonging to an issue
        /// </summary>
        /// <param name="_jiraId"></param>
        /// <returns></returns>
        JiraIssue GetJiraIssueSprint(string _jiraId);

        /// <summary>
        /// Loads only minimal fields, enough to check the issue exists or to resolve a key to an
        /// id.
        /// </summary>
        JiraIssue GetMinimalJiraIssueSafeByIdOrKey(string _jiraIdOrKey);

        /// <summary>
        /// Creates an issue with the given field entries
        /// </summary>
        /// <param name="_issue"></param>
        JiraIssue CreateIssue(JiraIssue _issue);

        /// <summary>
        /// Sends the changed parameters with a put to jira.
        /// This method is used for any parameter except status, which is changed with <see cref="ProgressTransition"/>
        /// </summary>
        /// <param name="_jiraId"></param>
        /// <param name="_issueFields"></param>
        void UpdateIssue(string _jiraId, Dictionary<string, object> _issueFields);

        /// <summary>
        /// Adds the given file content with the given name as attachment to the jira issue with the given id.
        /// </summary>
        /// <param name="_issueIdOrKey"></param>
        /// <param name="_filename"></param>
        /// <param name="_data"></param>
        JiraAttachment AddAttachmentToIssue(string _issueIdOrKey, string _filename, byte[] _data);

        /// <summary>
        /// Deletes an Attachment from Jira
        /// </summary>
        /// <param name="_attachmentId"></param>
        void DeleteAttachment(string _attachmentId);

        /// <summary>
        /// Updates a comment with the given id in the issue with the given id.
        /// </summary>
        /// <param name="_jiraId"></param>
        /// <param name="_commentId"></param>
        /// <param name="_body"></param>
        JiraComment UpdateCommentInIssue(string _jiraId, string _commentId, string _body);

        /// <summary>
        /// Deletes the given comment in the issue with the given id
        /// </summary>
        /// <param name="_jiraId"></param>
        /// <param name="_commentId"></param>
        void DeleteCommentInIssue(string _jiraId, string _commentId);

        /// <summary>
        /// Searches for a user matching the searchstring which is either the email,username
        /// or accountname of a user.
        /// </summary>
        /// <param name="_searchString"></param>
        List<JiraUser> SearchJiraUser(string _searchString);

        /// <summary>
        /// Transitions a workflow action via a post request. With the values in the array of issueFields
        /// </summary>
        /// <param name="_issueId"></param>
        /// <param name="_transitionId"></param>
        /// <param name="_issueFields"></param>
        bool ProgressTransition(string _issueId, string _transitionId,
                                          Dictionary<string, object> _issueFields);

        /// <summary>
        /// Takes a full content address as returned in attachment metadata and sends it with the
        /// client's authentication.
        /// </summary>
        byte[] GetFileFromServer(string _contentUrl);

        /// <summary>
        /// Gets a list of ALL fields defined. No matter if they are used or not
        /// </summary>
        /// <returns></returns>
        // ReSharper disable once InconsistentNaming
        List<JiraField> GetFields();

        /// <summary>
        /// Tabs of a screen, which hold the fields listed by GetFieldsOfScreenTab.
        /// </summary>
        List<JiraScreenTab> GetTabsOfScreen(string _screenId);

        /// <summary>
        /// Needs a tab id from GetTabsOfScreen for the same screen.
        /// </summary>
        List<JiraScreenField> GetFieldsOfScreenTab(string _screenId, string _tabId);

        /// <summary>
        /// Removes the issue from any sprint; used when the mapped sprint value is empty.
        /// </summary>
        void MoveJiraIssueToBacklog(string _issueId);

        /// <summary>
        /// The sprint id comes first, then the issue.
        /// </summary>
        void MoveJiraIssueToSprint(string _sprintId, string _issueId);

        /// <summary>
        /// Statuses grouped by issue type, because each type can use its own workflow.
        /// </summary>
        List<JiraIssuetypeStatus> GetDefinedStatusesForProject(string _projectIdOrKey);

    }
}
