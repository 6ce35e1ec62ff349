using Pritatia.Efi.Apps;
using Pritatia.Efi.UserSettings;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace DatalogViewer.Test
{
    [TestClass]
    public class SquirrelAppUpdaterTests
    {
        /// <summary>
        /// Blocks until the update check completes, so failures surface in the calling test.
        /// </summary>
        private void Check(SquirrelAppUpdater updater)
        {
            updater.CheckForUpdates().GetAwaiter().GetResult();
        }

        [TestMethod]
        public void RepeatedUpdateChecksRunInTurn()
        {
            var p = new SquirrelAppUpdater("");
            for (int i = 0; i < 1000; i++)
            {
                // Each call completes before the next, so 1000 update checks run in turn on one
                // updater.
                Check(p);
            }
        }
    }
}
