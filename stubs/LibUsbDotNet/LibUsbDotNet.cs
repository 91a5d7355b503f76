// Stand-in for the LibUsbDotNet library (no package registry serves it): only the members the
// library calls. There is no USB hardware here, so it carries the transfers over TCP to the OCT
// device stand-in (stubs/OctDeviceStandIn) at OCT_USB_ADDRESS (host:port, default 127.0.0.1:2377).
// With nothing listening there, no device is listed.
// Frames both ways: u32 length of what follows, u8 kind, payload.
//   'L'                 -> 'l' u32 n, n x (u32 id, u16 vid, u16 pid, u16 rev)   device list
//   'O' u32 id          -> 'o' u8 ok      open; the connection is then that device's handle
//   'W' u8 ep, bytes                      bulk OUT transfer
//   'I' u8 ep, bytes    (device to host)  bulk IN transfer
//   'C' setup(8), bytes -> 'c' i32 length (-1 = stall), bytes   control transfer, default pipe
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using LibUsbDotNet.Main;

namespace LibUsbDotNet.Main
{
    public enum ErrorCode { None = 0, Error = -1, IoTimedOut = -2, IoCancelled = -3, DeviceNotFound = -4 }

    public enum ReadEndpointID : byte { Ep01 = 0x81, Ep05 = 0x85 }

    public enum WriteEndpointID : byte { Ep01 = 0x01, Ep06 = 0x06 }

    public class EndpointDataEventArgs : EventArgs
    {
        internal EndpointDataEventArgs(byte[] buffer, int count) { Buffer = buffer; Count = count; }
        public byte[] Buffer { get; }
        public int Count { get; }
    }

    public struct UsbSetupPacket
    {
        public byte RequestType;
        public byte Request;
        public short Value;
        public short Index;
        public short Length;

        public UsbSetupPacket(byte requestType, byte request, short value, short index, short length)
        {
            RequestType = requestType; Request = request; Value = value; Index = index; Length = length;
        }
    }

    public class UsbRegistry
    {
        internal uint Id;
        public int Vid { get; internal set; }
        public int Pid { get; internal set; }
        public int Rev { get; internal set; }

        /// <summary>A handle to the device; it is opened by Open.</summary>
        public UsbDevice Device => new UsbDevice(this);

        public bool Open(out UsbDevice usbDevice)
        {
            usbDevice = new UsbDevice(this);
            if (usbDevice.OpenLink())
            {
                return true;
            }
            usbDevice = null;
            return false;
        }
    }

    public class UsbRegDeviceList
    {
        private readonly List<UsbRegistry> devices;
        internal UsbRegDeviceList(List<UsbRegistry> devices) { this.devices = devices; }
        public int Count => devices.Count;
        public UsbRegistry this[int index] => devices[index];
    }
}

namespace LibUsbDotNet
{
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceID);
    }

    public class UsbError : EventArgs
    {
        internal UsbError(ErrorCode errorCode, int win32ErrorNumber, string description)
        {
            ErrorCode = errorCode; Win32ErrorNumber = win32ErrorNumber; Description = description;
        }
        public ErrorCode ErrorCode { get; }
        public int Win32ErrorNumber { get; }
        public string Description { get; }
        public override string ToString() => Description + " (" + ErrorCode + ", " + Win32ErrorNumber + ")";
    }

    public class UsbEndpointInfo
    {
        internal UsbEndpointInfo(byte id) { EndpointID = id; }
        public byte EndpointID { get; }
        public override string ToString() => "EndpointID: 0x" + EndpointID.ToString("X2");
    }

    internal static class Link
    {
        internal static TcpClient Connect()
        {
            string address = Environment.GetEnvironmentVariable("OCT_USB_ADDRESS");
            if (string.IsNullOrEmpty(address)) address = "127.0.0.1:2377";
            int colon = address.LastIndexOf(':');
            var client = new TcpClient { NoDelay = true };
            try
            {
                client.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
            }
            catch
            {
                client.Close();
                throw;
            }
            return client;
        }

        internal static void WriteFrame(Stream s, byte kind, byte[] head, byte[] data, int offset, int count)
        {
            byte[] frame = new byte[5 + head.Length + count];
            BitConverter.GetBytes(1 + head.Length + count).CopyTo(frame, 0);
            frame[4] = kind;
            head.CopyTo(frame, 5);
            if (count > 0) Array.Copy(data, offset, frame, 5 + head.Length, count);
            s.Write(frame, 0, frame.Length);
        }

        internal static bool ReadFrame(Stream s, out byte kind, out byte[] payload)
        {
            kind = 0;
            payload = null;
            byte[] len = ReadExact(s, 4);
            if (len == null) return false;
            byte[] body = ReadExact(s, BitConverter.ToInt32(len, 0));
            if (body == null || body.Length == 0) return false;
            kind = body[0];
            payload = new byte[body.Length - 1];
            Array.Copy(body, 1, payload, 0, payload.Length);
            return true;
        }

        private static byte[] ReadExact(Stream s, int count)
        {
            byte[] buffer = new byte[count];
            for (int got = 0; got < count;)
            {
                int n = s.Read(buffer, got, count - got);
                if (n <= 0) return null;
                got += n;
            }
            return buffer;
        }
    }

    public class UsbDevice : IUsbDevice
    {
        public static event EventHandler<UsbError> UsbErrorEvent;

        private readonly UsbRegistry registry;
        private readonly object sendLock = new object();
        private readonly BlockingCollection<byte[]> controlReplies = new BlockingCollection<byte[]>();
        private TcpClient client;
        private UsbEndpointReader reader;
        private byte configuration;

        internal UsbDevice(UsbRegistry registry) { this.registry = registry; }

        /// <summary>The devices the device stand-in presents now; none when it does not answer.</summary>
        public static UsbRegDeviceList AllLibUsbDevices
        {
            get
            {
                var list = new List<UsbRegistry>();
                try
                {
                    using (TcpClient c = Link.Connect())
                    {
                        NetworkStream s = c.GetStream();
                        Link.WriteFrame(s, (byte)'L', new byte[0], null, 0, 0);
                        if (Link.ReadFrame(s, out byte kind, out byte[] p) && kind == 'l')
                        {
                            for (int i = 0, n = BitConverter.ToInt32(p, 0); i < n; i++)
                            {
                                int at = 4 + i * 10;
                                list.Add(new UsbRegistry
                                {
                                    Id = BitConverter.ToUInt32(p, at),
                                    Vid = BitConverter.ToUInt16(p, at + 4),
                                    Pid = BitConverter.ToUInt16(p, at + 6),
                                    Rev = BitConverter.ToUInt16(p, at + 8)
                                });
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                return new UsbRegDeviceList(list);
            }
        }

        public UsbRegistry UsbRegistryInfo => registry;

        public bool IsOpen => client != null;

        internal bool OpenLink()
        {
            try
            {
                client = Link.Connect();
                NetworkStream s = client.GetStream();
                Link.WriteFrame(s, (byte)'O', BitConverter.GetBytes(registry.Id), null, 0, 0);
                if (!Link.ReadFrame(s, out byte kind, out byte[] p) || kind != 'o' || p[0] != 1)
                {
                    Close();
                    return false;
                }
                TcpClient mine = client;
                new Thread(() => ReceiveLoop(mine)) { IsBackground = true, Name = "USB stand-in receive" }.Start();
                return true;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }

        public bool Close()
        {
            TcpClient c = client;
            client = null;
            c?.Close();
            return true;
        }

        public bool SetConfiguration(byte config)
        {
            // Only stores the value and reports whether the handle is open; nothing reaches the
            // device. LibUsbDotNet, by contrast, sends the device a SET_CONFIGURATION request.
            configuration = config;
            return IsOpen;
        }

        public bool ClaimInterface(int interfaceID) => IsOpen && configuration != 0;

        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID)
        {
            reader = new UsbEndpointReader(this, (byte)readEndpointID);
            return reader;
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID) => new UsbEndpointWriter(this, (byte)writeEndpointID);

        /// <summary>A control transfer on the default pipe; IN when bit 7 of RequestType is set.</summary>
        public bool ControlTransfer(ref UsbSetupPacket setupPacket, byte[] buffer, int bufferLength, out int lengthTransferred)
        {
            lengthTransferred = 0;
            bool deviceToHost = (setupPacket.RequestType & 0x80) != 0;
            byte[] setup = new byte[8];
            setup[0] = setupPacket.RequestType;
            setup[1] = setupPacket.Request;
            BitConverter.GetBytes(setupPacket.Value).CopyTo(setup, 2);
            BitConverter.GetBytes(setupPacket.Index).CopyTo(setup, 4);
            BitConverter.GetBytes((short)bufferLength).CopyTo(setup, 6);
            while (controlReplies.TryTake(out _)) { }
            if (!Send((byte)'C', setup, buffer, 0, deviceToHost ? 0 : bufferLength)
                || !controlReplies.TryTake(out byte[] reply, 5000))
            {
                return false;
            }
            int length = BitConverter.ToInt32(reply, 0);
            if (length < 0) return false;
            if (deviceToHost) Array.Copy(reply, 4, buffer, 0, Math.Min(length, bufferLength));
            lengthTransferred = length;
            return true;
        }

        internal bool Send(byte kind, byte[] head, byte[] data, int offset, int count)
        {
            TcpClient c = client;
            if (c == null) return false;
            try
            {
                lock (sendLock) Link.WriteFrame(c.GetStream(), kind, head, data, offset, count);
                return true;
            }
            catch (Exception e)
            {
                UsbErrorEvent?.Invoke(this, new UsbError(ErrorCode.IoCancelled, 0, e.Message));
                return false;
            }
        }

        private void ReceiveLoop(TcpClient mine)
        {
            try
            {
                NetworkStream s = mine.GetStream();
                while (Link.ReadFrame(s, out byte kind, out byte[] p))
                {
                    if (kind == 'I')
                    {
                        byte[] data = new byte[p.Length - 1];
                        Array.Copy(p, 1, data, 0, data.Length);
                        reader?.Deliver(data);
                    }
                    else if (kind == 'c')
                    {
                        controlReplies.Add(p);
                    }
                }
            }
            catch (Exception)
            {
            }
            // The device went away while this handle was still open.
            if (client == mine)
            {
                Close();
                UsbErrorEvent?.Invoke(this, new UsbError(ErrorCode.DeviceNotFound, 2, "The device is no longer attached"));
            }
        }
    }

    public abstract class UsbEndpointBase
    {
        internal readonly UsbDevice Device;

        internal UsbEndpointBase(UsbDevice device, byte id)
        {
            Device = device;
            EndpointInfo = new UsbEndpointInfo(id);
        }

        public UsbEndpointInfo EndpointInfo { get; }

        /// <summary>An endpoint lives as long as the device handle that opened it.</summary>
        public bool IsDisposed => !Device.IsOpen;

        public virtual bool Abort() => Device.IsOpen;

        public bool Flush() => Device.IsOpen;

        public virtual bool Reset() => Device.IsOpen;
    }

    public class UsbEndpointWriter : UsbEndpointBase
    {
        internal UsbEndpointWriter(UsbDevice device, byte id) : base(device, id) { }

        /// <summary>One bulk OUT transfer of exactly count bytes.</summary>
        public ErrorCode Write(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            // The timeout is ignored here: the call succeeds once the frame is written to the
            // socket. LibUsbDotNet instead waits for the device and returns IoTimedOut when the
            // transfer does not finish in time.
            if (!Device.Send((byte)'W', new[] { EndpointInfo.EndpointID }, buffer, offset, count))
            {
                return ErrorCode.IoCancelled;
            }
            transferLength = count;
            return ErrorCode.None;
        }
    }

    public class UsbEndpointReader : UsbEndpointBase
    {
        private readonly BlockingCollection<byte[]> pending = new BlockingCollection<byte[]>();
        private bool dataReceivedEnabled;

        internal UsbEndpointReader(UsbDevice device, byte id) : base(device, id) { }

        /// <summary>Raised once for each IN transfer while DataReceivedEnabled is set.</summary>
        public event EventHandler<EndpointDataEventArgs> DataReceived;

        public bool DataReceivedEnabled
        {
            get => dataReceivedEnabled;
            set
            {
                lock (pending)
                {
                    dataReceivedEnabled = value;
                    while (value && DataReceived != null && pending.TryTake(out byte[] data))
                    {
                        DataReceived(this, new EndpointDataEventArgs(data, data.Length));
                    }
                }
            }
        }

        internal void Deliver(byte[] data)
        {
            lock (pending)
            {
                EventHandler<EndpointDataEventArgs> handler = DataReceived;
                if (dataReceivedEnabled && handler != null)
                {
                    handler(this, new EndpointDataEventArgs(data, data.Length));
                }
                else
                {
                    pending.Add(data);
                }
            }
        }

        /// <summary>Takes one IN transfer, waiting up to timeout ms.</summary>
        public ErrorCode Read(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            if (!pending.TryTake(out byte[] data, timeout))
            {
                return ErrorCode.IoTimedOut;
            }
            transferLength = Math.Min(count, data.Length);
            Array.Copy(data, 0, buffer, offset, transferLength);
            return ErrorCode.None;
        }

        /// <summary>Drops the IN transfers no one has read.</summary>
        public void ReadFlush()
        {
            while (pending.TryTake(out _)) { }
        }

        public override bool Abort()
        {
            ReadFlush();
            return base.Abort();
        }

        public override bool Reset()
        {
            ReadFlush();
            return base.Reset();
        }
    }
}

namespace LibUsbDotNet.DeviceNotify
{
    public enum EventType { DeviceArrival, DeviceQueryRemove, DeviceRemovePending, DeviceRemoveComplete }

    public class UsbDeviceNotifyInfo
    {
        internal UsbDeviceNotifyInfo(int idVendor, int idProduct) { IdVendor = idVendor; IdProduct = idProduct; }
        public int IdVendor { get; }
        public int IdProduct { get; }
    }

    public class DeviceNotifyEventArgs : EventArgs
    {
        internal DeviceNotifyEventArgs(UsbDeviceNotifyInfo device, EventType eventType) { Device = device; EventType = eventType; }
        public UsbDeviceNotifyInfo Device { get; }
        public EventType EventType { get; }
    }

    public interface IDeviceNotifier
    {
        bool Enabled { get; set; }
        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
    }

    public static class DeviceNotifier
    {
        public static IDeviceNotifier OpenDeviceNotifier() => new PollingDeviceNotifier();
    }

    /// <summary>Compares the device list every 200 ms while enabled and reports what came and went.</summary>
    internal class PollingDeviceNotifier : IDeviceNotifier
    {
        private Thread thread;
        private volatile bool enabled;

        public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;

        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                if (value && thread == null)
                {
                    thread = new Thread(Poll) { IsBackground = true, Name = "USB stand-in notifier" };
                    thread.Start();
                }
            }
        }

        private static Dictionary<uint, UsbRegistry> Snapshot()
        {
            var devices = new Dictionary<uint, UsbRegistry>();
            UsbRegDeviceList all = UsbDevice.AllLibUsbDevices;
            for (int i = 0; i < all.Count; i++) devices[all[i].Id] = all[i];
            return devices;
        }

        private void Poll()
        {
            Dictionary<uint, UsbRegistry> known = Snapshot();
            while (enabled)
            {
                Thread.Sleep(200);
                Dictionary<uint, UsbRegistry> now = Snapshot();
                foreach (var gone in known) if (!now.ContainsKey(gone.Key)) Raise(gone.Value, EventType.DeviceRemoveComplete);
                foreach (var came in now) if (!known.ContainsKey(came.Key)) Raise(came.Value, EventType.DeviceArrival);
                known = now;
            }
            thread = null;
        }

        private void Raise(UsbRegistry device, EventType eventType)
        {
            if (enabled) OnDeviceNotify?.Invoke(this, new DeviceNotifyEventArgs(new UsbDeviceNotifyInfo(device.Vid, device.Pid), eventType));
        }
    }
}
