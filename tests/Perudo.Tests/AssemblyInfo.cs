using Xunit;

// The engine stand-in and the services are singletons: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
