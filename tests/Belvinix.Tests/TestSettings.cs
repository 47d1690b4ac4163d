using Xunit;

// The libraries keep process-wide state (the security context, the configuration and licensing singletons, the
// connection string), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
