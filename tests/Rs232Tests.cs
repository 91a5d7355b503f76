using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using OctDeviceStandIn;
using ValvoVan;
using Xunit;

namespace ValvoVanTests
{
    /// <summary>A pseudo-terminal under /dev that socat joins to a TCP port, or to a program that never answers.</summary>
    public sealed class SerialLink : IDisposable
    {
        /// <summary>
        /// Path of the link socat creates, which Dispose deletes; each test here uses its own
        /// ttyUSB number, so no two live links share a path.
        /// </summary>
        public readonly string Port;
        private readonly Process socat;

        public SerialLink(string port, string farEnd)
        {
            Port = port;
            // raw,echo=0 passes bytes unchanged and does not echo the control's writes back, so
            // all the control reads is the far end's reply.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,link=" + port + ",raw,echo=0 " + farEnd) { UseShellExecute = false });
            // socat creates the link after the process starts, so the constructor polls for up to
            // 5 s; opening the port before the link exists would fail the test for the wrong
            // reason.
            Assert.True(Rig.WaitFor(() => File.Exists(port), 5000), "socat did not link " + port);
        }

        public static SerialLink To(StandIn device, string port) => new SerialLink(port, "tcp:127.0.0.1:" + device.SerialPort);

        /// <summary>
        /// The far end reads nothing and writes nothing for 600 seconds, so any probe sent to this
        /// port goes unanswered.
        /// </summary>
        public static SerialLink Silent(string port) => new SerialLink(port, "exec:'sleep 600'");

        public void Dispose()
        {
            // Stopping socat closes the pty; the bounded wait keeps disposal from hanging before
            // the link is removed.
            if (!socat.HasExited) socat.Kill();
            socat.WaitForExit(2000);
            // Removes the path even if socat left it behind; File.Delete does nothing when the
            // file is already gone.
            File.Delete(Port);
        }
    }

    /// <summary>RS232 devices and the passthrough boards behind the network board.</summary>
    public class Rs232Tests
    {
        [Fact]
        public void ManualConnectProbesAPortAndCommandsRoundTrip()
        {
            using (var device = new StandIn().StartSerial(0))
            using (var answering = SerialLink.To(device, "/dev/ttyUSB40"))
            using (var silent = SerialLink.Silent("/dev/ttyUSB41"))
            {
                var control = Rig.NewControl();
                try
                {
                    string error = "", serial = "", port = "";
                    int index = -1;
                    // A return of 0 means the port answered, and index is set to the new entry's
                    // position in ConnectedDevices.
                    Assert.Equal(0u, control.ManualRS232Connect(answering.Port, ref error, ref index));
                    OCTDevice entry = control.ConnectedDevices[index];
                    Assert.Equal(CONNECTION_TYPE.RS232, entry.ConnectionType);
                    Assert.StartsWith("1.12.0", entry.DeviceFirmwareVersion);
                    Assert.True(control.ConnectToOCTDevice(index));
                    Assert.Equal(0u, control.SetSerialNum("RS-232"));
                    Assert.Equal(0u, control.GetSerialNum(ref serial));
                    Assert.Equal(("RS-232", "RS-232"), (serial, device.Serial.SerialNumber));
                    CONNECTION_TYPE type = CONNECTION_TYPE.NONE;
                    uint destination = 9;
                    // For RS232 the port string returned is the link path the device was connected
                    // through.
                    Assert.Equal(0u, control.GetConnectionType(ref type, ref destination, ref port));
                    Assert.Equal((CONNECTION_TYPE.RS232, answering.Port), (type, port));
                    uint deviceType = 0;
                    DAQStateClass state = new DAQStateClass();
                    // The unconnected calls address the entry's own serial port object rather than
                    // the chosen device.
                    Assert.Equal(0u, control.SendHeartbeatUnconnected(CONNECTION_TYPE.RS232, entry.SP, ref state, false));
                    Assert.Equal(0u, control.GetDeviceTypeUnconnected(CONNECTION_TYPE.RS232, entry.SP));

                    int other = -1;
                    // The silent port gets no reply, so the call returns 0x41A, leaves other at -1
                    // and adds no entry.
                    Assert.Equal(0x41Au, control.ManualRS232Connect(silent.Port, ref error, ref other));
                    Assert.Equal(-1, other);
                    Assert.Single(control.ConnectedDevices);

                    // Choosing another device closes the port of the one chosen before, and a port
                    // that no longer opens cannot be chosen.
                    using (var second = SerialLink.To(device, "/dev/ttyUSB44"))
                    {
                        Assert.Equal(0u, control.ManualRS232Connect(second.Port, ref error, ref other));
                        // Connecting the second link closed the port of the entry chosen before
                        // it.
                        Assert.False(entry.SP.IsOpen);
                    }
                    // Choosing the first entry again reopens its port, but the second link has
                    // been disposed, so its port cannot open and choosing it returns false.
                    Assert.True(control.ConnectToOCTDevice(index));
                    Assert.True(entry.SP.IsOpen);
                    Assert.False(control.ConnectToOCTDevice(other));

                    // Closing all RS232 ports empties the device list and closes the entry's port.
                    control.CloseAllRS232Ports();
                    Assert.Empty(control.ConnectedDevices);
                    Assert.False(entry.SP.IsOpen);
                }
                finally
                {
                    control.ShutdownOCTControl();
                }
            }
        }

        [Fact]
        public void ScanFindsTheAnsweringPortAndReportsProgress()
        {
            using (var device = new StandIn().StartSerial(0))
            using (var answering = SerialLink.To(device, "/dev/ttyUSB42"))
            using (var silent = SerialLink.Silent("/dev/ttyUSB43"))
            {
                var control = Rig.NewControl();
                try
                {
                    var progress = new List<int>();
                    bool complete = false;
                    int changes = 0;
                    // The handlers only record into locals; the test polls the captured complete
                    // flag for up to 60 s rather than blocking on the scan.
                    control.RS232ScanProgressEvent += (s, e) => progress.Add(e.PercentComplete);
                    control.RS232ScanCompleteEvent += () => complete = true;
                    control.OCTDeviceConnectOrDisconnectEvent += () => changes++;
                    control.StartRS232Scan();
                    Assert.True(Rig.WaitFor(() => complete, 60000));
                    // The last progress report must be 100, with at least three reports before the
                    // scan completes.
                    Assert.Equal(100, progress[progress.Count - 1]);
                    Assert.True(progress.Count >= 3);
                    OCTDevice found = control.ConnectedDevices.Find(d => d.ConnectionType == CONNECTION_TYPE.RS232);
                    // Only the answering link is listed; the silent one was probed and dropped.
                    Assert.Equal(answering.Port, found.SP.PortName);
                    Assert.Single(control.ConnectedDevices);
                    // One new device means exactly one connect-or-disconnect event for the first
                    // scan.
                    Assert.Equal(1, changes);

                    // A second scan keeps the connected port that still answers, and reports no change.
                    complete = false;
                    control.StartRS232Scan();
                    Assert.True(Rig.WaitFor(() => complete, 60000));
                    Assert.Single(control.ConnectedDevices);
                    Assert.Equal(1, changes);

                    control.CloseAllRS232Ports();
                    Assert.Empty(control.ConnectedDevices);
                }
                finally
                {
                    control.ShutdownOCTControl();
                }
            }
        }

        [Fact]
        public void PassthroughBoardsBehindTheNetworkBoard()
        {
            using (var rig = new NetworkRig(d => { d.Network.PassthroughBoard1 = 1; d.Network.PassthroughBoard2 = 1; }))
            {
                var c = rig.Control;
                bool comm1 = false, comm2 = false;
                string serial = "";
                int first = c.ConnectedDevices.FindIndex(d => d.ConnectionType == CONNECTION_TYPE.RS232_PASSTHROUGH && d.Destination == 1);
                int second = c.ConnectedDevices.FindIndex(d => d.ConnectionType == CONNECTION_TYPE.RS232_PASSTHROUGH && d.Destination == 2);
                // Requiring both indices above 0 also checks that neither takes slot 0, which the
                // network board itself holds and the final ConnectToOCTDevice(0) relies on.
                Assert.True(first > 0 && second > 0);
                Assert.StartsWith("1.12.0", c.ConnectedDevices[first].DeviceFirmwareVersion);
                Assert.Equal(40u, c.ConnectedDevices[second].DeviceType);
                Assert.True(c.ConnectToOCTDevice(second));
                Assert.Equal(0u, c.SetSerialNum("BEHIND-2"));
                Assert.Equal(0u, c.GetSerialNum(ref serial));
                Assert.Equal("BEHIND-2", serial);
                // The value must land only on passthrough board 2, not on board 1 or the network
                // board, which shows the command was routed by destination.
                Assert.Equal("BEHIND-2", rig.Device.Passthrough[2].SerialNumber);
                Assert.NotEqual("BEHIND-2", rig.Device.Passthrough[1].SerialNumber);
                Assert.NotEqual("BEHIND-2", rig.Board.SerialNumber);
                // Switches back to the network board, since AreOtherBoardsAttached is asked of it.
                c.ConnectToOCTDevice(0);
                Assert.Equal(0u, c.AreOtherBoardsAttached(ref comm1, ref comm2));
                Assert.True(comm1 && comm2);
            }
        }
    }
}
