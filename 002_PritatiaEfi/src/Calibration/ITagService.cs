/*
 * Contract for tags: it lists and looks up tags, adds, saves and deletes them, and links tags to
 * or unlinks them from calibration revisions. Listeners learn of new tags through TagAdded.
 */
using System.Collections.Generic;

namespace Pritatia.Efi.Calibration;

public interface ITagService
{
  event TagAddedEventHandler TagAdded;

  IEnumerable<Tag> ListAllTags();

  IEnumerable<CalibrationTag> ListCalibrationTags(CalibrationRevision calRev);

  /// <summary>
  /// Maps calibration-tag link records to their tags.
  /// </summary>
  IEnumerable<Tag> GetTagsFromTag_CalibrationList(
    IEnumerable<CalibrationTag> tag_Calibrations);

  Tag GetTagByName(string Name);

  Tag GetTagById(PritatiaUUID Id);

  PritatiaUUID Add(Tag tag);

  PritatiaUUID AddTagToCalibration(PritatiaUUID tagId, CalibrationRevision calRev);

  string Save(Tag tag);

  /// <summary>
  /// Tags can be deleted by id or by name.
  /// </summary>
  void DeleteTag(PritatiaUUID tagId);

  void DeleteTag(string name);

  void RemoveTagFromCalibration(PritatiaUUID tagId, CalibrationRevision calRev);
}
