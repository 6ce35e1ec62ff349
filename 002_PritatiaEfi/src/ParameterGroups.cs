namespace Pritatia.Efi
{
    /// <summary>
    /// Represents the compartmentalized Functional Parameters that act onto the controller.  This identifier comes from the character array 
    /// comment of "pritatia.htl.parameter.group.ID.x" where 'x' corresponds to an item here.
    /// </summary>
    public enum ParameterGroups : uint
    {
        /*! Invalid */
        Invalid = 0x0,
        /*! Fuel Parameters */
        Fuel = 0xA0, // PRITATIA_SDK_PARAM_GROUP_FUEL, 
        /*! Spark(ignition) Parameters */
        Spark = 0xA1,// PRITATIA_SDK_PARAM_GROUP_SPARK, 
        /*! Idle Control Parameters */
        Idle = 0xA2, // PRITATIA_SDK_PARAM_GROUP_IDLE, 
        /*! IO Parameters */
        IO = 0xA3, //PRITATIA_SDK_PARAM_GROUP_IO,    
        /*! Boost Parameters */
        Boost = 0xA4, //PRITATIA_SDK_PARAM_GROUP_BOOST, 
        /*! Water/Meth Parameters */
        WaterMeth = 0xA5, //PRITATIA_SDK_PARAM_GROUP_WATERMETH,
        /*! Nitrous Parameters */
        Nitrous = 0xA6, //PRITATIA_SDK_PARAM_GROUP_NITROUS,
        /*! System-Wide Parameters */
        System = 0xA7, //PRITATIA_SDK_PARAM_GROUP_SYSTEM, 
        /*! Transmission/Shifting Parameters */
        Transmission = 0xA8, // PRITATIA_SDK_PARAM_GROUP_TRANSMISSION, 
        /*! Sensor calibration */
        Sensor = 0xA9,// PRITATIA_SDK_PARAM_GROUP_SENSOR, 
        /*! Drive by wire Parameters */
        DriveByWire = 0xAA, // PRITATIA_SDK_PARAM_GROUP_DRIVEBYWIRE, 
        /*! Traction Control Parameters */
        Traction = 0xAB, // PRITATIA_SDK_PARAM_GROUP_TRACTION, 
        /*! Advance Settings Parameters */
        Advance = 0xAC, // PRITATIA_SDK_PARAM_GROUP_ADVANCE,
        /*! Shift Light Settings */
        Shiftlight = 0xAD, // PRITATIA_SDK_PARAM_GROUP_SHIFTLIGHT,
        /*! Memory Only/Temp Storage */
        Volatile = 0xAE, // PRITATIA_SDK_PARAM_GROUP_VOLATILE,
        /*! Global Parameters */
        Global = 0xEF, // PRITATIA_SDK_PARAM_GROUP_GLOBAL, 
        /*! Engineering/Debug Parameters */
        Engineering = 0xFF, // PRITATIA_SDK_PARAM_GROUP_ENGINEERING, 
        /*! EFI Settings */
        EfiConfiguration = 0xF0001, // PRITATIA_SDK_PARAM_GROUP_EFICONFIGURATION, 
        /*! UserScratch Parameters */
        UserScratch = 0xF0002, // PRITATIA_SDK_PARAM_GROUP_USERSCRATCH, 
        /*! Checksum Info */
        Checksum = 0xFF000000 // PRITATIA_SDK_PARAM_GROUP_CHECKSUM
    }
}
