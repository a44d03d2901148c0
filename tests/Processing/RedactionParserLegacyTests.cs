using System.Linq;
using App;
using Xunit;

namespace Tests.Processing
{
    /// <summary>The legacy inline tag format read when a legacy report is opened.</summary>
    public class RedactionParserLegacyTests
    {
        [Fact]
        public void ReadsSpansFromInlineTags()
        {
            var parser = new RedactionParserLegacy();
            parser.Load("seen by " + Redacter.RedactFieldManual("mr smith", "iREDACT_3REL_ON") + " today iREDACT_GREEN_ON ok iREDACT_OFF");
            // Indices are into the text without its tags.
            const string text = "seen by mr smith today ok";

            Assert.Equal(2, parser.Redactions.Count);
            var first = parser.Redactions[0];
            Assert.Equal("iREDACT_3REL_ON", first.TagOn);
            Assert.Equal("iREDACT_OFF", first.TagOff);
            Assert.Equal("mr smith", first.Text);
            Assert.Equal("mr smith", text.Substring(first.StartIndex, first.EndIndex - first.StartIndex));
            Assert.Equal("ok", text.Substring(parser.Redactions[1].StartIndex, parser.Redactions[1].EndIndex - parser.Redactions[1].StartIndex));
            Assert.False(parser.CompletelyRedacted);
        }

        [Fact]
        public void CoverageAndOddTags()
        {
            var parser = new RedactionParserLegacy();

            // All words inside spans: completely redacted, even when the last span is not closed.
            parser.Load("iREDACT_EXCL_ON hiv test iREDACT_EXCL_OFF iREDACT_ALL positive");
            Assert.True(parser.CompletelyRedacted);
            Assert.Equal(new[] { "hiv test", "positive" }, parser.Redactions.Select(r => r.Text));
            Assert.Equal("iREDACT_EXCL_OFF", parser.Redactions[0].TagOff);

            // An empty span has equal indices (callers skip it); text without tags has no spans.
            parser.Load("a iREDACT_NAME iREDACT_OFF b");
            Assert.Single(parser.Redactions);
            Assert.Equal(parser.Redactions[0].StartIndex, parser.Redactions[0].EndIndex);
            Assert.False(parser.CompletelyRedacted);

            parser.Load("");
            Assert.Empty(parser.Redactions);
            Assert.False(parser.CompletelyRedacted);
        }
    }
}
