// The game keeps much of its state in statics (singletons, the save buffer), so tests run one at a time.
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
