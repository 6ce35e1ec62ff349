using System;
using Pritatia.Efi.Logging;

namespace Test
{
    /// <summary>
    /// Logger for the tests: writes each message to the test output.
    /// </summary>
    public class TestLogger : BasePritatiaLogger
    {
        public TestLogger() : base("test")
        {
        }

        public override void Output(string message)
        {
            Console.WriteLine(message);
        }
    }
}
