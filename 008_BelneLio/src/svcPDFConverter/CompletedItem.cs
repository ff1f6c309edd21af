using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace BelneLio.svcPDFConverter
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "CompletedItem", Namespace = "http://schemas.datacontract.org/2004/07/SyranoPDFConverter")]
    [DebuggerStepThrough]
    [Serializable]
    public class CompletedItem : IExtensibleDataObject, INotifyPropertyChanged
    {

        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        [OptionalField]
        private string CallerIDField;

        [OptionalField]
        private bool ConvertStatusField;

        [OptionalField]
        private string FriendlyNameForLogField;

        [OptionalField]
        private string[] GeneratedImagesField;

        [OptionalField]
        private string OriginPathField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [DataMember]
        public string CallerID
        {
            get
            {
                return this.CallerIDField;
            }
            set
            {
                if ((object.ReferenceEquals(this.CallerIDField, value) != true))
                {
                    this.CallerIDField = value;
                    this.RaisePropertyChanged("CallerID");
                }
            }
        }

        [DataMember]
        public bool ConvertStatus
        {
            get
            {
                return this.ConvertStatusField;
            }
            set
            {
                if ((this.ConvertStatusField.Equals(value) != true))
                {
                    this.ConvertStatusField = value;
                    this.RaisePropertyChanged("ConvertStatus");
                }
            }
        }

        [DataMember]
        public string FriendlyNameForLog
        {
            get
            {
                return this.FriendlyNameForLogField;
            }
            set
            {
                if ((object.ReferenceEquals(this.FriendlyNameForLogField, value) != true))
                {
                    this.FriendlyNameForLogField = value;
                    this.RaisePropertyChanged("FriendlyNameForLog");
                }
            }
        }

        [DataMember]
        public string[] GeneratedImages
        {
            get
            {
                return this.GeneratedImagesField;
            }
            set
            {
                if ((object.ReferenceEquals(this.GeneratedImagesField, value) != true))
                {
                    this.GeneratedImagesField = value;
                    this.RaisePropertyChanged("GeneratedImages");
                }
            }
        }

        [DataMember]
        public string OriginPath
        {
            get
            {
                return this.OriginPathField;
            }
            set
            {
                if ((object.ReferenceEquals(this.OriginPathField, value) != true))
                {
                    this.OriginPathField = value;
                    this.RaisePropertyChanged("OriginPath");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
