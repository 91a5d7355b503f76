// Stand-in for the OCT device: the Gen 2 engine's FPGA slots and DAC table sectors (commands
// 401-406, 454 and 442-444).
using System;
using System.Collections.Generic;
using System.Linq;

namespace OctDeviceStandIn
{
    public class FPGASlot
    {
        /// <summary>The file information blob that 401 carried.</summary>
        public byte[] Info;
        public int Bytes;
        public byte[] Data;
        public int Sectors => (Bytes + SectorSize - 1) / SectorSize;
        public const int SectorSize = 4096;
    }

    public partial class Board
    {
        public readonly FPGASlot[] FPGASlots = new FPGASlot[3];
        public uint ActiveFPGASlot;
        private FPGASlot erasing;
        private int erasePolls;
        /// <summary>Gen 2 DAC table: speed, fast or slow, total points and the sector blobs by sector number.</summary>
        public uint DACSpeed, DACFastOrSlow, DACTotalPoints;
        public readonly SortedDictionary<int, byte[]> DACSectors = new SortedDictionary<int, byte[]>();
        private const uint BadSlot = 0x45;

        private void AnswerGen2(uint command, Reply r, uint[] d, byte[] data, int dataSize)
        {
            switch (command)
            {
                case 401:
                    if (d[0] >= FPGASlots.Length) { r.Error = BadSlot; break; }
                    erasing = FPGASlots[d[0]] = new FPGASlot { Info = data.Take(dataSize).ToArray(), Bytes = (int)d[1] };
                    erasing.Data = new byte[erasing.Sectors * FPGASlot.SectorSize];
                    erasePolls = 3;
                    break;
                case 402:
                    r.D[0] = (uint)(erasing?.Sectors ?? 0);
                    r.D[1] = erasePolls > 0 ? (uint)(erasePolls-- * (erasing?.Sectors ?? 0) / 3) : 0;
                    r.D[2] = (uint)(erasing?.Bytes ?? 0);
                    break;
                case 403:
                    if (d[3] >= FPGASlots.Length || FPGASlots[d[3]] == null || d[0] >= FPGASlots[d[3]].Sectors) { r.Error = BadSlot; break; }
                    Array.Copy(data, 0, FPGASlots[d[3]].Data, d[0] * FPGASlot.SectorSize, Math.Min(d[2], (uint)FPGASlot.SectorSize));
                    break;
                case 404:
                    if (d[0] >= FPGASlots.Length || FPGASlots[d[0]] == null) { r.Error = BadSlot; break; }
                    r.D[0] = FPGASlot.SectorSize;
                    r.Data = FPGASlots[d[0]].Data.Skip((int)d[1] * FPGASlot.SectorSize).Take(FPGASlot.SectorSize).ToArray();
                    break;
                case 405:
                    int width = FPGASlots.Max(s => s?.Info.Length ?? 0);
                    r.D[1] = (uint)width;
                    r.D[3] = (uint)FPGASlots.Length;
                    r.Data = FPGASlots.SelectMany(s => s == null ? new byte[width + 4]
                        : s.Info.Concat(new byte[width - s.Info.Length]).Concat(Wire.Words((uint)s.Info.Length, (uint)s.Bytes, (uint)s.Sectors))).ToArray();
                    break;
                case 406: r.Data = Enumerable.Range(0, 120).Select(i => (byte)i).ToArray(); break;
                case 454: ActiveFPGASlot = d[0]; break;
                case 442:
                    if (d[3] == 1) DACSectors.Clear();
                    DACSpeed = d[1]; DACFastOrSlow = d[2]; DACTotalPoints = d[4];
                    DACSectors[BitConverter.ToInt32(data, 12)] = data.Take(dataSize).ToArray();
                    break;
                case 443:
                    if (!DACSectors.TryGetValue((int)d[0], out byte[] sector)) { r.Error = BadSlot; break; }
                    r.Data = sector;
                    break;
                case 444:
                    r.Data = Wire.Words(0xDAC, (uint)DACSectors.Values.Sum(s => s.Length), (uint)DACSectors.Count, DACTotalPoints, DACSpeed, DACFastOrSlow);
                    break;
                default:
                    if (!Acknowledged.Contains(command)) r.Error = UnknownCommand;
                    break;
            }
        }
    }
}
