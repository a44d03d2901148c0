using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using ExtractCore.Utility;
using App.PracticeV2;
using App.PracticeV3;
using App.UploadService;

namespace App.WebService
{
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = true, WrapperName = "RequestUpdate", WrapperNamespace = "http://schemas.dalnezo.com/Practice")]
    public class RequestUpdate
    {
        [MessageHeader(Namespace = "http://schemas.dalnezo.com/Practice")]
        public string InternalMessage;

        [MessageHeader(Namespace = "http://schemas.dalnezo.com/Practice")]
        public string NewState;

        [MessageHeader(Namespace = "http://schemas.dalnezo.com/Practice")]
        public string PracticeId;

        [MessageHeader(Namespace = "http://schemas.dalnezo.com/Practice")]
        public string RequestId;

        [MessageHeader(Namespace = "http://schemas.dalnezo.com/Practice")]
        public bool UpdateData;

        [MessageHeader(Namespace = "http://schemas.dalnezo.com/Practice")]
        public bool UpdateInternalMessage;

        [MessageBodyMemberAttribute(Namespace = "http://schemas.dalnezo.com/Practice", Order = 0)]
        public Stream Data;

        public RequestUpdate()
        {
        }

        public RequestUpdate(string InternalMessage,
                 string NewState,
                 string PracticeId,
                 string RequestId,
                 bool UpdateData,
                 bool UpdateInternalMessage,
                 Stream Data)
        {
            this.InternalMessage = InternalMessage;
            this.NewState = NewState;
            this.PracticeId = PracticeId;
            this.RequestId = RequestId;
            this.UpdateData = UpdateData;
            this.UpdateInternalMessage = UpdateInternalMessage;
            this.Data = Data;
        }
    }

    public class Service
    {
        public static string TestRemoteUrl
        {
            get { return "https://test-server.example:8083/Practice/Practice.svc"; }
        }
        public static string LiveRemoteUrl
        {
            get { return "https://live-server.example/Practice/Practice.svc"; }
        }

        public string Server = "";
        public int Port = 443;
        public string PracticeId = "";

        protected Service()
        {
        }

        public static IPractice GetPracticeClient(bool aIncreaseSendTimeout = false, bool aIncreaseReceiveTimeout = false)
        {
            if (Config.IsClinicalSystem(new string[] { "LocalFile" }) || DemoPracticeService.UsingDemoService)
            {
                return DemoPracticeService.GetService();
            }
            else if (Config.UsingRemote())
            {
                return new RemoteService();
            }

            Service service = Service.GetService();

            IPractice _service = new PracticeClient(RequestList.GetBinding(aIncreaseSendTimeout, aIncreaseReceiveTimeout), new EndpointAddress(service.Server));
            return _service;
        }

        public static App.PracticeV2.IPracticeV2 GetPracticeClientV2(bool aIncreaseSendTimeout, bool aIncreaseReceiveTimeout = false)
        {
            if (Config.IsClinicalSystem(new string[] { "LocalFile" }) || DemoPracticeService.UsingDemoService)
            {
                return DemoPracticeService.GetService();
            }
            else if (Config.UsingRemote())
            {
                return new RemoteService();
            }

            Service service = Service.GetService("V2");

            App.PracticeV2.IPracticeV2 _service = new App.PracticeV2.PracticeV2Client(RequestList.GetBinding(aIncreaseSendTimeout, aIncreaseReceiveTimeout, service.Server), new EndpointAddress(service.Server));
            return _service;
        }

        public static App.PracticeV3.IPracticeV3 GetPracticeClientV3(bool aIncreaseSendTimeout = false, bool aIncreaseReceiveTimeout = false)
        {
            if (Config.IsClinicalSystem(new string[] { "LocalFile" }) || DemoPracticeService.UsingDemoService)
            {
                return DemoPracticeService.GetService();
            }
            else if (Config.UsingRemote())
            {
                return new RemoteService();
            }

            Service service = Service.GetService("V3");

            App.PracticeV3.IPracticeV3 _service = new App.PracticeV3.PracticeV3Client(RequestList.GetBinding(aIncreaseSendTimeout, aIncreaseReceiveTimeout, service.Server), new EndpointAddress(service.Server));
            return _service;
        }

        public static void ClosePracticeClient(IPractice service)
        {
            if (DemoPracticeService.UsingDemoService) return;

            try
            {
                ((ClientBase<IPractice>)service).Close();
            }
            catch
            {
            }
        }

        public static void ClosePracticeClientV2(App.PracticeV2.IPracticeV2 service)
        {
            if (DemoPracticeService.UsingDemoService) return;

            try
            {
                ((ClientBase<App.PracticeV2.IPracticeV2>)service).Close();
            }
            catch
            {
            }
        }

        public static void ClosePracticeClientV3(App.PracticeV3.IPracticeV3 service)
        {
            if (DemoPracticeService.UsingDemoService) return;

            try
            {
                ((ClientBase<App.PracticeV3.IPracticeV3>)service).Close();
            }
            catch
            {
            }
        }

        public static App.UploadService.IReportService GetUploadClient()
        {
            if (Config.UsingRemote())
            {
                IReportService svc = new RemoteService();
                return svc;
            }

            Service service = Service.GetUploadService();
            App.UploadService.IReportService _service = new App.UploadService.ReportServiceClient(RequestList.GetBinding(true, true, service.Server + "/Upload/UploadService.svc"), new EndpointAddress(service.Server));

            return _service;
        }

        public static void PopulatePracticeRequest(App.UploadService.UploadTokenRequest request)
        {
            if (request == null) return;

            Service service = Service.GetUploadService();

            if (!Config.UsingRemote())
            {
                request.PracticeId = service.PracticeId;
            }
            else
            {
                var svc = Service.GetService("V3");
                request.PracticeId = svc.PracticeId;
            }

            request.UserData = SystemInfo.GetInstance().ToXmlString();
        }

        private static void PopulateServicePracticeId(Service service)
        {
            service.PracticeId =
                Service.MakePracticeId(
                    Config.ClinicalSystem(),
                    Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, ""));
        }

        public static Service GetUploadService()
        {
            Service service = new Service();

            service.Server =
                Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/') + "/Upload/UploadService.svc";
            service.PracticeId = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, "");

            PopulateServicePracticeId(service);

            return service;
        }

        public class ProgressMemoryStream : MemoryStream
        {

            public delegate void ProgressEventHandler(object sender, System.ComponentModel.ProgressChangedEventArgs e);
            public event ProgressEventHandler ProgressChanged;

            int totalBytesRead = 0;

            public int ReadPercentage
            {
                get { return (totalBytesRead == 0 ? 0 : (int)((double)totalBytesRead / (double)this.Length * 100)); }
            }

            public ProgressMemoryStream() : base()
            {
            }

            public ProgressMemoryStream(byte[] buffer) : base(buffer)
            {
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int numBytesRead = base.Read(buffer, offset, count);
                totalBytesRead += numBytesRead;

                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(ReadPercentage, null));
                }
                return numBytesRead;
            }
        }

        public static string MakePracticeId(Config.ClinicalSystemType clinicalSystem, string practiceId)
        {
            switch (clinicalSystem)
            {
                case Config.ClinicalSystemType.Vision:
                    return string.Format("Inps{0}#{0}", practiceId);

                case Config.ClinicalSystemType.SystmOne:
                    return string.Format("Tpp{0}#{0}", practiceId);

                default:
                    if (practiceId.Length > 5)
                    {
                        return string.Format("Emis{0}#***", practiceId);
                    }
                    return practiceId.PadRight(8, '*');
            }
        }

        public static string MakeRemotePracticeId(Config.ClinicalSystemType clinicalSystem, string practiceId, string remoteToken, string tempToken)
        {
            return MakePracticeId(clinicalSystem, practiceId) + "#" + remoteToken + "#" + tempToken;
        }

        public static string MakeInitialPracticeId(string legacyPracticeId, string remoteToken)
        {
            return legacyPracticeId + "#" + remoteToken;
        }

        public static string MakePracticeId(string legacyPracticeId, string remoteToken, string tempToken)
        {
            return legacyPracticeId + "#" + remoteToken + "#" + tempToken;
        }

        public static Service GetService(string version = "")
        {
            if (DemoPracticeService.UsingDemoService)
            {
                return new Service() { Server = "", Port = 443, PracticeId = "28824" };
            }

            Service service = new Service();
            if (!Config.UsingRemote())
            {
                if (String.IsNullOrEmpty(version))
                {
                    // Original/Default service.
                    service.Server =
                        Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/') + "/Practice/Practice.svc";
                }
                else if (version.ToLower().Trim() == "v3")
                {
                    service.Server =
                       Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/') + "/PracticeV2/PracticeV2/PracticeV3.svc";
                }
                else
                {
                    service.Server =
                       Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/') + "/PracticeV2/PracticeV2/PracticeV2.svc";
                }
            }
            else
            {
                if (Config.RemoteTestSystem)
                {
                    service.Server =
                        TestRemoteUrl;
                }
                else
                {
                    service.Server =
                        LiveRemoteUrl;
                }
            }

            if (Config.UsingRemote())
            {
                service.PracticeId = Config.RemoteCdb.PadRight(5, '*');
            }
            else
            {
                service.PracticeId = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, "");
            }
            
            if (Config.UsingRemote())
            {
                service.PracticeId =
                    Service.MakePracticeId(
                        service.PracticeId + "#***",
                        Config.RemoteToken,
                        Config.RemoteTempToken);
            }
            else
            {
                service.PracticeId =
                    Service.MakePracticeId(
                        Config.ClinicalSystem(),
                        service.PracticeId);
            }

            return service;
        }
    }
}
