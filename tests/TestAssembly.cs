// Shared by every test project: Mono on this machine is unreliable with xunit's parallel test collections.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
