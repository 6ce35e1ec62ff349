using System;

using Pritatia.Efi.Calibration;
using Pritatia.Efi.Database;
using Pritatia.Efi.Scalars;

namespace Pritatia.Efi
{
    [AttributeUsage( AttributeTargets.Property )]
    public class PritatiaString : Attribute
    {
        // This attribute is used with CalibrationParameters and ScalarProperties
        // There are constants in CalibrationParameter for each value and they should be kept in the same order as they are read from a file.
        // StringTable.Id
        public UInt32 Id;

        /// <summary>
        /// Stores the enum as its numeric StringTable id.
        /// </summary>
        public PritatiaString( StringIds id )
        {
            Id = (UInt32)id;
        }
    }
}
