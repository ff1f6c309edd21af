using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;

namespace BelneLio.svcPDFConverter
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThrough]
    public class IwcfConverterListenerClient : ClientBase<IwcfConverterListener>, IwcfConverterListener
    {

        public IwcfConverterListenerClient()
        {
        }

        public IwcfConverterListenerClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public IwcfConverterListenerClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public IwcfConverterListenerClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public IwcfConverterListenerClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public void ConvertItem(string callerID, string inputPDF, string friendlyNameForLog, string outPath, bool highPriority)
        {
            base.Channel.ConvertItem(callerID, inputPDF, friendlyNameForLog, outPath, highPriority);
        }

        public CompletedItem[] ReadyItems(string callerID)
        {
            return base.Channel.ReadyItems(callerID);
        }

        public CompletedItem NextReadyItem(string callerID)
        {
            return base.Channel.NextReadyItem(callerID);
        }
    }
}
