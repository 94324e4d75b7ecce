using System.Runtime.CompilerServices;

// The tests reach the internal services (licence manager, jobs, notifier configuration).
[assembly: InternalsVisibleTo("aqua.Tests")]

// The server host (console program) builds the remoting sink chain from the internal sink providers.
[assembly: InternalsVisibleTo("aquaServer")]

// The Jira sync module logs its local user in (SecurityManager.LoginInternal) and reads its rights
// (ServerRightsManager.GetUserRightsInProjectPrivate).
[assembly: InternalsVisibleTo("aquaSyncJira")]
