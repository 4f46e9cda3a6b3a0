using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The game keeps its state in static singletons (managers, the engine stand-in's loop): one test at a time, the test
// classes in the order of their names, so that every run plays the shared game the same way.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ByName", "Tests")]

public class ByName : ITestCollectionOrderer
{
    // Every run starts as a new player's first one, as on CI's clean checkout: the saves and replays that an earlier
    // run left (the global data holds the achievements won and the helps shown) are removed before the first test.
    public ByName()
    {
        // Only files are deleted; the folders are kept.
        foreach (string dir in new[] { "saves", "replay" })
        {
            // The data folder sits under the test assembly's base directory.
            string path = Path.Combine(AppContext.BaseDirectory, "data", dir);
            if (Directory.Exists(path))
                foreach (string file in Directory.GetFiles(path)) File.Delete(file);
        }
    }

    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
    {
        // Ordinal order does not depend on the culture of the machine running the tests.
        return collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
    }
}
