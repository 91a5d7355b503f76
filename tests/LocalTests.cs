/*
 * Checks the parts of the control that need no network link. These are construction with nothing
 * attached, local error and type names, the registry-driven debug log, and version details. They
 * also cover keeping a USB device open, a separate program that uses the control, the Utilities
 * helpers, zooming, and reading a MAC address through a stub nbtstat. Every test that builds a
 * control shuts it down again before it ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using OctDeviceStandIn;
using ValvoVan;
using Xunit;

namespace ValvoVanTests
{
    public class LocalTests
    {
        [Fact]
        public void ControlConstructsWithNoDevicePresent()
        {
            var control = Rig.NewControl();
            // With nothing attached, the device list is empty and no DAQ is reported.
            Assert.Equal(0, control.GetNumberOfOCTDevicesPresent());
            Assert.False(control.CheckIfDAQPresent());
            control.ShutdownOCTControl();
        }

        [Fact]
        public void HostErrorCodesAreTranslatedLocally()
        {
            var control = Rig.NewControl();
            Assert.Equal("OCT Control: Checksum Error", control.GetErrorString(1003));
            string text = "";
            control.GetCErrorString(1002, ref text);
            Assert.Equal("OCT Control: No Device Present", text);
            // A code with no text of its own falls back to a generic message that ends with the
            // number.
            Assert.Equal("OCT Control: Unknown Error  1999", control.GetErrorString(1999));
            control.ShutdownOCTControl();
        }

        [Fact]
        public void SystemTypesAndBoardVersionsHaveNames()
        {
            var control = Rig.NewControl();
            Assert.Equal("DAQ", control.GetSystemTypeString(42));
            Assert.Equal("Engine Gen 2", control.GetSystemTypeString(43));
            // Unknown system types and board versions give empty strings.
            Assert.Equal("", control.GetSystemTypeString(7));
            Assert.Equal("Rev B", control.GetBoardVersionString(1));
            Assert.Equal("SFF Rev A", control.GetBoardVersionString(6));
            Assert.Equal("", control.GetBoardVersionString(9));
            Assert.Equal("Light Source", control.GetSystemTypeName(40));
            Assert.Equal("DAQ", control.GetSystemTypeName(42));
            // GetSystemTypeName answers "Unknown" for 43, which GetSystemTypeString names, so the
            // two methods use separate lists.
            Assert.Equal("Unknown", control.GetSystemTypeName(43));
            control.ShutdownOCTControl();
        }
    
        [Fact]
        public void DebugLogIsWrittenWhenTheRegistryAsksForIt()
        {
            // Mono keeps one handle per key path string: use the path the library reads.
            RegistryKey debug = Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\Debug\\");
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BeldevioOCT");
            Func<string[]> logs = () => Directory.Exists(folder) ? Directory.GetFiles(folder, "ValvoVan *.txt") : new string[0];
            // Logs already on disk are recorded first, so that only the file created by this
            // control is examined.
            string[] earlier = logs();
            debug.SetValue("UseDebugLog", 1, RegistryValueKind.DWord);
            try
            {
                var control = Rig.NewControl();
                string log = logs().Except(earlier).OrderBy(File.GetLastWriteTime).Last();
                int lines = File.ReadAllLines(log).Length;
                Assert.Contains("Init", File.ReadAllText(log));
                // No device is attached, so StartScan returns 1002, the No Device Present code.
                // The command must still add lines to the log.
                Assert.Equal(1002u, control.StartScan());
                Assert.True(File.ReadAllLines(log).Length > lines);
                Assert.Contains("Command 103", File.ReadAllText(log));
                control.ShutdownOCTControl();
            }
            finally
            {
                // Logging is switched off in finally, so a failed assertion cannot leave it on for
                // later tests.
                debug.SetValue("UseDebugLog", 0, RegistryValueKind.DWord);
            }
            // After a pause of just over a second, a control built with logging off must leave the
            // set of log files unchanged.
            Thread.Sleep(1100);
            earlier = logs();
            Rig.NewControl().ShutdownOCTControl();
            Assert.Equal(earlier, logs());
        }

        [Fact]
        public void ControlIdentity()
        {
            var control = Rig.NewControl();
            int major = -1, minor = -1, build = -1, revision = -1;
            Assert.Equal("ValvoVan", control.GetControlName());
            Assert.StartsWith("1.0.0", control.GetControlVersion());
            control.GetControlVersion(ref major, ref minor, ref build, ref revision);
            Assert.Equal((1, 0, 0, 0), (major, minor, build, revision));
            DateTime built = DateTime.Parse(control.GetControlBuildDate());
            // The build date must fall between three days ago and tomorrow.
            Assert.InRange(built, DateTime.Now.AddDays(-3), DateTime.Now.AddDays(1));
            Assert.Equal(Environment.Is64BitProcess, control.IsRunningAs64Bit());
            // Constructing a control here does not make it the value returned by RunningInstance.
            Assert.Null(ValvoVan.ValvoVan.RunningInstance());
            control.ShutdownOCTControl();
        }

        [Fact]
        public void OnlyOneInstanceKeepsTheUSBDeviceOpen()
        {
            using (var rig = new UsbRig(UsbKind.Gen2))
            {
                UsbDeviceStandIn gen2 = rig.Engine;
                var control = rig.Control;
                string firmware = "";
                Assert.False(control.GetOnlyOneInstanceRunning());
                control.ConnectToOCTDevice(0);
                Assert.Equal(0u, control.GetFirmwareVersion(ref firmware));
                // Without the only-one-instance mode, the handle is closed after each command. The
                // wait allows for the close to happen after the call returns.
                Assert.True(Rig.WaitFor(() => gen2.OpenHandles == 0));

                Assert.True(control.SetAsOnlyOneInstanceRunning(true));
                Assert.True(control.GetOnlyOneInstanceRunning());
                Assert.Equal(0u, control.GetFirmwareVersion(ref firmware));
                Thread.Sleep(300);
                // With the mode on, the handle is still open 300 ms after the command.
                Assert.Equal(1, gen2.OpenHandles);
                // Another engine's command closes the one open before.
                bool arrived = false;
                control.OCTDeviceConnectEvent += () => arrived = true;
                UsbDeviceStandIn gen1 = rig.Device.AttachUsb(UsbKind.Gen1);
                Assert.True(Rig.WaitFor(() => arrived));
                // Devices are looked up by connection type, because the test does not rely on
                // their order in the list.
                control.ConnectToOCTDevice(control.ConnectedDevices.FindIndex(d => d.ConnectionType == CONNECTION_TYPE.USB_GEN_2));
                Assert.Equal(0u, control.GetFirmwareVersion(ref firmware));
                control.ConnectToOCTDevice(control.ConnectedDevices.FindIndex(d => d.ConnectionType == CONNECTION_TYPE.USB));
                Assert.Equal(0u, control.GetFirmwareVersion(ref firmware));
                // Sending a command to the Gen 1 engine closes the Gen 2 handle and leaves the new
                // one open.
                Assert.True(Rig.WaitFor(() => gen2.OpenHandles == 0 && gen1.OpenHandles == 1));

                Assert.True(control.SetAsOnlyOneInstanceRunning(false));
                Assert.False(control.GetOnlyOneInstanceRunning());
                // Turning the mode off closes the handle that was still held.
                Assert.True(Rig.WaitFor(() => gen1.OpenHandles == 0));
            }
        }

        [Fact]
        public void ProgramUsingTheControlExitsAfterShutdown()
        {
            using (var device = new StandIn().StartNetwork())
            {
                // The path is quoted so that a folder with spaces stays one argument to mono.
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                start.EnvironmentVariables["OCT_DAQ_ADDRESS"] = "127.0.0.1";
                using (Process example = Process.Start(start))
                {
                    // Output is read before waiting for exit, because a child blocked on a full
                    // output pipe would never exit and the wait would time out.
                    var reading = example.StandardOutput.ReadToEndAsync();
                    Assert.True(example.WaitForExit(30000), "the example did not exit");
                    string output = reading.Result;
                    Assert.Equal(0, example.ExitCode);
                    // The example prints each call's name, its return code and any value, so these
                    // lines show that a firmware read and a scan stop both returned 0.
                    Assert.Contains("GetFirmwareVersion: 0 1.12.0", output);
                    Assert.Contains("StopScan: 0", output);
                }
            }
        }

        [Fact]
        public void UtilitiesConvertStoreAndSetFromTheGUIThread()
        {
            Assert.Equal(1.5f, Utilities.U32ToSingle(Utilities.SingleToUInt32(1.5f)));
            Assert.Equal(-7, Utilities.U32ToInt(Utilities.IntToUInt32(-7)));
            Assert.True(Utilities.U32ToBool(Utilities.BoolToUInt32(true)));
            // 1.5 lies halfway between 1 and 2, so it maps halfway between 10 and 20, which is 15.
            Assert.Equal(15.0, Utilities.Interpolate(1.5, 1.0, 2.0, 10.0, 20.0));
            Assert.Equal(100.0, Utilities.Clamp100(250));
            // -4 is below the range 3 to 9, so it clamps to 3.
            Assert.Equal(3, Utilities.Clamp(-4, 3, 9));
            Assert.True(Utilities.IsHex("1aF"));
            Assert.False(Utilities.IsHex("xyz"));
            Assert.Equal("abc", Utilities.Truncate("abcdef", 3));
            int count = 0;
            // The thousands separator is accepted, so "1,000" sets 1000.
            Utilities.SetIntFromText(ref count, "1,000");
            Assert.Equal(1000, count);
            ushort word = 7;
            // 0x12345 is 74565, which does not fit in a ushort with its maximum of 65535, so the
            // text is rejected and word keeps 7.
            Utilities.SetHexFromText(ref word, "12345");
            Assert.Equal(7, word);
            Utilities.SetHexFromText(ref word, "ffff");
            Assert.Equal(0xFFFF, word);
            // The count 2 does not limit the read: all four bytes of the stream come back.
            Assert.Equal(new byte[] { 1, 0, 0, 0 }, Utilities.ReadFully(new MemoryStream(new byte[] { 1, 0, 0, 0 }), 2));

            Utilities.WriteRegistryKeyInt("TestValue", 42);
            Assert.Equal(42, Utilities.ReadRegistryKeyInt("TestValue"));
            Utilities.WriteRegistryKeyString("TestText", "hello");
            Assert.Equal("hello", Utilities.ReadRegistryKeyString("TestText"));
            // A value that was never written reads back as 1.
            Assert.Equal(1, Utilities.ReadRegistryKeyInt("NeverWritten"));

            string file = Path.GetTempFileName();
            var zoom = new ZoomControl(0, 100, false);
            Assert.True(Utilities.WriteObjectToFile(file, zoom, 3));
            var read = new ZoomControl();
            int version = 0;
            Assert.True(Utilities.ReadObjectFromFile(file, ref read, ref version));
            // The version number is stored with the object and returned next to it.
            Assert.Equal((3, 100.0), (version, read.TotalEndRange));
            Assert.False(Utilities.ReadObjectFromFile(file + ".missing", ref read, ref version));
            string text = "";
            // A string with non-ASCII characters must survive the write and read unchanged.
            Assert.True(Utilities.WriteObjectToFile(file, "Grüße, 5 µm", 4));
            Assert.True(Utilities.ReadObjectFromFile(file, ref text, ref version));
            Assert.Equal((4, "Grüße, 5 µm"), (version, text));
            File.Delete(file);

            var label = new Label();
            Utilities.SetControlTextFromGUIThread(label, "ready");
            Utilities.SetControlEnableFromGUIThread(label, false);
            // The label is never shown, yet both values must be set on it.
            Assert.Equal(("ready", false), (label.Text, label.Enabled));
        }

        [Fact]
        public void ZoomInOutAndBack()
        {
            var zoom = new Zoom2DControl();
            zoom.XZoom = new ZoomControl(0, 100, false);
            zoom.YZoom = new ZoomControl(0, 10, true);
            Assert.True(zoom.AreWeZoomedAllTheWayOut());
            zoom.ZoomBack();
            Assert.True(zoom.AreWeZoomedAllTheWayOut());
            zoom.ZoomXandYIn();
            // Zooming in keeps the middle half: 0..100 becomes 25..75.
            Assert.Equal((25.0, 75.0), (zoom.XZoom.StartRange, zoom.XZoom.EndRange));
            zoom.ZoomXIn();
            // The middle half of 25..75 has width 25 around 50, giving 37.5..62.5.
            Assert.Equal((37.5, 62.5), (zoom.XZoom.StartRange, zoom.XZoom.EndRange));
            Zoom2DControl copy = zoom.GetCopy();
            zoom.ZoomBack();
            Assert.Equal((25.0, 75.0), (zoom.XZoom.StartRange, zoom.XZoom.EndRange));
            // The copy keeps its own ranges after the original zooms back.
            Assert.Equal(37.5, copy.XZoom.StartRange);
            zoom.ZoomXOut();
            zoom.ZoomXOut();
            // Two zoom-outs widen 37.5..62.5 back to the full 0..100.
            Assert.Equal((0.0, 100.0), (zoom.XZoom.StartRange, zoom.XZoom.EndRange));

            // Back from the first zoom in is the full view; scrolling stays inside the data.
            zoom = new Zoom2DControl();
            zoom.XZoom = new ZoomControl(0, 100, false);
            zoom.ZoomXIn();
            zoom.ZoomBack();
            Assert.True(zoom.AreWeZoomedAllTheWayOut());
            zoom.ZoomXIn();
            for (int i = 0; i < 20; i++) zoom.XZoom.ScrollRight();
            // Scrolling stops when the end reaches 100, so a width of 50 ends at 50..100.
            Assert.Equal((50.0, 100.0), (zoom.XZoom.StartRange, zoom.XZoom.EndRange));
            for (int i = 0; i < 40; i++) zoom.XZoom.ScrollLeft();
            // Scrolling left likewise stops when the start reaches 0.
            Assert.Equal((0.0, 50.0), (zoom.XZoom.StartRange, zoom.XZoom.EndRange));
        }

        [Fact]
        public void MacAddressComesFromNbtstat()
        {
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "nbtstat"));
            if (!Environment.GetEnvironmentVariable("PATH").Contains(stubs))
            {
                // The stub folder is added only once, in front of PATH, so that its nbtstat is
                // found before any other.
                Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            }
            var own = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(a => (Address: a.Address, Mac: n.GetPhysicalAddress().GetAddressBytes())))
                .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork && x.Mac.Length == 6)
                .OrderBy(x => System.Net.IPAddress.IsLoopback(x.Address)).First();
            var lookup = new GetMacAddressFromIPAddress();
            uint[] mac = new uint[6];
            lookup.GetMacAddress(own.Address.ToString(), ref mac);
            Assert.Equal(own.Mac.Select(b => (uint)b), mac);

            uint[] untouched = { 9, 9, 9, 9, 9, 9 };
            lookup.GetMacAddress("127.0.0.2", ref untouched);
            // An address that cannot be resolved leaves every element of the array unchanged.
            Assert.All(untouched, v => Assert.Equal(9u, v));
        }
    }
}
