using System.Runtime.CompilerServices;

// The tests reach the internal helpers (connection strings of customer databases, session scopes).
[assembly: InternalsVisibleTo("aqua.Tests")]
