/*
 * Carries one conversion's outcome over the service contract: caller, source and result paths,
 * error text and status. Created is set at construction but has no DataMember, so it is not
 * serialized.
 */
using System;
using System.Runtime.Serialization;

namespace BelneLio
{
  [DataContract]
  public class ConvertedDocument
  {
    private string mFriendlyName;

    [DataMember]
    public string CallerID { get; set; }

    [DataMember]
    public string FriendlyNameForLog
    {
      get
      {
        // A null or empty name falls back to OriginPath.
        if ((mFriendlyName != null) && (mFriendlyName.Length > 0)) return mFriendlyName;
        return OriginPath;
      }
      set
      {
        mFriendlyName = value;
      }
    }

    [DataMember]
    public string OriginPath { get; set; }

    [DataMember]
    public string ResultPath { get; set; }

    [DataMember]
    public string ErrorMessage { get; set; }

    [DataMember]
    public bool ConvertStatus { get; set; }

    public DateTime Created   { get; set; }

    public ConvertedDocument()
    {
      this.Created = DateTime.Now;
    }
  }
}
