using Xunit;

// The engine stand-in keeps one scene and one clock: tests that run frames must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
