/*
 * Reads and writes parameter values, addressed by parameter id and a row and column that default
 * to 0, so scalar access uses cell (0,0). Writes come in one overload per value type, carrying the
 * old value and an optional view key. Reads have one typed method per core type, plus untyped and
 * raw-buffer reads. Change notification is inherited, and the accessor is IDisposable, so owners
 * must dispose it.
 */
using Pritatia.Efi.Sdk;
using System;
using System.Collections.Generic;

namespace Pritatia.Efi.IO;

public interface IParameterAccessor : INotifyParameterChanged, IDisposable
{
  /// <summary>
  /// Overload choice follows C# rules: an int variable binds here, since int converts implicitly to
  /// float and float beats object, while a constant such as 5 fits byte and binds to the byte
  /// overload.
  /// </summary>
  void Write(
    Parameters parameterId,
    float value,
    object oldValue = null,
    string viewKey = null,
    int row = 0,
    int col = 0);

  /// <summary>
  /// Table writes accept a single cell change, a set of segment changes, or explicit segments with
  /// a view key.
  /// </summary>
  void WriteTable(ArrayCellChangedArguments args);

  void WriteTable(TableChangedArguments<float> segmentArgs);

  void WriteTable(
    Parameters parameterId,
    IEnumerable<TableSegment<float>> segments,
    string viewKey);

  /// <summary>
  /// Unlike the typed overloads, this untyped write has no viewKey parameter.
  /// </summary>
  void Write(Parameters parameterId, object value, object oldValue = null, int row = 0, int col = 0);

  void Write(
    Parameters parameterId,
    bool value,
    object oldValue = null,
    string viewKey = null,
    int row = 0,
    int col = 0);

  void Write(
    Parameters parameterId,
    byte value,
    object oldValue = null,
    string viewKey = null,
    int row = 0,
    int col = 0);

  void Write(
    Parameters parameterId,
    uint value,
    object oldValue = null,
    string viewKey = null,
    int row = 0,
    int col = 0);

  void Write(
    Parameters parameterId,
    ushort value,
    object oldValue = null,
    string viewKey = null,
    int row = 0,
    int col = 0);

  void Write(
    Parameters parameterId,
    ulong value,
    object oldValue = null,
    string viewKey = null,
    int row = 0,
    int col = 0);

  /// <summary>
  /// Enum values go through this separately named method as long, so they never compete in Write
  /// overload resolution.
  /// </summary>
  void WritePritatiaEnum(
    Parameters parameterId,
    long value,
    object oldValue = null,
    string viewKey = null,
    int row = 0,
    int col = 0);

  /// <summary>
  /// Returns the raw bytes of the whole parameter, with no row or column.
  /// </summary>
  byte[] ReadBuffer(Parameters parameterId);

  /// <summary>
  /// Returns a boxed value; the typed reads below avoid casting and unboxing at the call site.
  /// </summary>
  object Read(Parameters parameterId, int row = 0, int col = 0);

  byte ReadPritatiaByte(Parameters parameterId, int row = 0, int col = 0);

  uint ReadPritatiaU32(Parameters parameterId, int row = 0, int col = 0);

  ulong ReadPritatiaU64(Parameters parameterId, int row = 0, int col = 0);

  ushort ReadPritatiaU16(Parameters parameterId, int row = 0, int col = 0);

  float ReadPritatiaFloat(Parameters parameterId, int row = 0, int col = 0);

  bool ReadPritatiaBool(Parameters parameterId, int row = 0, int col = 0);

  long ReadPritatiaS64(Parameters parameterId, int row = 0, int col = 0);

  long ReadPritatiaEnum(Parameters parameterId, int row = 0, int col = 0);

  float ReadPritatiaFixedPoint(Parameters parameterId, int row = 0, int col = 0);
}
