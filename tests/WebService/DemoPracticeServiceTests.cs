using System;
using System.IO;
using System.Linq;
using System.Text;
using App.PracticeV3;
using App.WebService;
using Xunit;
using Request = App.WebService.Request;

namespace Tests.WebService
{
    /// <summary>
    /// Demo mode (offline, or the LocalFile clinical system) serves the practice service in
    /// process: the request list comes from the demo files shipped beside the program, and the
    /// request list of the program is read only through the V3 contract.
    /// </summary>
    public class DemoPracticeServiceTests
    {
        private const string PracticeId = "28824";

        /// <summary>
        /// The demo files are read from the working directory; the build copies them beside the
        /// program and the tests.
        /// </summary>
        internal static IPracticeV3 NewDemoService()
        {
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                return new DemoPracticeService();
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }

        [Fact]
        public void ShippedRequestListReachesTheRequestViewsThroughV3()
        {
            IPracticeV3 service = NewDemoService();

            var list = new RequestList();
            list.AddRange(service.GetRequestList(PracticeId, 0, 7, DateTime.MinValue, 0, 0).Select(Request.FromRequestV3));
            list.ForEach(r => r.ParseTypeXml());

            var view = Assert.Single(list.ToViewList());
            Assert.Equal("Demo", view.PatientForenames);
            Assert.Equal("Patient", view.PatientSurname);
            var request = list.FindById(view.Id);
            Assert.Equal(Request.States.DeliveredToPractice.ToString(), request.State);
            Assert.Equal(Request.Types.SAR, request.Type);
            Assert.Equal(new DateTime(1970, 1, 1), request.PatientDateOfBirth);
            Assert.Equal(1, service.GetRequestListCount(PracticeId, 0, 7, DateTime.MinValue));
        }

        [Fact]
        public void RequestListPagesByOffsetAndMaximum()
        {
            IPracticeV3 service = NewDemoService();

            Assert.Single(service.GetRequestList(PracticeId, 0, 7, DateTime.MinValue, 1, 0));
            Assert.Empty(service.GetRequestList(PracticeId, 0, 7, DateTime.MinValue, 1, 1));
            Assert.Empty(service.GetRequestList(PracticeId, 0, 7, DateTime.MinValue, 0, 1));
        }

        [Fact]
        public void ManualReportIsKeptUpdatedAndClearedInMemory()
        {
            IPracticeV3 service = NewDemoService();

            Guid id = service.GetRequestId(PracticeId, "Ann", "Other", "{}", new DateTime(1980, 2, 3), "ref 1", "sar.xml", "{}", "gp");
            var request = Request.FromManualReport(Assert.Single(service.GetRequests(PracticeId, true)));
            Assert.Equal(id.ToString("b"), request.Id);
            Assert.Equal("Ann", request.PatientForenames);
            Assert.Equal("sar.xml", request.DefinitionUrl);
            // Nothing is uploaded for a new report yet.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => service.GetReportData(PracticeId, id));

            var data = Encoding.UTF8.GetBytes("report");
            service.UpdateRequest(new UpdateRequestData
            {
                PracticeId = PracticeId,
                RequestId = request.Id,
                Data = new MemoryStream(data),
                UpdateData = true,
                Message = "<data><GpName>Dr A</GpName></data>"
            });
            using (var stored = new MemoryStream())
            {
                service.GetReportData(PracticeId, id).CopyTo(stored);
                Assert.Equal(data, stored.ToArray());
            }
            Assert.Equal("Dr A", Request.FromManualReport(service.GetRequests(PracticeId, true)[0]).GpName);

            service.UpdateRequestMessage(new UpdateRequestMessageData { PracticeId = PracticeId, RequestId = request.Id, Message = "<data />" });
            Assert.Equal("<data />", service.GetRequests(PracticeId, true)[0].InternalMessage);

            Assert.True(service.ClearRequest(PracticeId, id));
            Assert.Empty(service.GetRequests(PracticeId, true));
            Assert.False(service.ClearRequest(PracticeId, id));
        }

        [Fact]
        public void NoteOnlyUpdateKeepsTheSavedData()
        {
            var service = (IPractice)NewDemoService();
            string id = service.GetRequestList(PracticeId, 0, 7, DateTime.MinValue)[0].Id;
            var data = Encoding.UTF8.GetBytes("patient");
            service.UpdateRequest(new RequestUpdate("<m>1</m>", "1", PracticeId, id, true, true, new MemoryStream(data)));

            // Request.UpdateInternalMessage (notes, assignment) sends the message and no data.
            service.UpdateRequest(new RequestUpdate("<m>2</m>", "1", PracticeId, id, false, true, new MemoryStream()));
            service.UpdateRequest(new RequestUpdate("", "2", PracticeId, id, false, false, new MemoryStream()));

            using (var stored = new MemoryStream())
            {
                service.GetRequestData(PracticeId, id, "Patient").CopyTo(stored);
                Assert.Equal(data, stored.ToArray());
            }
            Assert.Equal("<m>2</m>", service.GetRequestList(PracticeId, 0, 7, DateTime.MinValue)[0].InternalMessage);
        }
    }
}
