#pragma warning disable 1591

namespace BelneLio.svcPDFConverter {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="svcPDFConverter.IwcfConverterListener")]
    public interface IwcfConverterListener {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfConverterListener/ConvertItem", ReplyAction="http://tempuri.org/IwcfConverterListener/ConvertItemResponse")]
        void ConvertItem(string callerID, string inputPDF, string friendlyNameForLog, string outPath, bool highPriority);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfConverterListener/ReadyItems", ReplyAction="http://tempuri.org/IwcfConverterListener/ReadyItemsResponse")]
        BelneLio.svcPDFConverter.CompletedItem[] ReadyItems(string callerID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfConverterListener/NextReadyItem", ReplyAction="http://tempuri.org/IwcfConverterListener/NextReadyItemResponse")]
        BelneLio.svcPDFConverter.CompletedItem NextReadyItem(string callerID);
    }
}
#pragma warning restore 1591
