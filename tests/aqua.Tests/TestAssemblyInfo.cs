using Xunit;

// Mono can crash when several test classes load the project's assemblies in parallel; run them one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
