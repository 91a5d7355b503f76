/*
 * Network settings for the DAQ link. The device class connects its command link to port 2376 and
 * its event link to port 2375, both at OCT_DAQ_ADDRESS. That address is read from the environment
 * once, when the class is first used, so later changes to the variable are not seen.
 */
using System.Security.Permissions;
using LibUsbDotNet.Main;
using LibUsbDotNet;
using System.Net.Sockets;

namespace ValvoVan
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class OCTDAQConstants
    {
        //Network constants
        /// <summary>
        /// The environment variable OCT_DAQ_ADDRESS overrides the device's address.
        /// </summary>
        public static readonly string OCT_DAQ_ADDRESS = System.Environment.GetEnvironmentVariable("OCT_DAQ_ADDRESS") ?? "192.168.10.2";
        public const string OCT_HOST_ADDRESS = "192.168.10.1";
        public const int OCT_DAQ_SERVER_PORT = 2376;
        public const int OCT_DAQ_CLIENT_PORT = 2375;

        public const int OCT_DAQ_EVENT_SIZE = 20;
    }
}
