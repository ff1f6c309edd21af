/*
 * Serializable WCF data contract holding a conversion's completion flag, success flag and error
 * message, the same three values ConvertItem keeps.
 */
using System.ServiceModel;
using TellaTra.wcfOCR;
using System.Runtime.Serialization;

namespace TellaTra
{
    [DataContract]
    public class ConvertStatus
    {
        private bool mCompleted;
        [DataMember]
        public bool Completed { get { return mCompleted; } set { mCompleted = value; } }
        private bool mStatus;
        [DataMember]
        public bool Status { get { return mStatus; } set { mStatus = value; } }
        private string mErrorMessage;
        [DataMember]
        public string ErrorMessage { get { return mErrorMessage; } set { mErrorMessage = value; } }
    }
}
