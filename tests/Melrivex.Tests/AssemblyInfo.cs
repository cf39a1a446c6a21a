using Xunit;

// Melrivex.Common keeps the open client file in a static Database class.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
