/*
 * Defines numeric codes for fuel, pin, sensor, limiter, solenoid, injector, throttle-body,
 * transmission and water-methanol options. Most enums number their members implicitly, starting
 * from 0 or from an explicit first value. In those enums, inserting or reordering a member shifts
 * every later value. Others use explicit, gapped codes, where casting an arbitrary integer can
 * yield a value with no name; Enum.IsDefined detects that case. The pin function enum is laid out
 * as single bits that can be combined.
 */
namespace Pritatia.Efi.Sdk
{
    /// <summary>
    /// SPECIFIC_GRAVITY is 0 and ETHANOL_CONTENT takes 1 by implicit numbering, so the default
    /// value of a field of this type is SPECIFIC_GRAVITY.
    /// </summary>
    public enum FlexFuelTypes
    {
        SPECIFIC_GRAVITY = 0,
        ETHANOL_CONTENT,
    }

    /// <summary>
    /// Each non-zero member is a distinct single bit, so several functions can be OR-ed into one
    /// mask and tested with AND. For example, Voltage5 | Thermistor is 0x05, and (mask &amp;
    /// Thermistor) != 0 tests for the thermistor bit. None (0) is the empty mask, and bits 0x800
    /// and 0x1000 have no member.
    /// </summary>
    public enum PinFunctions
    {
        None = 0x00,
        Voltage5 = 0x01,
        Voltage20 = 0x02,
        Thermistor = 0x04,
        High = 0x08,
        Ground = 0x10,
        DigitalSpeed = 0x20,
        IpuSpeed = 0x40,
        Injector = 0x80,

        //Port2
        Dbw = 0x100,
        PwmPos = 0x200,
        PwmNeg = 0x400,

        SentInput = 0x2000,

        L9966 = 0x4000,
        Knock = 0x8000

    }

	/// <summary>
	/// Plain sequential codes from 0 to 29 with no gaps, not bit flags. Unassigned is 0, so it is
	/// also the value of an unset field of this type.
	/// </summary>
	public enum PinSystemFunctions
	{
		Unassigned = 0,
		CoilIn = 1,
		FuelPumpRelayOutput = 2,
		TPSInput = 3,
		LowCurrPointsOutput = 4,
		Switched12VInput = 5,
		MATInput = 6,
		SensorGround = 7,
		DigitalGaugeOutput = 8,
		CoolantTempInput = 9,
		OilPressureInput = 10,
		Knock2Input = 11,
		CAMSensorInputOrIgnitionBypass = 12,
		MAPInput = 13,
		CAN1Lo = 14,
		Sensor5VOutput = 15,
		SpoutOrTach = 16,
		Knock1Input = 17,
		CrankSensorInput = 18,
		FuelPressureInput = 19,
		CANHi = 20,
		BypassOut = 21,
		WB1Compr1 = 22,
		WB1Compr2 = 23,
		WB1IPPos = 24,
		WB1VSPos = 25,
		WB1VSNeg = 26,
		WB1Shield = 27,
		WB1HTRNeg = 28,
		WB1HTRPos = 29
    }

    /// <summary>
    /// Implicitly numbered 0 to 4 in declaration order, so REV_LIMIT_TYPE_SPARK_HIGH is 4.
    /// </summary>
    public enum RevLimiterTypes
    {
        REV_LIMIT_TYPE_FUEL = 0,
        REV_LIMIT_TYPE_SPARK,
        REV_LIMIT_TYPE_FUEL_SPARK,
        REV_LIMIT_TYPE_SOFT,
        REV_LIMIT_TYPE_SPARK_HIGH
    }

    /// <summary>
    /// Codes are explicit and sparse: 3, then blocks in the 1000s and 2000s. As a result,
    /// default(Sensors), which is 0, names no member, and ToString on it returns "0".
    /// </summary>
    public enum Sensors
    {
        SENSOR_TYPE_CUSTOM = 3,
        SENSOR_TYPE_PRITATIA2BARMAP = 1002,
        SENSOR_TYPE_PRITATIA3BARMAP = 1003,
        SENSOR_TYPE_PRITATIA35BARMAP = 1004,
        SENSOR_TYPE_PRITATIA50BARMAP = 1005,
        SENSOR_TYPE_GMLSXMAP = 1006,

        SENSOR_TYPE_PRITATIA50PSIGSS = 1012,
        SENSOR_TYPE_PRITATIA100PSIGSS = 1013,
        SENSOR_TYPE_PRITATIA200PSIGSS = 1014,
        SENSOR_TYPE_PRITATIA1600PSIGSS = 1015,
        SENSOR_TYPE_5V_GEAR = 1022,
        SENSOR_TYPE_GMPN12591290_1BARMAP = 1023,
        SENSOR_TYPE_GMPN12592525_3BARMAP = 1024,
        SENSOR_TYPE_CHRYSLER_56041018_MAP = 1025,
        SENSOR_TYPE_CHRYSLER_05149062_PSIGSS = 1026,
        SENSOR_TYPE_PRITATIA1BARMAP_SS = 1029,
        SENSOR_TYPE_PRITATIA7BARMAP_SS = 1030,

        SENSOR_TYPE_HOLLEYCTS = 2004,
        SENSOR_TYPE_GMLSXCTS = 2005,
        SENSOR_TYPE_RESISTANCE = 2007,
        SENSOR_TYPE_CHRYSLER_05149077_CTS = 2011,
        SENSOR_TYPE_FORD_MODULAR_CTS = 2013,
        SENSOR_TYPE_RIFE_HI_AT_MAT = 2018,
        SENSOR_TYPE_RIFE_LO_AT_MAT = 2019,
        SENSOR_TYPE_RIFE_LIQUID_CTS = 2020,
    }

    /// <summary>
    /// Numbered 0 to 5 in declaration order, so the last member is 5.
    /// </summary>
    public enum SolenoidConfigurationTypes
    {
        SOLENOID_CONFIG_SINGLE = 0,
        SOLENOID_CONFIG_DUAL,
        SOLENOID_CONFIG_CUSTOM,
        SOLENOID_CONFIG_SINGLE_HUMPNULL,
        SOLENOID_CONFIG_DUAL_HUMP,
        SOLENOID_CONFIG_PRITATIA_HIGH_FLOW
    }

    public enum StagingOutputTypes
    {
        STAGINGCONTROL_OUTPUTTYPE_SINGLE_PULSE = 0,
        STAGINGCONTROL_OUTPUTTYPE_DUTY_CYCLE = 1
    }

    public enum SubSystemApproachTypes
    {
        SUB_SYS_TYPE_SIMPLE = 0,
        SUB_SYS_TYPE_2D = 1,
    }

    /// <summary>
    /// Numbering starts at 88 and counts up, so the seven implicitly numbered members take 88 to
    /// 94. The custom member is pinned at 255, so a member inserted just before it would take 95.
    /// </summary>
    public enum TBIInjectors
    {
        FUEL_INJ_TYPE_TBI_SNIPER_36LB = 88,
        FUEL_INJ_TYPE_TBI_SNIPER_66LB,
        FUEL_INJ_TYPE_TBI_SNIPER_100LB,
        FUEL_INJ_TYPE_TBI_SNIPER_120LB,
        FUEL_INJ_TYPE_TBI_TERMINATOR_80LB,
        FUEL_INJ_TYPE_TBI_TERMINATOR_205LB,
        FUEL_INJ_TYPE_TBI_SNIPER_205LB,
        FUEL_INJ_TYPE_TBI_CUSTOM = 255,
    }

    /// <summary>
    /// Implicit values run from 0 to 10 for the eleven members before the custom one, which is
    /// fixed at 255.
    /// </summary>
    public enum TBISystemTypes
    {
        FUEL_SYSTEM_550_200 = 0,
        FUEL_SYSTEM_550_400,
        FUEL_SYSTEM_550_401,
        FUEL_SYSTEM_550_402,
        FUEL_SYSTEM_550_405,
        FUEL_SYSTEM_TERMINATOR_CUSTOM,
        FUEL_SYSTEM_550_1001,
        FUEL_SYSTEM_550_1004,
        FUEL_SYSTEM_TXS45008,
        FUEL_SYSTEM_TXS2X44,
        FUEL_SYSTEM_TXS45002X44,
        FUEL_SYSTEM_TYPE_CUSTOM = 255,
    }

    /// <summary>
    /// Starts at 1, so the members are 1 to 4 and 0 is not a named value.
    /// </summary>
    public enum TestLookups
    {
        FIRST_ITEM = 1,
        NEW_ITEM1,
        NEW_ITEM2,
        TEST_LOOKUPS_NEW_ITEM

     }
    /// <summary>
    /// Implicit values run from 0 to 11, and the restricted-use member is fixed at 255.
    /// </summary>
    public enum ThrottleBodyTypes
    {
        THROTTLE_BODY_TYPE_GM_0790 = 0,
        THROTTLE_BODY_TYPE_GM_0760,
        THROTTLE_BODY_TYPE_GM_0800,
        THROTTLE_BODY_TYPE_FORD_9E926,
        THROTTLE_BODY_TYPE_GM_0195,
        THROTTLE_BODY_TYPE_NISSAN_8J10BRE,
        THROTTLE_BODY_TYPE_CHRYSLER_04591847,
        THROTTLE_BODY_TYPE_GM_5109,
        THROTTLE_BODY_TYPE_GM_12629992,
        THROTTLE_BODY_TYPE_FORD_9F991,
        THROTTLE_BODY_TYPE_CHRYSLER_53034251AB,
        THROTTLE_BODY_TYPE_FORD_M_9926_M52,
        THROTTLE_BODY_TYPE_RESTRICTED_USE = 255
    }

    /// <summary>
    /// No explicit values, so the members are 0 to 3 in order. The default value is the grounded
    /// mode, and the disabled mode is 3.
    /// </summary>
    public enum ThrottlePositionActivationModes
    {
        NOSMINI_STAGE_TPAS_GROUNDED,
        NOSMINI_STAGE_TPAS_HOT,
        NOSMINI_STAGE_TPAS_90PERCENT,
        NOSMINI_STAGE_TPAS_DISABLED
    }

    /// <summary>
    /// Activate-with-input is 0 and the release variant is 1.
    /// </summary>
    public enum TimingRetardTypes
    {
        TIMING_RETARD_TYPE_ACTIVATE_WITH_INPUT,
        TIMING_RETARD_TYPE_ACTIVATE_INPUT_RELEASE

    }

    public enum PedalingStrategyTypes
    {
        PEDALING_STRATEGY_NONE = 0,
        PEDALING_STRATEGY_PAUSE_ENABLED = 1,
        PEDALING_STRATEGY_PROGRAMMABLE_RESTART = 2
    }

    /// <summary>
    /// Seventeen members numbered implicitly from 0 to 16, so inserting one mid-list renumbers
    /// every member after it.
    /// </summary>
    public enum TransmissionTypes
    {
        TRANS_GM4L60_5E_175 = 0,
        TRANS_GM4L60_5E_163,
        TRANS_GM4L80_5E,
        TRANS_FORD_4R70W_98_03,
        TRANS_CHRYSLER_FUTURE,
        TRANS_FORD_4R70W_2003,
        TRANS_FORD_4R70W_92_97,
        TRANS_FORD_AODE,
        TRANS_GM4L70_5E_2009,
        TRANS_CHRYSLER_464748RE_95_00,
        TRANS_CHRYSLER_464748RE_2000,
        TRANS_FORD_5R55E,
        TRANS_GM_T56_FBODY_MAGNUMF,
        TRANS_FORD_T56_TREMEC_MAGNUM,
        TRANS_TREMEC_TKX_5SPEED,
        TRANS_RACING,
        TRANS_GM6L80_90E
    }

    /// <summary>
    /// Each value equals its cylinder count, so (int)CYLINDER_COUNT_8 gives 8 directly. The default
    /// value 0 is not a member.
    /// </summary>
    public enum ValidCylinderCounts
    {
        CYLINDER_COUNT_4 = 4,
        CYLINDER_COUNT_6 = 6,
        CYLINDER_COUNT_8 = 8,
        CYLINDER_COUNT_10 = 10
    }

    public enum WastegateTypes
    {
        WASTEGATE_SINGLE_PORT = 0,
        WASTEGATE_DUAL_PORT_TOP_PRESSURE = 1
    }

    // Water Meth Enums
    public enum WaterMethInjectionModes
    {
        INJ_MODE_DUTY_CYCLE = 0,
        INJ_MODE_FUEL_FLOW = 1,
        INJ_MODE_RAW_DUTY_CYCLE = 2
    }

    /// <summary>
    /// Values are indexes from 0 to 2, not the sizes in the names: (int)NOZZLE_SIZE_900 is 1, so a
    /// size must be mapped rather than cast.
    /// </summary>
    public enum WaterMethNozzleSizes
    {
        NOZZLE_SIZE_600 = 0,
        NOZZLE_SIZE_900 = 1,
        NOZZLE_SIZE_1000 = 2
    }
    
    public enum WaterMethOutputModes
    {
        OUTPUT_MODE_SEQUENTIAL = 0,
        OUTPUT_MODE_PARALLEL = 1
    } 

    /// <summary>
    /// Each value equals the output count, so WM_OUTPUT_TWO is 2 and 0 is not a member.
    /// </summary>
    public enum WaterMethNumberOfOutputs
    {
        WM_OUTPUT_ONE = 1,
        WM_OUTPUT_TWO = 2
    }
}
