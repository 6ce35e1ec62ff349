/*
 * Tests the core database layer against real SQLite files: the provider opening the user and
 * product databases, the settings store, the CircularStack recent list, MathChannel persistence
 * and ChannelReader lookups. A module initializer points HOME at a fresh temp folder before any
 * test code runs, so the user database is created under "<temp>/.pritatia/db" and its rows persist
 * for the whole run. Tests reach that one database through the provider and use distinct key and
 * list names ("core.test.*", "wlcm-core", "wlcm-shrink") so they do not see each other's rows.
 * Sharing the "CoreDatabase" collection with DatalogViewerTests keeps xUnit from running these
 * classes in parallel over the same file.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Pritatia.Efi;
using Pritatia.Efi.Database;
using Pritatia.Efi.Database.IO;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Database.User;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using Xunit;

namespace Pritatia.Tests
{
    internal static class TestDataRoot
    {
        /// <summary>
        /// The data root follows the user's home folder; point it at a temp folder before any test
        /// touches LocatorProvider, so the tests never write into the real ~/.pritatia.
        /// </summary>
        internal static readonly string Home = Path.Combine(Path.GetTempPath(), "pritatia-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// A module initializer runs once, when the test assembly's module is first used and before
        /// any test class, so HOME is already set when the data root is first resolved.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
        }
    }

    [Collection("CoreDatabase")]
    public class CoreDatabaseTests
    {
        /// <summary>
        /// Resolved through the provider on every access. The first test asserts that the provider
        /// hands back the same instance, so every test here works on one database.
        /// </summary>
        private static PritatiaUserDb UserDb => DatabaseProvider.GetProvider().GetDatabase<PritatiaUserDb>();

        [Fact]
        public void ProviderOpensUserDbUnderDataRootAndProductDbBesideAssembly()
        {
            var provider = DatabaseProvider.GetProvider();
            var userDb = provider.GetDatabase<PritatiaUserDb>();
            var productDb = provider.GetDatabase<PritatiaProductDb>();

            Assert.Same(userDb, DatabaseProvider.Instance.GetDatabase<PritatiaUserDb>());
            // The user database file must sit under the temp HOME set by Init, in ".pritatia/db".
            Assert.True(File.Exists(Path.Combine(TestDataRoot.Home, ".pritatia", "db", "pes-user.db")));
            var productPath = Path.Combine(Path.GetDirectoryName(typeof(PritatiaProductDb).Assembly.Location), "db", "pritatia-efi-static.db");
            Assert.True(File.Exists(productPath));
            // The product database ships beside the test assembly; the query checks that the RTC
            // channel row is present exactly once.
            Assert.Equal(1, productDb.RecordCount("select count(*) from tblChannels where label = 'RTC'"));
            Assert.Equal(1, userDb.RecordCount("select count(*) from sqlite_master where name = 'tblSettings'"));
        }

        [Fact]
        public void SettingsRoundTripAndFallBackToDefaults()
        {
            // Passes no logger. Values are written to the shared user database, which is why the
            // keys carry a "core.test." prefix.
            var settings = new ApplicationSettingsImp(UserDb, null);

            // For a key that was never set, Get returns the caller's default and TryGet reports
            // false.
            Assert.True(settings.Get("core.test.missing", true));
            Assert.False(settings.TryGet("core.test.missing", out int _));

            settings.Set("core.test.flag", true);
            settings.Set("core.test.count", 7);
            // The apostrophe checks that a value holding a quote survives the write and read
            // intact.
            settings.Set("core.test.name", "it's");
            var id = PritatiaUUID.New();
            settings.Set("core.test.id", id);

            Assert.True(settings.Get<bool>("core.test.flag", false));
            Assert.Equal(7, settings.Get("core.test.count", 0));
            Assert.Equal("it's", settings.Get<string>("core.test.name"));
            Assert.True(settings.TryGet("core.test.id", out PritatiaUUID readId));
            Assert.Equal(id, readId);
            // Passing a target type makes TryGet convert the stored integer 7 to the boxed double
            // 7.0.
            Assert.True(settings.TryGet("core.test.count", typeof(double), out object asDouble));
            Assert.Equal(7.0, asDouble);
        }

        [Fact]
        public void RecentListPushesPopsRemovesAndKeepsItsLimit()
        {
            // The limit is 3. Pushing a, b and c gives [c, b, a]; pushing key "a" again gives [A2,
            // C, B]. Pushing d then drops B, the oldest, giving [D, A2, C].
            var stack = CircularStack.Get(UserDb, "wlcm-core", 3);
            stack.Push("a.hdl|A", "a");
            stack.Push("b.hdl|B", "b");
            stack.Push("c.hdl|C", "c");
            stack.Push("a.hdl|A2", "a");                 // known key moves to the front
            Assert.Equal(new object[] { "a.hdl|A2", "c.hdl|C", "b.hdl|B" }, stack.Items.ToArray());

            stack.Push("d.hdl|D", "d");                  // full: the oldest goes
            // Getting the list again without a limit reads the stored list, which proves each push
            // was written through to the database.
            var reloaded = CircularStack.Get(UserDb, "wlcm-core");
            Assert.Equal(new object[] { "d.hdl|D", "a.hdl|A2", "c.hdl|C" }, reloaded.Items.ToArray());

            reloaded.Push("d.hdl|D2", "d");              // the reused row carries the new key
            Assert.Equal(3, CircularStack.Get(UserDb, "wlcm-core").Depth);

            // Removing C leaves [D2, A2]. Pop returns D2 with its key "d", and only A2 remains
            // stored.
            reloaded.Remove("c.hdl|C");
            Assert.Equal("d.hdl|D2", reloaded.Pop(out string key));
            Assert.Equal("d", key);
            Assert.Equal(new object[] { "a.hdl|A2" }, CircularStack.Get(UserDb, "wlcm-core").Items.ToArray());
        }

        [Fact]
        public void ShrinkingTheLimitKeepsTheNewestItems()
        {
            var stack = CircularStack.Get(UserDb, "wlcm-shrink", 5);
            stack.Push("1", "k1");
            stack.Push("2", "k2");
            stack.Push("3", "k3");

            // Reopening with limit 2 drops the oldest item "1" and keeps ["3", "2"]; the next Get
            // without a limit shows the new limit was stored.
            var shrunk = CircularStack.Get(UserDb, "wlcm-shrink", 2);
            Assert.Equal(new object[] { "3", "2" }, shrunk.Items.ToArray());
            Assert.Equal(2, CircularStack.Get(UserDb, "wlcm-shrink").Limit);
        }

        [Fact]
        public void MathChannelIsSavedUpdatedAndDeleted()
        {
            var db = UserDb;
            // The apostrophe in the label checks quoting. Serializing twice with the same Id must
            // update one row, because the Single at the read would throw on two rows.
            var channel = new MathChannel("Driver's AFR", "[AFR] * 14.7") { Id = PritatiaUUID.New() };
            db.Serialize(channel);

            channel.Expression = "[AFR] * 14.6";
            db.Serialize(channel);

            var stored = db.DeserializeAll<MathChannel>().Single(m => m.Id == channel.Id);
            Assert.Equal("Driver's AFR", stored.Label);
            Assert.Equal("[AFR] * 14.6", stored.Expression);

            db.Delete(stored);
            Assert.DoesNotContain(db.DeserializeAll<MathChannel>(), m => m.Id == channel.Id);
        }

        [Fact]
        public void ChannelReaderFindsScalarChannelInProductDb()
        {
            var productDb = DatabaseProvider.GetProvider().GetDatabase<PritatiaProductDb>();

            // The "as" cast yields null if the row is read as any channel type other than
            // ScalarChannel, and NotNull then fails.
            var rtc = ChannelReader.Read(Channels.HTL_CH_ID_RTC, CoreTypes.U32, Products.Hp, productDb) as ScalarChannel;

            Assert.NotNull(rtc);
            Assert.Equal(Channels.HTL_CH_ID_RTC, rtc.Id);
            Assert.Equal("RTC", rtc.Label);
            Assert.Equal("ms", rtc.Units);
            // An id with no row gives null rather than an exception.
            Assert.Null(ChannelReader.Read((Channels)999, CoreTypes.U32, Products.Hp, productDb));
        }
    }
}
