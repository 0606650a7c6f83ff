// Mono has crashed resolving, on two threads at once, types whose assemblies (WPF) are missing
// here; the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
