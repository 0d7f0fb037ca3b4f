// The game keeps its state in statics and one engine loop, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
