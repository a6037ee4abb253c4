using System.Collections.Generic;

namespace BRABEREN.Management
{
    /// <summary>
    /// An object that is stored under its serial number and hands its own replacements on to the
    /// database service.
    /// </summary>
    public interface IIdentity
    {
        long SerialNumber { get; }
        bool Modified { get; set; }
        bool IsSection { get; }
        void DataBaseInformationDistribute(object dbInfo);
        List<object> GetInnerReplacement(Initiator purpose);
    }
}
