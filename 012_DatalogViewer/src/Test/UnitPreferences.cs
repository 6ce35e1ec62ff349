/*
 * Builds a settings object over the user database with a test logger, reads one boolean setting,
 * sets it to true and reads it again, printing both reads; it asserts nothing, so it fails only if
 * a call throws.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;

using Pritatia.Efi.Database;
using Pritatia.Efi.Logging;
using Pritatia.Efi.UserSettings;

namespace Test
{
    [TestClass]
    public class UnitPreferences
    {
        [TestMethod]
        public void ComparePreferences()
        {
            // create settings
            PritatiaDatabase database = DatabaseProvider.Instance.GetDatabase<PritatiaUserDb>();
            IPritatiaLogger logger = new TestLogger();
            ISettings pref = new Pritatia.Efi.Database.ApplicationSettingsImp(database, logger);

            // verify settings
            Console.WriteLine("setting: " + pref.Get<bool>("shell_show_this_shit_again", false));
            // Comparing the two printed lines shows whether Set changed what Get returns for the
            // same key.
            pref.Set<bool>("shell_show_this_shit_again", true);
            Console.WriteLine("setting: " + pref.Get<bool>("shell_show_this_shit_again", false));
        }
    }
}
