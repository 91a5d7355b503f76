using System;
using System.Linq;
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

namespace ValvoVanTests
{
    /// <summary>The device stand-in on the network link, and a control connected to it.</summary>
    public sealed class NetworkRig : System.IDisposable
    {
        public readonly OctDeviceStandIn.StandIn Device;
        public readonly ValvoVan.ValvoVan Control;

        public NetworkRig(System.Action<OctDeviceStandIn.StandIn> prepare = null)
        {
            Device = new OctDeviceStandIn.StandIn();
            prepare?.Invoke(Device);
            Device.StartNetwork();
            Control = Rig.NewControl();
            bool listed = false;
            Control.DAQEvent += (s, e) => listed |= e.EventType == 10 && e.EventCode == 20;
            Control.StartNetworkControlInterface();
            Xunit.Assert.True(Rig.WaitFor(() => listed), "the control did not reach the stand-in");
            Control.ConnectToOCTDevice(Control.ConnectedDevices.FindIndex(d => d.ConnectionType == ValvoVan.CONNECTION_TYPE.NETWORK));
        }

        public OctDeviceStandIn.Board Board => Device.Network;

        /// <summary>Runs the call, which must succeed, and gives Data1..6 of the first command other than a
        /// heartbeat that the board received then; that command must be the given one.</summary>
        public uint[] Sent(uint command, System.Func<uint> call)
        {
            int from;
            lock (Board) from = Board.CommandsSeen.Count;
            Xunit.Assert.Equal(0u, call());
            lock (Board)
            {
                var next = Board.CommandsSeen.Skip(from).First(x => x.Command != 300);
                Xunit.Assert.Equal(command, next.Command);
                return next.Data;
            }
        }

        public void Dispose()
        {
            Control.StopNetworkControlInterface();
            Control.ShutdownOCTControl();
            Device.Dispose();
        }
    }
}

namespace ValvoVanTests
{
    /// <summary>A USB bus on the device stand-in with one engine plugged in, and a control that found it.</summary>
    public sealed class UsbRig : System.IDisposable
    {
        public readonly OctDeviceStandIn.StandIn Device;
        public readonly OctDeviceStandIn.UsbDeviceStandIn Engine;
        public readonly ValvoVan.ValvoVan Control;

        public UsbRig(OctDeviceStandIn.UsbKind kind)
        {
            Device = UsbTests.StartUsbBus();
            Engine = Device.AttachUsb(kind);
            Control = Rig.NewControl();
        }

        public void Dispose()
        {
            Control.ShutdownOCTControl();
            Device.Dispose();
        }
    }
}
