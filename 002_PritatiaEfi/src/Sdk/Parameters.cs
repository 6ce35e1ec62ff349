namespace Pritatia.Efi.Sdk
{
    /// <summary>
    /// Parameter ids as the translation table and tblParameters.id carry them. Only the members
    /// the code names are listed; the two naming styles are aliases of one set.
    /// </summary>
    public enum Parameters : uint
    {
        PARAM_INVALID = 0,
        InvalidParameter = PARAM_INVALID,
        Unknown = PARAM_INVALID,
        NONE = PARAM_INVALID,

        PARAM_GLOBAL_FUEL_PRESENT = 1,
        PARAM_GLOBAL_SPARK_PRESENT,
        PARAM_GLOBAL_IDLE_PRESENT,
        PARAM_GLOBAL_IO_PRESENT,
        PARAM_GLOBAL_BOOST_PRESENT,
        PARAM_GLOBAL_WM_PRESENT,
        PARAM_GLOBAL_NITROUS_PRESENT,
        PARAM_GLOBAL_SYSTEM_PRESENT,
        PARAM_GLOBAL_TRANSMISSION_PRESENT,
        PARAM_GLOBAL_SENSOR_PRESENT,
        PARAM_GLOBAL_DBW_PRESENT,
        PARAM_GLOBAL_TRACTION_PRESENT,
        PARAM_GLOBAL_ADVANCED_PRESENT,

        BankAfrTargetMap1,
    }

    /// <summary>
    /// Predefined channel numbers (the low 20 bits of a channel word, see ChannelBitConverter).
    /// 0 means no predefined channel.
    /// </summary>
    public enum Channels : uint
    {
        HTL_CH_ID_INVALID = 0,
        None = HTL_CH_ID_INVALID,
        Unknown = HTL_CH_ID_INVALID,

        HTL_CH_ID_RTC = 1,
        TimeStamp = HTL_CH_ID_RTC,
    }
}
