using Xunit;

namespace Tests.ExtractCore
{
    public class SmokeTests
    {
        [Fact]
        public void CoreLoads() { Assert.NotNull(typeof(global::ExtractCore.ClinicalSystem).Assembly); }
    }
}
