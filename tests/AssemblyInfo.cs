using Xunit;

// The SDK keeps its sign-in for the whole process, and the stand-in keeps one device state, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
