using Xunit;

// The test classes share one database and the scheduler jobs act on all its rows: they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
