using Pritatia.Efi.Apps;
using Pritatia.Efi.UserSettings;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace DatalogViewer.Test
{
    [TestClass]
    public class UnitTest1
    {
        /// <summary>
        /// Being async void, the caller cannot await this, and the test may end before the checks
        /// finish.
        /// </summary>
        private async void Check(SquirrelAppUpdater updater)
        {
            await updater.CheckForUpdates();
        }

        [TestMethod]
        public void TestMethod1()
        {
            var p = new SquirrelAppUpdater("");
            for (int i = 0; i < 1000; i++)
            {
                // Calls are not awaited, so up to 1000 update checks run overlapping on one
                // updater.
                Check(p);
            }
        }
    }
}
