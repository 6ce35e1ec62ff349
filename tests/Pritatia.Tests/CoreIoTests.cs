/*
 * Tests the core I/O pieces: object containers with and without a hash, scratch contents, CRC-32,
 * parameter access through a translation table, and logger level filtering. Each test builds its
 * input in memory, passes it through the library and checks the resulting bytes or values.
 * ReadTable writes a translation-table payload by hand behind a container header and parses it
 * back. PrimitivesTests also uses ReadTable, so its parameter ids, types and offsets are relied on
 * outside this class.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Pritatia.Efi;
using Pritatia.Efi.Calibration;
using Pritatia.Efi.HTL;
using Pritatia.Efi.IO;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;
using Xunit;

namespace Pritatia.Tests
{
    public class CoreIoTests
    {
        [Fact]
        public void HashedContainerRoundTripsAndRejectsChangedPayload()
        {
            var ms = new MemoryStream();
            var writer = new PritatiaObjectWriter(ms, PritatiaObjectContainerFlags.Hash, PlatformTarget.Host);
            // With the Hash flag, Write returns the hash it computed for the object it wrote.
            var hash = writer.Write(new ByteStream(Encoding.ASCII.GetBytes("abc")));

            // SHA-0 of "abc"
            Assert.Equal("0164B8A914CD2A5E74C4F7FF082C4D97F1EDF880", PritatiaHash.ToString(hash));
            // The container is a 12-byte header, the 3 payload bytes and the hash. A change to the
            // header size or the hash width shows up here.
            Assert.Equal(12 + 3 + PritatiaHash.SizeBytes, ms.Length);

            // Rewind so that the reader starts at the header.
            ms.Position = 0;
            var read = new PritatiaObjectReader(ms).ReadNext() as ByteStream;
            Assert.Equal("abc", Encoding.ASCII.GetString(read.Bytes));
            // The first read consumed the whole container, and a second reader starts at the
            // stream's current position. At end of stream, ReadNext returns an object typed
            // Invalid rather than null or an exception.
            Assert.Equal(SystemObjectId.Invalid, new PritatiaObjectReader(ms).ReadNext().Type);

            var bytes = ms.ToArray();
            // Byte 13 is the second payload byte after the 12-byte header. Flipping its low bit
            // turns 'b' (0x62) into 'c' (0x63), so the stored hash no longer matches and reading
            // must throw.
            bytes[13] ^= 1;
            Assert.Throws<PritatiaObjectDeserializationException>(() => new PritatiaObjectReader(new MemoryStream(bytes)).ReadNext());
        }

        [Fact]
        public void ScratchRoundTripRestoresCalibrationAndItsStrings()
        {
            // The descriptor holds two revisions. The check on RevisionId 2 shows that Read
            // restores the third constructor argument as CalibrationRevision.
            var mpd = new MasterParticipationDescriptor(PritatiaUUID.New(),
                new CalibrationRevision(PritatiaUUID.New(), 1), new CalibrationRevision(PritatiaUUID.New(), 2));
            // Empty UUIDs and an invalid firmware version keep the calibration minimal; only Name,
            // Notes and Product are checked after the round trip.
            var cal = new Pritatia.Efi.Objects.Calibration
            {
                Name = "Race", Notes = "wet", Product = Products.TestProduct, Owner = PritatiaUUID.Empty,
                Tuner = PritatiaUUID.Empty, Parent = PritatiaUUID.Empty, TargetFirmware = FirmwareVersion.Invalid
            };
            var stream = ScratchContents.Write(mpd, cal);

            // Write hands back its stream unrewound, so it is reset before Read.
            stream.Position = 0;
            var readMpd = ScratchContents.Read(stream, out var master, out var readCal);
            Assert.Equal(mpd.HardwareUUId, readMpd.HardwareUUId);
            Assert.Equal(2, readMpd.CalibrationRevision.RevisionId);
            // No master calibration was written, so the out value comes back null.
            Assert.Null(master);
            Assert.Equal("Race", readCal.Name);
            Assert.Equal("wet", readCal.Notes);
            Assert.Equal(Products.TestProduct, readCal.Product);
        }

        [Fact]
        public void Crc32MatchesTheStandardCheckValue()
        {
            var crc = new Crc32();
            var data = Encoding.ASCII.GetBytes("123456789");
            // The nine digits are fed in two calls of 4 and 5 bytes, which checks that the running
            // state carries across Compute calls. CrcFinal must equal the standard CRC-32 check
            // value for "123456789".
            crc.Compute(data, 0, 4);
            crc.Compute(data, 4, 5);
            Assert.Equal(0xCBF43926u, crc.CrcFinal);
        }

        /// <summary>
        /// A table with one Float parameter at offset 20 of the Fuel region (64 bytes) and one
        /// channel at packet offset 8.
        /// </summary>
        internal static TranslationTable ReadTable()
        {
            var payload = new MemoryStream();
            var w = new BinaryWriter(payload);
            // The ushort 7 here is what the table reports as TableVersion, followed by the
            // product. The remaining header constants are not asserted by any test.
            w.Write((byte)1); w.Write((byte)0); w.Write((ushort)7);
            w.Write((ushort)Products.TestProduct); w.Write((ushort)16); w.Write(0u);
            // The 1u, 2u and 1u written ahead of the region, the parameters and the channel match
            // how many entries follow each. The region entry gives the Fuel group with 64 bytes.
            w.Write(1u); w.Write((uint)ParameterGroups.Fuel); w.Write(64u);
            // A parameter address packs the group into the top byte and the byte offset into the
            // low 24 bits. (Fuel << 24) | 20 places 0x1234 at offset 20 as Float, and 0x1235 at
            // offset 24 as FixedPoint12_4.
            w.Write(2u); w.Write(0x1234u); w.Write(((uint)ParameterGroups.Fuel << 24) | 20u);
            w.Write((byte)0); w.Write((byte)0); w.Write((byte)CoreTypes.Float); w.Write((byte)0); w.Write(0u);
            w.Write(0x1235u); w.Write(((uint)ParameterGroups.Fuel << 24) | 24u);
            w.Write((byte)0); w.Write((byte)0); w.Write((byte)CoreTypes.FixedPoint12_4); w.Write((byte)0); w.Write(0u);
            // Channel 0x55 sits at packet offset 8 and is typed Float.
            w.Write(1u); w.Write(0x55u); w.Write((ushort)8); w.Write((byte)CoreTypes.Float); w.Write((byte)0);

            var file = new MemoryStream();
            // The header carries the payload length, so the reader knows where this object ends.
            PritatiaObjectWriter.WriteHeader(SystemObjectId.TranslationTableOid, PritatiaObjectContainerFlags.None, (uint)payload.Length, file, PlatformTarget.Host);
            file.Write(payload.ToArray());
            // Rewind so ReadNext parses the header that was just written.
            file.Position = 0;
            return (TranslationTable)new PritatiaObjectReader(file, PlatformTarget.Host).ReadNext();
        }

        [Fact]
        public void ParameterWrittenThroughTranslationTableLandsInModuleOrderAfterCommit()
        {
            var htt = ReadTable();
            Assert.Equal(Products.TestProduct, htt.Product);
            Assert.Equal(7, htt.TableVersion);
            Assert.Equal(new[] { ParameterGroups.Fuel }, htt.Regions);

            var provider = new TranslationTableStreamProvider(htt);
            // The Module target decides the byte order of the values stored in the region streams.
            var accessor = new ParameterAccessor(provider, htt, PlatformTarget.Module);
            accessor.Write(0x1234u, 1.5f);
            var region = (MemoryStream)provider.Streams[ParameterGroups.Fuel];
            // Before Commit the write is held back, so bytes 20..23 of the Fuel region are still
            // zero.
            Assert.Equal(new byte[4], region.ToArray().Skip(20).Take(4));

            accessor.Commit();
            // After Commit, 1.5 is stored big-endian for the module, as its IEEE bits 0x3FC00000.
            Assert.Equal(new byte[] { 0x3F, 0xC0, 0, 0 }, region.ToArray().Skip(20).Take(4));
            Assert.Equal(1.5f, accessor.ReadPritatiaFloat(0x1234u));

            accessor.Write(0x1235u, 2.5f);
            accessor.Commit();
            // FixedPoint12_4 stores the value times 16: 2.5 × 16 = 40, which is written big-endian
            // as 0x0028. The following two bytes remain zero.
            Assert.Equal(new byte[] { 0, 40, 0, 0 }, region.ToArray().Skip(24).Take(4));
            Assert.Equal(2.5f, accessor.ReadPritatiaFixedPoint(0x1235u));
        }

        /// <summary>
        /// Keeps each formatted line in a list. The name "t" passed to the base appears in every
        /// line.
        /// </summary>
        private sealed class ListLogger : Pritatia.Efi.Logging.BasePritatiaLogger
        {
            public readonly System.Collections.Generic.List<string> Lines = new();
            public ListLogger() : base("t") { }
            public override void Output(string message) => Lines.Add(message);
        }

        [Fact]
        public void LoggerSetOffWritesOnlyErrorsAndFatals()
        {
            // With the level at Off, the Debug, Info and Warning calls, and Log at Warning, write
            // nothing. Error is still written, in the form LEVEL:name:message.
            var logger = new ListLogger { Level = Pritatia.Efi.Logging.PritatiaLogLevels.Off };
            logger.Debug("d");
            logger.Info("i");
            logger.Warning("w");
            logger.Log(Pritatia.Efi.Logging.PritatiaLogLevels.Warning, "l");
            logger.Error("e");

            Assert.Equal(new[] { "ERROR:t:e" }, logger.Lines);
        }
    }
}
