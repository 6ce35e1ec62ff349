namespace Pritatia.Efi.Objects;

/// <summary>
/// Values are fixed identifiers, so none may be changed or reused.
/// </summary>
public enum SystemObjectId : uint
{
  /// <summary>
  /// Zero is the invalid id and the default.
  /// </summary>
  InvalidOid = 0,
  Invalid = InvalidOid,
  Undefined = InvalidOid,
  ObjectParcel = 42, // 0x0000002A
  /// <summary>
  /// The calibration regions run in sequence from 160 to 173.
  /// </summary>
  FuelCalibrationRegion = 160, // 0x000000A0
  SparkCalibrationRegion = 161, // 0x000000A1
  IdleCalibrationRegion = 162, // 0x000000A2
  IOCalibrationRegion = 163, // 0x000000A3
  BoostCalibrationRegion = 164, // 0x000000A4
  WaterMethCalibrationRegion = 165, // 0x000000A5
  NitrousCalibrationRegion = 166, // 0x000000A6
  SystemCalibrationRegion = 167, // 0x000000A7
  TransmissionCalibrationRegion = 168, // 0x000000A8
  SensorCalibrationRegion = 169, // 0x000000A9
  DriveByWireCalibrationRegion = 170, // 0x000000AA
  TractionCalibrationRegion = 171, // 0x000000AB
  AdvanceCalibrationRegion = 172, // 0x000000AC
  ShiftlightCalibrationRegion = 173, // 0x000000AD
  GlobalCalibrationRegion = 239, // 0x000000EF
  EngineeringCalibrationRegion = 255, // 0x000000FF
  /// <summary>
  /// Magic numbers that identify library file kinds.
  /// </summary>
  SniperICFLibraryFileMagic = 3438783, // 0x0034673F
  HefiICFLibraryFileMagic = 5478783, // 0x0053A03F
  TerminatorICFLibraryFileMagic = 9477783, // 0x00906FA3
  EfiConfiguration = 983041, // 0x000F0001
  UserScratchRegion = 983042, // 0x000F0002
  /// <summary>
  /// Legacy and swapped datalog identifiers.
  /// </summary>
  DatalogOidSwapped = 46198707, // 0x02C0A4F3
  LegacyHefiDatalogOid = 8778783, // 0x0086A03F
  LegacySniperDatalogOid = 8888783, // 0x0087BA4F
  LegacyTermXDatalogOid = 9778783, // 0x0095273F
  /// <summary>
  /// Current object ids run consecutively from 0xB3E65200 up to 0xB3E65216.
  /// </summary>
  TranslationTableOid = 3018833920, // 0xB3E65200
  CalibrationOid = 3018833921, // 0xB3E65201
  DatalogOid = 3018833922, // 0xB3E65202
  DatalogContainerOid = 3018833923, // 0xB3E65203
  StringTableOid = 3018833924, // 0xB3E65204
  ActivationRecordOid = 3018833925, // 0xB3E65205
  PritatiaModuleOid = 3018833926, // 0xB3E65206
  PritatiaHashCollectionOid = 3018833927, // 0xB3E65207
  ByteStreamOid = 3018833928, // 0xB3E65208
  ContainerOid = 3018833929, // 0xB3E65209
  HTLProtocolOid = 3018833930, // 0xB3E6520A
  HTLConnectionInformationOid = 3018833931, // 0xB3E6520B
  HTLSessionInformationOid = 3018833932, // 0xB3E6520C
  HTLEventOid = 3018833933, // 0xB3E6520D
  HTLLoggingStatusOid = 3018833934, // 0xB3E6520E
  LocaleOid = 3018833935, // 0xB3E6520F
  ProductIdentifierOid = 3018833936, // 0xB3E65210
  ParameterStreamOid = 3018833937, // 0xB3E65211
  ViewCollectionOid = 3018833938, // 0xB3E65212
  FirmwareImageOid = 3018833939, // 0xB3E65213
  MasterCalibrationOid = 3018833940, // 0xB3E65214
  ParticipationDescriptorOid = 3018833941, // 0xB3E65215
  HardwareInfoOid = 3018833942, // 0xB3E65216
  /// <summary>
  /// Legacy calibration identifiers sit apart from that range.
  /// </summary>
  LegacySniperCalibrationOid = 3203391149, // 0xBEEFBEAD
  LegacyHefiCalibrationOid = 3735928559, // 0xDEADBEEF
  LegacyTerminatorXCalibrationOid = 3740122799, // 0xDEFE3F2F
  /// <summary>
  /// Largest value in the enum; it fits within uint.
  /// </summary>
  ChecksumCalibrationRegion = 4278190080, // 0xFF000000
}
