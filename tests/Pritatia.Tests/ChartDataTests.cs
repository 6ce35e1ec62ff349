/*
 * Checks three things that need no colour types: the text a math placeholder gives for a channel,
 * the chart view service copying, saving and deleting view collections, and SeriesStatistics over
 * a short sample list. Service builds its object over the databases of the process-wide
 * DatabaseProvider, so every test in the CoreDatabase collection works on the same database
 * instances. The collection test depends on the product database holding exactly one default
 * "Engine" collection for TerminatorX, with two views.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pritatia.Efi.Database;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Sdk;
using Xunit;

namespace Pritatia.Tests
{
    /// <summary>
    /// The chart channels, their preferences, math channels and the collection import/export carry
    /// WPF colours, so on Linux only the paths free of them are run here: view collections in the
    /// databases and the statistics of a channel's samples.
    /// </summary>
    [Collection("CoreDatabase")]
    public class ChartDataTests
    {
        [Fact]
        public void MathPlaceholderOfAChannelNamesItsChannelNumber()
        {
            // The third argument, 7, is the channel number that the placeholder text shows as
            // [C<7>].
            var channel = new Pritatia.Efi.Datalog.ChannelIdentifier(Products.TerminatorX, Pritatia.Efi.SerialNumber.Default, 7, 1);

            Assert.Equal("[C<7>]", new Pritatia.Efi.Datalog.Charts.Channels.MathExpressionPlaceholder(channel).ToString());
        }

        /// <summary>
        /// Each call builds a new service, but both databases come from the shared provider, so a
        /// user row saved through one service is seen by the next.
        /// </summary>
        private static ChartViewManagementService Service()
        {
            var provider = DatabaseProvider.GetProvider();
            return new ChartViewManagementService(provider.GetDatabase<PritatiaUserDb>(), provider.GetDatabase<PritatiaProductDb>());
        }

        [Fact]
        public void ProductDefaultCollectionIsDuplicatedIntoTheUserDbAndDeleted()
        {
            var service = Service();
            // TerminatorX is listed twice, yet Assert.Single requires one collection back, so a
            // repeated product must not repeat its defaults.
            var engine = Assert.Single(service.GetDefaultCollections<ChartViewCollection>(new[] { Products.TerminatorX, Products.TerminatorX }));
            Assert.Equal("Engine", engine.Name);
            Assert.True(engine.IsDefault);
            var views = service.GetViews(engine);
            Assert.Equal(new[] { "Engine speed and load", "Temperatures" }, views.Select(v => v.Name));
            Assert.Equal(new uint[] { 2, 3 }, views[0].Channels.Select(c => c.Id));
            Assert.NotNull(service.GetCollectionService(engine));

            // NewFrom gives a copy that is not a default and has no Id until Save assigns one,
            // which is why it has no collection service before it is saved.
            var mine = service.NewFrom(engine);
            Assert.False(mine.IsDefault);
            Assert.Null(mine.Id);
            Assert.Null(service.GetCollectionService(mine));
            service.Save(mine);
            Assert.NotNull(mine.Id);
            Assert.Equal("Engine", service.GetUserCollection(mine.Id.Value).Name);
            Assert.Contains(service.GetUserCollections<ChartViewCollection>(), c => c.Id == mine.Id);
            // The saved copy starts with no views; its views come only from the separate
            // DuplicateViewsFrom call below.
            Assert.Empty(service.GetViews(mine));

            // Copying keeps each view's channel count, and none of the copies is a default. Only
            // the second copy's channel id is checked: it must be 4.
            var copies = service.DuplicateViewsFrom(views);
            Assert.All(copies, v => Assert.False(v.IsDefault));
            Assert.Equal(views.Select(v => v.Channels.Count), copies.Select(v => v.Channels.Count));
            Assert.Equal(new uint[] { 4 }, copies[1].Channels.Select(c => c.Id));

            // Deleting the user copy removes it from the user database but leaves the product
            // default it came from readable by its own Id.
            service.Delete(mine);
            Assert.Null(service.GetUserCollection(mine.Id.Value));
            Assert.Equal("Engine", service.GetDefaultCollection(engine.Id.Value).Name);
        }

        [Fact]
        public void StatisticsOfAChannelsSamplesCoverTheWholeLog()
        {
            // Worked numbers: the sum is 8500, so the average is 1700. The squared deviations are
            // 490000, 40000, 1690000, 90000 and 490000, which total 2,800,000. Divided by n-1 = 4
            // this gives 700000, and its root is about 836.66. The first and last samples are both
            // 1000, and the test expects Delta and Slope to be 0.
            var samples = new List<float> { 1000, 1500, 3000, 2000, 1000 };
            var timestamps = new List<double> { 0, 500, 1000, 1500, 2000 };
            var stats = new SeriesStatistics();
            // Infinite bounds put every timestamp inside the window, so all five samples count.
            stats.Refresh(samples, timestamps, double.NegativeInfinity, double.PositiveInfinity);

            Assert.Equal(1000, stats.Min);
            Assert.Equal(3000, stats.Max);
            Assert.Equal(1700, stats.Average);
            Assert.Equal(0, stats.Delta);
            Assert.Equal(0, stats.Slope);
            Assert.Equal(Math.Sqrt(2_800_000 / 4.0), stats.StandardDv, 6);

            // one sample leaves the statistics as they were
            stats.Refresh(new List<float> { 5 }, new List<double> { 0 }, 0, 10);
            Assert.Equal(3000, stats.Max);
        }
    }
}
