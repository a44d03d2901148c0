using System.Linq;
using App.WebService;
using Xunit;

namespace Tests.WebService
{
    /// <summary>
    /// Report definitions come from the server's index and definition files: the index says which
    /// client versions each supports, and the definition file gives the report's settings.
    /// </summary>
    public class ReportDefinitionTests
    {
        [Theory]
        [InlineData("", "1.2.3.4", true)]
        [InlineData("1.2, 2.0", "1.2.3.4", true)]
        [InlineData("2.0", "1.2.3.4", false)]
        [InlineData("1., -1.2", "1.2.3.4", false)]
        [InlineData("-1.3", "1.2.3.4", false)]
        public void SupportedVersionsAllowByPrefixAndMinusExcludes(string allowList, string version, bool supported)
        {
            Assert.Equal(supported, DefinitionManager.IsSupported(allowList, version));
        }

        [Fact]
        public void DefinitionFileFillsWhatTheIndexLeftOpen()
        {
            var definition = new ReportDefinition();
            definition.LoadFromXml(
                "<CustomReport><Type>Insurance\\nReport</Type><Description>d</Description><IsPolReport>true</IsPolReport>" +
                "<MaximumPaymentFee>120</MaximumPaymentFee><IncludeAttachments>false</IncludeAttachments>" +
                "<Ui><Writeback><Enable>true</Enable></Writeback></Ui>" +
                "<Rejection><Reason><Term>Too early</Term><Type>information</Type></Reason><Reason /></Rejection></CustomReport>");

            Assert.Equal("Insurance Report", definition.Type);
            Assert.True(definition.IsPolReport);
            Assert.Equal(120, definition.MaximumPaymentFee);
            Assert.False(definition.IncludeAttachments);
            // Writeback without a code or a term is switched off.
            Assert.False(definition.UiData.EnableWriteback);
            Assert.Equal(new[] { "Too early", "Other" }, definition.RejectionReasons.Select(r => r.Term).ToArray());
            Assert.Equal(RejectionReason.ControlType.Information, definition.RejectionReasons[0].Type);
            Assert.Equal(6, definition.RejectionReasons[1].Code);

            var fromIndex = new ReportDefinition { RawType = "From index" };
            fromIndex.LoadFromXml("<CustomReport><Type>From file</Type><IsPolReport>true</IsPolReport></CustomReport>");
            Assert.Equal("From index", fromIndex.Type);
            Assert.False(fromIndex.IsPolReport);
        }

        [Fact]
        public void MainTemplateWithoutAnIndexStillLoads()
        {
            var definition = new ReportDefinition();
            definition.LoadFromXml("<CustomReport><InteractiveData><MainTemplate><Url>main.pdf</Url><RenderType>pdf</RenderType></MainTemplate></InteractiveData></CustomReport>");

            Assert.Equal("main.pdf", definition.InteractiveData.MainTemplate.Url);
        }

        [Fact]
        public void DefaultRedactionCategoriesAreOnlyThoseListedUnderThem()
        {
            var definition = new ReportDefinition();
            definition.LoadFromXml("<CustomReport><InteractiveData><DefaultRedactionCategories><Category>Names</Category></DefaultRedactionCategories></InteractiveData>" +
                "<Dictionaries><Dictionary><FileName>sensitive.txt</FileName><Category>Sensitive</Category></Dictionary></Dictionaries></CustomReport>");

            Assert.Equal(App.RedactionDictionaryCategory.Names, Assert.Single(definition.InteractiveData.DefaultRedactionCategories));
        }
    }
}
