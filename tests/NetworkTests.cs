using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using OctDeviceStandIn;
using ValvoVan;
using Xunit;

namespace ValvoVanTests
{
    public class NetworkTests
    {
        [Fact]
        public void NetworkLinkConnectsHeartbeatsCarriesEventsAndStops()
        {
            using (var device = new StandIn().StartNetwork())
            {
                var control = Rig.NewControl();
                var events = new List<DAQEventArgs>();
                DAQStateClass heartbeat = null;
                SocketConnectArgs sockets = null;
                control.SocketConnectEvent += (s, e) => sockets = e;
                control.DAQEvent += (s, e) => { lock (events) events.Add(e); };
                control.DAQHeartbeatEvent += (s, e) => heartbeat = e.DAQState;
                // Events are raised on threads other than the test's own, so every access to the
                // list takes its lock.
                bool Has(uint type, uint code) { lock (events) return events.Exists(e => e.EventType == type && e.EventCode == code); }

                Assert.Equal(0u, control.StartNetworkControlInterface());
                Assert.True(Rig.WaitFor(() => control.CheckIfDAQPresent() && Has(10, 20)));
                OCTDevice entry = control.ConnectedDevices.Find(d => d.ConnectionType == CONNECTION_TYPE.NETWORK);
                Assert.StartsWith("1.12.0", entry.DeviceFirmwareVersion);
                Assert.True(Rig.WaitFor(() => heartbeat != null && heartbeat.FrameCount > 2 && heartbeat.EngineConnected));
                var state = new DAQStateClass();
                device.Network.LightSourceOn = true;
                Assert.Equal(0u, control.SendHeartbeat(ref state));
                Assert.True(state.Connected && state.LightSourceOn);
                Assert.Equal(HEARTBEAT_VERSION.HEARTBEAT_VERSION_2, control.GetCurrentDeviceHeartbeatVersion());
                // A second start while the link is already running returns 1047 instead of 0.
                Assert.Equal(1047u, control.StartNetworkControlInterface());

                Assert.True(device.PushEvent(13, 7, 0, new uint[] { 1, 2, 3, 4, 5, 6 }, "board says hello"));
                Assert.True(Rig.WaitFor(() => Has(13, 7)));
                lock (events) Assert.Equal("board says hello", events.Find(e => e.EventType == 13).MessageString);
                // A record that arrives in two pieces is still one event, and the next one follows it.
                Assert.True(device.PushEvent(14, 8, 0, new uint[] { 7, 8, 9, 10, 11, 12 }, "in two pieces", 30));
                Assert.True(device.PushEvent(15, 9, 0, new uint[6], "whole"));
                Assert.True(Rig.WaitFor(() => Has(15, 9)));
                lock (events)
                {
                    // Events must arrive in the order they were pushed, even with the split one in
                    // the middle.
                    Assert.Equal(new uint[] { 13, 14, 15 }, events.FindAll(e => e.EventType > 12).ConvertAll(e => e.EventType));
                    DAQEventArgs split = events.Find(e => e.EventType == 14);
                    // Data6 carries the last of the six data words, 12.
                    Assert.Equal((8u, 12u, "in two pieces"), (split.EventCode, split.Data6, split.MessageString));
                }

                Assert.True(sockets.CommandSocketConnected && sockets.EventSocketConnected);
                Assert.Equal(0u, control.StopNetworkControlInterface());
                // The down event is checked without waiting, so it must have been raised before
                // StopNetworkControlInterface returned.
                Assert.True(Has(10, 21));
                Assert.False(sockets.CommandSocketConnected);
                Assert.False(control.CheckIfDAQPresent());
                Assert.DoesNotContain(control.ConnectedDevices, d => d.ConnectionType == CONNECTION_TYPE.NETWORK);
                control.ShutdownOCTControl();
            }
        }

        [Fact]
        public void LostLinkIsReportedAndReconnected()
        {
            using (var device = new StandIn().StartNetwork())
            {
                var control = Rig.NewControl();
                int connects = 0, disconnects = 0;
                control.DAQEvent += (s, e) => { if (e.EventType == 10 && e.EventCode == 20) connects++; if (e.EventType == 10 && e.EventCode == 21) disconnects++; };
                Assert.Equal(0u, control.StartNetworkControlInterface());
                Assert.True(Rig.WaitFor(() => connects == 1));
                device.DropNetworkLink();
                // After the drop, the control must report the loss and reconnect by itself, which
                // brings the connect count to 2.
                Assert.True(Rig.WaitFor(() => disconnects >= 1 && connects == 2));
                Assert.True(control.CheckIfDAQPresent());
                control.CloseConnections();
                Assert.False(control.CheckIfDAQPresent());
                control.StartDAQInterface();
                // CloseConnections leaves the link down, and StartDAQInterface brings it up once
                // more.
                Assert.True(Rig.WaitFor(() => connects == 3));
                control.StopNetworkControlInterface();
                control.ShutdownOCTControl();
            }
        }

        [Fact]
        public void ConnectsThatDoNotCompleteAreFailuresAndTheEventSocketMustConnectToo()
        {
            // A listener whose queue is full never completes a connect: the attempt is reported after
            // its second, and again on each retry.
            var jammed = new TcpListener(IPAddress.Loopback, 2376);
            // ReuseAddress lets the port be bound again right after an earlier test released it.
            // The backlog is set to 0.
            jammed.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            jammed.Start(0);
            var queued = new List<TcpClient>();
            // The connects are never awaited; they only occupy the listener's queue.
            for (int i = 0; i < 4; i++) { queued.Add(new TcpClient()); queued[i].ConnectAsync(IPAddress.Loopback, 2376); }
            System.Threading.Thread.Sleep(300);
            var control = Rig.NewControl();
            try
            {
                int failures = 0;
                control.DAQEvent += (s, e) => { if (e.EventType == 12 && e.EventCode == 0) failures++; };
                control.StartNetworkControlInterface();
                // The count reaches 2 only when an attempt and at least one retry have both been
                // reported, so the wait runs up to 8 seconds.
                Assert.True(Rig.WaitFor(() => failures >= 2, 8000));
                control.StopNetworkControlInterface();
                queued.ForEach(c => c.Close());
                jammed.Stop();

                // The command socket connects but nothing listens for the event socket: the board is
                // not taken as connected, and no command is sent to it.
                using (var device = new StandIn().StartNetwork(2376, 0))
                {
                    bool connected = false, commandSocket = false;
                    control.DAQEvent += (s, e) => connected |= e.EventType == 10 && e.EventCode == 20;
                    control.SocketConnectEvent += (s, e) => commandSocket |= e.CommandSocketConnected;
                    control.StartNetworkControlInterface();
                    Assert.True(Rig.WaitFor(() => commandSocket));
                    // The connect event must not appear at all within 3 seconds, so WaitFor is
                    // expected to return false.
                    Assert.False(Rig.WaitFor(() => connected, 3000));
                    Assert.False(control.CheckIfDAQPresent());
                    lock (device.Network) Assert.Empty(device.Network.CommandsSeen);
                }
            }
            finally
            {
                // Cleanup is repeated here so that the control and listener are released even when
                // an assertion fails partway through.
                control.StopNetworkControlInterface();
                control.ShutdownOCTControl();
                queued.ForEach(c => c.Close());
                jammed.Stop();
            }
        }

        [Fact]
        public void NetworkEntryIsFilledInFromTheDAQWhenAnotherDeviceIsListedFirst()
        {
            using (var rig = new NetworkRig(d =>
            {
                // The prepare step runs before the network starts, so the Gen 2 USB engine is
                // already present when the control builds its list.
                UsbTests.StartUsbBus(d).AttachUsb(UsbKind.Gen2);
                d.Network.FirmwareVersion = "1.13.4";
                d.Network.PassthroughBoard1 = d.Network.PassthroughBoard2 = 1;
            }))
            {
                var devices = rig.Control.ConnectedDevices;
                Assert.Equal(CONNECTION_TYPE.USB_GEN_2, devices[0].ConnectionType);
                OCTDevice entry = devices.Find(d => d.ConnectionType == CONNECTION_TYPE.NETWORK);
                // 42 is the type that GetSystemTypeString names "DAQ".
                Assert.Equal(42u, entry.DeviceType);
                Assert.StartsWith("1.13.4", entry.DeviceFirmwareVersion);
                // Each passthrough board switched on appears as its own entry, with Destination 1
                // or 2.
                Assert.Equal(new uint[] { 1, 2 }, devices.FindAll(d => d.ConnectionType == CONNECTION_TYPE.RS232_PASSTHROUGH).ConvertAll(d => d.Destination));
            }
        }

        [Fact]
        public void BusyCommandMutexSkipsHeartbeatsWithoutDroppingTheLink()
        {
            using (var rig = new NetworkRig())
            {
                int disconnects = 0, heartbeats = 0;
                rig.Control.DAQEvent += (s, e) => { if (e.EventType == 10 && e.EventCode == 21) disconnects++; };
                rig.Control.DAQHeartbeatEvent += (s, e) => heartbeats++;
                int before = -1, during = -1;
                // The thread holds the command mutex for about 2.6 seconds and counts heartbeats
                // twice during that time.
                var holder = new System.Threading.Thread(() =>
                {
                    rig.Control.WaitForCommandMutex();
                    System.Threading.Thread.Sleep(300);
                    before = heartbeats;
                    System.Threading.Thread.Sleep(2300);
                    during = heartbeats;
                    rig.Control.ReleaseCommandMutex();
                });
                holder.Start();
                holder.Join();
                // Equal counts show that no heartbeat completed while the mutex was held.
                Assert.Equal(before, during);
                Assert.True(Rig.WaitFor(() => heartbeats > before + 2));
                // Skipped heartbeats must not be mistaken for a lost link.
                Assert.Equal(0, disconnects);
                Assert.True(rig.Control.CheckIfDAQPresent());
            }
        }
}
}
