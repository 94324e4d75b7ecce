using System.Runtime.CompilerServices;

// The tests reach the internal field value helper of the Jira sync (value and dictionary mapping).
[assembly: InternalsVisibleTo("aqua.Tests")]
