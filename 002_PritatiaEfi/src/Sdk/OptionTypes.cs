using System;


namespace Pritatia.Efi.Sdk
{
    // Option: ECS_AtomicType_Enumeration
    public enum ClosedLoopAdvancedControlTypes : int
    {
        /* Fuel Trim, spark timing control, idle speed 2 control, tail hold control,
         * boost control, PANB, WIT */
        ADVANCED_CONTROL_1 = 0,

        /* All of Advanced control 1, plus canister purge and high speed idle control,
         * variable cam control */
        ADVANCED_CONTROL_2 = 1,

        /* All of Advanced control 2, plus A/C control or off boost purge or close loop fuel level CL*/
        ADVANCED_CONTROL_3 = 2,

        /* All of Advanced control 3, plus A/F control or close loop fuel level control*/
        ADVANCED_CONTROL_4 = 3,

        /* Same as advanced control 4 */
        ADVANCED_CONTROL_5 = 4,

        /* DBW - Use ClosedLoopAdvancedBitMap when this enumeration is set */
        ADVANCED_CONTROL_CUSTOM = 255
    } // ClosedLoopAdvancedControlTypes

    /// <summary>
    /// The underlying type is byte, so every member must stay in 0 to 255. Values run contiguously
    /// from 0 to 33, and a new member added after PritatiaTable would take 34 unless given an
    /// explicit value.
    /// </summary>
    public enum CoreTypes : byte
    {
        /// <summary>
        /// Undefined is 0, which is also default(CoreTypes), so an uninitialised field reads as
        /// Undefined rather than as a real type.
        /// </summary>
        Undefined = 0,
        Boolean8 = 1,
        Boolean32 = 2,
        U8 = 3,
        S8 = 4,
        U16 = 5,
        S16 = 6,
        U32 = 7,
        S32 = 8,
        U64 = 9,
        S64 = 10,
        Float = 11,
        Double = 12,
        /// <summary>
        /// The digit pairs in the fixed-point names add to 16 for 5_11, 9_7, 12_4 and 13_3, to 32
        /// for 9_23, and to 8 for 7_1.
        /// </summary>
        FixedPoint5_11 = 13,
        FixedPoint9_7 = 14,
        FixedPoint12_4 = 15,
        Enumeration8 = 16,
        Enumeration16 = 17,
        Enumeration32 = 18,
        Enumeration64 = 19,
        BooleanChannel = 20,
        FloatChannel = 21,
        Flags8 = 22,
        Flags16 = 23,
        Flags32 = 24,
        Flags64 = 25,
        IoId = 26,
        FixedPoint9_23 = 27,
        FixedPoint4_Power2_Exponent2 = 28,
        FixedPoint13_3 = 29,
        FixedPoint7_1 = 30,
        PritatiaEnum8 = 31,
        PritatiaEnum32 = 32,
        PritatiaTable = 33,
        // Names the datalog code uses: aliases, and the two 8-byte channel forms (value + status,
        // count + float) logs carry.
        IEEEFloat32Bit = Float,
        Float64 = Double,
        UInt64 = U64,
        Scalar = 34,
        Rate32Bit = 35,
        // Lookups that take any value type; a datalog channel is a float channel.
        DATALOG = FloatChannel,
        Any = 0xFF
    }

    // Option: ECS_AtomicType_Enumeration
    public enum CrankSensorTypes : int
    {
        /// <summary>
        /// Numbering starts at 1, so default(CrankSensorTypes), which is 0, is not a named member.
        /// A zero-initialised value will not match any case here.
        /// </summary>
        CRANK_SENSOR_FALLING = 1,
        CRANK_SENSOR_RISING = 2,
        CRANK_SENSOR_MAGETIC = 3
    }

    // Option: ECS_AtomicType_Enumeration
    public enum CrankTypes : int
    {
        CRANK_TYPE_LSX_58 = 0,
        CRANK_TYPE_LSX_24 = 1,
        CRANK_TYPE_60_2 = 2,
        CRANK_TYPE_1PULSE_PER_FIRE = 3,
        CRANK_TYPE_36_1 = 4,
        CRANK_TYPE_12_1 = 5,
        CRANK_TYPE_CH_NGC_36_2_2 = 6,
        CRANK_TYPE_24_1 = 7,
        CRANK_TYPE_GM_GEN_V_LTX_58X = 8,
        CRANK_TYPE_32_2 = 9,
        CRANK_TYPE_24_2 = 10, /*24-2 type crank */
        CRANK_TYPE_24X = 11, /*24 falling edge crank */
        /// <summary>
        /// Values are contiguous from 0 to 14. LSX_24 (1), 24_1 (7), 24_2 (10) and 24X (11) are
        /// distinct members and are not interchangeable.
        /// </summary>
        CRANK_TYPE_12X = 12,
        CRANK_TYPE_36_2 = 13,
        CRANK_TYPE_FORD_58X = 14
    }

    // Option: ECS_AtomicType_Enumeration
    public enum CustomInjectorDriverTypes : int
    {
        CUSTOM_INJ_DRIVER_SATURATED = 0,
        CUSTOM_INJ_DRIVER_4_1_STANDARD = 1,
        CUSTOM_INJ_DRIVER_8_2_STANDARD = 2,
        /// <summary>
        /// Here CUSTOM is 3, directly after the named drivers rather than at 255, so the convention
        /// is not uniform across enums.
        /// </summary>
        CUSTOM_INJ_DRIVER_CUSTOM = 3
    }

    // Option: ECS_AtomicType_Enumeration
    public enum DIFuelSystemTypes : int
    {
        /* LT1, L83, L86 Stock */
        DI_HPFP_TYPE_LT1_L86_L83_STOCK = 0,

        /* LT4, LT5 Stock */
        DI_HPFP_TYPE_LT4_LT5_STOCK = 1,

        /* L82, L84, L87 */
        DI_HPFP_TYPE_L82_L84_L87 = 2,

        /* LT2 */
        DI_HPFP_TYPE_LT2 = 3,

        /* L8T */
        DI_HPFP_TYPE_L8T = 4,

        /// <summary>
        /// CUSTOM is 255 while the named pumps run 0 to 4. Treating values up to the last named
        /// member as valid would reject CUSTOM.
        /// </summary>
        DI_HPFP_TYPE_CUSTOM = 255
    }

    // Option: ECS_AtomicType_Enumeration
    public enum DIInjectors : int
    { /* GM P/N: 1-2698484 "DI Injector (L83)" */
        /// <summary>
        /// The member names do not all repeat the part number given in the comment above them. Go
        /// by the comment when matching a part.
        /// </summary>
        DI_INJECTOR_GM_12698484_L83 = 0,

        /* GM P/N: 1-2620521 "DI Injector (L86, LT1)" */
        DI_INJECTOR_GM_1262521_L86_LT1 = 1,

        /* GM P/N: 1-2703612 "DI Injector (LT4)" */
        DI_INJECTOR_GM_12703612_LT4 = 2,

        /* GM P/N: 1-2714812 "DI Injector (L82, L84, L87)" */
        DI_INJECTOR_GM_L82_L84_L87 = 3,

        /* GM P/N: 1-3100191 "DI Injector (LT2, L8T)" */
        DI_INJECTOR_GM_LT2_L8T = 4,

        /* GM P/N: 1-3155415 "DI Injector (LT5)" */
        DI_INJECTOR_GM_LT5 = 5
    }

    // Option: ECS_AtomicType_Enumeration
    public enum DomePIDTypes : int
    {
        /* PSI Regulation Percent / Second */
        DOME_PID_TYPE_SLOWEST = 0,   /* 5 %/sec */
        DOME_PID_TYPE_SLOW = 1,  /* 10 %/sec */
        DOME_PID_TYPE_MEDIUM = 2,   /* 25 %/sec */
        DOME_PID_TYPE_FAST = 3,    /* 50 %/sec */
        DOME_PID_TYPE_FASTEST = 4,    /* 100 %/sec */
        /// <summary>
        /// CUSTOM is 255, leaving 5 to 254 unused. The comments on the named rates show each step
        /// roughly doubling the one before it, 5, 10, 25, 50 and 100 percent per second.
        /// </summary>
        DOME_PID_TYPE_CUSTOM = 255
    }

    // Option: ECS_AtomicType_Enumeration
    public enum ECSAtomicTypes : int
    {
        /// <summary>
        /// This classifies a parameter's shape, not its storage width. Storage width is carried
        /// separately by CoreTypes.
        /// </summary>
        Unclassified = 0,  /* None of the below apply. */
        Scalar = 1,  /* Single value. */
        Enumeration = 2,  /* Fixed set of named values. */
        Boolean = 3,  /* Enabled versus disabled. */
        Table = 4   /* Table of values. */
    }

    // Option: ECS_AtomicType_Enumeration
    public enum EngineSubTypes : int
    {
        ENGINE_SUBTYPE_L83 = 0,
        ENGINE_SUBTYPE_L86 = 1,
        ENGINE_SUBTYPE_LT1 = 2,
        ENGINE_SUBTYPE_LT4 = 3,
        ENGINE_SUBTYPE_5p7L = 4,
        ENGINE_SUBTYPE_6p4L = 5,
        ENGINE_SUBTYPE_L8T = 6,
        ENGINE_SUBTYPE_LT2 = 7,
        ENGINE_SUBTYPE_LT5 = 8,
        /// <summary>
        /// 9 is the highest subtype. EngineTypes has a parallel FORD_GODZILLA member at 3.
        /// </summary>
        ENGINE_SUBTYPE_GOD_73 = 9
    }

    // Option: ECS_AtomicType_Enumeration
    public enum EngineTypes : int
    {
        ENGINE_TYPE_GM_GENV_LTX = 0,
        ENGINE_TYPE_GEN3_HEMI = 1,
        ENGINE_TYPE_LS_VVT = 2,
        ENGINE_TYPE_FORD_GODZILLA = 3
    }

    /// <summary>
    /// Codes are grouped by subsystem in numeric bands: 2 to 11, 12 to 30, 100s, 200s, 300s, 1000s,
    /// then blocks starting at 65536 spaced 1000 apart up to 69536, followed by 75000, 76000, 77000
    /// and 80000. A new code should stay inside its band, since its value is all that identifies
    /// the subsystem.
    /// </summary>
    public enum Errors : int
    {
        /// <summary>
        /// Success is 0, which is also default(Errors), so an unassigned result reads as success.
        /// </summary>
        Success = 0,
        Unknown = 1,

        // Arg errors HouseKeeping 2-11
        HtlUnknown = 2, // Must match to HTL_UNKNOWN_ERROR (HouseKeeping::HouseKeeping::HtlError::HTL_UNKNOWN_ERROR)
        HtlInvalidArg = 3,
        HtlInvalidHtt = 4,
        HtlFailedChkSum = 5,
        HtlVersionNotSupported = 6,
        HtlNoTranslation = 7,
        HtlEcuNotFound = 8,
        HtlHttVersionNotFound = 9,
        HtlHttExists = 10,
        HtlHttDoesNotExist = 11,

        // Arg errors Pritatia Data Logger
        HdlEor = 12,
        /// <summary>
        /// Data logger codes run on directly from the housekeeping block at 12 with no gap. A new
        /// housekeeping code cannot take 12 or above without colliding with HdlEor.
        /// </summary>
        HdlError = 13,
        HdlInvalidArg = 14,
        HdlInsufficientBuffer = 15,
        HdlInvalidDatalogState = 16,
        HdlFailedToOpen = 17,
        HdlInvalidDatalogFormat = 18,
        HdlNoRecords = 19,
        HdlNoChannelInfo = 20,
        HdlUnknownRecord = 21,
        HdlUnknownEncoding = 22,
        HdlFunctionNotSupported = 23,
        HdlFailedWrite = 24,
        HdlFailedRead = 25,
        HdlFailedEnDecode = 26,
        HdlFailedSeek = 27,
        HdlUnsupportedVersion = 28,
        HdlUnexpectedEof = 29,
        HdlFailedTranslation = 30,
        // Names the datalog code uses for the same errors.
        InvalidDatalogContent = HdlInvalidDatalogFormat,
        NotSupported = HdlFunctionNotSupported,
        TranslationError = HdlFailedTranslation,
        EINVAL = HdlInvalidArg,

        // Arg errors String 100-109
        StrUnknown = 100,
        StrBuffer = 101,
        StrInvalidArg = 102,
        StrFunctionNotSupported = 103,
        StrInvalidApiState = 104,
        StrUnsupportedEncoding = 105,
        StrUnsupportedVersion = 106,

        // Arg errors BSerializable 200-209
        ObjUnknown = 200,
        ObjHashError = 201,
        ObjDeflate = 202,
        ObjEncryption = 203,
        ObjDeserialize = 204,
        ObjInsufficientStreamSize = 205,
        ObjStreamWrite = 206,
        ObjSerialization = 207,
        ObjInvalidContainer = 208,
        SystemObjectMissing = 209,

        // IEmbedded support see BEmbedded.h for range definitions.
        SysUnknown = 300,
        SysInvalidData = 301,
        SysInvalidHashSize = 302,// BEmbedded::CrcMSB(), returns Invalid16Bit when buffer length is not B16_HASH_SIZE.

        // Communications ....
        CommsUnknown = 1000,
        CommsInvalidEndpoint = 1001,
        CommsBusy = 1002,
        CommsMuted = 1003,
        CommsResources = 1004,
        CommsInvalidUse = 1005,
        CommsProtocol = 1006,
        CommsTx = 1007,
        CommsCrc = 1008,
        CommsUnexpectedCmd = 1009,
        CommsPeerError = 1010,
        CommsTimeout = 1011,
        CommsFwUpdate = 1012,

        // Database support
        DbUnknown = 65536,
        /// <summary>
        /// Each block from here starts 1000 above the previous one. For example, ResUnknown 66536
        /// is DbUnknown 65536 plus 1000, and the specific codes count up from each block's Unknown
        /// value.
        /// </summary>
        ResUnknown = 66536,
        ResProtected = 66537,
        ResLocked = 66538,
        ResProductDbOrigin = 66539,

        // Configuration and Logger support
        CfgUnknown = 67536,
        LogUnknown = 68536,

        // Tune support
        TuneUnknown = 69536,
        /// <summary>
        /// The tune codes occupy 69537 to 69540, one after another above TuneUnknown.
        /// </summary>
        TuneNotExist = 69537,
        TuneDisk = 69538,
        TuneCorrupt = 69539,
        TuneUnknownBase = 69540,

        // ESH support
        ShlUnknown = 75000,

        // Control support
        ControlUnknown = 76000,

        // ThirdParty Support
        ThirdPartyUnknown = 77000,

        // Application support
        AppUnknown = 80000,
        AppSeekRequired = 80001,
        AppConstraint = 80002,

        // Names the core files use for codes above.
        RC_PRITATIA_RESOURCE = ResUnknown,
        InvalidParameter = HtlInvalidArg,
        ObjectUnknumberdVersion = ObjDeserialize,
        StrUnsupportedBinaryFormat = StrUnsupportedVersion,
    }

    // Option: ECS_AtomicType_Enumeration
    public enum Formats : int
    {
        /* Set this when caller doesn't care about precision */
        PERCISION_DEFAULT = 0,

        /* Output numner with no places after a decimal point */
        PERCISION_NONE = 1,

        /* Output numner with 1 place after a decimal point */
        PERCISION_ONE = 2,

        /* Output numner with 2 places after a decimal point */
        PERCISION_TWO = 3,

        /* Output numner with 3 places after a decimal point */
        PERCISION_THREE = 4,

        /* Output numner with 4 places after a decimal point */
        PERCISION_FOUR = 5,

        /* Output numner with 5 places after a decimal point */
        PERCISION_FIVE = 6
    }

    // Option: ECS_AtomicType_Enumeration
    public enum FuelSystemTypes : int
    {
        /// <summary>
        /// 20 and 21 are the lowest defined members. Nothing below 20 is named, including 0, which
        /// is the default of this enum.
        /// </summary>
        FUEL_SYSTEM_TYPE_MPFI_36 = 20,

        FUEL_SYSTEM_TYPE_MPFI_48 = 21,

        // liters per hour
        FUEL_SYSTEM_TYPE_MPFI_19LB_PRITATIA_PN_522198 = 30, // 72 lph
        FUEL_SYSTEM_TYPE_MPFI_24LB_PRITATIA_PN_522248 = 31,
        FUEL_SYSTEM_TYPE_MPFI_30LB_PRITATIA_PN_522308 = 32,
        FUEL_SYSTEM_TYPE_MPFI_36LB_PRITATIA_PN_522368 = 33,
        FUEL_SYSTEM_TYPE_MPFI_42LB_PRITATIA_PN_522428 = 34,
        FUEL_SYSTEM_TYPE_MPFI_48LB_PRITATIA_PN_522488 = 35, // 370 lph
        FUEL_SYSTEM_TYPE_MPFI_66LB_PRITATIA_PN_522668 = 36,
        FUEL_SYSTEM_TYPE_MPFI_83LB_PRITATIA_PN_522838 = 37,
        FUEL_SYSTEM_TYPE_MPFI_120LB_PRITATIA_PN_522128 = 38,
        FUEL_SYSTEM_TYPE_MPFI_160LB_PRITATIA_PN_522168 = 39, // 990 lph at 43 psi
        FUEL_SYSTEM_TYPE_MPFI_160LB_PRITATIA_PN_522168_60PSI = 40, // 1170 lph at 60 psi 842.4
        FUEL_SYSTEM_TYPE_MPFI_160LB_PRITATIA_PN_522168_75PSI = 41, // 1540 lph at 75psi 1108.8
        FUEL_SYSTEM_TYPE_MPFI_220LB_PRITATIA_PN_522228_43PSI = 42, // 1360
        FUEL_SYSTEM_TYPE_MPFI_220LB_PRITATIA_PN_522228_60PSI = 43, // 1) 1600 @ 60psi
        FUEL_SYSTEM_TYPE_MPFI_220LB_PRITATIA_PN_522228_75PSI = 44,

        // Per injector pounds per hour at 43psi (same for each type)
        FUEL_SYSTEM_TYPE_MPFI_60LB_SIEMENS_DEKA_IV = 50, // PN: Holly 522608 / Siemens 42744270
        FUEL_SYSTEM_TYPE_MPFI_160LB_BOSCH_0280150846 = 51, // PN: Pritatia 522688 / Bosch 0280150846

        /* liters per hour */
        FUEL_SYSTEM_TYPE_MPFI_43PSI_MRE_235 = 60,
        FUEL_SYSTEM_TYPE_MPFI_43PSI_MRE_500 = 61,
        FUEL_SYSTEM_TYPE_MPFI_60PSI_MRE_500 = 62,
        FUEL_SYSTEM_TYPE_MPFI_75PSI_MRE_500 = 63,

        /* Not a valid fuel system type just a kind of surrogate for a proper one so that when TT select
         * DI shows up we have something to surrogate to until TT allows the DI selection. */
        FUEL_SYSTEM_TYPE_MPFI_DI_INTERFACE = 64,

        FUEL_SYSTEM_TYPE_MPFI_BILLET_ATOMIZER_700_90PSI = 70,

        /* liters per hour */
        FUEL_SYSTEM_TYPE_MPFI_OEM_LS3_12576341_60PSI = 71,
        FUEL_SYSTEM_TYPE_MPFI_OEM_53_FLEX_FUEL_12580426_60 = 72,

        /* Not a valid fuel system type AND not for general use.  This injector should ONLY be used with the
         * custom diesel */
        FUEL_SYSTEM_TYPE_MPFI_FIC_525H = 80,
        FUEL_SYSTEM_TYPE_MPFI_FIC_650H = 81,
        FUEL_SYSTEM_TYPE_MPFI_FIC_775H = 82,
        FUEL_SYSTEM_TYPE_MPFI_FIC_850H = 83,
        FUEL_SYSTEM_TYPE_MPFI_FIC_1000H = 84,
        FUEL_SYSTEM_TYPE_MPFI_FIC_1100H = 85,
        FUEL_SYSTEM_TYPE_MPFI_FIC_1650H = 86,
        FUEL_SYSTEM_TYPE_MPFI_FIC_2150H = 87,

        /* pounds per hour */
        FUEL_SYSTEM_TYPE_MPFI_SNIPER_42LB = 88,
        FUEL_SYSTEM_TYPE_MPFI_SNIPER_76LB = 89,
        FUEL_SYSTEM_TYPE_MPFI_SNIPER_100LB = 90,
        FUEL_SYSTEM_TYPE_MPFI_SNIPER_120LB = 91,

        /* pounds per hour (new Pritatia P/N)*/
        FUEL_SYSTEM_TYPE_MPFI_GM_12580681 = 92,
        FUEL_SYSTEM_TYPE_MPFI_GM_17113698 = 93,
        FUEL_SYSTEM_TYPE_MPFI_GM_25317628 = 94,
        FUEL_SYSTEM_TYPE_MPFI_GM_17113553 = 95,
        FUEL_SYSTEM_TYPE_MPFI_GM_25323974 = 96,
        FUEL_SYSTEM_TYPE_MPFI_GM_25320288 = 97,
        FUEL_SYSTEM_TYPE_MPFI_GM_89017586 = 98,
        FUEL_SYSTEM_TYPE_MPFI_GM_12594512 = 99,
        FUEL_SYSTEM_TYPE_MPFI_GM_12609749 = 100,
        FUEL_SYSTEM_TYPE_MPFI_GM_12613411 = 101,
        FUEL_SYSTEM_TYPE_MPFI_GM_12587269 = 102,
        FUEL_SYSTEM_TYPE_MPFI_GM_12613412 = 103,
        /* cubic centimeters per min */
        FUEL_SYSTEM_TYPE_MPFI_SEP_850CC = 104,
        FUEL_SYSTEM_TYPE_MPFI_SEP_1000CC = 105,
        FUEL_SYSTEM_TYPE_MPFI_SEP_1500CC = 106,

        /*
         * pounds per hour @ 50 psi
         */
        FUEL_SYSTEM_TYPE_MPFI_FLB_YELLOW_19LB = 107,
        FUEL_SYSTEM_TYPE_MPFI_FLB_BLUE_24LB = 108,
        FUEL_SYSTEM_TYPE_MPFI_FLB_RED_30LB = 109,

        /*
         * Ford 2300cc rated at 43psi
         */
        FUEL_SYSTEM_TYPE_MPFI_FORD_BR3Z9F593A = 110,

        /*
        * MOPAR
        */
        FUEL_SYSTEM_TYPE_MPFI_MOPAR_RL032713AB = 111,
        FUEL_SYSTEM_TYPE_MPFI_MOPAR_4591851AB = 112,
        FUEL_SYSTEM_TYPE_MPFI_MOPAR_5037479AA = 113,
        FUEL_SYSTEM_TYPE_MPFI_MOPAR_5038337AB = 114,
        FUEL_SYSTEM_TYPE_MPFI_MOPAR_68170238AB = 115,
        FUEL_SYSTEM_TYPE_MPFI_MOPAR_5038838AA = 116,

        /*
        * Accel Billet
        */
        FUEL_SYSTEM_MPFI_ACCEL_150830_30LB = 117,
        FUEL_SYSTEM_MPFI_ACCEL_150832_32LB = 118,
        FUEL_SYSTEM_MPFI_ACCEL_150844_44LB = 119,
        FUEL_SYSTEM_MPFI_ACCEL_151845_45LB = 120,
        FUEL_SYSTEM_MPFI_ACCEL_151848_48LB = 121,
        FUEL_SYSTEM_MPFI_ACCEL_151853_53LB = 122,
        FUEL_SYSTEM_MPFI_ACCEL_151861_61LB = 123,
        FUEL_SYSTEM_MPFI_ACCEL_74620L_62LB = 124,
        FUEL_SYSTEM_MPFI_ACCEL_151880_80LB = 125,

        /*
        * FRPP M-9593
        */
        FUEL_SYSTEM_MPFI_FRPP_M_9593_LU47 = 126,
        FUEL_SYSTEM_MPFI_FRPP_M_9593_G302 = 127,
        FUEL_SYSTEM_MPFI_FRPP_M_9593_MU52 = 128,
        FUEL_SYSTEM_MPFI_FRPP_M_9593_LU60 = 129,
        FUEL_SYSTEM_MPFI_FRPP_M_9593_LU80 = 130,

        /*
         * Siemens
         */
        FUEL_SYSTEM_TYPE_MPFI_80LB_SIEMENS_DEKA_IV = 131,

        FUEL_SYSTEM_TYPE_MPFI_210LB_BOSCH = 132,
        FUEL_SYSTEM_TYPE_MPFI_TERMX_220LB = 133,
        FUEL_SYSTEM_TYPE_MPFI_FORD_73_GOD = 134,
        /// <summary>
        /// Values are sparse: 20 and 21, then 30 to 44, 50 and 51, 60 to 64, and 70 through 134,
        /// with CUSTOM at 255. A check against the highest listed value must allow for this gap,
        /// and a value inside a gap is not a member.
        /// </summary>
        FUEL_SYSTEM_TYPE_MPFI_CUSTOM = 255
    }

    // Option: ECS_AtomicType_Enumeration
    public enum FuelTypes : int
    {
        FUEL_TYPE_GAS = 0,
        FUEL_TYPE_E85 = 1,
        FUEL_TYPE_METHANOL = 2,
        /// <summary>
        /// CUSTOM at 255 leaves a gap after METHANOL = 2, the same pattern used by the other CUSTOM
        /// members in this file.
        /// </summary>
        FUEL_TYPE_CUSTOM = 255
    }

    // Option: ECS_AtomicType_Enumeration
    public enum GearRatioTypes : int
    {
        GEAR_RATIO_TYPE_STOCK = 0,
        GEAR_RATIO_TYPE_CUSTOM = 1
    }

    // Option: ECS_AtomicType_Enumeration
    public enum IACTypes : int
    {
        /// <summary>
        /// NONE is 3, not 0, so a zero-initialised value selects STEPPER.
        /// </summary>
        IAC_TYPE_STEPPER = 0,
        IAC_TYPE_PWM = 1,
        IAC_TYPE_DBW = 2,
        IAC_TYPE_NONE = 3
    }

    // Option: ECS_AtomicType_Enumeration
    public enum IgnitionOutputTypes : int
    {
        /// <summary>
        /// HIGH and LOW variants are interleaved rather than paired, for example
        /// DIS_WASTE_FIRE_HIGH is 0 and DIS_WASTE_FIRE_LOW is 4, so polarity cannot be derived from
        /// the value.
        /// </summary>
        IGNITION_OUTPUT_TYPE_DIS_WASTE_FIRE_HIGH = 0,
        IGNITION_OUTPUT_TYPE_POINTS = 1,
        IGNITION_OUTPUT_TYPE_EST_5V_HIGH = 2,
        IGNITION_OUTPUT_TYPE_DIS_COIL_ON_PLUG_HIGH = 3,
        IGNITION_OUTPUT_TYPE_DIS_WASTE_FIRE_LOW = 4,
        IGNITION_OUTPUT_TYPE_DIS_COIL_ON_PLUG_LOW = 5,
        IGNITION_OUTPUT_TYPE_EST_5V_LOW = 6,
        IGNITION_OUTPUT_TYPE_EST_12V_HIGH = 7,
        IGNITION_OUTPUT_TYPE_EST_12V_LOW = 8,
        IGNITION_OUTPUT_TYPE_POINTS_MSD = 9,
        IGNITION_OUTPUT_TYPE_MSD_CDI8 = 10
    }

    // Option: ECS_AtomicType_Enumeration
    public enum IgnitionTypes : int
    {
        IGN_TYPE_COIL = 0,
        IGN_TYPE_CD_BOX = 1,
        IGN_TYPE_GM_HEI = 2,
        IGN_TYPE_FORD_TFI = 3,
        IGN_TYPE_GM_LSX_58 = 4,
        IGN_TYPE_GM_LSX_24 = 5,
        IGN_TYPE_CAD_NORTH = 6,
        IGN_TYPE_PRITATIA_DIS_HE =  7,
        IGN_TYPE_PRITATIA_DIS_NO_CAM = 8,
        /// <summary>
        /// Here CUSTOM is 9, in the middle of the list, with hardware-specific members continuing
        /// after it. It is not the highest value.
        /// </summary>
        IGN_TYPE_CUSTOM = 9,
        IGN_TYPE_GEN3_HEMI_36_2_WASTE_SPARK_COILS = 10,
        IGN_TYPE_GEN3_HEMI_36_2_COP = 11,
        IGN_TYPE_GEN3_HEMI_60_2_NON_VVT = 12,
        IGN_TYPE_FORD_MOD_2V4V_46_54_WASTE_SPARK_COILS = 13,
        IGN_TYPE_FORD_MOD_2V4V_46_54_COP = 14,
        IGN_TYPE_FORD_COYOTE_CAM_LOCKED = 15,
        IGN_TYPE_FORD_COYOTE_TI_VCT = 16,
        IGN_TYPE_SNIPER_HYPER_TBI_1PPF = 17,
        IGN_TYPE_SNIPER_HYPER_8CYL_SEQ = 18,
        IGN_TYPE_SNIPER_HYPER_6CYL_SEQ = 19,
        IGN_TYPE_SNIPER_HYPER_4CYL_SEQ = 20,
        IGN_TYPE_PRITATIA_DUAL_SYNC = 21,
        IGN_TYPE_MAGNETIC = 22,
        IGN_TYPE_SNIPER_HYPER_8CYL_SEQ_CCW = 23,
        IGN_TYPE_GM_GEN_V_LTX = 24,
        IGN_TYPE_GM_GEN_V_LTX_NON_VVT = 25,
        IGN_TYPE_SNIPER_HYPER_4CYL_SEQ_CCW = 26,
        IGN_TYPE_GEN3_HEMI_60_2_VVT = 27,
        /// <summary>
        /// The trailing comma is legal C# and adds no member. 28 is the highest value.
        /// </summary>
        IGN_TYPE_FORD_73_GODZILLA = 28,
    }

    // Option: ECS_AtomicType_Enumeration
    public enum InjectionStrategies : int
    {
        /// <summary>
        /// Values run 0 to 4 in declaration order, with SEQUENTIAL as the default.
        /// </summary>
        INJ_STRATEGY_SEQUENTIAL = 0,
        INJ_STRATEGY_UNTIMED_SEQ = 1,
        INJ_STRATEGY_PAIRED = 2,
        INJ_STRATEGY_BANK_TO_BANK = 3,
        INJ_STRATEGY_BATCH = 4
    }

    // Option: ECS_AtomicType_Enumeration
    public enum InjectionTypes : int
    {
        INJECTION_TYPE_TBI = 0,
        INJECTION_TYPE_MULTIPORT = 1,
        INJECTION_TYPE_DIRECT = 2,
        /// <summary>
        /// CUSTOM at 255, not 3, follows the same convention as the fuel and DI pump lists.
        /// </summary>
        INJECTION_TYPE_CUSTOM = 255
    }

    // Option: ECS_AtomicType_Enumeration
    public enum InjectorTypes : int
    {
        INJECTOR_TYPE_HIGH_IMPEDANCE = 0,
        INJECTOR_TYPE_LOW_IMPEDANCE = 1
    }

    // Option: ECS_AtomicType_Enumeration
    public enum KnockSensorTypes : int
    {
        KNOCK_TYPE_1WIRE_RES = 0,
        KNOCK_TYPE_2WIRE_NORES = 1
    }

    // Option: ECS_AtomicType_Enumeration
    public enum Languages : int
    {
        /// <summary>
        /// As with the crank sensor types, 0 is not a named language, so a default value matches
        /// nothing.
        /// </summary>
        LANG_ENGLISH = 1,
        LANG_FRENCH = 2,
        LANG_SPANISH = 3
    }

    // Option: ECS_AtomicType_Enumeration
    public enum LaunchRetardXAxisUnits : int
    {
        RETARD_AXIS_RPM = 0,
        RETARD_AXIS_TIME = 1
    }

    // Option: ECS_AtomicType_Enumeration
    public enum LoadSensingTypes : int
    {
        LOAD_SENSING_SPEED = 0,
        LOAD_SENSING_ALPHA = 1,
        LOAD_SENSING_COMBO = 2,
        LOAD_SENSING_VE = 3,
        LOAD_SENSING_VE_COMBO = 4
    }

    // Option: ECS_AtomicType_Enumeration
    public enum LogicOperatorTypes : int
    {
        /// <summary>
        /// With ACTIVATION_AND at 0, a zero-initialised operator combines conditions with AND.
        /// </summary>
        ACTIVATION_AND = 0,
        ACTIVATION_OR = 1
    }

    // Option: ECS_AtomicType_Enumeration
    public enum MATSensorTypes : int
    {
        /// <summary>
        /// Values start at 2001 and jump from 2003 to 2012. They cannot serve as array indexes or
        /// be range-checked as a contiguous span.
        /// </summary>
        SENSOR_TYPE_HOLLEYMAT = 2001,
        SENSOR_TYPE_GMLSXMAT = 2002,
        SENSOR_TYPE_CUSTOMMAT = 2003,
        SENSOR_TYPE_FORD_MODULAR_MAT = 2012
    }

    // Option: ECS_AtomicType_Enumeration
    public enum ManufacturingFacilities : int
    {
        MFG_CODE_WPG = 0,
        MFG_CODE_ELPASO = 1,
        /// <summary>
        /// INVALID at 255 marks an unusable facility code, while the real codes are 0 and 1.
        /// </summary>
        MFG_CODE_INVALID = 255
    }

    // Option: ECS_AtomicType_Enumeration
    public enum MaxPSIControlSpeeds : int
    {
        MAXPSI_CONTROLSPEED_SLOW = 0,
        MAXPSI_CONTROLSPEED_MEDIUM = 1,
        MAXPSI_CONTROLSPEED_FAST = 2,
        /// <summary>
        /// Here CUSTOM is 3 as well, not 255.
        /// </summary>
        MAXPSI_CONTROLSPEED_CUSTOM = 3
    }

    // Option: ECS_AtomicType_Enumeration
    public enum NitrousGPOTypes : int
    {
        GPO_TYPE_DISABLED = 0,
        GPO_TYPE_RPM_ON = 1,
        GPO_TYPE_RPM_OFF = 2,
        GPO_TYPE_MAP_ON = 3,
        GPO_TYPE_MAP_OFF = 4,
        GPO_TYPE_RETARD_ON = 5,
        GPO_TYPE_RETARD_OFF = 6,
        GPO_TYPE_ACTIVE_ON = 7,
        GPO_TYPE_AFR_CUTOFF_ON = 8
    }

    // Option: ECS_AtomicType_Enumeration
    public enum NitrousInputActionTypes : int
    {
        NITROUS_INPUT_IGNORE = 0,
        NITROUS_INPUT_ENABLE = 1,
        NITROUS_INPUT_DISABLE = 2,
        NITROUS_INPUT_ENABLE_DELAY = 3,
        NITROUS_INPUT_DISABLE_DELAY = 4,
        NITROUS_INPUT_TIMED_DISABLE = 5,
        NITROUS_INPUT_OVERRIDE_ON = 6,
        NITROUS_INPUT_OVERRIDE_OFF = 7
    }

    // Option: ECS_AtomicType_Enumeration
    public enum NitrousTypes : int
    {
        /// <summary>
        /// Values 0 to 3 pair wet or dry with progressive or non-progressive. Wet is 0 to 1 and dry
        /// is 2 to 3.
        /// </summary>
        WET_NONPROGRESSIVE = 0,
        WET_PROGRESSIVE = 1,
        DRY_NONPROGRESSIVE = 2,
        DRY_PROGRESSIVE = 3
    }

    // Option: ECS_AtomicType_Enumeration
    public enum O2AveragingSchemes : int
    {
        /// <summary>
        /// AVG is 0 and is therefore the default scheme.
        /// </summary>
        WB_AVG_SCHEME_AVG = 0,
        WB_AVG_SCHEME_LEFT = 1,
        WB_AVG_SCHEME_RIGHT = 2,
        WB_AVG_SCHEME_LEANEST = 3,
        WB_AVG_SCHEME_RICHEST = 4
    }

    // Option: ECS_AtomicType_Enumeration
    public enum O2SensorTypes : int
    {
        WB_TYPE_NTK = 0,
        WB_TYPE_BOSCH = 1
    }

    /// <summary>
    /// Members are single bits (1, 2, 4) and may be combined. For example, OnlineLockdown |
    /// EcuWritable is 6. Test with HasFlag or a bitwise AND, not equality, because a combined value
    /// equals none of the members.
    /// </summary>
    [Flags]
    // Option: ECS_AtomicType_Enumeration
    public enum ParameterFlags : int
    {
        /// <summary>
        /// None must stay zero so that a value with no bits set reads as no flags. HasFlag(None) is
        /// true for every value.
        /// </summary>
        None = 0x00000000,

        /*
         * Will prevent the change from taking effect for one keycycle and require saving to
         * nonvolatile memory of tune-tool to request a key cycle.
         */
        KeyCycleRequired = (1 << 0),

        /*
         * Can only be written if the engine is off (i.e. stopped or just starting).  Specifically
         * the ECU will reject writes to the parameter if the engine state is not STOP (0), or
         * START_BARO (1).  Implies kPF_KeyCycleRequired.
         */
        OnlineLockdown = (1 << 1),

        /*
         * IS SET means the parameter is supported by the EFI firmware for write.
         * NOT SET means the parameter is not supported to be written by the ECU; consider
         *   the parameter immutable.
         */
        EcuWritable = (1 << 2)
    }

    // Option: ECS_AtomicType_Enumeration
    public enum ParameterGroups : int
    {
        /// <summary>
        /// Stored as an int, this is 0xFF000000, the only negative member, so a sort or a range
        /// check on the numeric value puts it ahead of Invalid. Only the top byte is set, which
        /// keeps it apart from every other group value listed here.
        /// </summary>
        Checksum = -16777216,

        Invalid = 0,
        Unknown = Invalid,
        None = Invalid,
        NoParameterGroup = Invalid,
        Fuel = 160,
        /// <summary>
        /// Spark through ShiftLight take their values implicitly from Fuel = 160, so they run 161
        /// through 173 in declaration order. Inserting or reordering a member here shifts every
        /// later number, and the explicit Volatile = 200 leaves room for only 26 more before a
        /// collision.
        /// </summary>
        Spark,
        Idle,
        Io,
        Boost,
        WaterMeth,
        Nitrous,
        System,
        Transmission,
        Sensor,
        Dbw,
        Traction,
        Advanced,
        ShiftLight,

        Volatile = 200,

        /// <summary>
        /// 0xEF is 239 and 0xFF is 255. Both sit above Volatile and the implicit run but still fit
        /// in one byte, unlike EfiConfiguration and UserScratch below.
        /// </summary>
        Global = 0xEF,

        Engineering = 0xFF,

        /// <summary>
        /// 0x000F0001 is 983041 and UserScratch is 983042. These two need more than 16 bits, so any
        /// code that narrows a group value to a byte or a short loses them.
        /// </summary>
        EfiConfiguration = 0x000F0001,

        // This bucket is used to group user setup stuff, like a scratch pad for gauges, etc.
        UserScratch = 0x000F0002,

        // Live channel data (the module's monitor packet), the region table, and the mask of the
        // group id bits (not a region) used by comms.
        Dynamic = 0x000F0003,
        PRITATIA_REGION_TABLE = 0x000F0004,
        PRITATIA_REGION_MASK = 0x000FFFFF
    }
}
