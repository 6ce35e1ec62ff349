/*
 * Tests the datalog path end to end. A log written through PritatiaDatalogAPIWrapper is read back
 * by DatalogReader, edited in place by the Datalog helpers, imported into the user database by
 * RunService, and split into per-channel streams. The constructor writes a fresh temporary log
 * before each test and Dispose deletes it, so tests that trim, rewrite or overwrite the file stay
 * independent. The log has one Engine record type with RPM (U16) and MAP (Float) channels, a note
 * and ten samples, and most expected values trace back to those inputs.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Pritatia.Efi;
using Pritatia.Efi.Database;
using Pritatia.Efi.Datalog;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Channels.IO;
using Pritatia.Efi.Datalog.Charts.Loading;
using Pritatia.Efi.Datalog.IO;
using Pritatia.Efi.Sdk;
using Xunit;
using Record = Pritatia.Efi.Datalog.Record;

namespace Pritatia.Tests
{
    /// <summary>
    /// The CoreDatabase collection shares the process-wide database provider. xUnit runs tests in
    /// one collection one at a time, so the import test cannot race other database users.
    /// </summary>
    [Collection("CoreDatabase")]
    public class DatalogTests : IDisposable
    {
        /// <summary>
        /// Record id 1 is used for the engine samples; the splitter test shows it is the only
        /// splittable type in this log.
        /// </summary>
        private const RecordIds Engine = (RecordIds)1;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own file name.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), $"dl-{Guid.NewGuid():N}.hdl");

        public DatalogTests()
        {
            // a log of 10 engine records, 100 ms apart, made through the wrapper's own entry points
            var log = PritatiaDatalogAPIWrapper.Open(_path, DatalogOpenFlags.Encoding);
            // The log source carries product TerminatorX and serial 4242, which the reader later
            // reports through MetaRecords and Source.
            PritatiaDatalogAPIWrapper.AddRecordSource(PritatiaDatalogAPIWrapper.AddRecordType(log, RecordIds.LogSource, 0, RecordFlags.Unique), (uint)Products.TerminatorX, 4242, 0x01040120, 3);
            PritatiaDatalogAPIWrapper.AddRecordType(log, RecordIds.RunInfo, Pritatia.Efi.Datalog.Records.RunInfo.Size, RecordFlags.Unique);
            // Engine records are 6 bytes: a U16 at byte 0 and a float at byte 2, matching the
            // sample buffers filled below.
            var rec = PritatiaDatalogAPIWrapper.AddRecordType(log, Engine, 6, RecordFlags.None);
            PritatiaDatalogAPIWrapper.AddRecordSource(rec, (uint)Products.TerminatorX, 4242, 0x01040120, 3);
            // The first AddChannel number (2 and 3) is the channel number that Collector keys its
            // samples on. The second number equals each type's byte width.
            PritatiaDatalogAPIWrapper.AddChannelString(PritatiaDatalogAPIWrapper.AddChannel(rec, 2, 2, CoreTypes.U16, 0), (uint)StringIds.Name, "RPM");
            PritatiaDatalogAPIWrapper.AddChannelString(PritatiaDatalogAPIWrapper.AddChannel(rec, 3, 4, CoreTypes.Float, 0), (uint)StringIds.Name, "MAP");
            var runInfo = new byte[Pritatia.Efi.Datalog.Records.RunInfo.Size];
            // RunInfo is written all zeros, so its LogId reads back empty until an import tags the
            // log.
            PritatiaDatalogAPIWrapper.WriteStamped(log, 0, RecordIds.RunInfo, runInfo, (uint)runInfo.Length);
            PritatiaDatalogAPIWrapper.AddNote(log, (ushort)RecordIds.Notes, StringIds.Notes, "first pull");
            for (int i = 0; i < 10; i++)
            {
                var sample = new byte[6];
                // For sample i, RPM is 1000 + 100i and MAP is 30 + i. For i = 5 these give 1500
                // and 35, which the splitter test checks.
                BitConverter.GetBytes((ushort)(1000 + i * 100)).CopyTo(sample, 0);
                BitConverter.GetBytes(30f + i).CopyTo(sample, 2);
                // The stamp is a delta from the previous record: 0 for the first, then 100 each,
                // giving timestamps 0, 100, ..., 900.
                PritatiaDatalogAPIWrapper.WriteStamped(log, (ushort)(i == 0 ? 0 : 100), Engine, sample, (uint)sample.Length);
            }
            PritatiaDatalogAPIWrapper.Close(log);
        }

        /// <summary>
        /// Deletes the log, including the one overwritten with text by the invalid-file test.
        /// </summary>
        public void Dispose() => File.Delete(_path);

        /// <summary>
        /// ReadNext returns null at the end of the log. Tests drain the reader this way before
        /// checking totals such as Notes, FirstTimestamp and LastTimetamp.
        /// </summary>
        private static List<Record> ReadAll(DatalogReader reader)
        {
            var records = new List<Record>();
            for (var rec = reader.ReadNext(); rec != null; rec = reader.ReadNext())
            {
                records.Add(rec);
            }
            return records;
        }

        [Fact]
        public void OpenReadsRecordTypesNotesSourceAndRecordsInTimeOrder()
        {
            using var reader = new DatalogReader(_path, null);
            var meta = reader.MetaRecords[Engine];
            Assert.Equal(new[] { "RPM", "MAP" }, meta.Channels.Select(c => c.GetString(StringIds.Name, null)));
            Assert.Equal(Products.TerminatorX, meta.Product);
            Assert.Equal(4242UL, reader.Source.Serial);

            var records = ReadAll(reader);
            // Matching on the Meta reference keeps only engine records and drops the RunInfo and
            // note records.
            var engine = records.Where(r => r.Meta == meta).ToList();
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i * 100L), engine.Select(r => r.TimeStamp));
            // The tenth record has RPM 1000 + 9 × 100 = 1900.
            Assert.Equal(1900, BitConverter.ToUInt16(engine[9].Buffer, 0));
            Assert.Equal("first pull", reader.Notes);
            Assert.True(PritatiaUUID.IsNullOrEmpty(reader.RunInfo.LogId));
            // The last timestamp is 9 × 100.
            Assert.Equal(900, reader.LastTimetamp);
            Assert.False(reader.TruncationDetected);
            Assert.Equal(Products.TerminatorX, Datalog.GetSource(_path).Product);
        }

        [Fact]
        public void TrimmingMovesFirstAndLastTimestampsAndKeepsNotes()
        {
            // Both edits report success with true. The reader then sees records from 300 to 700,
            // with StartMs moved to 300, and the rewrite keeps the note.
            Assert.True(Datalog.SetStartTime(_path, 300));
            Assert.True(Datalog.SetEndTime(_path, 700));

            using var reader = new DatalogReader(_path, null);
            ReadAll(reader);
            Assert.Equal(300, reader.FirstTimestamp);
            Assert.Equal(700, reader.LastTimetamp);
            Assert.Equal(300UL, reader.StartMs);
            Assert.Equal("first pull", reader.Notes);
        }

        [Fact]
        public void ZeroTimeIsWrittenIntoTheLog()
        {
            // The 250 ms offset is stored in the file itself and read back as ZeroTimeOffsetMs.
            Assert.True(Datalog.SetZeroTimeOffset(_path, 250));

            using var reader = new DatalogReader(_path, null);
            ReadAll(reader);
            Assert.Equal(250U, reader.ZeroTimeOffsetMs);
        }

        [Fact]
        public async Task ImportStoresTheRunInTheUserDbAndTagsTheLogOnce()
        {
            var userDb = DatabaseProvider.GetProvider().GetDatabase<PritatiaUserDb>();
            var run = await new RunService(userDb).CreateRunFromDatalog(_path);

            var stored = userDb.Deserialize<TrackRun>(run.Id.Value);
            // The run takes the log's file name without extension, and takes its notes from the
            // log's note record.
            Assert.Equal(Path.GetFileNameWithoutExtension(_path), stored.Name);
            Assert.Equal("first pull", stored.Notes);
            using (var cmd = userDb.Connection.CreateCommand())
            {
                // Exactly one row in the import table ties this log to the new run.
                cmd.CommandText = "select count(*) from tblImportedDatalogs where run_id = @run";
                cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@run", run.Id));
                Assert.Equal(1L, (long)cmd.ExecuteScalar());
            }
            // Importing writes an id into the log file, which was empty before the import.
            Assert.False(PritatiaUUID.IsNullOrEmpty(Datalog.GetId(_path)));
            // A second import of the same tagged log is refused. ThrowsAsync<Exception> matches
            // only the exact type Exception, not a subclass.
            await Assert.ThrowsAsync<Exception>(() => new RunService(userDb).CreateRunFromDatalog(_path));
        }

        [Fact]
        public void OpeningAFileThatIsNotALogThrowsDatalogException()
        {
            // Overwrites the fixture log with plain text so the reader rejects it at construction.
            File.WriteAllText(_path, "not a datalog");
            Assert.Throws<DatalogException>(() => new DatalogReader(_path, null));
        }

        /// <summary>
        /// Collects each channel's raw values; channels of one source share a DirectToSourceConsumer.
        /// </summary>
        private class Collector : IChannelProducerConsumer
        {
            /// <summary>
            /// Filled by the single time consumer that all channels share.
            /// </summary>
            public readonly List<double> Timestamps = new List<double>();
            public readonly Dictionary<uint, List<byte[]>> Samples = new Dictionary<uint, List<byte[]>>();
            private DirectToSourceConsumer _time;

            private class Channel : IRawChannelConsumer
            {
                public List<byte[]> Values;
                public IChannelTimeSourceConsumer TimeSource { get; set; }
                /// <summary>
                /// The range slice copies into a new array, so a stored sample keeps its value even
                /// if the caller reuses its buffer.
                /// </summary>
                public void Write(byte[] buffer, int offset, int length) => Values.Add(buffer[offset..(offset + length)]);
            }

            public IRawChannelConsumer FindConsumer(uint ch, DatalogChannelSourceIdentifier chSrcId, IRawChannelProvider provider)
            {
                // Created on the first FindConsumer call and reused after that, so every channel
                // reports to the same timestamp list.
                _time ??= new DirectToSourceConsumer(Timestamps);
                // Each call starts a fresh list under that channel number, replacing any earlier
                // list for the same channel.
                return new Channel { Values = Samples[ch] = new List<byte[]>(), TimeSource = _time };
            }

            public Task Complete() => Task.CompletedTask;
            public void Cancel() { }
        }

        private sealed class RawDoubles : IRawChannelProvider
        {
            /// <summary>
            /// Channel 5 and Float64 match the channel the DoublePipeline test is built for.
            /// </summary>
            public uint Channel => 5;
            public CoreTypes CoreType => CoreTypes.Float64;
            public PlatformTarget PlatformSource => PlatformTarget.Host;
        }

        [Fact]
        public void DoubleChannelIsReadBackValueByValue()
        {
            var output = new MemoryStream();
            var pipeline = new DoublePipeline(5, new DatalogChannelSourceIdentifier(Products.TerminatorX), output, new RawDoubles(), CancellationToken.None);
            pipeline.Start();
            pipeline.Write(BitConverter.GetBytes(1.5d), 0, 8);
            pipeline.Write(BitConverter.GetBytes(-2.25d), 0, 8);
            pipeline.Stop();
            // Completed is signalled after Stop has flushed the output; the wait gives up after 5
            // seconds.
            Assert.True(pipeline.Completed.WaitOne(5000));

            // A new stream over a copy of the bytes starts at position 0, regardless of where the
            // pipeline left the output stream.
            var reader = new CTSChannelStreamReader(new MemoryStream(output.ToArray()));
            Assert.Equal(1.5d, reader.Read(out _));
            Assert.Equal(-2.25d, reader.Read(out _));
        }

        [Fact]
        public void SplitterKeepsEachChannelsSamplesAlignedWithItsTimestamps()
        {
            using var reader = new DatalogReader(_path, null);
            var collector = new Collector();
            // Among the log's record types, only the engine record can be split.
            var meta = Assert.Single(DatalogRecordSplitter.GetSplittables(reader));
            var splitter = new DatalogRecordSplitter(meta, new DatalogChannelSourceIdentifier(meta.Product), collector, CancellationToken.None);
            var done = splitter.Start();
            for (var rec = reader.ReadNext(); rec != null; rec = reader.ReadNext())
            {
                if (rec.Meta == meta)
                {
                    splitter.Put(rec);
                }
            }
            // Setting Finished ends the splitter. The task is checked right after with no wait, so
            // it must already be complete.
            splitter.Finished = true;

            Assert.True(done.IsCompleted);
            Assert.Equal(10, collector.Timestamps.Count);
            // Every channel must hold exactly one sample per timestamp.
            Assert.All(collector.Samples.Values, s => Assert.Equal(collector.Timestamps.Count, s.Count));
            // Index 5 is the sixth record: RPM 1500, MAP 35, at 500 ms.
            Assert.Equal(1500, BitConverter.ToUInt16(collector.Samples[2][5]));
            Assert.Equal(35f, BitConverter.ToSingle(collector.Samples[3][5]));
            Assert.Equal(500d, collector.Timestamps[5]);
        }
    }
}
