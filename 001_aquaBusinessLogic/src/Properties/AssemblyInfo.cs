using System.Runtime.CompilerServices;

// The tests reach the internal services (licence manager, jobs, notifier configuration).
[assembly: InternalsVisibleTo("aqua.Tests")]
