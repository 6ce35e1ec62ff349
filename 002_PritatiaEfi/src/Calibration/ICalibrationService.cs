/*
 * Contract for the calibration store. It covers master calibrations and their controllers, and
 * opening, archiving, expanding and copying calibrations. It also adds and removes parameter
 * groups, deletes calibrations and revisions, and lists calibrations, revisions and tagged master
 * revisions. Most destructive or overwriting options are opt-in flags that default to false.
 */
using Pritatia.Efi.Hardware;
using Pritatia.Efi.IO;
using Pritatia.Efi.Sdk;
using System.Collections.Generic;

namespace Pritatia.Efi.Calibration;

public interface ICalibrationService
{
  MasterCalibration GetMasterCalibration(CalibrationRevision rev);

  CalibrationRevision NewMasterCalibration(
    INewCalibrationAttributeProvider provider);

  /// <summary>
  /// This overload takes a calibration provider in addition to the attribute provider.
  /// </summary>
  CalibrationRevision NewMasterCalibration(
    INewCalibrationAttributeProvider attrProvider,
    ICalibrationProvider calProvider);

  void RemoveController(MasterCalibration masterCal, UserProductInstance controller);

  void AddController(MasterCalibration masterCal, UserProductInstance controller, Objects.Calibration cal);

  /// <summary>
  /// The first argument is typed object, so the compiler does not check what callers pass here.
  /// </summary>
  void TuneWithParameterStream(object masterCalOrCalNotSure, ParameterStreamReader parameterStream);

  IEnumerable<MasterCalibration> GetAllMasterCalibrations();

  CalibrationInstance OpenCalibration(
    CalibrationRevision rev,
    ICalibrationStreamProvider streamProvider = null);

  /// <summary>
  /// This overload opens by id, and restoreIfNecessary defaults to true, unlike the opt-in flags
  /// elsewhere.
  /// </summary>
  CalibrationInstance OpenCalibration(
    PritatiaUUID id,
    bool restoreIfNecessary = true,
    ICalibrationStreamProvider streamProvider = null);

  CalibrationRevision Archive(CalibrationInstance cal, string description, bool removeExpanded = false);

  CalibrationRevision Archive(CalibrationRevision id);

  /// <summary>
  /// Try-style lookup: the bool reports existence and the out parameter carries the match.
  /// </summary>
  bool Exists(PritatiaUUID id, out Objects.Calibration existingCal);

  bool Exists(CalibrationRevision rev, out Snapshot existingRevision);

  /// <summary>
  /// Overwriting any working copy must be requested explicitly, because overwriteAnyWorking
  /// defaults to false.
  /// </summary>
  void Expand(CalibrationRevision rev, bool overwriteAnyWorking = false);

  void ExpandTo(CalibrationRevision targetRev, string targetPath);

  Objects.Calibration CopyFrom(
    CalibrationRevision from,
    out Snapshot newInitialSnapshot,
    string name = null,
    string description = null);

  Objects.Calibration CopyFrom(
    CalibrationInstance from,
    out Snapshot newInitialSnapshot,
    string name = null,
    string description = null);

  /// <summary>
  /// An existing group counts as an error unless throwExceptionOnExistingGroup is passed as false.
  /// </summary>
  void AddParameterGroup(
    CalibrationInstance calInstance,
    ParameterGroups grp,
    PritatiaHash hash,
    bool throwExceptionOnExistingGroup = true);

  void RemoveParameterGroup(CalibrationInstance calInstance, ParameterGroups grp);

  void Delete(PritatiaUUID calId, bool removePerm = false);

  void DeleteRevision(Snapshot revision, bool removePerm = false);

  /// <summary>
  /// The master deletes require an explicit recursive argument, and removePerm defaults to false
  /// throughout.
  /// </summary>
  void DeleteMaster(PritatiaUUID calId, bool recursive, bool removePerm = false);

  void DeleteMasterRevision(MasterSnapshot revision, bool recursive, bool removePerm = false);

  void CleanUp(bool archiveAllWip);

  IEnumerable<CalibrationRevision> GetMasterRevisions(PritatiaUUID masterCalibrationId);

  IEnumerable<CalibrationRevision> GetMasterRevisionsWithTags(PritatiaUUID masterCalibrationId, List<Tag> tags);

  IEnumerable<CalibrationRevision> GetRevisions(PritatiaUUID calibrationId);

  IEnumerable<PritatiaUUID> ListCals(bool expandedOnly = false);
}
