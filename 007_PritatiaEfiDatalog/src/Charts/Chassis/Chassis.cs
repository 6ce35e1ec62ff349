/*
 * Plain data holders for chassis setup. Chassis maps its identifier, name, path, path flags and
 * creation and modification times to named database fields through attributes. ChassisRecord
 * carries a weight and a pressure for each of the four corners.
 */
using Pritatia.Efi.Resources;
using Pritatia.Efi.Database;

namespace Pritatia.Efi.Datalog.Charts.Chassis {
    public class Chassis : IPritatiaPath {
        #region Path infrastructure 
        [DbInsertOnlyField(true)]
        [DbFieldName("uuid")]
        public PritatiaUUID Id {
            get;
        }

        [PritatiaString(StringIds.ChassisProfile_Name)]
        [DbFieldName("name")]
        public string Name {
            get;
            set;
        }

        [PritatiaString(StringIds.ChassisProfile_Path)]
        [DbFieldName("path")]
        public string Path {
            get;
            set;
        }

        [DbFieldName("path_flags")]
        public PritatiaPathFlags PathFlags {
            get;
            set;
        }

        /// <summary>
        /// Created and modified times are stored as long values; no unit is fixed here.
        /// </summary>
        [DbFieldName("created_timestamp")]
        public long Created {
            get;
            set;
        }

        [DbFieldName("modified_timestamp")]
        public long Modified {
            get;
            set;
        }
        #endregion
    }


    public class ChassisRecord {

        /// <summary>
        /// One value per corner, with no units or range checks applied here.
        /// </summary>
        public float FrontLeftWeight { get; set; }
        public float FrontRightWeight { get; set; }
        public float RearLeftWeight { get; set; }
        public float RearRightWeight { get; set; }
        public float FrontLeftPressure { get; set; }
        public float FrontRightPressure { get; set; }
        public float RearLeftPressure { get; set; }
        public float RearRightPressure { get; set; }
    }

    class Tire {
    }
}
