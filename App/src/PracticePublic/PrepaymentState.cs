namespace App.PracticePublic {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    public enum PrepaymentState {
        
        None,
        
        Awaiting,
        
        Agreed,
        
        Delivered,
        
        Complete,
    }
}
