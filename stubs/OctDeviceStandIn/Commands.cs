// Stand-in for the OCT device: the board's answers to the identity, control, status, register,
// motion, named data and debug commands. Sets store what was sent; gets and status reads come
// from that state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OctDeviceStandIn
{
    public partial class Board
    {
        public string PartNumber = "PN-0001";
        public string BuildDate = "Dec 13 2026 12:00:00";
        public string Manufacturer = "Stand-in Instruments";
        public string SystemInfo = "OCT device stand-in";
        public readonly Dictionary<uint, uint> Diagnostics = new Dictionary<uint, uint>();
        public readonly Dictionary<uint, uint> FPGARegisters = new Dictionary<uint, uint>();
        public readonly Dictionary<uint, uint> DAQRegisterBits = new Dictionary<uint, uint>();
        public readonly Dictionary<uint, uint> PHYRegisters = new Dictionary<uint, uint>();
        public uint LaserOnTime = 3600, SystemOnTime = 7200, TimerEnable, InterlockBypass, ADCEnable, ADPolling;
        public uint Configuration, SystemErrorStates = 0x4021;
        public float StepperPosition, StepperTarget, StepperSpeed;
        public uint StepperState;
        public bool StepperHomed;
        /// <summary>Low-speed A/D channels: name, raw value.</summary>
        public (string Name, ushort Raw)[] LowSpeedAD = { ("Laser current", 1200), ("Laser temp", 2048), ("Supply 5V", 3300) };
        public (string Name, uint Value)[] FPGARegisterList = { ("Control", 0x11), ("Status", 0x22), ("Sweep rate", 100000) };
        public uint[] StatusWords = { 7, 11, 13, 17, 19 };
        public uint[] BootErrors = { 101, 202 };
        public List<uint> ErrorCodes = new List<uint> { 5, 9 };
        public List<string> ConsoleLines = new List<string> { "Firmware Boot 1.12.0", "laser ready" };
        public int[] DebugData = { 10, -20, 30, 40, 50 };
        public readonly Dictionary<uint, (uint Value, uint Type, string Name)> NamedData = new Dictionary<uint, (uint, uint, string)>();
        public const int NamedDataSlots = 8;

        private static byte[] Cat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
        private static byte[] U16s(IEnumerable<uint> v) => v.SelectMany(x => BitConverter.GetBytes((ushort)x)).ToArray();
        private static byte[] U32s(IEnumerable<uint> v) => v.SelectMany(BitConverter.GetBytes).ToArray();
        private static byte[] F32s(IEnumerable<float> v) => v.SelectMany(BitConverter.GetBytes).ToArray();
        private static uint Get(Dictionary<uint, uint> map, uint key) => map.TryGetValue(key, out uint v) ? v : 0;

        partial void AnswerMore(uint command, Reply r, uint[] d, byte[] data, int dataSize)
        {
            switch (command)
            {
                case 106: r.Data = Ascii(BuildDate); break;
                case 109: r.Data = Ascii("Device error " + d[0]); break;
                case 111: Diagnostics[d[0] << 16 | d[1]] = d[2]; if (d[0] == 11) PointingLaserOn = d[2] != 0; break;
                case 112: r.D[2] = Get(Diagnostics, d[0] << 16 | d[1]); break;
                case 113: r.Data = U32s(new uint[] { 0x1343, 0x0010, SystemType, BoardVersion }); break;
                case 114: TimerEnable = d[0]; break;
                case 455: InterlockBypass = d[0]; break;
                case 146: LightSourceOn = true; break;
                case 147: LightSourceOn = false; break;
                case 115: // TEC status: state ready, counts, temperature, and a short history
                    r.D[0] = 3; r.D[1] = 40; r.D[2] = 2; r.D[3] = 1; r.D[4] = 0; r.D[5] = (uint)(d[0] == 0 ? 2500 : 2600);
                    r.Data = Cat(U32s(new uint[] { 2490, 2500 }), U32s(new uint[] { 1, 2 }), U32s(new uint[] { 3, 3 }));
                    break;
                case 185: PartNumber = Encoding.UTF8.GetString(data, 0, dataSize); break;
                case 186: r.Data = Ascii(PartNumber); break;
                case 230: r.Data = Ascii(d[0] > 0 && d[0] < Manufacturer.Length ? Manufacturer.Substring(0, (int)d[0]) : Manufacturer); break;
                case 430: r.Data = Ascii(SystemInfo); r.D[0] = (uint)SystemInfo.Length; break;
                case 120: r.D[0] = (uint)BootErrors.Length; r.Data = U32s(BootErrors); break;
                case 121:
                case 453: r.D[0] = (uint)StatusWords.Length; r.Data = U32s(StatusWords); break;
                case 190: r.D[0] = LaserOnTime; break;
                case 191: LaserOnTime = 0; break;
                case 193: LaserOnTime = d[0]; break;
                case 225: r.D[0] = SystemOnTime; break;
                case 226: SystemOnTime = 0; break;
                case 227: SystemOnTime = d[0]; break;
                case 192: r.D[0] = Wire.FloatBits(1310.5f); break;
                case 231: r.D[0] = Wire.FloatBits(1360.25f); break;
                case 232: r.D[0] = Wire.FloatBits(5.5f); break;
                case 233: SystemErrorStates = 0; break;
                case 234: r.D[0] = SystemErrorStates; break;
                case 216:
                    r.D[0] = (uint)ErrorCodes.Count; r.D[1] = (uint)ErrorCodes.Count;
                    r.Data = Cat(BitConverter.GetBytes((uint)(4 + 20 * ErrorCodes.Count)), U32s(ErrorCodes),
                        U32s(ErrorCodes.Select(e => SystemType)), U32s(ErrorCodes.Select((e, i) => (uint)(100 + i))),
                        U32s(ErrorCodes.Select((e, i) => (uint)(200 + i))), U32s(ErrorCodes.Select(e => e * 10)));
                    break;
                case 217: ErrorCodes.Clear(); break;
                case 110:
                    r.D[0] = (uint)LowSpeedAD.Length; r.D[1] = 20;
                    r.Data = Cat(U16s(LowSpeedAD.Select(c => (uint)c.Raw)), F32s(LowSpeedAD.Select(c => c.Raw / 1000f)), Cat(LowSpeedAD.Select(c => Fixed(c.Name, 20)).ToArray()));
                    break;
                case 452: r.D[0] = (uint)LowSpeedAD.Length; r.Data = F32s(Enumerable.Range(0, LowSpeedAD.Length).Select(i => 0.5f + i)); break;
                case 124: ADPolling = d[0]; break;
                case 207:
                    r.D[0] = (uint)FPGARegisterList.Length; r.D[1] = 20; r.D[2] = 32;
                    r.Data = Cat(U32s(FPGARegisterList.Select(x => x.Value)), Cat(FPGARegisterList.Select(x => Fixed(x.Name, 20)).ToArray()));
                    break;
                case 208: FPGARegisters[d[0]] = d[1]; break;
                case 143: r.D[1] = Get(FPGARegisters, d[0]); break;
                case 144: r.Data = U16s(Enumerable.Range((int)d[0], (int)(d[1] - d[0] + 1)).Select(i => Get(FPGARegisters, (uint)i))); break;
                case 209: ADCEnable = d[0]; break;
                case 133: StepperTarget = Wire.BitsFloat(d[0]); StepperPosition = StepperTarget; StepperSpeed = Wire.BitsFloat(d[1]); StepperState = 1; break;
                case 134: StepperTarget = StepperPosition + Wire.BitsFloat(d[0]); StepperPosition = StepperTarget; StepperSpeed = Wire.BitsFloat(d[1]); StepperState = 1; break;
                case 135: StepperPosition = StepperTarget = 0; StepperHomed = true; StepperState = 2; break;
                case 137: StepperState = 0; break;
                case 136:
                    r.D[0] = Wire.FloatBits(StepperPosition); r.D[1] = Wire.FloatBits(StepperTarget); r.D[2] = Wire.FloatBits(StepperSpeed);
                    r.D[3] = StepperState | (StepperHomed ? 1u : 0) << 8; r.D[4] = 0; r.D[5] = 250;
                    break;
                case 301: VDLPosition = 0; break;
                case 302: VDLPosition = Wire.BitsFloat(d[0]); break;
                case 303: VDLPosition += Wire.BitsFloat(d[0]); break;
                case 235:
                    if (NamedData.TryGetValue(d[0], out var entry)) { r.D[0] = entry.Value; r.D[1] = entry.Type; r.Data = Ascii(entry.Name); }
                    else { r.D[0] = 0; r.D[1] = 0xFFFFFFFF; }
                    break;
                case 236: NamedData[d[0]] = (d[1], d[2], Encoding.UTF8.GetString(data, 0, dataSize).TrimEnd('\0')); break;
                case 237: NamedData.Clear(); break;
                case 238: NamedData.Remove(d[0]); break;
                case 239:
                    r.D[0] = 60; r.D[2] = NamedDataSlots;
                    r.Data = Cat(BitConverter.GetBytes(0u), Cat(Enumerable.Range(0, NamedDataSlots).Select(i => NamedData.TryGetValue((uint)i, out var e)
                        ? Cat(Wire.Words(e.Value, e.Type), Fixed(e.Name, 60)) : Cat(Wire.Words(0, 0xFFFFFFFF), Enumerable.Repeat((byte)0xFF, 60).ToArray())).ToArray()));
                    r.D[1] = (uint)NamedData.Count;
                    break;
                case 222: Configuration = d[0]; break;
                case 223: r.D[0] = Configuration; break;
                case 224: r.D[0] = 3; break;
                case 127:
                    string text = string.Join("\0", ConsoleLines) + "\0";
                    r.D[0] = (uint)text.Length; r.D[1] = (uint)ConsoleLines.Count; r.Data = Encoding.ASCII.GetBytes(text);
                    break;
                case 128: ConsoleLines.Clear(); break;
                case 460: r.D[1] = (uint)DebugData.Length; r.Data = DebugData.SelectMany(BitConverter.GetBytes).ToArray(); break;
                case 461: for (int i = 0; i < 6; i++) r.D[i] = (uint)(i + 1) * 3; break;
                case 194: r.D[1] = d[1] + 1; r.Data = U32s(new uint[] { d[0], d[1] }); break;
                case 195: DAQRegisterBits[d[0] << 16 | d[1]] = d[2]; break;
                case 196: r.D[0] = Get(DAQRegisterBits, d[0] << 16 | d[1]); break;
                case 197: PHYRegisters[d[0] << 16 | d[1]] = d[2]; break;
                case 198: r.D[0] = Get(PHYRegisters, d[0] << 16 | d[1]); break;
                default: AnswerTables(command, r, d, data, dataSize); break;
            }
        }
    }
}
