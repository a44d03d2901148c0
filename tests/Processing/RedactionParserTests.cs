using App;
using ExtractCore.Utility;
using Xunit;

namespace Tests.Processing
{
    /// <summary>Span markup and full-redaction test of a redactable value (RedactionParser).</summary>
    public class RedactionParserTests
    {
        private static RedactionParser Parse(string text, params int[] spans)
        {
            var value = new RedactableStringValue(text);
            for (int i = 0; i < spans.Length; i += 2)
            {
                value.Redactions.Add(new Redaction(spans[i], spans[i + 1], "dr", null));
            }
            return new RedactionParser(value, null);
        }

        [Fact]
        public void MarkupEncodesTheTextAndNeverNestsSpans()
        {
            Assert.Equal("a &lt;b&gt; &amp; c", Parse("a <b> & c").GetRedactedMarkup());
            Assert.Equal("x<span class=\"iREDACT_GREEN\">&lt;i&gt;</span>y", Parse("x<i>y", 1, 4).GetRedactedMarkup());

            // Spans that overlap or share an end give one span after another, each closed once.
            Assert.Equal("<span class=\"iREDACT_GREEN\">ab</span><span class=\"iREDACT_GREEN\">cdef</span>g", Parse("abcdefg", 0, 4, 2, 6).GetRedactedMarkup());
            Assert.Equal("<span class=\"iREDACT_GREEN\">abc</span><span class=\"iREDACT_GREEN\">def</span>g", Parse("abcdefg", 0, 6, 3, 6).GetRedactedMarkup());
        }

        [Fact]
        public void OverlappingSpansCountEachCharacterOnce()
        {
            Assert.True(Parse("abcdef", 0, 4, 2, 6).CompletelyRedacted);
            // Lengths 3 + 3 add up to 6 but leave "f" uncovered.
            Assert.False(Parse("abcdef", 0, 3, 2, 5).CompletelyRedacted);
        }
    }
}
