using Xunit;

// The engine stand-in and the program's managers are process-wide singletons: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
