using Xunit;

// The game keeps its state in static singletons (managers, the engine stand-in's loop): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
