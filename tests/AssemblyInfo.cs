using Xunit;

// Several parts keep static state (Settings.Provider, IoC, the dispatcher), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
