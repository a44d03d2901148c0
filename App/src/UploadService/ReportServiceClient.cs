using System.Threading.Tasks;

namespace App.UploadService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ReportServiceClient : System.ServiceModel.ClientBase<IReportService>, IReportService {
        
        public ReportServiceClient() {
        }
        
        public ReportServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public GetUploadsResponse GetUploads(GetUploadsRequest request) {
            return base.Channel.GetUploads(request);
        }
        
        public Task<GetUploadsResponse> GetUploadsAsync(GetUploadsRequest request) {
            return base.Channel.GetUploadsAsync(request);
        }
        
        public RetractUploadResponse RetractUpload(RetractUploadRequest request) {
            return base.Channel.RetractUpload(request);
        }
        
        public Task<RetractUploadResponse> RetractUploadAsync(RetractUploadRequest request) {
            return base.Channel.RetractUploadAsync(request);
        }
        
        public GetUploadTokenResponse GetUploadToken(GetUploadTokenRequest request) {
            return base.Channel.GetUploadToken(request);
        }
        
        public Task<GetUploadTokenResponse> GetUploadTokenAsync(GetUploadTokenRequest request) {
            return base.Channel.GetUploadTokenAsync(request);
        }
        
        public UploadDataResponse UploadData(UploadDataRequest request) {
            return base.Channel.UploadData(request);
        }
        
        public Task<UploadDataResponse> UploadDataAsync(UploadDataRequest request) {
            return base.Channel.UploadDataAsync(request);
        }
    }
}
