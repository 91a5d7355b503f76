/*
 * Declares the data types ValvoVan uses for DAC tables, FPGA configuration, scan and module
 * settings and error counters, and connects the control to a device chosen by index. The sector
 * and table-of-contents classes turn fixed binary layouts into fields with BinaryReader and
 * BinaryWriter. The Gen2 DAC sector class also packs a full DAC table into five 16-bit words per
 * point. ConnectToOCTDevice closes the previously chosen RS232 port when the choice changes,
 * records the new index, and then sets up the connection for its type. Two static semaphores, each
 * admitting one holder, are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO.Ports;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using LibUsbDotNet.Main;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;
using Microsoft.Win32.SafeHandles;
using USBClassLibrary;

namespace ValvoVan
{
	public partial class ValvoVan : UserControl, IValvoVan
    {

        /// <summary>
        /// One named 32-bit value tagged with a NamedDataTypeEnum.
        /// </summary>
        public class OneNamedDataClass
        {
            public uint Value;
            public string Name;
            public NamedDataTypeEnum DataType;
        }

        /// <summary>
        /// Register setup for up to 30 entries, each selecting a DAC, a register and a value at the
        /// same index.
        /// </summary>
        public class DACRegisterSetupTableClass
        {
            public int Key;
            public int TableSize;
            public int[] WhichDAC = new int[30];
            public int[] Register = new int[30];
            public int[] Value = new int[30];
            /// <summary>
            /// Packs the table into a fixed 368-byte array: Key at offset 0, TableSize at 4, then
            /// 30 ints each for WhichDAC at 8, Register at 128 and Value at 248, so 8 + 3 × 120 =
            /// 368. The count for all three arrays comes from WhichDAC.Length, which is 30 for the
            /// arrays this class allocates.
            /// </summary>
            public byte[] ToByteArray()
            {
                uint x = 0;
                byte[] ToBA = new byte[368];
                System.Utilities.Int32ToByteArray(this.Key, ref ToBA, x);
                x += 4;
                System.Utilities.Int32ToByteArray(this.TableSize, ref ToBA, x);
                x += 4;
                System.Utilities.Int32ArrayToByteArray(this.WhichDAC, ref ToBA, (uint)this.WhichDAC.Length, x);
                x += 120;
                System.Utilities.Int32ArrayToByteArray(this.Register, ref ToBA, (uint)this.WhichDAC.Length, x);
                x += 120;
                System.Utilities.Int32ArrayToByteArray(this.Value, ref ToBA, (uint)this.WhichDAC.Length, x);
                x += 120;
                return ToBA;
            }
        }

        /// <summary>
        /// Fixed 60000-entry laser and filter DAC arrays, allocated with each instance alongside
        /// the point count, speed and two timer times and durations.
        /// </summary>
        public class DACTableClass
        {
            public uint Points;
            public uint Speed;
            public uint Timer1Time;
            public uint Timer2Time;
            public uint Timer1Duration;
            public uint Timer2Duration;
            public ushort[] LaserDAC = new ushort[60000];
            public ushort[] FilterDAC = new ushort[60000];
        }

        /// <summary>
        /// Register and data pairs at matching indexes, 40000 slots each; Points is kept separately
        /// from the array length.
        /// </summary>
        public class FPGAConfigTableClass
        {
            public uint Points;
            public ushort[] Register = new ushort[40000];
            public ushort[] Data = new ushort[40000];
        }

        /// <summary>
        /// Same pairing with 30 slots.
        /// </summary>
        public class Gen2DACConfigTableClass
        {
            public uint Points;
            public ushort[] Register = new ushort[30];
            public ushort[] Data = new ushort[30];
        }

        /// <summary>
        /// Gen2 DAC table held as six parallel 16-bit arrays with one entry per point. The
        /// parameterless constructor leaves all arrays null and Points at 0, so SetSize or Resize
        /// must run before any array is read. Speed starts at 1.
        /// </summary>
        public class OCTGen2DACTableClass
        {
            public int Points;
            public int Speed = 1;
            public int FastOrSlow;
            public UInt16[] Filter;
            public UInt16[] Pullin;
            public UInt16[] SOA;
            public UInt16[] Pump;
            public UInt16[] SweepTrigger;
            public UInt16[] BlankingTrigger;

            /// <summary>
            /// Changes the length of all six arrays and keeps existing values up to the new length;
            /// added entries are zero, and a null array becomes a new zeroed one. For example,
            /// Resize(3) on a 5-point table keeps entries 0 to 2.
            /// </summary>
            public void Resize(int NewNumberOfPoints)
            {
                Points = NewNumberOfPoints;
                Array.Resize(ref this.Filter, Points);
                Array.Resize(ref this.Pullin, Points);
                Array.Resize(ref this.SOA, Points);
                Array.Resize(ref this.Pump, Points);
                Array.Resize(ref this.SweepTrigger, Points);
                Array.Resize(ref this.BlankingTrigger, Points);
            }

            /// <summary>
            /// Replaces all six arrays with new zeroed ones, discarding previous values.
            /// </summary>
            public void SetSize(int NumberOfPointsIn)
            {
                Points = NumberOfPointsIn;
                Filter = new UInt16[Points];
                Pullin = new UInt16[Points];
                SOA = new UInt16[Points];
                Pump = new UInt16[Points];
                SweepTrigger = new UInt16[Points];
                BlankingTrigger = new UInt16[Points];
            }

            public OCTGen2DACTableClass()
            {
            }

            public OCTGen2DACTableClass(int NumberOfPointsIn)
            {
                SetSize(NumberOfPointsIn);
            }
        }

        /// <summary>
        /// One sector of a Gen2 DAC table in binary form: an eight-field header of 32 bytes
        /// followed by five UInt16 words per point, as built by CopyPointsFromFullDACTable.
        /// </summary>
        private class OCTGen2DACTableSectorClass
        {
            public int TotalBytes;
            public int TotalSectors;
            public int TotalPoints;
            public int ThisSector;
            public int ThisSectorStartPoint;
            public int ThisSectorPoints;
            public int ThisSectorBytes;
            public uint Key;
            public UInt16[] DACData;

            public OCTGen2DACTableSectorClass()
            {
            }

            public OCTGen2DACTableSectorClass(int Points)
            {
                SetPoints(Points);
            }

            public OCTGen2DACTableSectorClass(byte[] BA)
            {
                FromByteArray(BA);
            }

            /// <summary>
            /// Reads the 32-byte header, clamps negative byte and point counts to zero, then
            /// allocates and reads ThisSectorPoints × 5 words. TotalSectors, ThisSector and
            /// ThisSectorStartPoint are kept as read. An array too short for the header or for the
            /// stated points throws EndOfStreamException.
            /// </summary>
            public void FromByteArray(byte[] BA)
            {
                int j;
                BinaryReader br = new BinaryReader(new System.IO.MemoryStream(BA));
                TotalBytes = br.ReadInt32();
                TotalSectors = br.ReadInt32();
                TotalPoints = br.ReadInt32();
                ThisSector = br.ReadInt32();
                ThisSectorStartPoint = br.ReadInt32();
                ThisSectorPoints = br.ReadInt32();
                ThisSectorBytes = br.ReadInt32();
                Key = br.ReadUInt32();
                if (ThisSectorPoints < 0)
                    ThisSectorPoints = 0;
                if (TotalBytes < 0)
                    TotalBytes = 0;
                if (TotalPoints < 0)
                    TotalPoints = 0;
                if (ThisSectorPoints < 0)
                    ThisSectorPoints = 0;
                if (ThisSectorBytes < 0)
                    ThisSectorBytes = 0;
                // Called after clamping, so a negative point count never reaches the array
                // allocation.
                SetPoints(ThisSectorPoints);
                for (j = 0; j < ThisSectorPoints * 5; j++)
                    DACData[j] = br.ReadUInt16();
            }

            /// <summary>
            /// Writes the layout FromByteArray reads, counting words from ThisSectorPoints rather
            /// than DACData.Length. For example, 100 points give 32 + 100 × 5 × 2 = 1032 bytes, and
            /// ms.ToArray returns exactly the bytes written.
            /// </summary>
            public byte[] ToByteArray()
            {
                int i;
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(TotalBytes);
                bw.Write(TotalSectors);
                bw.Write(TotalPoints);
                bw.Write(ThisSector);
                bw.Write(ThisSectorStartPoint);
                bw.Write(ThisSectorPoints);
                bw.Write(ThisSectorBytes);
                bw.Write(Key);

                for (i = 0; i < ThisSectorPoints * 5; i++)
                    bw.Write(DACData[i]);

                return ms.ToArray();
            }

            /// <summary>
            /// Interleaves points StartingPoint to StartingPoint + Points - 1 of the full table as
            /// Filter, Pullin, SOA, Pump and a trigger word; those indexes must exist in all six
            /// source arrays.
            /// </summary>
            public void CopyPointsFromFullDACTable(OCTGen2DACTableClass FullDACTable, int StartingPoint, int Points)
            {
                int i, j = 0;

                SetPoints(Points);
                for (i = 0; i < Points; i++)
                {
                    DACData[j++] = FullDACTable.Filter[i + StartingPoint];
                    DACData[j++] = FullDACTable.Pullin[i + StartingPoint];
                    DACData[j++] = FullDACTable.SOA[i + StartingPoint];
                    DACData[j++] = FullDACTable.Pump[i + StartingPoint];
                    // The fifth word starts at zero because SetPoints has just allocated the
                    // array. A nonzero sweep trigger adds 1 and a nonzero blanking trigger adds 2,
                    // so both give 3 and neither gives 0.
                    if (FullDACTable.SweepTrigger[i + StartingPoint] != 0)
                        DACData[j]++;
                    if (FullDACTable.BlankingTrigger[i + StartingPoint] != 0)
                        DACData[j] += 2;
                    // Moves past the trigger word whether or not a flag was set, keeping five
                    // words per point.
                    j++;
                }
            }

            /// <summary>
            /// Sets the point count and allocates a new zeroed array of five words per point,
            /// discarding earlier data.
            /// </summary>
            public void SetPoints(int Points)
            {
                ThisSectorPoints = Points;
                DACData = new UInt16[Points * 5];
            }
        }

        /// <summary>
        /// Reads a 24-byte table of contents made of six little-endian Int32 values in declared
        /// order: Key, Bytes, Sectors, NumberofPoints, Speed, FastOrSlow. The values are not
        /// validated.
        /// </summary>
        private class OCTGen2DACTableOfContentsClass
        {
            public int Key;
            public int Bytes;
            public int Sectors;
            public int NumberofPoints;
            public int Speed;
            public int FastOrSlow;

            public OCTGen2DACTableOfContentsClass()
            {
            }

            public OCTGen2DACTableOfContentsClass(byte[] BA)
            {
                FromByteArray(BA);
            }

            public void FromByteArray(byte[] BA)
            {
                BinaryReader br = new BinaryReader(new System.IO.MemoryStream(BA));
                Key = br.ReadInt32();
                Bytes = br.ReadInt32();
                Sectors = br.ReadInt32();
                NumberofPoints = br.ReadInt32();
                Speed = br.ReadInt32();
                FastOrSlow = br.ReadInt32();
            }
        }

        /// <summary>
        /// Named integer settings for the FPGA, in a list the constructor creates empty.
        /// </summary>
        public class FPGASettingsClass
        {
            public List<IntScanSetting> IntScanSettings;

            public FPGASettingsClass()
            {
                this.IntScanSettings = new List<IntScanSetting>();
            }
        }

        /// <summary>
        /// Named float, int and bool settings, each in a list created empty.
        /// </summary>
        public class DAQSettingsClass
        {
            public List<FloatScanSetting> FloatScanSettings;
            public List<IntScanSetting> IntScanSettings;
            public List<BoolScanSetting> BoolScanSettings;

            public DAQSettingsClass()
            {
                this.FloatScanSettings = new List<FloatScanSetting>();
                this.IntScanSettings = new List<IntScanSetting>();
                this.BoolScanSettings = new List<BoolScanSetting>();
            }
        } 

        /// <summary>
        /// A name and float value pair with get and set properties; the parameterless constructor
        /// gives an empty name and 0.
        /// </summary>
        public class FloatScanSetting
        {
            private string _fieldName;
            private float _val; 

            public FloatScanSetting()
            {
                _fieldName = "";
                _val = 0; ;
            }

            public FloatScanSetting(string fieldname, float floatVal)
            {
                _fieldName = fieldname;
                _val = floatVal;
            }

            public string FieldName
            {
                get { return _fieldName; }
                set { _fieldName = value; }
            }

            public float val
            {
                get { return _val ; }
                set { _val = value; }
            }

        }

        /// <summary>
        /// The int counterpart of FloatScanSetting, defaulting to an empty name and 0.
        /// </summary>
        public class IntScanSetting
        {
            private string _fieldName;
            private int _val;

            public IntScanSetting()
            {
                _fieldName = "";
                _val = 0; ;
            }

            public IntScanSetting(string fieldname, int intVal)
            {
                _fieldName = fieldname;
                _val = intVal;
            }

            public string FieldName
            {
                get { return _fieldName; }
                set { _fieldName = value; }
            }

            public int val
            {
                get { return _val; }
                set { _val = value; }
            }
        }

        /// <summary>
        /// The bool counterpart, defaulting to an empty name and false.
        /// </summary>
        public class BoolScanSetting
        {
            private string _fieldName;
            private bool _val;

            public BoolScanSetting()
            {
                _fieldName = "";
                _val = false;
            }

            public BoolScanSetting(string fieldname, bool boolVal)
            {
                _fieldName = fieldname;
                _val = boolVal;
            }

            public string FieldName
            {
                get { return _fieldName; }
                set { _fieldName = value; }
            }

            public bool val
            {
                get { return _val; }
                set { _val = value; }
            }
        }

        /// <summary>
        /// The same three empty lists as DAQSettingsClass, kept as a separate type.
        /// </summary>
        public class AllScanSettingsClass
        {
            public List<FloatScanSetting> FloatScanSettings;
            public List<IntScanSetting> IntScanSettings;
            public List<BoolScanSetting> BoolScanSettings;

            public AllScanSettingsClass()
            {
                this.FloatScanSettings = new List<FloatScanSetting>();
                this.IntScanSettings = new List<IntScanSetting>();
                this.BoolScanSettings = new List<BoolScanSetting>();
            }
        } 

        /// <summary>
        /// Float and int setting lists, created empty.
        /// </summary>
        public class ModuleSettingsClass
        {
            public List<FloatScanSetting> ModuleSettingsFloat;
            public List<IntScanSetting> ModuleSettingsInt;
            public ModuleSettingsClass()
            {
                ModuleSettingsFloat = new List<FloatScanSetting>();
                ModuleSettingsInt = new List<IntScanSetting>();

            }
        }

        /// <summary>
        /// Unsigned counters and CCD statistics, all zero on creation.
        /// </summary>
        public class ZeroPacketErrorDataClass
        {
            public uint TotalCommands;
            public uint TotalErrors;
            public uint ZeroPacketError1Count;
            public uint ZeroPacketError2Count;
            public uint FirmwareAllZeroPacketErrors;
            public uint CCDMin;
            public uint CCDMax;
            public uint FirmwareZeroPacketErrorsatData;
            public uint FirmwareZeroPacketErrorsatHeader;
            public uint CCDAverage;
        }
        /// <summary>
        /// Handler signatures used by the control. Most pair a sender with their own argument
        /// object; the connect, disconnect, scan-complete and init-complete handlers take no
        /// arguments.
        /// </summary>
        public delegate void DAQEventHandler(object sender, DAQEventArgs e);
        public delegate void DAQHeartbeatHandler(object sender, DAQHeartbeatArgs e);
        public delegate void FPGASectionSentHandler(object sender, FPGASectionsSentArgs e);
        public delegate void FirmwareDownloadMessageHandler(object sender, FirmwareDownloadMessageArgs e);
        public delegate void Gen2FPGADownloadMessageHandler(object sender, FirmwareDownloadMessageArgs e);
        public delegate void OCTDeviceConnectHandler();
        public delegate void OCTDeviceConnectOrDisconnectHandler();
        public delegate void OCTDeviceDisconnectHandler();
        private delegate void OnGen2DataReceivedDelegate(object sender, EndpointDataEventArgs e);
        public delegate void PacketSentHandler(object sender, PacketsSentArgs e);
        public delegate void RS232ScanCompleteHandler();
        public delegate void RS232ScanProgressHandler(object sender, RS232ScanProgressArgs e);
        public delegate void SocketConnectHandler(object sender, SocketConnectArgs e);
        internal delegate void USBDeviceConnectHandler();
        internal delegate void USBDeviceDisconnectHandler();
        internal delegate void USBDeviceStartConnectDisconnectHandler();
        public delegate void USBInitCompleteHandler();
        private delegate void UsbGen2ErrorEventDelegate(object sender, UsbError e);
        /// <summary>
        /// Created with an initial and maximum count of 1, so it has at most one holder at a time.
        /// Because it is static, it is shared by every ValvoVan instance in the process.
        /// </summary>
        private static Semaphore DeviceConnectMutex = new Semaphore(1, 1);
        /// <summary>
        /// A second one-holder semaphore, separate from DeviceConnectMutex, so the two can be held
        /// independently.
        /// </summary>
        private static Semaphore StringOfCommandsSemaphore = new Semaphore(1, 1);



        /// <summary>
        /// Returns true when the device at DeviceNum is ready: a USB device object exists, a serial
        /// port is open or opens, or the type is network or RS232 passthrough. A negative or
        /// out-of-range index returns false without changing ConnectedDeviceIndex, and any
        /// connection type not listed in the switch also returns false.
        /// </summary>
        public bool ConnectToOCTDevice(int DeviceNum)
        {
            string ErrorMessage = "";
            if (DeviceNum < 0)
                return false;

            // close rs232 from previously if there was one
            if (DeviceNum < ConnectedDevices.Count)
            {

                if (DeviceNum >= ConnectedDevices.Count)
                    return false;

                // The port closed is that of the device chosen before, while it is still listed.
                if (this.ConnectedDeviceIndex != DeviceNum && this.ConnectedDeviceIndex < ConnectedDevices.Count)
                {
                    switch (ConnectedDevices[this.ConnectedDeviceIndex].ConnectionType)
                    {
                        case CONNECTION_TYPE.RS232:
                            if (ConnectedDevices[this.ConnectedDeviceIndex].SP != null)
                                ConnectedDevices[this.ConnectedDeviceIndex].SP.Close();
                            break;
                        default:
                            break;
                    }
                    // connection has changed since the last time.
                }

                // The index is recorded before the connection is attempted, so it names DeviceNum
                // even when this call returns false.
                this.ConnectedDeviceIndex = DeviceNum;

                switch (ConnectedDevices[DeviceNum].ConnectionType)
                {
                    // USB devices succeed only when a USB device object already exists. That
                    // object gets this control as parent and is hooked, once, to the removal handler.
                    case CONNECTION_TYPE.USB:
                    case CONNECTION_TYPE.USB_GEN_2:

                        if (CurrentlyConnectedOCTUSBDevice != null)
                        {
                            CurrentlyConnectedOCTUSBDevice.SetParent(this);
                            CurrentlyConnectedOCTUSBDevice.OnDeviceRemoved -= this.OCTDevice_OnDeviceRemoved;
                            CurrentlyConnectedOCTUSBDevice.OnDeviceRemoved += this.OCTDevice_OnDeviceRemoved;
                            return true;
                        }
                        else
                            return false;
                    // Network and passthrough entries need no setup here and report success at
                    // once.
                    case CONNECTION_TYPE.NETWORK:
                        return true;
                    case CONNECTION_TYPE.RS232:
                        if (ConnectedDevices[DeviceNum].SP == null)
                            return false;

                        // A port that is already open keeps its current settings and counts as
                        // connected.
                        if (ConnectedDevices[DeviceNum].SP.IsOpen == false)
                        {
                            // to be sure, close it just in case
                            ConnectedDevices[DeviceNum].SP.Close();

                            // Sets 115200 baud, no parity, 8 data bits, one stop bit and no
                            // handshake, with 500 ms read and write timeouts.
                            ConnectedDevices[DeviceNum].SP.BaudRate = 115200;
                            ConnectedDevices[DeviceNum].SP.Parity = Parity.None;
                            ConnectedDevices[DeviceNum].SP.DataBits = 8;
                            ConnectedDevices[DeviceNum].SP.StopBits = StopBits.One;
                            ConnectedDevices[DeviceNum].SP.Handshake = Handshake.None;
                            ConnectedDevices[DeviceNum].SP.WriteTimeout = 500;
                            ConnectedDevices[DeviceNum].SP.ReadTimeout = 500;

                            ConnectedDevices[DeviceNum].SP.PortName = ConnectedDevices[DeviceNum].SP.PortName;
                            // A port that does not open cannot be connected; its message goes to the log.
                            if (OpenSerialPort(ConnectedDevices[DeviceNum].SP.PortName, ConnectedDevices[DeviceNum].SP, ref ErrorMessage) != 0)
                            {
                                DebugLog.WriteToDebugLog(ErrorMessage);
                                return false;
                            }
                        }
                        return true;
                    case CONNECTION_TYPE.RS232_PASSTHROUGH:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Disposes the components container only on an explicit dispose, then lets UserControl
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the components container that Dispose releases and sets font-based auto-scaling.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
