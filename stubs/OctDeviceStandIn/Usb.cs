// Stand-in for the OCT device on USB: presents Gen 1 and Gen 2 engines (and, for a firmware
// update, the Gen 2 engine's DFU bootloader) to the LibUsbDotNet stand-in over TCP on 127.0.0.1
// (port 2377 by default), in that stand-in's framing: u32 length, u8 kind, payload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace OctDeviceStandIn
{
    /// <summary>
    /// Serves the attached USB devices over TCP: ServeUsb reads one first frame, answers 'L' with
    /// each device's Id, VID, PID and Rev, or, for 'O' with a known Id, replies 'o', keeps the
    /// client as an open handle and hands a UsbSession to the device's Serve until the link closes.
    /// The session joins 'W' payloads (without their first byte) into one byte stream and answers
    /// each 'C' control frame as soon as it arrives. Gen 2 takes 136-byte packets with 96 data
    /// bytes each and replies to every one with a byte-sum checksum; after a successful 400 reply
    /// it is replaced by the DFU device.
    /// </summary>
    public enum UsbKind { Gen1, Gen2 }

    /// <summary>One open handle: OUT transfers and control requests in, IN transfers out.</summary>
    public class UsbSession : IUnitLink
    {
        private readonly Stream stream;
        private readonly UsbDeviceStandIn device;
        private readonly object writeLock = new object();
        private byte[] buffered = new byte[0];

        internal UsbSession(Stream stream, UsbDeviceStandIn device)
        {
            this.stream = stream;
            this.device = device;
        }

        internal static void WriteFrame(Stream s, byte kind, byte[] payload)
        {
            byte[] frame = new byte[5 + payload.Length];
            BitConverter.GetBytes(1 + payload.Length).CopyTo(frame, 0);
            frame[4] = kind;
            payload.CopyTo(frame, 5);
            s.Write(frame, 0, frame.Length);
        }

        internal static bool ReadFrame(IUnitLink link, out byte kind, out byte[] payload)
        {
            kind = 0;
            payload = null;
            byte[] length = link.ReadExact(4);
            byte[] body = length == null ? null : link.ReadExact(BitConverter.ToInt32(length, 0));
            if (body == null || body.Length == 0) return false;
            kind = body[0];
            payload = body.Skip(1).ToArray();
            return true;
        }

        /// <summary>Bulk OUT bytes as one stream; control requests met on the way are answered at once.</summary>
        public byte[] ReadExact(int count)
        {
            var raw = new StreamLink(stream);
            while (buffered.Length < count)
            {
                if (!ReadFrame(raw, out byte kind, out byte[] p)) return null;
                if (kind == 'W') buffered = buffered.Concat(p.Skip(1)).ToArray();
                else if (kind == 'C') AnswerControl(p);
            }
            byte[] unit = buffered.Take(count).ToArray();
            buffered = buffered.Skip(count).ToArray();
            return unit;
        }

        /// <summary>One bulk IN transfer.</summary>
        public void WriteUnit(byte[] unit)
        {
            lock (writeLock) WriteFrame(stream, (byte)'I', new[] { device.InEndpoint }.Concat(unit).ToArray());
        }

        /// <summary>Serves control requests only, until the handle is closed.</summary>
        public void ServeControl()
        {
            var raw = new StreamLink(stream);
            while (ReadFrame(raw, out byte kind, out byte[] p))
            {
                if (kind == 'C') AnswerControl(p);
            }
        }

        private void AnswerControl(byte[] p)
        {
            byte[] answer = device.Control(p[0], p[1], BitConverter.ToUInt16(p, 2), BitConverter.ToUInt16(p, 4), BitConverter.ToUInt16(p, 6), p.Skip(8).ToArray());
            byte[] reply = answer == null ? BitConverter.GetBytes(-1) : BitConverter.GetBytes(answer.Length).Concat(answer).ToArray();
            lock (writeLock) WriteFrame(stream, (byte)'c', reply);
        }
    }

    public abstract class UsbDeviceStandIn
    {
        public uint Id;
        public ushort Vid, Pid, Rev;
        public Board Board;
        internal readonly List<TcpClient> Handles = new List<TcpClient>();
        public int OpenHandles { get { lock (Handles) return Handles.Count; } }
        public virtual byte InEndpoint => 0x81;

        public abstract void Serve(UsbSession session);

        /// <summary>A control request on the default pipe: the IN data or an empty array, null to stall.</summary>
        public virtual byte[] Control(byte requestType, byte request, ushort value, ushort index, ushort length, byte[] data) => null;
    }

    /// <summary>Gen 1 engine: endpoints 0x06 / 0x85, the generic exchange, each unit one IN transfer.</summary>
    public class Gen1UsbDevice : UsbDeviceStandIn
    {
        public Gen1UsbDevice(Board board) { Vid = 0x1343; Pid = 0x0010; Rev = 0x0100; Board = board; }
        public override byte InEndpoint => 0x85;
        public override void Serve(UsbSession session) => new Exchange(session, d => Board).Run();
    }

    /// <summary>Gen 2 engine: endpoints 0x01 / 0x81, 136-byte packets that carry 96 data bytes each.</summary>
    public class Gen2UsbDevice : UsbDeviceStandIn
    {
        /// <summary>Raised after the reply to EnterDFU (400).</summary>
        public event Action EnterDFU;

        public Gen2UsbDevice(Board board) { Vid = 0x1343; Pid = 0x0010; Rev = 300; Board = board; }

        public override void Serve(UsbSession session)
        {
            byte[] inStream = new byte[0], outStream = new byte[24];
            for (byte[] p; (p = session.ReadExact(136)) != null;)
            {
                uint command = Wire.U32(p, 0), readWrite = Wire.U32(p, 8), totalBytes = Wire.U32(p, 16), number = Wire.U32(p, 20), packets = Wire.U32(p, 24);
                uint error = 0;
                bool enterDFU = false;
                if (readWrite == 0)
                {
                    if (number == 0) inStream = new byte[Math.Max(packets, 1) * 96];
                    Array.Copy(p, 36, inStream, number * 96, 96);
                    if (number + 1 >= packets)
                    {
                        int dataSize = (int)totalBytes - 24;
                        Reply r = Board.Handle(command, Enumerable.Range(0, 6).Select(i => Wire.U32(inStream, i * 4)).ToArray(), inStream.Skip(24).Take(dataSize).ToArray(), dataSize);
                        error = r.Error;
                        outStream = Wire.Words(r.D).Concat(r.Data ?? new byte[0]).ToArray();
                        enterDFU = command == 400 && error == 0;
                    }
                }
                byte[] reply = new byte[136];
                Wire.Words(command, error, readWrite, Wire.U32(p, 12), (uint)outStream.Length, number, packets).CopyTo(reply, 0);
                Array.Copy(outStream, Math.Min(number * 96, outStream.Length), reply, 36, Math.Max(0, Math.Min(96, outStream.Length - (int)number * 96)));
                BitConverter.GetBytes((uint)reply.Take(132).Sum(b => b)).CopyTo(reply, 132);
                session.WriteUnit(reply);
                if (enterDFU) EnterDFU?.Invoke();
            }
        }
    }

    public partial class StandIn
    {
        private TcpListener usbListener;
        private readonly List<UsbDeviceStandIn> usbDevices = new List<UsbDeviceStandIn>();
        private uint nextUsbId = 1;

        public int UsbPort => ((System.Net.IPEndPoint)usbListener.LocalEndpoint).Port;

        /// <summary>Serves the LibUsbDotNet stand-in; port 0 takes a free port.</summary>
        public StandIn StartUsb(int port = 2377)
        {
            usbListener = Listen(port, ServeUsb);
            return this;
        }

        /// <summary>Plugs in a device with a board of its own: Gen 1 answers as type 40 board 5, Gen 2 as 43 board 10.</summary>
        public UsbDeviceStandIn AttachUsb(UsbKind kind)
        {
            if (kind == UsbKind.Gen1) return Attach(new Gen1UsbDevice(new Board(40, 5)));
            var gen2 = new Gen2UsbDevice(new Board(43, 10));
            gen2.EnterDFU += () => Replace(gen2, new DfuUsbDevice(this, gen2));
            return Attach(gen2);
        }

        public UsbDeviceStandIn Attach(UsbDeviceStandIn device)
        {
            lock (usbDevices)
            {
                device.Id = nextUsbId++;
                usbDevices.Add(device);
            }
            return device;
        }

        /// <summary>Unplugs the device: it leaves the list and its open handles are cut.</summary>
        public void RemoveUsb(UsbDeviceStandIn device)
        {
            lock (usbDevices) usbDevices.Remove(device);
            lock (device.Handles) device.Handles.ForEach(h => h.Close());
        }

        public UsbDeviceStandIn[] UsbDevices { get { lock (usbDevices) return usbDevices.ToArray(); } }

        private void ServeUsb(TcpClient client)
        {
            using (client)
            {
                Stream s = client.GetStream();
                if (!UsbSession.ReadFrame(new StreamLink(s), out byte kind, out byte[] p)) return;
                if (kind == 'L')
                {
                    UsbDeviceStandIn[] all = UsbDevices;
                    UsbSession.WriteFrame(s, (byte)'l', BitConverter.GetBytes(all.Length)
                        .Concat(all.SelectMany(d => BitConverter.GetBytes(d.Id).Concat(BitConverter.GetBytes(d.Vid)).Concat(BitConverter.GetBytes(d.Pid)).Concat(BitConverter.GetBytes(d.Rev)))).ToArray());
                    return;
                }
                UsbDeviceStandIn device = kind == 'O' ? UsbDevices.FirstOrDefault(d => d.Id == BitConverter.ToUInt32(p, 0)) : null;
                UsbSession.WriteFrame(s, (byte)'o', new[] { (byte)(device == null ? 0 : 1) });
                if (device == null) return;
                lock (device.Handles) device.Handles.Add(client);
                try { device.Serve(new UsbSession(s, device)); }
                finally { lock (device.Handles) device.Handles.Remove(client); }
            }
        }

        partial void StopMore()
        {
            usbListener?.Stop();
            foreach (UsbDeviceStandIn device in UsbDevices) RemoveUsb(device);
        }
    }
}
