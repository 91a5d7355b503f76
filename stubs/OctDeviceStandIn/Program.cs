// Stand-in for the OCT device: starts the network board on 127.0.0.1 (2376 commands, 2375
// events), the USB bus for the LibUsbDotNet stand-in (2377) and the serial board (2378, for
// socat to link to a pseudo-terminal); `--usb gen1,gen2` plugs in USB devices and
// `--passthrough 1,2` reports boards behind the network board. It runs until it is stopped.
using System;
using System.Linq;
using System.Threading;

namespace OctDeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var standIn = new StandIn();
            int passthrough = Array.IndexOf(args, "--passthrough");
            string[] boards = passthrough >= 0 && passthrough + 1 < args.Length ? args[passthrough + 1].Split(',') : new string[0];
            standIn.Network.PassthroughBoard1 = boards.Contains("1") ? 1u : 0;
            standIn.Network.PassthroughBoard2 = boards.Contains("2") ? 1u : 0;
            standIn.StartNetwork().StartUsb().StartSerial();
            int usb = Array.IndexOf(args, "--usb");
            foreach (string kind in usb >= 0 && usb + 1 < args.Length ? args[usb + 1].Split(',') : new string[0])
            {
                standIn.AttachUsb(kind == "gen1" ? UsbKind.Gen1 : UsbKind.Gen2);
            }
            Console.WriteLine("OCT device stand-in listening on 127.0.0.1: 2376 (commands), 2375 (events), 2378 (serial), 2377 (USB: "
                + string.Join(", ", standIn.UsbDevices.Select(d => d.GetType().Name)) + ")");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
