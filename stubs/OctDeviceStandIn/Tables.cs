// Stand-in for the OCT device: the board's settings sets, tables and images. What a set or load
// command sends is stored; the matching read returns it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OctDeviceStandIn
{
    /// <summary>One settings set: named floats, ints and bools.</summary>
    public class SettingsSet
    {
        public List<(string Name, float Value)> Floats = new List<(string, float)>();
        public List<(string Name, int Value)> Ints = new List<(string, int)>();
        public List<(string Name, bool Value)> Bools = new List<(string, bool)>();
        public const int NameWidth = 32;

        public SettingsSet(string prefix, int floats, int ints, int bools)
        {
            for (int i = 0; i < floats; i++) Floats.Add((prefix + " float " + i, 1.5f * (i + 1)));
            for (int i = 0; i < ints; i++) Ints.Add((prefix + " int " + i, 10 * (i + 1)));
            for (int i = 0; i < bools; i++) Bools.Add((prefix + " bool " + i, i % 2 == 0));
        }

        private static void Take<T>(List<(string Name, T Value)> list, IEnumerable<T> values, string name)
        {
            T[] v = values.ToArray();
            for (int i = 0; i < v.Length; i++)
            {
                if (i < list.Count) list[i] = (list[i].Name, v[i]);
                else list.Add((name + " " + i, v[i]));
            }
            list.RemoveRange(v.Length, list.Count - v.Length);
        }

        /// <summary>Stores f32[nF], i32[nI], u8[nB] as sent.</summary>
        public void Set(byte[] data, uint floats, uint ints, uint bools)
        {
            Take(Floats, Enumerable.Range(0, (int)floats).Select(i => BitConverter.ToSingle(data, i * 4)), "float");
            Take(Ints, Enumerable.Range(0, (int)ints).Select(i => BitConverter.ToInt32(data, (int)(floats + i) * 4)), "int");
            Take(Bools, Enumerable.Range(0, (int)bools).Select(i => data[(floats + ints) * 4 + i] != 0), "bool");
        }

        /// <summary>Values, then extraBools spare bytes, then the names in fixed-width fields.</summary>
        public byte[] Get(bool withBools, bool extraBools)
        {
            var names = Floats.Select(x => x.Name).Concat(Ints.Select(x => x.Name)).Concat(withBools ? Bools.Select(x => x.Name) : new string[0]);
            return Floats.SelectMany(x => BitConverter.GetBytes(x.Value))
                .Concat(Ints.SelectMany(x => BitConverter.GetBytes(x.Value)))
                .Concat(withBools ? Bools.Select(x => (byte)(x.Value ? 1 : 0)) : new byte[0])
                .Concat(withBools && extraBools ? new byte[Bools.Count] : new byte[0])
                .Concat(names.SelectMany(n => Board.Fixed(n, NameWidth))).ToArray();
        }
    }

    public partial class Board
    {
        public readonly SettingsSet ScanSettings = new SettingsSet("Scan", 3, 2, 2);
        public readonly SettingsSet DAQSettings = new SettingsSet("DAQ", 2, 3, 1);
        public readonly SettingsSet ModuleSettings = new SettingsSet("Module", 2, 2, 0);
        public readonly SettingsSet FPGASettings = new SettingsSet("FPGA", 0, 4, 0);
        /// <summary>Gen 1 DAC table: Data1..6 of SendDAC and its filter and laser words.</summary>
        public uint[] DACHeader = new uint[6];
        public byte[] DACData = new byte[0];
        public uint FPGAConfigPoints;
        public byte[] FPGAConfigData = new byte[0];
        public byte[] DACRegisterSetup = new byte[368];
        public readonly uint[] FilterDACRegisters = new uint[8], LaserDACRegisters = new uint[8];
        public uint SaveDACTableToFlash, HighVoltageOnDuringDACDownload;
        /// <summary>Each SendFPGAData: location, start address, words.</summary>
        public readonly List<(uint Location, uint StartAddr, ushort[] Words)> FPGAData = new List<(uint, uint, ushort[])>();
        public byte[] Firmware = new byte[0];
        /// <summary>The FPGA image in flash, from LoadFPGA (to flash) or the sections of LoadFPGAMultisection.</summary>
        public byte[] FPGAImage = new byte[0];
        public readonly List<uint> FPGASectionsReceived = new List<uint>();

        internal static byte[] Fixed(string text, int width)
        {
            byte[] b = new byte[width];
            byte[] t = System.Text.Encoding.ASCII.GetBytes(text);
            Array.Copy(t, b, Math.Min(width, t.Length));
            return b;
        }

        private static void Counts(Reply r, SettingsSet s, bool withBools)
        {
            r.D[0] = (uint)s.Floats.Count;
            r.D[1] = (uint)s.Ints.Count;
            if (withBools) r.D[2] = (uint)s.Bools.Count;
        }

        private void AnswerTables(uint command, Reply r, uint[] d, byte[] data, int dataSize)
        {
            switch (command)
            {
                case 107: ScanSettings.Set(data, d[0], d[1], d[2]); break;
                case 108: Counts(r, ScanSettings, true); r.D[3] = SettingsSet.NameWidth; r.Data = ScanSettings.Get(true, true); break;
                case 132: DAQSettings.Set(data, d[0], d[1], d[2]); break;
                case 131: Counts(r, DAQSettings, true); r.D[3] = SettingsSet.NameWidth; r.Data = DAQSettings.Get(true, true); break;
                case 451: ModuleSettings.Set(data, d[0], d[1], 0); break;
                case 450: Counts(r, ModuleSettings, false); r.D[2] = SettingsSet.NameWidth; r.Data = ModuleSettings.Get(false, false); break;
                case 204: FPGASettings.Set(data, 0, d[0], 0); break;
                case 203: r.D[0] = (uint)FPGASettings.Ints.Count; r.D[1] = SettingsSet.NameWidth; r.Data = FPGASettings.Get(false, false); break;
                case 101: DACHeader = (uint[])d.Clone(); DACData = data.Take(dataSize).ToArray(); break;
                case 102: r.D = (uint[])DACHeader.Clone(); r.Data = DACData; break;
                case 220: FPGAConfigPoints = d[0]; FPGAConfigData = data.Take(dataSize).ToArray(); break;
                case 221: r.D[0] = FPGAConfigPoints; r.Data = FPGAConfigData; break;
                case 183: SaveDACTableToFlash = d[0]; break;
                case 184: r.D[0] = SaveDACTableToFlash; break;
                case 458: HighVoltageOnDuringDACDownload = d[0]; break;
                case 459: r.D[0] = HighVoltageOnDuringDACDownload; break;
                case 422: DACRegisterSetup = data.Take(dataSize).ToArray(); break;
                case 423: r.D[0] = 30; r.D[1] = BitConverter.ToUInt32(DACRegisterSetup, 4); r.Data = DACRegisterSetup; break;
                case 420: (d[2] == 0 ? FilterDACRegisters : LaserDACRegisters)[d[0] % 8] = d[1]; break;
                case 421: r.D[0] = 16; r.D[1] = 2; r.Data = Wire.Words(FilterDACRegisters.Concat(LaserDACRegisters).ToArray()); break;
                case 424: r.D[1] = FilterDACRegisters[d[0] % 8]; r.D[2] = LaserDACRegisters[d[0] % 8]; break;
                case 213: FPGAData.Add((d[1], d[2], Enumerable.Range(0, (int)d[0]).Select(i => BitConverter.ToUInt16(data, i * 2)).ToArray())); break;
                case 105: Firmware = data.Take(dataSize).ToArray(); break;
                case 201: if (d[1] == 0) FPGAImage = data.Take(dataSize).ToArray(); break;
                case 210:
                    if (d[5] == 0) { FPGAImage = new byte[d[4]]; FPGASectionsReceived.Clear(); }
                    Array.Copy(data, 0, FPGAImage, d[1], Math.Min(dataSize, FPGAImage.Length - (int)d[1]));
                    FPGASectionsReceived.Add(d[5]);
                    break;
                case 205: r.Data = FPGAImage.Skip((int)d[1]).Take((int)d[0]).ToArray(); break;
                default: AnswerGen2(command, r, d, data, dataSize); break;
            }
        }
    }
}
