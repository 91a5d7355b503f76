using System;
using OctDeviceStandIn;
using ValvoVan;
using Xunit;

namespace ValvoVanTests
{
    /// <summary>USB device listing and the Gen 1 / Gen 2 command path over the LibUsbDotNet stand-in.</summary>
    public class UsbTests
    {
        public static StandIn StartUsbBus(StandIn device = null)
        {
            device = (device ?? new StandIn()).StartUsb(0);
            // The variable is process-wide, so it applies to every control created afterwards in
            // this process.
            Environment.SetEnvironmentVariable("OCT_USB_ADDRESS", "127.0.0.1:" + device.UsbPort);
            return device;
        }

        private static int IndexOf(ValvoVan.ValvoVan control, CONNECTION_TYPE type) => control.ConnectedDevices.FindIndex(d => d.ConnectionType == type);

        [Fact]
        public void ACommandThatFindsTheCommandMutexBusyGivesBackTheUSBOpenMutex()
        {
            using (var rig = new UsbRig(UsbKind.Gen2))
            {
                string firmware = "";
                rig.Control.ConnectToOCTDevice(0);
                // The holder keeps the command mutex for 2.6 s, and the 200 ms sleep lets it take
                // the mutex first, so the firmware request gives up its wait while the mutex is
                // still held and returns 1039.
                var holder = new System.Threading.Thread(() =>
                {
                    rig.Control.WaitForCommandMutex();
                    System.Threading.Thread.Sleep(2600);
                    rig.Control.ReleaseCommandMutex();
                });
                holder.Start();
                System.Threading.Thread.Sleep(200);
                Assert.Equal(1039u, rig.Control.GetFirmwareVersion(ref firmware));
                holder.Join();
                bool free = false;
                // The probe runs on a fresh thread because a thread that owns a mutex can take it
                // again, so a check from the test thread could succeed even if that thread had
                // kept it; WaitOne(0) tests without waiting.
                var probe = new System.Threading.Thread(() =>
                {
                    var open = new System.Threading.Mutex(false, "BeldevioOCTUSBOpenMutex");
                    if (free = open.WaitOne(0)) open.ReleaseMutex();
                });
                probe.Start();
                probe.Join();
                Assert.True(free);
                // Once the holder has released the command mutex, the same request succeeds.
                Assert.Equal(0u, rig.Control.GetFirmwareVersion(ref firmware));
            }
        }

        [Fact]
        public void DevicesAreListedConnectedAndFollowPlugEvents()
        {
            using (StandIn device = StartUsbBus())
            {
                UsbDeviceStandIn gen1 = device.AttachUsb(UsbKind.Gen1);
                UsbDeviceStandIn gen2 = device.AttachUsb(UsbKind.Gen2);
                var control = Rig.NewControl();
                try
                {
                    // Both attached devices are listed, and each entry reports the device type
                    // expected for its generation.
                    Assert.Equal(2, control.GetNumberOfOCTDevicesPresent());
                    Assert.Equal(43u, control.ConnectedDevices[IndexOf(control, CONNECTION_TYPE.USB_GEN_2)].DeviceType);
                    Assert.Equal(40u, control.ConnectedDevices[IndexOf(control, CONNECTION_TYPE.USB)].DeviceType);
                    control.ConnectToOCTDevice(IndexOf(control, CONNECTION_TYPE.USB_GEN_2));
                    Assert.Equal(HEARTBEAT_VERSION.HEARTBEAT_VERSION_2, control.GetCurrentDeviceHeartbeatVersion());
                    Assert.Equal(2, control.GetNumberOfUSBOCTDevicesPresent());
                    Assert.True(control.CheckIfOCTDevicePresent());
                    Assert.True(control.IsOCTDeviceConnected());
                    foreach (CONNECTION_TYPE type in new[] { CONNECTION_TYPE.USB, CONNECTION_TYPE.USB_GEN_2 })
                    {
                        // The outputs start as 9, "x" and NETWORK, so the later equality shows the
                        // call overwrote each of them.
                        string firmware = "", port = "x";
                        CONNECTION_TYPE connected = CONNECTION_TYPE.NETWORK;
                        uint destination = 9;
                        Assert.True(control.ConnectToOCTDevice(IndexOf(control, type)));
                        Assert.Equal(IndexOf(control, type), control.GetLastConnectedDeviceIndex());
                        Assert.Equal(0u, control.GetConnectionType(ref connected, ref destination, ref port));
                        Assert.Equal((type, 0u, ""), (connected, destination, port));
                        Assert.Equal(0u, control.GetFirmwareVersion(ref firmware));
                        Assert.StartsWith("1.12.0", firmware);
                    }

                    // Data both ways: several 136-byte packets out and back on Gen 2, list replies on Gen 1.
                    string serial = new string('S', 150), back = "";
                    Assert.Equal(0u, control.SetSerialNum(serial));
                    Assert.Equal(0u, control.GetSerialNum(ref back));
                    Assert.Equal(serial, back);
                    Assert.Equal(serial, gen2.Board.SerialNumber);
                    control.ConnectToOCTDevice(IndexOf(control, CONNECTION_TYPE.USB));
                    uint[] raw = new uint[40];
                    float[] scaled = new float[40];
                    string[] names = new string[40];
                    uint channels = 0;
                    Assert.Equal(0u, control.GetLowSpeedAD(ref raw, ref scaled, ref names, ref channels));
                    // The Gen 1 device reports three low-speed channels, and channel 2 is "Supply
                    // 5V" with a raw reading of 3300.
                    Assert.Equal((3u, "Supply 5V", 3300u), (channels, names[2], raw[2]));

                    int connects = 0, disconnects = 0, changes = 0;
                    control.OCTDeviceConnectEvent += () => connects++;
                    control.OCTDeviceDisconnectEvent += () => disconnects++;
                    control.OCTDeviceConnectOrDisconnectEvent += () => changes++;
                    // The list change and the disconnect event each raise the combined event.
                    device.RemoveUsb(gen1);
                    Assert.True(Rig.WaitFor(() => disconnects == 1 && changes == 2));
                    // The unplugged Gen 1 entry is gone from the list, leaving only the Gen 2
                    // device.
                    Assert.Equal(-1, IndexOf(control, CONNECTION_TYPE.USB));
                    Assert.Equal(1, control.GetNumberOfOCTDevicesPresent());
                    // An arrival changes the list twice (its USB entries are dropped when it starts, then
                    // rebuilt), and the connect event raises the combined event once more.
                    device.Attach(gen1);
                    Assert.True(Rig.WaitFor(() => connects == 1 && changes == 5 && IndexOf(control, CONNECTION_TYPE.USB) >= 0));
                    Assert.Equal(2, control.GetNumberOfOCTDevicesPresent());
                    // The unplug raised no extra disconnect, and the total of 5 is 2 from the
                    // removal plus 2 list changes and 1 connect on arrival.
                    Assert.Equal((1, 5), (disconnects, changes));
                    // A manual scan with both devices present keeps the count at 2.
                    control.ManualScanForUSBDevices();
                    Assert.Equal(2, control.GetNumberOfOCTDevicesPresent());
                }
                finally
                {
                    control.ShutdownOCTControl();
                }
            }
        }
    }
}
