using VVFILINGLib;
using Xunit;
using VisionFilingResult = ExtractCore.ClinicalSystem.VisionFilingResult;

namespace Tests.ExtractCore
{
    /// <summary>
    /// Vision's writeback succeeds only when the mapped filing result has the FILED flag.
    /// </summary>
    public class VisionFilingResultTests
    {
        [Theory]
        [InlineData(VvFilingResultConstants.VVFILING_ALL_ITEMS_FILED, true)]
        [InlineData(VvFilingResultConstants.VVFILING_SOME_ITEMS_FILED, false)]
        [InlineData(VvFilingResultConstants.VVFILING_NO_ITEMS_FILED, false)]
        [InlineData(VvFilingResultConstants.VVFILING_LOGIN_FAILED, false)]
        public void OnlyAllItemsFiledCountsAsFiled(VvFilingResultConstants result, bool filed)
        {
            Assert.Equal(filed, VisionWrapper.VisionWrapper.VvResultToVisionFilingResult(result).HasFlag(VisionFilingResult.FILED));
        }
    }
}
