using Xunit;

// The engine stand-in is one static world (EngineHost): tests that run it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
