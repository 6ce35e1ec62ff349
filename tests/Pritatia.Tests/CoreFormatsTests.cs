/*
 * Checks core data formats and resources: parsing a module info block into a firmware version and
 * serial, parsing limit text, storing a product instance's serial in the user database, and
 * reading a channel's label and colour from the product database. The tests in the CoreReopen
 * collection run alone because they destroy the shared DatabaseProvider instance, move the product
 * database folder, or write files into the modules folders that other tests read. Each of these
 * restores what it changed in a finally block or by reopening the provider.
 */
using System;
using System.Buffers.Binary;
using System.Data.SQLite;
using System.IO;
using System.Text;
using Pritatia.Efi;
using Pritatia.Efi.Database;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Hardware;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using Xunit;

namespace Pritatia.Tests
{
    /// <summary>
    /// Tests that close the shared databases or put files where every job looks run alone, after
    /// the parallel tests.
    /// </summary>
    [CollectionDefinition("CoreReopen", DisableParallelization = true)]
    public class CoreReopenCollection { }

    [Collection("CoreDatabase")]
    public class CoreFormatsTests
    {
        [Fact]
        public void ModuleInfoVersionIsReadFromItsDecimalDigitsAndComparedWithParsedText()
        {
            // The info block as the module sends it (module byte order): version, product, hw,
            // flags, serial, firmware 3.0.12b written as the digits 0300012B, packet size, mtu, htt.
            var info = new byte[28 + 24];
            // Layout as the test writes it: the version 2 at 0, the product at 2, the serial as 8
            // big-endian bytes at 8, the firmware word at 16, the value 7 at 24, and the text at
            // 28.
            BinaryPrimitives.WriteUInt16BigEndian(info.AsSpan(0), 2);
            BinaryPrimitives.WriteUInt16BigEndian(info.AsSpan(2), (ushort)Products.TerminatorX);
            BinaryPrimitives.WriteUInt64BigEndian(info.AsSpan(8), 0x0100000000001234);
            BinaryPrimitives.WriteUInt32BigEndian(info.AsSpan(16), 0x0300012B);
            BinaryPrimitives.WriteUInt16BigEndian(info.AsSpan(24), 7);
            Encoding.ASCII.GetBytes("TX").CopyTo(info, 28);

            var module = PritatiaModule.FromModuleInfo(info, 0, info.Length);

            // The beta version must print with a lower-case b, equal the version parsed from an
            // upper-case B, and sort below the release 3.0.12. A suffix such as x must not parse.
            Assert.Equal("3.0.12b", module.FirmwareVersion.ToString());
            Assert.Equal(ReleaseType.Beta, module.FirmwareVersion.Release);
            Assert.Equal(FirmwareVersion.Parse("3.0.12B"), module.FirmwareVersion);
            // GdiController.TransportMuteRequired: below 3.1.0 the transport is not muted
            Assert.True(module.FirmwareVersion < FirmwareVersion.Parse("3.1.0"));
            Assert.True(FirmwareVersion.Parse("3.0.12") > module.FirmwareVersion);
            Assert.False(FirmwareVersion.TryParse("3.0.12x", out _));

            // The serial must print as its 16 hex digits and parse back to an equal value.
            Assert.Equal("0100000000001234", module.Serial.ToString());
            Assert.Equal(ManufacturingFacilities.MFG_CODE_ELPASO, module.Serial.Manufacturer);
            Assert.True(SerialNumber.Parse(module.Serial.ToString()) == module.Serial);
        }

        [Fact]
        public void PracticalLimitIsReadFromDecimalOrHexText()
        {
            // Limits parse from decimal or 0x-prefixed hex text, with or without the second
            // argument. Null text gives float.MinValue.
            Assert.Equal(1200, PritatiaBitConverter.ParseLimit("1200", -1));
            Assert.Equal(0xAABB, PritatiaBitConverter.ParseLimit("0xAABB", -1));
            Assert.Equal(0xAABB, PritatiaBitConverter.ParseLimit("0xAABB"));
            Assert.Equal(float.MinValue, PritatiaBitConverter.ParseLimit(null));
        }

        [Fact]
        public void ProductInstanceKeepsItsSerialInTheUserDb()
        {
            var userDb = DatabaseProvider.GetProvider().GetDatabase<PritatiaUserDb>();
            // 16 hex digits with no letter in them, as most serials are
            SerialNumber serial = 0x0100000000000000ul + (ulong)new Random().Next(1, 0x7FFF);
            // The random low part of the serial keeps repeated runs from reusing the same value.
            var instance = new UserProductInstance(Products.TerminatorX, serial, "Red car");
            userDb.Serialize(instance);

            var stored = userDb.Deserialize<UserProductInstance>(instance.Id);

            // Deserializing by the Id that Serialize gave the instance must return an equal
            // serial; its text is shown if the check fails.
            Assert.True(stored.Serial == serial, stored.Serial?.ToString());
            Assert.Equal(ManufacturingFacilities.MFG_CODE_ELPASO, stored.Serial.Manufacturer);
        }

        [Fact]
        public void ChannelConfigDialogTakesTheChannelColourFromTheProductDb()
        {
            var productDb = DatabaseProvider.GetProvider().GetDatabase<PritatiaProductDb>();

            // as ScalarChannelConfigViewModel looks up a series without a colour
            var channel = productDb.Deserialize<Channel>(ChannelBitConverter.ToChannel((uint)Channels.HTL_CH_ID_RTC));

            Assert.Equal("RTC", channel.Label);
            Assert.Equal("Real time clock", channel.Description);
            // The colours are compared through ToArgb, because Color equality also compares
            // whether a colour is named.
            Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0, 0).ToArgb(), channel.Color.Value.ToArgb());
        }
    }

    [Collection("CoreReopen")]
    public class CoreReopenTests
    {
        [Fact]
        public void SettingsAreReadBackAfterTheDatabaseIsClosedAndReopened()
        {
            var value = Guid.NewGuid().ToString("N");
            // The value is a new GUID, so it could only be read back from this run's write, after
            // DestroyInstance closes the databases and GetProvider opens them again.
            new ApplicationSettingsImp(DatabaseProvider.GetProvider().GetDatabase<PritatiaUserDb>(), null).Set("core.reopen", value);

            DatabaseProvider.DestroyInstance();

            var reopened = new ApplicationSettingsImp(DatabaseProvider.GetProvider().GetDatabase<PritatiaUserDb>(), null);
            Assert.Equal(value, reopened.Get<string>("core.reopen"));
        }

        [Fact]
        public void MissingProductDbCannotBeOpened()
        {
            // The product database is looked for in a db folder beside the assembly. Moving that
            // folder aside and leaving an empty one in its place must make the open fail with
            // CantOpen.
            var dbDir = Path.Combine(Path.GetDirectoryName(typeof(PritatiaProductDb).Assembly.Location), "db");
            var moved = dbDir + "-" + Guid.NewGuid().ToString("N");
            DatabaseProvider.DestroyInstance();
            Directory.Move(dbDir, moved);
            try
            {
                Directory.CreateDirectory(dbDir);
                var ex = Assert.Throws<SQLiteException>(() => DatabaseProvider.GetProvider().GetDatabase<PritatiaProductDb>());
                Assert.Equal(SQLiteErrorCode.CantOpen, ex.ResultCode);
            }
            finally
            {
                // The empty folder is deleted and the original moved back even if the assertion
                // fails. The count query afterwards proves the restored database opens again.
                Directory.Delete(dbDir, true);
                Directory.Move(moved, dbDir);
            }

            Assert.Equal(1, DatabaseProvider.GetProvider().GetDatabase<PritatiaProductDb>().RecordCount("select count(*) from tblChannels where label = 'RTC'"));
        }

        [Fact]
        public void UxContentIsTheRequestedPageInTheProductsUxFolder()
        {
            var ux = LocatorProvider.Instance.GetLocator<IUxResourceLocator>().ContentForNavigation("tune.html", Products.TerminatorX, new Version(7, 0));

            // The page must resolve under the modules root, in the product's folder, inside its ux
            // subfolder.
            Assert.Equal(Path.Combine(LocatorProvider.Instance.PritatiaModulesRootPath, Products.TerminatorX.ToString(), "ux", "tune.html"), ux.Location.LocalPath);
        }

        [Fact]
        public void HttForAModuleIsTheNewestCompatibleFileInTheModulesFolder()
        {
            // FirmwareUpdater.GetValidIcfs: Locate(Htt, module.Product, ToVersion(module.HttVersion))
            var folder = Path.Combine(LocatorProvider.Instance.PritatiaModulesRootPath, Products.TerminatorX.ToString(), "htl");
            Directory.CreateDirectory(folder);
            // The lookup asks for TerminatorXMax yet is expected to find these files in the
            // TerminatorX folder. Of these names it must pick 7.0.12b: newer than 7.0.3, while
            // 7.1.0, 6.0.30 and the unparsable 7.0.bad are not chosen.
            foreach (var name in new[] { "tx.7.0.3.htt", "tx.7.0.12b.htt", "tx.7.0.bad.htt", "tx.7.1.0.htt", "tx.6.0.30.htt" })
            {
                File.WriteAllText(Path.Combine(folder, name), name);
            }
            try
            {
                var resource = LocatorProvider.Instance.GetLocator<IVersionedResourceLocator>()
                    .Locate(ResourceType.Htt, Products.TerminatorXMax, PritatiaBitConverter.ToVersion(7));

                Assert.True(resource.Available);
                Assert.Equal(Path.Combine(folder, "tx.7.0.12b.htt"), resource.Location.LocalPath);
            }
            finally
            {
                // The folder is removed even if an assertion fails, so these files do not reach
                // later lookups.
                Directory.Delete(folder, true);
            }
        }
    }
}
