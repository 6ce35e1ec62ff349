/*
 * Converts calibration bytes laid out by one translation table into the layout of another.
 * ShouldConvert decides whether any work is needed. Begin then matches each source record to a
 * target record by Id and copies the bytes directly, passes a positioned reader and writer to the
 * resolver, or reports the record as dropped. Target records that no source record matched are
 * handed to the resolver as new parameters. Both stream providers are shared state: every read or
 * write first sets Stream.Position to the record's Location.
 */
using Pritatia.Efi.HTL;
using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;

using System;
using System.Collections.Generic;
using System.IO;

namespace Pritatia.Efi.Calibration
{
    public class CalibrationConverter
    {
        private TranslationTable _fromHtt;
        private ICalibrationStreamProvider _fromStreams;

        private TranslationTable _toHtt;
        private ICalibrationStreamProvider _toStreams;

        private IPritatiaLogger _logger;

        private ICalibrationDiffResolutionProvider _resolver;

        /// <summary>
        /// Every argument except the resolver is required. A null resolver falls back to
        /// DefaultCalDiffResolutionProvider, which uses the same logger.
        /// </summary>
        public CalibrationConverter(TranslationTable fromHtt, ICalibrationStreamProvider fromStreams, TranslationTable toHtt, ICalibrationStreamProvider toStreams, IPritatiaLogger logger, ICalibrationDiffResolutionProvider resolver = null)
        {
            if (fromHtt == null || toHtt == null || fromStreams == null || toStreams == null || logger == null) {
                throw new ArgumentNullException($"CalCnvrtr:{fromHtt}, {toHtt}, {fromStreams}, {toStreams}, {logger}");
            }

            _fromHtt = fromHtt;
            _fromStreams = fromStreams;

            _toHtt = toHtt;
            _toStreams = toStreams;

            _logger = logger;

            _resolver = resolver ?? new DefaultCalDiffResolutionProvider(logger);
        }

        /// <summary>
        /// Returns 0 when ShouldConvert says no conversion is needed. Otherwise it returns one per
        /// source record that was not equivalent, plus one per new target parameter. Progress is a
        /// percentage of matched target records: with 200 target records, 50 matches give (200 -
        /// 150) * 100 / 200 = 25.
        /// </summary>
        public int Begin(Action<int> progressHandler = null)
        {
            if (ShouldConvert() == false) {
                return 0;
            }

            if (progressHandler == null) {
                progressHandler = new Action<int>(i => { });
            }

            int outputCount = 0;

            // Matching works on copies, so removing entries leaves the tables' own Translations
            // untouched.
            List<TranslationRecord> fromRecords = new List<TranslationRecord>(_fromHtt.Translations);
            List<TranslationRecord> toRecords = new List<TranslationRecord>(_toHtt.Translations);

            int initialTransCount = toRecords.Count;

            // Walks backwards so that RemoveAt(i) never shifts an entry that has not been visited
            // yet.
            for (int i = fromRecords.Count - 1; i >= 0; --i) {
                TranslationRecord fromRecord = fromRecords[i];
                ++outputCount;

                // FindIndex returns -1 when no target record has this Id, and that case goes to
                // Dropping.
                int filterIndex = toRecords.FindIndex(tt => tt.Id == fromRecord.Id);
                if (filterIndex > -1) {
                    TranslationRecord toRecord = toRecords[filterIndex];

                    if (toRecord != null) {
                        // Equal records need only a byte copy and are not counted as output.
                        if (fromRecord.Equals(toRecord)) {
                            Copy(fromRecord, toRecord);
                            _resolver.Equivalent(fromRecord);
                            --outputCount;
                        } else if (MatchingStorageAndType(fromRecord, toRecord)) {
                            Copy(fromRecord, toRecord);
                            _resolver.Relocated(fromRecord, toRecord);
                        } else {
                            // Anything else needs a real conversion: the resolver gets a reader
                            // positioned at the source record and a writer positioned at the
                            // target record.
                            Stream toStream = _toStreams.GetStream(toRecord.Group);
                            toStream.Position = toRecord.Location;

                            Stream fromStream = _fromStreams.GetStream(fromRecord.Group);
                            fromStream.Position = fromRecord.Location;
                            _resolver.ConversionRequired(fromRecord, new CoreTypeReader(fromStream, PlatformTarget.Module), toRecord, new CoreTypeWriter(toStream, PlatformTarget.Module));
                        }

                        // Removing the matched target stops it being matched again and leaves only
                        // unmatched targets for the second loop.
                        toRecords.RemoveAt(filterIndex);
                    } else {
                        _resolver.Dropping(fromRecord);
                    }
                } else {
                    _resolver.Dropping(fromRecord);
                }

                fromRecords.RemoveAt(i);

                progressHandler.Invoke(((initialTransCount - toRecords.Count) * 100) / initialTransCount);
            }

            // Each target record still here had no source counterpart, so it is written as a new
            // parameter.
            for (int i = 0; i < toRecords.Count; ++i) {
                TranslationRecord toRecord = toRecords[i];

                Stream toStream = _toStreams.GetStream(toRecord.Group);
                toStream.Position = toRecord.Location;

                _resolver.NewParameter(toRecord, new CoreTypeWriter(toStream, PlatformTarget.Module));
                ++outputCount;

                progressHandler.Invoke(((initialTransCount - toRecords.Count + i) * 100) / initialTransCount);
            }

            return outputCount;
        }

        private bool MatchingStorageAndType(TranslationRecord lhs, TranslationRecord rhs)
        {
            return lhs.StorageSize == rhs.StorageSize && lhs.Type == rhs.Type;
        }

        /// <summary>
        /// Reads StorageSize bytes from the source record's location and writes them at the target
        /// record's location in the target group's stream.
        /// </summary>
        private void Copy(TranslationRecord fromRecord, TranslationRecord toRecord)
        {
            byte[] buffer = new byte[fromRecord.StorageSize];

            Stream fromStream = _fromStreams.GetStream(fromRecord.Group);
            fromStream.Position = fromRecord.Location;

            fromStream.Read(buffer, 0, fromRecord.StorageSize);

            Stream toStream = _toStreams.GetStream(toRecord.Group);
            toStream.Position = toRecord.Location;

            toStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// The same table instance never needs conversion. When both versions are nonzero,
        /// conversion happens only if the product or the version differs, so version 3 against
        /// version 3 of the same product returns false. When both versions are zero, matching
        /// object hashes skip conversion. One zero and one nonzero version always converts.
        /// </summary>
        private bool ShouldConvert()
        {
            if (object.ReferenceEquals(_fromHtt, _toHtt)) {
                return false;
            }

            if (_fromHtt.TableVersion != 0 && _toHtt.TableVersion != 0) {
                return _fromHtt.Product != _toHtt.Product || _fromHtt.TableVersion != _toHtt.TableVersion;
            } else if (_fromHtt.TableVersion == 0 && _toHtt.TableVersion == 0
                && PritatiaObjectWriter.GetHash(_fromHtt) == PritatiaObjectWriter.GetHash(_toHtt)) {
                return false;
            }

            return true;
        }
    }
}
