using System;
using System.Threading.Tasks;
using System.Xml.Serialization;


namespace App.UploadService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/ReportService")]
    public enum ErrorCode {
        
        Unknown,
        
        None,
        
        Generic,
        
        ParameterField,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/ReportService")]
    public enum ErrorState {
        
        Success,
        
        Error,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.reportvendor.example/Upload", ConfigurationName="UploadService.IReportService")]
    public interface IReportService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.reportvendor.example/Upload/IReportService/GetUploads", ReplyAction="http://schemas.reportvendor.example/Upload/IReportService/GetUploadsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RequestResponse))]
        GetUploadsResponse GetUploads(GetUploadsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.reportvendor.example/Upload/IReportService/GetUploads", ReplyAction="http://schemas.reportvendor.example/Upload/IReportService/GetUploadsResponse")]
        Task<GetUploadsResponse> GetUploadsAsync(GetUploadsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.reportvendor.example/Upload/IReportService/RetractUpload", ReplyAction="http://schemas.reportvendor.example/Upload/IReportService/RetractUploadResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RequestResponse))]
        RetractUploadResponse RetractUpload(RetractUploadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.reportvendor.example/Upload/IReportService/RetractUpload", ReplyAction="http://schemas.reportvendor.example/Upload/IReportService/RetractUploadResponse")]
        Task<RetractUploadResponse> RetractUploadAsync(RetractUploadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.reportvendor.example/Upload/IReportService/GetUploadToken", ReplyAction="http://schemas.reportvendor.example/Upload/IReportService/GetUploadTokenResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RequestResponse))]
        GetUploadTokenResponse GetUploadToken(GetUploadTokenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.reportvendor.example/Upload/IReportService/GetUploadToken", ReplyAction="http://schemas.reportvendor.example/Upload/IReportService/GetUploadTokenResponse")]
        Task<GetUploadTokenResponse> GetUploadTokenAsync(GetUploadTokenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.reportvendor.example/Upload/IReportService/UploadData", ReplyAction="http://schemas.reportvendor.example/Upload/IReportService/UploadDataResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RequestResponse))]
        UploadDataResponse UploadData(UploadDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.reportvendor.example/Upload/IReportService/UploadData", ReplyAction="http://schemas.reportvendor.example/Upload/IReportService/UploadDataResponse")]
        Task<UploadDataResponse> UploadDataAsync(UploadDataRequest request);
    }
}
