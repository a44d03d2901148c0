namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRequestListV3Response", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class GetRequestListV3Response {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        public Request[] GetRequestListV3Result;
        
        public GetRequestListV3Response() {
        }
        
        public GetRequestListV3Response(Request[] GetRequestListV3Result) {
            this.GetRequestListV3Result = GetRequestListV3Result;
        }
    }
}
