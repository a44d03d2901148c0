using System;
using System.Linq;
using App;
using Xunit;

namespace Tests.Shell
{
    /// <summary>
    /// Status objects carry results between the program's parts and across the clinical helper's
    /// pipe as XML; their Message is the Language text of the code, filled with the details.
    /// </summary>
    public class StatusTests
    {
        public StatusTests()
        {
            Language.LoadFromResource(App.Properties.Resources.status_english1, true);
        }

        [Fact]
        public void StatusReadsBackFromItsXmlWithDetailsAndHistory()
        {
            var inner = new Status(Status.Results.Failure, Status.Codes.Emis_AccessDenied).AddDetail("a & <b>");
            var status = new StatusApp(Status.Results.Error, StatusApp.Codes.Clinical_System_Locked).Wrap(inner);

            var xml = status.ToXml();
            var read = Status.FromXml(xml);

            Assert.True(Status.IsStatusXml(xml));
            Assert.Equal(Status.Results.Error, read.Result);
            Assert.Equal((Status.Codes)StatusApp.Codes.Clinical_System_Locked, read.Code);
            var history = Assert.Single(read.History);
            Assert.Equal(Status.Codes.Emis_AccessDenied, history.Code);
            Assert.Equal("a & <b>", history.Details.Single());
            Assert.True(Status.ContainsPermissionsError(read.History[0]));
        }

        [Fact]
        public void XmlWithAnUnknownCodeReadsAsUnknownCodeAndBrokenXmlAsError()
        {
            var read = Status.FromXml("<Status><Code>No_Such_Code</Code><Result>Failure</Result><Details /><History /></Status>");

            Assert.Equal(Status.Codes.Unknown_Code, read.Code);
            Assert.Equal(Status.Results.Failure, read.Result);
            Assert.False(Status.FromXml("<Status><Code>").IsSuccess());
        }

        [Theory]
        [InlineData(1, Status.Results.Success, Status.Codes.Success)]
        [InlineData(2, Status.Results.Failure, Status.Codes.SystmOne_Failure)]
        [InlineData(3, Status.Results.Error, Status.Codes.SystmOne_Error)]
        [InlineData(7, Status.Results.Error, Status.Codes.SystmOne_Unknown)]
        public void SystmOneResponseCodesMapToStatuses(int response, Status.Results result, Status.Codes code)
        {
            var status = Status.FromSystmOneXml("<Response><Response>" + response + "</Response><Text>said</Text></Response>");

            Assert.Equal(result, status.Result);
            Assert.Equal(code, status.Code);
            Assert.Equal("said", status.Details.Last());
        }

        [Fact]
        public void MessageIsTheLanguageTextFilledWithTheDetails()
        {
            var status = new Status(Status.Results.Failure, Status.Codes.FileNotFound).AddDetail(@"C:\report.igpr");

            Assert.Equal(@"File not found: C:\report.igpr", status.Message);
        }

        [Fact]
        public void AppCodesFindTheirTextByTheirOwnNameAndCodesWithoutTextShowTheirName()
        {
            // StatusApp codes travel as Status.Codes values that Status.Codes does not name.
            var locked = new StatusApp(Status.Results.Failure, StatusApp.Codes.Clinical_System_Locked);
            var untexted = new Status(Status.Results.Error, Status.Codes.Emis_Failure_NoUCI);

            Assert.StartsWith("Clinical system locked || ", locked.Message);
            Assert.Equal("Emis_Failure_NoUCI", untexted.Message);
        }
    }
}
