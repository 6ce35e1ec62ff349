/*
 * Indexes a file of object containers once at construction, then maps requested sections into
 * read-only memory-mapped view streams on demand. The constructor walks the container headers with
 * a little-endian reader and PritatiaObjectReader.QueueNext, recording each recognised object id's
 * start offset and payload length. GetStream looks up a group in that index, creates the file
 * mapping lazily, and caches one view stream per group. The provider owns every stream it returns,
 * and Dispose closes them all.
 */
using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace Pritatia.Efi.Primitives.IO
{
    /// <summary>
    /// Defines an implementation of <see cref="ICalibrationStreamProvider"/> that reads with <see cref="MemoryMappedFile"/>.
    /// </summary>
    public class MemoryMappedStreamProvider : ICalibrationStreamProvider, IDisposable
    {
        /// <summary>
        /// Null until the first GetStream; Dispose sets it back to null, so a later GetStream maps
        /// the file again.
        /// </summary>
        private MemoryMappedFile _memoryMappedFile;
        private string _fileLocation;
        private long _actualFileSize;
        private IPritatiaLogger? _logger;

        /// <summary>
        /// Map of Pritatia.Efi-recognized <see cref="SystemObjectId"/>s - this is generally equivalent to <see cref="Parameters"/>
        /// to their associated byte ranges.
        /// </summary>
        private Dictionary<SystemObjectId, IcfLocation> _icfOffsets;

        /// <summary>
        /// One view per group; repeated calls return the same instance, which shares its Position
        /// between callers.
        /// </summary>
        private Dictionary<ParameterGroups, MemoryMappedViewStream> _icfStreams;

        public MemoryMappedStreamProvider(string path, IPritatiaLogger? logger)
        {
            _fileLocation = path;
            _logger = DebugLogger.SafeLogger(logger);
            _icfOffsets = new Dictionary<SystemObjectId, IcfLocation>();
            // This stream only builds the index and is closed before any mapping is made.
            using (var stream = File.OpenRead(_fileLocation))
            {
                var reader = new EndianessReader(stream, PlatformTarget.Little);
                _actualFileSize = stream.Length;
                // start is the offset of the current container header; len is its payload length
                // without the header.
                long start = 0;
                uint len;
                // The loop ends at end of file or after a zero-length object, and a recognised
                // zero-length object is still recorded first.
                do
                {
                    if (stream.Position == stream.Length)
                    { 
                        break; 
                    }

                    len = PritatiaObjectReader.QueueNext(reader, out var oid, out var objId, out var flags, out var v15Eq1);
                    
                    if (oid != SystemObjectId.Undefined)
                    {
                        // A nonzero flags value throws for every object except id 0xF0002, the
                        // same id that GetStream maps to the end of the file.
                        if((flags != 0) && (objId != 0xF0002u)) //datalog
                        {
                            throw new Exception($"{flags} set on {objId}/{oid}");
                        }
                        // Dictionary.Add throws on a repeated id, so a file holding the same
                        // recognised object twice fails construction.
                        _icfOffsets.Add(oid, new IcfLocation(start, len));
                    }
                    else
                    {
                        // A zero-length unrecognised object at end of file ends the walk; any
                        // other unrecognised object is logged and skipped.
                        if ((len == 0) && (stream.Position == stream.Length))
                        {
                            break;
                        }
                        _logger.Warning($"Invalid OID: {objId} {len} bytes");
                    }
                    // Example: with header size H and a first payload of 100 bytes at offset 0,
                    // the next header is read at H + 100.
                    start += SystemObjectContainerHeader.SystemObjectContainerHeaderSize + len;
                    stream.Seek(start, SeekOrigin.Begin);
                }while (len > 0);
            }
            _icfStreams = new Dictionary<ParameterGroups, MemoryMappedViewStream>(_icfOffsets.Count);
        }

        public Stream GetStream(ParameterGroups group)
        {
            // The group's numeric value is used directly as the object id for the index lookup.
            SystemObjectId id = (SystemObjectId)group;
            if (!_icfOffsets.ContainsKey(id))
            {
                throw new PritatiaSystemException(Errors.SystemObjectMissing, $"GCF does not contain {group}");
            }
            if(_memoryMappedFile == null)
            { 
                // Capacity 0 maps the whole file at its current size, opened read-only.
                _memoryMappedFile = MemoryMappedFile.CreateFromFile(_fileLocation, FileMode.Open, null, 0, MemoryMappedFileAccess.Read);
            }

            if (_icfStreams.ContainsKey(group))
            {
                return _icfStreams[group];
            }
            var location = _icfOffsets[id];
            _logger.Info($"Mapping {(SystemObjectId)group} @ {location.Offset}, {location.Length} bytes");
            MemoryMappedViewStream stream;
            if((int)group != 0xf0002) //datalog
            {
                // The recorded offset is the header start, so the view spans the header plus the
                // payload.
                stream = _memoryMappedFile.CreateViewStream(location.Offset, location.Length + SystemObjectContainerHeader.SystemObjectContainerHeaderSize, MemoryMappedFileAccess.Read);
            }
            else
            {
                // IEF files contain a few corruptions at the end of the file in some cases, so use the remainder of the file.
                stream = _memoryMappedFile.CreateViewStream(location.Offset, (_actualFileSize - location.Offset), MemoryMappedFileAccess.Read);
            }
            // Caching here means the view is created once per group until Dispose.
            _icfStreams.Add(group, stream);

            return stream;
        }
        #region IDisposable

        private bool disposedValue;

        /// <summary>
        /// Closes every cached view before the mapping they come from, then clears the cache so a
        /// later GetStream creates new views.
        /// </summary>
        public void Dispose()
        {
            foreach(var stream in _icfStreams.Values)
            {
                stream.Close();
                stream.Dispose();
            }
            _icfStreams.Clear();
            _memoryMappedFile?.Dispose();
            _memoryMappedFile = null;
        }
        #endregion
    }

    /// <summary>
    /// Offset is where a container's header starts; Length is its payload size without the header.
    /// </summary>
    internal class IcfLocation
    {
        internal long Offset;
        internal long Length;

        internal IcfLocation(long o, long l)
        {
            Offset = o;
            Length = l;
        }
    }
}
