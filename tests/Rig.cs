using System;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValvoVanTests
{
    /// <summary>
    /// Creates the control as a program does, with the network link pointed at this machine.
    /// </summary>
    public static class Rig
    {
        static Rig()
        {
            Environment.SetEnvironmentVariable("OCT_DAQ_ADDRESS", "127.0.0.1");
        }

        public static ValvoVan.ValvoVan NewControl() => new ValvoVan.ValvoVan();

        /// <summary>Waits up to ms for the condition.</summary>
        public static bool WaitFor(Func<bool> condition, int ms = 10000)
        {
            for (var start = DateTime.Now; (DateTime.Now - start).TotalMilliseconds < ms; Thread.Sleep(20))
            {
                if (condition()) return true;
            }
            return condition();
        }
    }
}
