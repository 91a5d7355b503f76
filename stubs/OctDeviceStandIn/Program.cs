// Stand-in for the OCT device: starts the network board on 127.0.0.1 and runs until it is stopped.
using System;
using System.Threading;

namespace OctDeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var standIn = new StandIn().StartNetwork())
            {
                Console.WriteLine("OCT device stand-in listening on 127.0.0.1:2376 (commands) and 2375 (events)");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
