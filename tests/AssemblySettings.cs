using Xunit;

// The tests start helper programs and use libgdiplus, which Mono does not run safely from
// several test classes at once: run them one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
