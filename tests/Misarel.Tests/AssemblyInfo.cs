using Xunit;

// The program keeps one database file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
