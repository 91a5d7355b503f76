// Stand-in for the OCT device: the in-memory model of one board, shared by every link that
// reaches it (network, passthrough, RS232, USB Gen 1 and Gen 2). It answers the library's
// commands, by command number, from its own state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OctDeviceStandIn
{
    public class Reply
    {
        public uint Error;
        /// <summary>Data1..6; a reply starts with those of the request.</summary>
        public uint[] D;
        public byte[] Data;
    }

    public partial class Board
    {
        public uint SystemType;
        public uint BoardVersion;
        public string FirmwareVersion = "1.12.0";
        /// <summary>Boards reported behind this one by command 125 (Data1, Data2).</summary>
        public uint PassthroughBoard1, PassthroughBoard2;
        public bool Sweeping, LightSourceOn, PointingLaserOn;
        public float VDLPosition;
        public uint FrameCount;
        public string SerialNumber = "SN-0001";
        /// <summary>FPGA, FPGA board, engine, handpiece, in hundredths of a degree.</summary>
        public uint[] Temperatures = { 4125, 3650, 2980, 3310 };
        /// <summary>Faults to play: data chunks to refuse (ack 1, resend) and commands to end with a zero-packet sync.</summary>
        public int RejectChunks, ZeroPacketSyncs;
        /// <summary>Commands the board only acknowledges; it refuses any other command that it does not model.</summary>
        public static readonly HashSet<uint> Acknowledged = new HashSet<uint> { 116, 119, 122, 145, 153, 156, 202, 206, 376, 400 };
        private const uint UnknownCommand = 0x46;
        /// <summary>Every command this board received, in order, with its Data1..6.</summary>
        public readonly List<(uint Command, uint[] Data)> CommandsSeen = new List<(uint, uint[])>();

        public Board(uint systemType, uint boardVersion)
        {
            SystemType = systemType;
            BoardVersion = boardVersion;
        }

        public Reply Handle(uint command, uint[] d, byte[] data, int dataSize)
        {
            var r = new Reply { D = (uint[])d.Clone() };
            lock (this)
            {
                CommandsSeen.Add((command, (uint[])d.Clone()));
                Answer(command, r, d, data, dataSize);
            }
            return r;
        }

        private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text + "\0");

        private void Answer(uint command, Reply r, uint[] d, byte[] data, int dataSize)
        {
            switch (command)
            {
                case 300: // heartbeat, layout of heartbeat version 2
                    r.D[1] = (LightSourceOn ? 1u << 18 : 0) | (Sweeping ? 1u << 19 : 0) | (PointingLaserOn ? 1u << 20 : 0);
                    r.D[2] = 8 | (++FrameCount & 0xFFFF) << 16;
                    r.D[4] = Wire.FloatBits(VDLPosition);
                    r.D[5] = 0;
                    break;
                case 100: r.Data = Ascii(FirmwareVersion); break;
                case 123: r.D[0] = SystemType; r.D[1] = BoardVersion; break;
                case 126:
                    string[] parts = FirmwareVersion.Split('.');
                    for (int i = 0; i < 3; i++) r.D[i] = uint.Parse(parts[i]);
                    break;
                case 125: r.D[0] = PassthroughBoard1; r.D[1] = PassthroughBoard2; break;
                case 117: SerialNumber = Encoding.UTF8.GetString(data, 0, dataSize); break;
                case 118: r.Data = Ascii(SerialNumber); break;
                case 154: for (int i = 0; i < 4; i++) r.D[i] = Temperatures[i]; break;
                case 103: Sweeping = true; break;
                case 104: Sweeping = false; break;
                default:
                    AnswerMore(command, r, d, data, dataSize);
                    break;
            }
        }

        partial void AnswerMore(uint command, Reply r, uint[] d, byte[] data, int dataSize);
    }
}
