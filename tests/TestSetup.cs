using Xunit;

// Worlds, scenes and services are process-wide state in the engine stand-in: run the test classes one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
