// Stand-in for the OCT device: the Gen 2 engine's ST DFU bootloader (0483:DF11). EnterDFU (400)
// turns the Gen 2 device into it; it keeps a plain DfuSe state machine on the default pipe and
// stores the bytes written at each address in the board's flash; leaving DFU mode brings the
// Gen 2 device back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace OctDeviceStandIn
{
    public class DfuUsbDevice : UsbDeviceStandIn
    {
        public const byte Idle = 2, DownloadSync = 3, DownloadBusy = 4, DownloadIdle = 5, ManifestSync = 6, Manifest = 7, Error = 10;
        public const int PageSize = 2048;
        private const byte StatusOk = 0, StatusStalled = 0x0F;
        private readonly StandIn bus;
        private readonly UsbDeviceStandIn engine;
        private byte state = Idle, status = StatusOk;
        private uint addressPointer;
        private byte[] block;
        private ushort blockNumber;

        public DfuUsbDevice(StandIn bus, UsbDeviceStandIn engine)
        {
            Vid = 0x0483; Pid = 0xDF11; Rev = 0x2200;
            this.bus = bus;
            this.engine = engine;
            Board = engine.Board;
        }

        public override void Serve(UsbSession session) => session.ServeControl();

        public override byte[] Control(byte requestType, byte request, ushort value, ushort index, ushort length, byte[] data)
        {
            lock (this)
            {
                switch (request)
                {
                    case 1: // DNLOAD
                        if (length == 0) { state = ManifestSync; return new byte[0]; }
                        block = data;
                        blockNumber = value;
                        state = DownloadSync;
                        return new byte[0];
                    case 3: // GETSTATUS
                        if (state == DownloadSync) { Execute(); if (state != Error) state = DownloadBusy; }
                        else if (state == DownloadBusy) state = DownloadIdle;
                        else if (state == ManifestSync) { state = Manifest; bus.Replace(this, engine); }
                        return new byte[] { status, 5, 0, 0, state, 0 };
                    case 4: // CLRSTATUS
                        if (state != Error) return null;
                        state = Idle; status = StatusOk;
                        return new byte[0];
                    case 5: return new[] { state }; // GETSTATE
                    case 6: state = Idle; return new byte[0]; // ABORT
                    default: return null;
                }
            }
        }

        /// <summary>Block 0 carries a DfuSe command; block n >= 2 is data for the address pointer plus (n - 2) blocks.</summary>
        private void Execute()
        {
            SortedDictionary<uint, byte> flash = Board.Flash;
            if (blockNumber >= 2)
            {
                uint at = addressPointer + (uint)(blockNumber - 2) * (uint)block.Length;
                for (int i = 0; i < block.Length; i++) flash[at + (uint)i] = block[i];
            }
            else if (blockNumber == 0 && block[0] == 0x21 && block.Length == 5)
            {
                addressPointer = BitConverter.ToUInt32(block, 1);
            }
            else if (blockNumber == 0 && block[0] == 0x41 && block.Length == 1)
            {
                flash.Clear();
            }
            else if (blockNumber == 0 && block[0] == 0x41 && block.Length == 5)
            {
                uint page = BitConverter.ToUInt32(block, 1);
                foreach (uint a in flash.Keys.Where(k => k >= page && k < page + PageSize).ToList()) flash.Remove(a);
            }
            else
            {
                state = Error;
                status = StatusStalled;
            }
        }
    }

    public partial class Board
    {
        /// <summary>The Gen 2 engine's program flash as the DFU bootloader wrote it, by address.</summary>
        public readonly SortedDictionary<uint, byte> Flash = new SortedDictionary<uint, byte>();
    }

    public partial class StandIn
    {
        /// <summary>Unplugs one device and, a moment later, plugs in the other, as a reset would.</summary>
        internal void Replace(UsbDeviceStandIn leaving, UsbDeviceStandIn coming)
        {
            new Thread(() =>
            {
                Thread.Sleep(100);
                RemoveUsb(leaving);
                Thread.Sleep(100);
                Attach(coming);
            }) { IsBackground = true }.Start();
        }
    }
}
