using Pritatia.Efi.Sdk;
using Pritatia.Efi.Calibration;

namespace Pritatia.Efi.Objects
{
    /// <summary>
    /// This class is used to hold object delivery and rigistration informaion.
    /// 
    /// Note: It is not complete.
    /// </summary>
    public class ActivationRecords : PritatiaSystemObject
    {
        /// <summary>
        /// The object id is fixed here, so every instance shares one type tag.
        /// </summary>
        public ActivationRecords() : base( SystemObjectId.ActivationRecordOid)
        {}
    }
}
