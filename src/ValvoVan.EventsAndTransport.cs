/*
 * Defines the numeric codes used on the wire, and the part of the ValvoVan control that raises its
 * events, moves bytes over USB, the network DAQ or RS232, frames commands and keeps the list of
 * connected devices. SendCommand drives one exchange. It sends a checksummed header through
 * SendCommandHeader and any payload through SendData, which splits it into packets acknowledged by
 * sync packets. It then reads a response header with ReadResonseHeader and the reply payload with
 * ReadData. Every byte goes through Write and Read, which choose the transport from
 * ConnectedDevices[ConnectedDeviceIndex]. SendCommand resets the LastCommand_ counters, SendData
 * fills them and GetLastCommandInfo reports them. The constructor creates the mutexes before it
 * attaches the USB connect and disconnect handlers, which rebuild the device list through
 * ProcessConnect and ProcessDisconnect.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.IO.Ports;
using USBClassLibrary;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Diagnostics;
using System.Net.Sockets;

namespace ValvoVan
{
    #region Definitions


    /// <summary>
    /// Erase targets carry explicit values, so the numbers rather than the member order must stay
    /// stable; 100 and 101 sit apart from the contiguous 0 to 4 range of single targets.
    /// </summary>
    public enum FLASH_ERASE_TYPE : uint 
    {
        MICROBLAZE = 0,
        MICROBLAZE_FPGA = 1,
        MICROBLAZE_FPGA_FPGA2_X64 = 2,
        EXTERNAL_BOOT_SIGNAL_FLASH_MEMORY_A = 3,
        EXTERNAL_BOOT_SIGNAL_FLASH_MEMORY_B = 4,
        ALL_FLASH_MEMORIES = 100,
        CLEAR_PCIE_FLAG = 101
    };

    /// <summary>
    /// Implicit numbering gives ERASE 0, WRITE 1 and READ 2; inserting a member before READ would
    /// shift the value of every member after it.
    /// </summary>
    public enum FLASH_ACCESS_OPERATION : UInt32
    {
        ERASE = 0,
        WRITE,
        READ
    };

    /// <summary>
    /// NOR is 0 and SPI follows as 1 by implicit numbering.
    /// </summary>
    public enum FLASH_TYPE
    {
        NOR = 0,
        SPI
    };

    public enum FLASH_ID : UInt16 
    {
        NOR_BOOT = 0, // migrating away from this terminology; 
        NOR_A    = 0, // these map to the same thing since we don't want to break existing code referring to NOR_BOOT
        /// <summary>
        /// Because NOR_A and NOR_BOOT share the value 0, Enum.GetName or ToString on that value may
        /// return either name, so code should compare values rather than names.
        /// </summary>
        NOR_B    = 1,
        SPI_C    = 2
    };

    /// <summary>
    /// READ is 0 and WRITE is 1 by implicit numbering on a UInt32 base.
    /// </summary>
    public enum READ_WRITE_REGISTER_OPERATION : UInt32
    {
        READ = 0,
        WRITE
    };


    /// <summary>
    /// LITTLE is 0 and BIG is 1 by implicit numbering.
    /// </summary>
    public enum ENDIAN_TYPE : UInt32
    {
        LITTLE = 0,
        BIG
    };

    /// <summary>
    /// Error codes in these enums are plain numbers and some repeat across types: 2805 here is also
    /// FPGA_WRITE_ERROR_TYPE.REG_ARGS_NOT_FOUND, so a code on its own does not tell which enum
    /// produced it.
    /// </summary>
    public enum REGISTER_WRITE_ERROR_TYPE : UInt32
    {
        REGISTER_AT_DESTINATION_WASNT_FOUND = 2301,
        REGISTER_WRITE_ABORTED_BY_USER = 2304,
        REG_ARGS_NOT_FOUND_NEXT_REG_HAD_NO_EQUALS = 2805
    };

    public enum SRAM_ERROR_TYPE : UInt32
    {
        CANT_READ_FROM_SRAM = 2401
    };

    /// <summary>
    /// 2007 also appears in FLASH_ERASE_ERROR_TYPE and 2501 in SRAM_WRITE_ERROR_TYPE, and 1008 lies
    /// outside the 25xx range of the other members here.
    /// </summary>
    public enum FLASH_WRITE_ERROR_TYPE : UInt32
    {
        TOO_MANY_TRIED_TO_WRITE_TO_SRAM = 2501,
        DATA_RECIEVED_DOESNT_MATCH_EXPECTED = 2007,
        MICROBLAZE_TOO_MANY_TRIED_TO_WRITE_TO_FLASH = 1008,
        FLASH_WRITE_ABORTED_BY_USER = 2503        
    };

    /// <summary>
    /// 1010 sits outside the 26xx range of the other members, and 2007 has the same value as
    /// FLASH_WRITE_ERROR_TYPE.DATA_RECIEVED_DOESNT_MATCH_EXPECTED.
    /// </summary>
    public enum FLASH_ERASE_ERROR_TYPE : UInt32
    {
        TOO_MANY_TRIED_TO_ERASE_FLASH = 2601,
        MICROBLAZE_TOO_MANY_TRIED_TO_ERASE_FLASH = 1010,
        DATA_RECIEVED_DOESNT_MATCH_EXPECTED = 2007,
        FLASH_ERASE_ABORTED_BY_USER = 2603
    };


    public enum READ_DEMO_SPECTRUM_ERROR_TYPE : UInt32
    {
        DEMO_SPECTRUM_READ_ABORTED_BY_USER = 2702
    };

    public enum FPGA_WRITE_ERROR_TYPE : UInt32
    {
        TOO_MANY_TRIED_TO_WRITE_TO_FPGA = 2801,
        ARGS_FOR_REG_WRONG_LENGTH = 2804,
        REG_ARGS_NOT_FOUND = 2805,
        REG_ARGS_NOT_AFTER_A_BLANK = 2806,
        WRITE_ABORTED_BY_USER = 2808,
        SECTION_NAMES_TOO_LONG = 2809
    };

    public enum FPGA_READ_ERROR_TYPE : UInt32
    {
        FPGA_READ_ABORTED_BY_USER = 2906
    };

    public enum FPGA_SAVE_VALUES_ERROR_TYPE : UInt32
    {
        TOO_MANY_TRIED_TO_WRITE_FPGA_TO_FLASH = 3001,
        TOO_MANY_TRIED_TO_READ_FPGA_DATA = 3002,
        FLASH_GETTING_FPGA_FROM_WASNT_FPGA_CORRUPTED = 3004,
        THERE_WASNT_ENOUGH_ROOM_IN_THE_EXPECTED_FLASH_SECTION = 3005,
        SAVING_ABORTED_BY_USER = 3007
    };

    public enum BASELINING_ERROR_TYPE : UInt32
    {
        TOO_MANY_TRIED_TO_BASELINE = 3101,
        BASELINING_ABORTED_BY_USER = 3105
    };

    public enum SRAM_WRITE_ERROR_TYPE : UInt32
    {
        TOO_MANY_TRIED_TO_WRITE_TO_SRAM = 2501,
        WRITE_TO_SRAM_ABORTED_BY_USER = 2504
    };

    /// <summary>
    /// Numeric command codes that go into a header's u32_Command field; members are not in numeric
    /// order (61 comes before 60 and 10001 sits among the 20xx codes), so values must be read from
    /// the explicit numbers.
    /// </summary>
    public enum COMMAND : UInt32
    {
        NOP = 0,
        BOOT_FPGA_FROM_MULTIBOOT_FLASH = 1,
        WRITE_REGISTER = 2,
        READ_REGISTER = 3,
        READ_RAW_CHANNEL = 4,
        READ_SINGLE_CHANNEL = 5,
        READ_TEMPERATURES = 6,
        READ_STATUS_REGISTERS = 7,
        READ_ADC_REFERENCE_VOLTAGES = 8,
        PULSE_A_TRIGGER_LINE = 9,
        START_SCAN = 10,
        STOP_SCAN = 11,
        SET_TRIGGER_PERIOD = 12,
        READ_TRIGGER_PERIODS = 13,
        SET_DAQ_BUFFER_PARAMS = 20,
        START_DAQ_READ = 21,
        WRITE_DAC_VALUES = 30,
        READ_DAC_VALUES = 31,
        WRITE_INDIVIDUAL_DAC_VALUES = 32,
        READ_INDIVIDUAL_DAC_VALUES = 33,
        SAVE_VALUES_TO_FPGA_REGISTERS = 40,
        WRITE_PACKET = 50,
        READ_PACKET = 51,
        SEND_DEMO_SPECTRUM = 52,
        READ_DEMO_SPECTRUM = 53,
        ERASE_FLASH = 54,
        WRITE_FLASH = 55,
        READ_FLASH = 56,
        READ_PACKET_AND_DACS = 61,
        START_DAC_DATA_RECALCULATION = 60,
        WRITE_READER_REGISTER = 2001,
        READ_READER_REGISTER = 2002,
        READ_TIVAC_STATUS = 2003,
        EXPOSURE_CONTROL = 2004,
        READ_ID = 10001,
        SET_USB_CONNECTION_PEAK_VELOCITY = 2007,
        SET_BPF = 2010,
        GETBUILDINFO = 2011,
        /// <summary>
        /// SendCommand compares the outgoing u32_Command with this value and returns straight after
        /// sending, without reading a response header.
        /// </summary>
        REBOOT = 122, 
        STREAM_GAIN_CONTROL = 2008,
        STREAM_GAIN_STORE   = 2009,
        PD_READ_VALUE = 2013,
        PD_PID_COEFS  = 2012,
        READ_CALIBRATION_POINT = 2014,
        RECALCULATE_CALIBRATION = 2015,
        TRIGGER_CONTROL = 2016,
        READ_LATEST_CALIBRATION_VALUES = 2017,
        CALIBRATION_LOAD_SAVE = 2018,
        READ_CALIBRATION_MAX_PERIODS = 2019,
        CALIBRATION_OP_POINT_SAVE = 2020,
        RUN_AT_SWEEP_RATE = 2021,
        BOOT_FPGA_FROM_FLASH = 2026,
        WRITE_BULK_SRAM = 2041,
        READ_BULK_SRAM = 2042,
        GET_SRAM_SIZE = 2043,
        WRITE_SRAM_TO_EXTERNAL_FLASH = 2045,
        WRITE_REGISTERS_FROM_STRING = 2046,
        READ_EXPECTED_SCAN_RATE = 2047,
        SET_STATUS_INTERVAL = 2048,
        START_DAQ_BURST = 2050,
        SEND_INTERFACE_ADDRESS = 2051,
        EXTERNAL_CLOCK_CONTROL = 2052,
        READ_EXTERNAL_CLOCK_CONTROL = 2053,
        UDP_SET_TX_HEADER = 2054,
        ENABLE_RATE_BASED_TIMEOUT = 2055,
        LED_START_STOP = 2056,
        READ_BUILD_VERSIONS = 2057,
        SET_DHCP_MODE_AND_ADDRESS  = 2058,
        BISTRIP_STATUS_AND_TEST_PATTERN = 2059
    };
    #endregion

    public partial class ValvoVan : System.Windows.Forms.UserControl, IValvoVan
    {
        #region UserControl Events

        /// <summary>
        /// The connect, disconnect, combined and USB-init events are raised with no arguments; the
        /// others pass this control as sender together with an args object.
        /// </summary>
        public event OCTDeviceConnectOrDisconnectHandler OCTDeviceConnectOrDisconnectEvent;
        public event OCTDeviceConnectHandler OCTDeviceConnectEvent;
        public event OCTDeviceDisconnectHandler OCTDeviceDisconnectEvent;
        public event PacketSentHandler PacketSentEvent;
        public event FPGASectionSentHandler FPGASectionSentEvent;
        public event DAQEventHandler DAQEvent;
        public event DAQHeartbeatHandler DAQHeartbeatEvent;
        public event SocketConnectHandler SocketConnectEvent;
        public event USBInitCompleteHandler USBInitCompleteEvent;
        public event RS232ScanCompleteHandler RS232ScanCompleteEvent;
        public event RS232ScanProgressHandler RS232ScanProgressEvent;
        public event FirmwareDownloadMessageHandler FirmwareDownloadMessageEvent;
        public event Gen2FPGADownloadMessageHandler Gen2FPGADownloadMessageEvent;

        /// <summary>
        /// Each raiser tests its event for null before invoking it, so raising an event that has no
        /// subscribers does nothing.
        /// </summary>
        internal virtual void OnUSBInitComplete()
        {
            if (USBInitCompleteEvent != null)
            {
                USBInitCompleteEvent();
            }
        }
        /// <summary>
        /// The combined connect-or-disconnect event fires only after OCTDeviceConnectEvent, and
        /// only when that event has a subscriber; with none, neither event is raised from here.
        /// </summary>
        internal virtual void OnOCTDeviceConnect()
        {
            if (OCTDeviceConnectEvent != null)
            {
                OCTDeviceConnectEvent();
                OnOCTDeviceConnectOrDisconnect();
            }
        }
        /// <summary>
        /// As with connect, the combined event is raised only when OCTDeviceDisconnectEvent has a
        /// subscriber.
        /// </summary>
        internal virtual void OnOCTDeviceDisconnect()
        {
            if (OCTDeviceDisconnectEvent != null)
            {
                OCTDeviceDisconnectEvent();
                OnOCTDeviceConnectOrDisconnect();
            }
        }
        internal virtual void OnOCTDeviceConnectOrDisconnect()
        {            
            if (OCTDeviceConnectOrDisconnectEvent != null)
            {
                OCTDeviceConnectOrDisconnectEvent();
            }
        }
        /// <summary>
        /// SendData calls this once after each acknowledged packet and once more with Done set when
        /// a transfer completes.
        /// </summary>
        internal virtual void OnPacketSent(PacketsSentArgs e)
        {
            if (PacketSentEvent != null)
            {
                PacketSentEvent(this, e);
            }
        }
        internal virtual void OnFPGASectionSent(FPGASectionsSentArgs e)
        {
            if (FPGASectionSentEvent != null)
            {
                FPGASectionSentEvent(this, e);
            }
        }
        internal virtual void OnFirmwareDownloadMessage(FirmwareDownloadMessageArgs e)
        {
            if (FirmwareDownloadMessageEvent != null)
            {
                FirmwareDownloadMessageEvent(this, e);
            }
        }

        /// <summary>
        /// The Gen2 FPGA download event reuses FirmwareDownloadMessageArgs for its payload.
        /// </summary>
        internal virtual void OnGen2FPGADownloadMessage(FirmwareDownloadMessageArgs e)
        {
            if (Gen2FPGADownloadMessageEvent != null)
            {
                Gen2FPGADownloadMessageEvent(this, e);
            }
        }

        internal virtual void OnDAQEvent(DAQEventArgs e)
        {
            if (DAQEvent != null)
            {
                DAQEvent(this, e);
            }
        }
        internal virtual void OnDAQHeartbeat(DAQHeartbeatArgs e)
        {
            if (DAQHeartbeatEvent != null)
            {
                DAQHeartbeatEvent(this, e);
            }
        }
        internal virtual void OnSocketConnect(SocketConnectArgs e)
        {
            if (SocketConnectEvent != null)
            {
                SocketConnectEvent(this, e);
            }
        }

        internal virtual void OnRS232ScanProgress(RS232ScanProgressArgs e)
        {
            if (RS232ScanProgressEvent != null)
            {
                RS232ScanProgressEvent(this, e);
            }
        }
        #endregion

        private string LastDebugString = "";

        /// <summary>
        /// Scratch arrays allocated once for each control instance, with fixed lengths of 20 and 40
        /// entries.
        /// </summary>
        private uint[] StatusArray = new uint[20];
        private uint[] RawVals = new uint[40];
        private float[] SingleVals = new float[40];
        private string[] ChannelNames = new string[40];
        private uint[] RegVals = new uint[40];
        private string[] RegNames = new string[40];

        IFirmwareUpdate firmwareUpdate = new FirmwareUpdate();

        private List<USBClass.DeviceProperties> ListOfUSBDeviceProperties = new List<USBClass.DeviceProperties>();

        internal List<OCTDevice> RS232ConnectedDevices = new List<OCTDevice>();

        /// <summary>
        /// The same log object is passed to every BeldevioOCTUSBDevice the constructor creates, so
        /// the USB layer and this control write to one log.
        /// </summary>
        private DebugLog_Class DebugLog = new DebugLog_Class("ValvoVan ", DebugLogLocation.APP_DATA);


        /// <summary>
        /// A single network DAQ object serves NETWORK devices and RS232 passthrough devices hosted
        /// on the network in both Write and Read.
        /// </summary>
        internal BeldevioOCTDAQDevice ConnectedDAQDevice = new BeldevioOCTDAQDevice();
        /// <summary>
        /// Indexed by ConnectedDeviceIndex; Write, Read and SendCommand return NO_DEVICE_PRESENT
        /// when that index is not below Count. EraseAllConnectedDevices and EraseOneDeviceType
        /// prune it.
        /// </summary>
        public List<OCTDevice> ConnectedDevices = new List<OCTDevice>();
        /// <summary>
        /// Both start as true; the constructor then overwrites them with the registry value named
        /// CloseAfterEveryCommand, with true as the default.
        /// </summary>
        internal bool CloseAfterEveryCommand = true;
        internal bool CloseAfterEveryCommandReg = true;

        #region Module Setting

        /// <summary>
        /// Wraps the array-based overload. It clears both lists, lets the overload fill 50-slot
        /// arrays and two counts, then copies the first Count name and value pairs into typed
        /// entries. A count above 50 returns ERROR_READING_SCAN_SETTINGS before any copy, because
        /// indexing past the arrays would throw, and leaves the lists empty. Otherwise the
        /// overload's return code is passed back, even when it is nonzero, after whatever it
        /// reported has been copied.
        /// </summary>
        public UInt32 GetModuleSettings(ref ModuleSettingsClass ModuleSettings)
        {
            UInt32 ret;
            int i;
            UInt32 FloatsReturned = 0;
            UInt32 IntsReturned = 0;
            float[] FloatArray = new float[50];
            int[] IntArray = new int[50];
            string[] FloatNames = new string[50];
            string[] IntNames = new string[50];
            ModuleSettings.ModuleSettingsFloat.Clear();
            ModuleSettings.ModuleSettingsInt.Clear();
            ret = GetModuleSettings(ref FloatsReturned, ref IntsReturned, ref FloatArray, ref IntArray, ref FloatNames, ref IntNames);
            if (FloatsReturned > 50)
            {
                return Host_Error_Codes.ERROR_READING_SCAN_SETTINGS;
            }
            if (IntsReturned > 50)
            {
                return Host_Error_Codes.ERROR_READING_SCAN_SETTINGS;
            }
            for (i = 0; i < FloatsReturned; i++)
            {
                ModuleSettings.ModuleSettingsFloat.Add(new FloatScanSetting(FloatNames[i], FloatArray[i]));
            }
            for (i = 0; i < IntsReturned; i++)
            {
                ModuleSettings.ModuleSettingsInt.Add(new IntScanSetting(IntNames[i], IntArray[i]));
            }
            return ret;
        }

        #endregion

        #region OCT Connection
        /// <summary>
        /// Thread.Sleep is called only for positive values, so every OCTSleep(0) below returns at
        /// once without giving up the thread's time slice.
        /// </summary>
        private void OCTSleep(int milliseconds)
        {
            if (milliseconds > 0)
            {
                Thread.Sleep(milliseconds);
            }
        }
        //kind of a corruption of Windows time measurement but it will keep us off of the mutex
        private void OCTSleepTicks(int ticks)
        {
            // Spins on Stopwatch ticks, each 1/Stopwatch.Frequency seconds long, so the wall time
            // for a given count depends on the machine's timer frequency; the thread stays busy
            // for the whole wait instead of sleeping.
            Stopwatch ElapsedTickStopWatch = new Stopwatch();

            ElapsedTickStopWatch.Reset();
            ElapsedTickStopWatch.Start();

            while(ElapsedTickStopWatch.ElapsedTicks < ticks)
            {
                //Just let the ticks elapse
            }

        }

        #endregion

        #region Low Level Send and Read



        /// <summary>
        /// Sends BytesToWrite bytes of ByteBuffer starting at StartIndex over the selected device's
        /// transport. USB and USB_GEN_2 go to the USB object, NETWORK goes to the DAQ object, RS232
        /// goes to that device's serial port, and RS232 passthrough goes to whichever host type the
        /// entry names. A passthrough host other than USB or NETWORK, or a connection type not
        /// listed, writes nothing and returns 0. Otherwise the result is the transport's status,
        /// with 0 meaning success.
        /// </summary>
        private UInt32 Write(ref byte[] ByteBuffer, UInt32 BytesToWrite, UInt32 StartIndex, bool WritesToFlash)
        {
            if (ConnectedDeviceIndex >= ConnectedDevices.Count)
            {
                return Host_Error_Codes.NO_DEVICE_PRESENT;
            }
            CONNECTION_TYPE ThisDeviceConnectionType = ConnectedDevices[ConnectedDeviceIndex].ConnectionType;
            UInt32 WriteRet = 0;

            switch(ThisDeviceConnectionType)
            {
                case CONNECTION_TYPE.USB:
                case CONNECTION_TYPE.USB_GEN_2:
                    // Only the USB path receives WritesToFlash; the network and serial paths take
                    // no such flag.
                    WriteRet = CurrentlyConnectedOCTUSBDevice.Write(ref ByteBuffer, BytesToWrite, StartIndex, WritesToFlash);
                    break;
                case CONNECTION_TYPE.NETWORK:
                    WriteRet = ConnectedDAQDevice.Write(ref ByteBuffer, BytesToWrite, StartIndex); //pass in BytesToWrite and StartIndex for interest in the future
                    break;
                case CONNECTION_TYPE.RS232_PASSTHROUGH:

                    uint PassThrough_HostDeviceNum = ConnectedDevices[ConnectedDeviceIndex].PassThrough_HostDeviceNum;
                    CONNECTION_TYPE PassThrough_HostDeviceType = ConnectedDevices[ConnectedDeviceIndex].PassThrough_HostDeviceType;
                    switch(PassThrough_HostDeviceType)
                    {
                        case CONNECTION_TYPE.USB:
                            WriteRet = CurrentlyConnectedOCTUSBDevice.Write(ref ByteBuffer, BytesToWrite, StartIndex, WritesToFlash);
                            break;
                        case CONNECTION_TYPE.NETWORK:
                            WriteRet = ConnectedDAQDevice.Write(ref ByteBuffer, BytesToWrite, StartIndex); //pass in BytesToWrite and StartIndex for interest in the future
                            break;
                    }
                    break;
                case CONNECTION_TYPE.RS232:
                    WriteRet = RS232Write(ConnectedDevices[ConnectedDeviceIndex].SP, ref ByteBuffer, BytesToWrite, StartIndex);
                    break;
            }
            return WriteRet;
        }

        /// <summary>
        /// Counterpart of Write for receiving: fills ByteBuffer from StartIndex with BytesToRead
        /// bytes within Timeout, using the same routing by connection type and passthrough host.
        /// The USB read takes the count and a debug string by ref, and the string is not used
        /// afterwards. An unrouted type reads nothing and returns 0.
        /// </summary>
        private UInt32 Read(ref byte[] ByteBuffer, int BytesToRead, int StartIndex, int Timeout)
        {
            string DebugString = "";
            if (ConnectedDeviceIndex >= ConnectedDevices.Count)
            {
                return Host_Error_Codes.NO_DEVICE_PRESENT;
            }
            CONNECTION_TYPE ThisDeviceConnectionType = ConnectedDevices[ConnectedDeviceIndex].ConnectionType;
    
            UInt32 ReadRet = 0;
            switch(ThisDeviceConnectionType)
            {
                case CONNECTION_TYPE.USB:
                case CONNECTION_TYPE.USB_GEN_2:
                    ReadRet = CurrentlyConnectedOCTUSBDevice.Read(ref ByteBuffer, ref BytesToRead, StartIndex, Timeout, ref DebugString, false);
                    break;
                case CONNECTION_TYPE.NETWORK:
                    ReadRet = ConnectedDAQDevice.Read(ref ByteBuffer, BytesToRead, StartIndex, Timeout); //pass in BytesToWrite and StartIndex for interest in the future
                    break;

                case CONNECTION_TYPE.RS232_PASSTHROUGH:
                    uint PassThrough_HostDeviceNum = ConnectedDevices[ConnectedDeviceIndex].PassThrough_HostDeviceNum;
                    CONNECTION_TYPE PassThrough_HostDeviceType = ConnectedDevices[ConnectedDeviceIndex].PassThrough_HostDeviceType;
                    switch(PassThrough_HostDeviceType)
                    {
                        case CONNECTION_TYPE.USB:
                            ReadRet = CurrentlyConnectedOCTUSBDevice.Read(ref ByteBuffer, ref BytesToRead, StartIndex, Timeout, ref DebugString, false);
                            break;
                        case CONNECTION_TYPE.NETWORK:
                            ReadRet = ConnectedDAQDevice.Read(ref ByteBuffer, BytesToRead, StartIndex, Timeout); //pass in BytesToWrite and StartIndex for interest in the future
                            break;
                    }
                    // A passthrough read pauses 10 ms after every call, whatever the host type,
                    // which adds that delay to each header, sync and data read in a transfer.
                    Thread.Sleep(10);
                    break;

                case CONNECTION_TYPE.RS232:
                    ReadRet = RS232Read(ConnectedDevices[ConnectedDeviceIndex].SP, ref ByteBuffer, BytesToRead, StartIndex, Timeout);
                    break;
            }
            return ReadRet;
        }

        #endregion

        public string GetSystemTypeName(UInt32 SystemType)
        {
            // Case labels need the OCT_SYSTEM_TYPES members to be constants.
            // SYSTEM_TYPE_NOT_CONNECTED and any value that matches no case both give Unknown.
            switch (SystemType)
            {
                //Enumerate all possible strings rather than putting them in and reading from a file
                case OCT_SYSTEM_TYPES.SYSTEM_TYPE_NOT_CONNECTED:
                    return("Unknown");
                case OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_SOURCE:
                    return("Light Source");
                case OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_CAMERALINK:
                    return("Cameralink ADC");
                case OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_DAQ:
                    return("DAQ");
                default:
                    return("Unknown");
            }
        }

        /// <summary>
        /// Sums little-endian 16-bit words from StartByte into a 32-bit total. For an odd count it
        /// stops one byte short and adds that last byte alone. For example, Bytes 5 from offset 0
        /// sums the words at 0 and 2, and the loop ends when the position reaches 4, then adds the
        /// byte at 4. Bytes 4 sums only the words at 0 and 2. The loop body runs once before its
        /// bound is tested.
        /// </summary>
        private UInt32 CalcChecksum(ref byte[] ArrayToCheck, UInt32 StartByte, UInt32 Bytes)
        {
            UInt32 Checksum = 0;
            UInt16 Short;
            MemoryStream TempMemStream = new MemoryStream(ArrayToCheck);
            BinaryReader TempReader = new BinaryReader(TempMemStream);
            TempMemStream.Seek(StartByte, SeekOrigin.Begin);
            if(Bytes % 2 != 0)      // odd checksum
            {
                do
                {
                    Short = TempReader.ReadUInt16();
                    Checksum += Short;
                } while (TempMemStream.Position < (StartByte + Bytes - 1));
                Checksum += TempReader.ReadByte();
            }
            else //even checksum
            {
                do
                {
                    Short = TempReader.ReadUInt16();
                    Checksum += Short;
                } while (TempMemStream.Position < (StartByte + Bytes));
                
            }
            return Checksum;
        }

        /// <summary>
        /// Serialises the eleven header fields after the checksum, 44 bytes in wire order, and sums
        /// them with CalcChecksum; 44 is even, so that is 22 words. ReadResonseHeader verifies
        /// incoming headers with this same method, so the field order here must stay in step with
        /// SendCommandHeader and with the parse order there.
        /// </summary>
        internal UInt32 CalcHeaderChecksum(ref CommandHeaderType CommandHeaderOut)
        {            
            MemoryStream TempMemStream = new MemoryStream();
            BinaryWriter TempWriter = new BinaryWriter(TempMemStream);
            // Don't include the Checksum in the calculation
            TempWriter.Write(CommandHeaderOut.u32_DataSize);
            TempWriter.Write(CommandHeaderOut.u32_Command);
            TempWriter.Write(CommandHeaderOut.u32_Destination);
            TempWriter.Write(CommandHeaderOut.u32_CommandNumber);
            TempWriter.Write(CommandHeaderOut.u32_Error);
            TempWriter.Write(CommandHeaderOut.u32_Data1);
            TempWriter.Write(CommandHeaderOut.u32_Data2);
            TempWriter.Write(CommandHeaderOut.u32_Data3);
            TempWriter.Write(CommandHeaderOut.u32_Data4);
            TempWriter.Write(CommandHeaderOut.u32_Data5);
            TempWriter.Write(CommandHeaderOut.u32_Data6);
            byte[] ArrayToCheck = TempMemStream.ToArray();
            return CalcChecksum(ref ArrayToCheck, 0, (UInt32)TempMemStream.Length);
        }

        /// <summary>
        /// Builds the 48-byte wire header, with the checksum first and then the same eleven fields
        /// in the order CalcHeaderChecksum sums them; BinaryWriter writes each UInt32
        /// little-endian. The checksum is recomputed here and stored back into the caller's header
        /// through ref before it is sent.
        /// </summary>
        private UInt32 SendCommandHeader(ref CommandHeaderType CommandHeader)
        {            
            MemoryStream TempMemStream = new MemoryStream();            
            BinaryWriter TempWriter = new BinaryWriter(TempMemStream);
            CommandHeader.u32_CommandChecksum = CalcHeaderChecksum(ref CommandHeader);
            TempWriter.Write(CommandHeader.u32_CommandChecksum);
            TempWriter.Write(CommandHeader.u32_DataSize);
            TempWriter.Write(CommandHeader.u32_Command);
            TempWriter.Write(CommandHeader.u32_Destination);
            TempWriter.Write(CommandHeader.u32_CommandNumber);
            TempWriter.Write(CommandHeader.u32_Error);
            TempWriter.Write(CommandHeader.u32_Data1);
            TempWriter.Write(CommandHeader.u32_Data2);
            TempWriter.Write(CommandHeader.u32_Data3);
            TempWriter.Write(CommandHeader.u32_Data4);
            TempWriter.Write(CommandHeader.u32_Data5);
            TempWriter.Write(CommandHeader.u32_Data6);
            byte[] ByteBuffer = TempMemStream.ToArray();
            return Write(ref ByteBuffer, (uint)TempMemStream.Length, 0, false);
        }

        /// <summary>
        /// Reads one fixed-size packet header and parses length, start offset and checksum as
        /// little-endian UInt32 values. A transport error is returned unchanged. An exception
        /// during parsing is caught and the method still returns 0, which leaves any field not yet
        /// parsed at its earlier value.
        /// </summary>
        private UInt32 ReadPacketHeader(ref PacketHeaderType PacketHeader)
        {
            UInt32 ReadRet;
            MemoryStream TempMemStream = new MemoryStream();
            BinaryReader TempReader = new BinaryReader(TempMemStream);
            Byte[] TempByteArray = new Byte[PacketHeaderType.PACKET_HEADER_SIZE_BYTES];
            ReadRet = Read (ref TempByteArray, PacketHeaderType.PACKET_HEADER_SIZE_BYTES, 0, OCT_DEVICE_DEFINES.READ_TIMEOUT);
            if (ReadRet != 0)
            {
                return ReadRet;
            }            
            TempMemStream.Write(TempByteArray, 0, PacketHeaderType.PACKET_HEADER_SIZE_BYTES);
            TempReader.BaseStream.Seek(0, SeekOrigin.Begin);
            try
            {
                PacketHeader.u32_DataBytes = TempReader.ReadUInt32();
                PacketHeader.u32_StartIndex = TempReader.ReadUInt32();
                PacketHeader.u32_Checksum = TempReader.ReadUInt32();
            }
            catch (Exception e)
            {
            }
            return 0;
        }

        /// <summary>
        /// Reads the four-word sync that SendData uses as an acknowledgement. An error word of
        /// 0x99999999 is reported as ZERO_PACKET_ERROR_1. Any other error value returns 0 and stays
        /// in SyncPacket.u32_Error for the caller to inspect.
        /// </summary>
        private UInt32 ReadSyncPacket(ref SyncHeaderType SyncPacket)
        {
            UInt32 ReadRet;
            MemoryStream TempMemStream = new MemoryStream();
            BinaryReader TempReader = new BinaryReader(TempMemStream);
            Byte[] TempByteArray = new Byte[SyncHeaderType.SYNC_HEADER_SIZE_BYTES];
            ReadRet = Read(ref TempByteArray, SyncHeaderType.SYNC_HEADER_SIZE_BYTES, 0, OCT_DEVICE_DEFINES.READ_TIMEOUT);
            if (ReadRet != 0)
            {
                return ReadRet;
            }
            TempMemStream.Write(TempByteArray, 0, SyncHeaderType.SYNC_HEADER_SIZE_BYTES);
            TempReader.BaseStream.Seek(0, SeekOrigin.Begin);
            try
            {
                SyncPacket.u32_LastPacketNum = TempReader.ReadUInt32();
                SyncPacket.u32_BytesRecieved = TempReader.ReadUInt32();
                SyncPacket.u32_CommandSize = TempReader.ReadUInt32();
                SyncPacket.u32_Error = TempReader.ReadUInt32();
            }
            catch (Exception Ex)
            {
            }
            if (SyncPacket.u32_Error == 0x99999999)
            {
                return Host_Error_Codes.ZERO_PACKET_ERROR_1;
            }
            return 0;
        }

        /// <summary>
        /// Reads the device's reply header with the longer flash-write timeout when WritesToFlash
        /// is set, and parses twelve little-endian words in the same order SendCommandHeader writes
        /// them. A transport error is returned before any parsing happens.
        /// </summary>
        private UInt32 ReadResonseHeader(ref CommandHeaderType CommandHeader, bool WritesToFlash, bool UseChecksum)
        {            
            UInt32 ReadRet;
            UInt32 ReadTimeout;
            MemoryStream TempMemStream = new MemoryStream();
            BinaryReader TempReader = new BinaryReader(TempMemStream);
 	        if(WritesToFlash)
	        {
		        ReadTimeout = OCT_DEVICE_DEFINES.READ_TIMEOUT_WITH_FLASH_WRITE; //50s
            }
            else
            {
                ReadTimeout = OCT_DEVICE_DEFINES.READ_TIMEOUT; // <1s
            }
            Byte[] bytes = new byte[CommandHeaderType.COMMAND_HEADER_SIZE_BYTES];
            ReadRet = Read(ref bytes, CommandHeaderType.COMMAND_HEADER_SIZE_BYTES, 0, (int)ReadTimeout);           
            if (ReadRet != 0)
            {
                return ReadRet;
            }            
            TempMemStream.Write(bytes, 0, CommandHeaderType.COMMAND_HEADER_SIZE_BYTES);
            TempReader.BaseStream.Seek(0, SeekOrigin.Begin);
            try
            {
                CommandHeader.u32_CommandChecksum = TempReader.ReadUInt32();
                CommandHeader.u32_DataSize = TempReader.ReadUInt32();
                CommandHeader.u32_Command = TempReader.ReadUInt32();
                CommandHeader.u32_Destination = TempReader.ReadUInt32();
                CommandHeader.u32_CommandNumber = TempReader.ReadUInt32();
                CommandHeader.u32_Error = TempReader.ReadUInt32();
                CommandHeader.u32_Data1 = TempReader.ReadUInt32();
                CommandHeader.u32_Data2 = TempReader.ReadUInt32();
                CommandHeader.u32_Data3 = TempReader.ReadUInt32();
                CommandHeader.u32_Data4 = TempReader.ReadUInt32();
                CommandHeader.u32_Data5 = TempReader.ReadUInt32();
                CommandHeader.u32_Data6 = TempReader.ReadUInt32();
            }
            catch(Exception Ex)
            {
            }
            // The checksum recomputed over the eleven received fields must equal the received
            // checksum word; when UseChecksum is false the header is accepted without this test.
            if (UseChecksum && (CalcHeaderChecksum(ref CommandHeader) != CommandHeader.u32_CommandChecksum))
            {
                return Host_Error_Codes.CHECKSUM_ERROR;
            }
            return 0;
        }

        /// <summary>
        /// Writes the 12-byte packet header (length, start offset, checksum) that ReadPacketHeader
        /// parses on the other side of the same protocol, and returns Write's status.
        /// </summary>
        private UInt32 SendPacketHeader(ref PacketHeaderType PacketHeader)
        {        
            UInt32 WriteRet;
            MemoryStream TempMemStream = new MemoryStream();
            BinaryWriter TempWriter = new BinaryWriter(TempMemStream);
            TempWriter.Write(PacketHeader.u32_DataBytes);
            TempWriter.Write(PacketHeader.u32_StartIndex);
            TempWriter.Write(PacketHeader.u32_Checksum);
            byte[] ByteBuffer = TempMemStream.ToArray();
            WriteRet = Write(ref ByteBuffer, (uint)TempMemStream.Length, 0, false);
            return WriteRet;
        }

        /// <summary>
        /// Writes the four sync fields in the same order ReadSyncPacket parses them.
        /// </summary>
        private UInt32 SendSyncPacket(ref SyncHeaderType SyncPacket)
        {
            UInt32 WriteRet;
            MemoryStream TempMemStream = new MemoryStream();
            BinaryWriter TempWriter = new BinaryWriter(TempMemStream);
            TempWriter.Write(SyncPacket.u32_LastPacketNum);
            TempWriter.Write(SyncPacket.u32_BytesRecieved);
            TempWriter.Write(SyncPacket.u32_CommandSize);
            TempWriter.Write(SyncPacket.u32_Error);
            byte[] ByteBuffer = TempMemStream.ToArray();
            WriteRet = Write(ref ByteBuffer, (uint)TempMemStream.Length, 0, false);
            return WriteRet;
        }

        /// <summary>
        /// Receives a reply payload of BytesToRead bytes as a series of device-sized packets. Each
        /// packet header gives a start offset and a length, the data is read straight into Input at
        /// that offset, and a sync reports progress back. A request above MAX_RETURNED_DATA_AMOUNT
        /// is refused before any I/O, and a request of 0 bytes reads nothing and returns 0.
        /// </summary>
        private UInt32 ReadData(ref byte[] Input, UInt32 BytesToRead, COMMUNICATION_SCHEME_VERSION CommunicationScheme, CONNECTION_TYPE ThisDeviceConnectionType)
        {
            UInt32 ReadRet;
            UInt32 PacketNum = 0;
            PacketHeaderType PacketHeader = new PacketHeaderType();
            SyncHeaderType SyncHeader = new SyncHeaderType();
            if (BytesToRead > OCT_DATA_SIZES.MAX_RETURNED_DATA_AMOUNT)
            {
                return Host_Error_Codes.ERROR_DATA_SIZE_TOO_BIG;
            }
            if (BytesToRead > 0)
            {
                // Packets are read until one ends at or past BytesToRead. For example, for 1000
                // bytes, a 512-byte packet at 0 ends at 512 and the loop goes on, then a 488-byte
                // packet at 512 ends at 1000 and it stops. The test uses the device's offsets
                // rather than a running total, so the loop stops at the first packet that reaches
                // the end, whatever came before it.
                do
                {                    
                    // With a nonzero scheme the host sends a sync before each header and another
                    // after it; on the first pass this loop has not yet filled SyncHeader in.
                    if (CommunicationScheme > 0)
                    {
                        OCTSleepTicks(1500);
                        SendSyncPacket(ref SyncHeader);
                    }
                    ReadRet = ReadPacketHeader(ref PacketHeader);
                    if (ReadRet != 0)
                    {
                        return ReadRet;
                    }

                    // The extra spin applies only to CONNECTION_TYPE.USB and only for packets
                    // longer than 64 bytes; USB_GEN_2 and the other transports skip it.
                    if(ThisDeviceConnectionType == CONNECTION_TYPE.USB)
                    {
                        if(PacketHeader.u32_DataBytes > 64)
                        {
                            OCTSleepTicks(1500);
                        }
                    }


                    if(CommunicationScheme > 0)
                    {
                        SendSyncPacket(ref SyncHeader);
                    }
                    if (ThisDeviceConnectionType == CONNECTION_TYPE.USB)
                    {
                        if (PacketHeader.u32_DataBytes > 64)
                        {
                            OCTSleep(0);
                        }
                    }

                    // The bounds test adds in 64 bits so that an offset and length near the UInt32
                    // limit cannot wrap. For example, start 4,294,967,000 plus 1,000 bytes gives
                    // 4,294,968,000 and fails the test, instead of wrapping to 704 and passing.
                    if (Input == null || (UInt64)PacketHeader.u32_StartIndex + PacketHeader.u32_DataBytes > (UInt64)Input.Length)
                    {
                        return Host_Error_Codes.ERROR_DATA_SIZE_TOO_BIG;
                    }

                    ReadRet = Read(ref Input, (int)PacketHeader.u32_DataBytes, (int)PacketHeader.u32_StartIndex, OCT_DEVICE_DEFINES.READ_TIMEOUT);
                    if (ReadRet != 0)
                    {
                        return ReadRet;
                    }                    
                    // The sync reports the end offset just reached, the total expected and this
                    // packet's ordinal, which counts from 0.
                    SyncHeader.u32_BytesRecieved = PacketHeader.u32_StartIndex + PacketHeader.u32_DataBytes;
                    SyncHeader.u32_CommandSize = BytesToRead;
                    SyncHeader.u32_LastPacketNum = PacketNum;
                    // The final sync pulse is sent after every packet comes back
                    // If it went at the end, that would cue the firmware that it wasn't going to 
                    // get a packet
                    if (CommunicationScheme == 0)
                    {
                        SendSyncPacket(ref SyncHeader);
                    }
                    PacketNum++;
                }
                while (PacketHeader.u32_StartIndex + PacketHeader.u32_DataBytes < BytesToRead);
            }
            return 0;
        }

        /// <summary>
        /// Sends BytesToSend bytes of Output as packets of at most MAX_PACKET_SIZE bytes. Each
        /// packet carries a header with its offset, length and own checksum, and is resent until
        /// the device acknowledges it with an error word of 0. Progress goes to PacketSentEvent
        /// after each packet and once at the end. The LastCommand_ counters record every attempt
        /// for GetLastCommandInfo.
        /// </summary>
        private UInt32 SendData(ref byte[] Output, UInt32 BytesToSend, bool WritesToFlash, COMMUNICATION_SCHEME_VERSION CommunicationScheme)
        {
            UInt32 PacketNum;
		    UInt32 ThisPacketBytes;
            PacketHeaderType PacketHeader = new PacketHeaderType();
            SyncHeaderType Ack = new SyncHeaderType();
            UInt32 ReadRet;
            int DebugPacketNum = 0;
            int DebugPacketsRetried = 0;
            int ErrorsThisPacket = 0;
            int PacketRetries = 0;
            long[] TimingTracking = new long[10];
            long LogTicksPreRun;
            PacketsSentArgs CurrentPacketPercentComplete = new PacketsSentArgs(0, 0, 0, false);


            LastCommand_DataBytes = (int)BytesToSend;

            if (BytesToSend > 0)
            {
                PacketNum = 0;
                // PacketNum holds a byte offset into Output, not a packet count, and advances by
                // each packet's size. If MAX_PACKET_SIZE were 1024, then 3000 bytes would go as
                // packets at 0, 1024 and 2048, the last one 952 bytes long.
                while (PacketNum < BytesToSend)
                {
                    LogTicksPreRun = DateTime.Now.Ticks;
                    ThisPacketBytes = System.Math.Min(OCT_DEVICE_DEFINES.MAX_PACKET_SIZE, (BytesToSend - PacketNum));
                    TimingTracking[0] = (DateTime.Now.Ticks - LogTicksPreRun);
                    PacketHeader.u32_DataBytes = ThisPacketBytes;
                    PacketHeader.u32_StartIndex = PacketNum;
                    // This packet's checksum covers only its own slice of Output, starting at its
                    // offset.
                    PacketHeader.u32_Checksum = CalcChecksum(ref Output, PacketNum, ThisPacketBytes);
                    // Seeding the error word with 1 makes the retry loop run at least once; each
                    // pass resends the header and the data.
                    Ack.u32_Error = 1;
                    ErrorsThisPacket = 0;
                    while (Ack.u32_Error != 0)
                    {
                        // Under SCHEME_1 the host waits for one device sync before the header and
                        // another after it; the second one's error word is the one checked below,
                        // because no sync follows the data in this scheme.
                        if (CommunicationScheme == COMMUNICATION_SCHEME_VERSION.SCHEME_1 ) //sync packet before packet
                        {
                            OCTSleep(0);
                            TimingTracking[1] = (DateTime.Now.Ticks - LogTicksPreRun);
                            ReadRet = ReadSyncPacket(ref Ack);
                            TimingTracking[2] = (DateTime.Now.Ticks - LogTicksPreRun);
                            if (ReadRet != 0)
                            {
                                return ReadRet;
                            }
                        }
                        OCTSleepTicks(1500); //0.15ms
                        SendPacketHeader(ref PacketHeader);
                        TimingTracking[3] = (DateTime.Now.Ticks - LogTicksPreRun);
                        if (CommunicationScheme == COMMUNICATION_SCHEME_VERSION.SCHEME_1 ) // sync packet then packet
                        {
                            OCTSleepTicks(1500); //0.15ms

                            ReadRet = ReadSyncPacket(ref Ack);
                            TimingTracking[4] = (DateTime.Now.Ticks - LogTicksPreRun);
                            if (ReadRet != 0)
                            {
                                return ReadRet;
                            }
                        }
                        OCTSleep(0);

                        ReadRet = Write(ref Output, ThisPacketBytes, PacketNum, WritesToFlash);
                        TimingTracking[5] = (DateTime.Now.Ticks - LogTicksPreRun);
                        if (ReadRet != 0)
                        {
                            return ReadRet;
                        }
                        // Under scheme 0 the only acknowledgement comes after the data, and its
                        // error word is the one checked below.
                        if (CommunicationScheme == 0) // sync packet after packet
                        {
                            ReadRet = ReadSyncPacket(ref Ack);
                        }
                        TimingTracking[6] = (DateTime.Now.Ticks - LogTicksPreRun);
                        if (ReadRet != 0)
                        {
                            return ReadRet;
                        }
                        // These counters grow on every attempt, retries included, so BytesSent can
                        // exceed DataBytes when packets are repeated.
                        LastCommand_BytesSent += (int)ThisPacketBytes;
                        LastCommand_PacketsSent++;
                        // An error word of 0 means accepted, and 1 and 2 are counted as a checksum
                        // error and a timeout and then retried. Any other value ends the transfer
                        // at once and becomes the return status.
                        if ((Ack.u32_Error != 1) && (Ack.u32_Error != 2) && (Ack.u32_Error != 0))
                        {
                            return Ack.u32_Error;
                        }
                        if (Ack.u32_Error == 1)
                        {
                            LastCommand_ChecksumErrors++;
                        }
                        if (Ack.u32_Error == 2)
                        {
                            LastCommand_Timeouts++;
                        }
                        if (Ack.u32_Error != 0)
                        {
                            ErrorsThisPacket++;
                            DebugPacketsRetried++;
                            LastCommand_PacketsRetried++;
                        }
                        // ErrorsThisPacket resets for each packet and is checked after it is
                        // incremented, so a packet gets at most 11 attempts; the eleventh failure
                        // returns TOO_MANY_PACKET_TRIES.
                        if (ErrorsThisPacket > 10) //keep it from setting into an endless loop
                        {
                            return Host_Error_Codes.TOO_MANY_PACKET_TRIES;
                        }

                        PacketRetries++;
                        TimingTracking[7] = (DateTime.Now.Ticks - LogTicksPreRun);
                    }
                    // Progress reports the offset where this packet began, so the last per-packet
                    // event of a 3000-byte send in the example above shows 2048, not 3000. The
                    // Done event after the loop marks completion.
                    CurrentPacketPercentComplete.BytesSent = (int)PacketNum;
                    CurrentPacketPercentComplete.BytesTotal = (int)BytesToSend;
                    CurrentPacketPercentComplete.Errors = LastCommand_ChecksumErrors + LastCommand_Timeouts;
                    CurrentPacketPercentComplete.Done = false;
                    TimingTracking[8] = (DateTime.Now.Ticks - LogTicksPreRun);
                    OnPacketSent(CurrentPacketPercentComplete);
                    TimingTracking[9] = (DateTime.Now.Ticks - LogTicksPreRun);

                    DebugPacketNum++;
                    PacketNum+=ThisPacketBytes;

                    OCTSleep(0);
                }
            }
            // The closing event has Done set and zero counts, and it is raised even when
            // BytesToSend is 0. Every early error return skips it, so subscribers see no Done
            // event after a failed transfer.
            CurrentPacketPercentComplete.BytesSent = 0;
            CurrentPacketPercentComplete.BytesTotal = 0;
            CurrentPacketPercentComplete.Done = true;
            OnPacketSent(CurrentPacketPercentComplete);
            return 0;
        }

        /// <summary>
        /// Copies the counters that SendCommand resets at its start and SendData fills, so the
        /// values describe the most recent command only. SendCommand resets LastCommand_TimeTaken
        /// to 0 along with the rest.
        /// </summary>
        public void GetLastCommandInfo(ref int BytesSent, ref int PacketsSent, ref int PacketsRetried, ref int Timeouts, ref int ChecksumErrors, ref int TimeTaken, ref int DataBytes)
        {
            BytesSent = this.LastCommand_BytesSent;
            PacketsSent = this.LastCommand_PacketsSent;
            PacketsRetried = this.LastCommand_PacketsRetried;
            Timeouts = this.LastCommand_Timeouts;
            ChecksumErrors = this.LastCommand_ChecksumErrors;
            TimeTaken = this.LastCommand_TimeTaken;
            DataBytes = this.LastCommand_DataBytes;
        }

        /// <summary>
        /// Runs one full command exchange and returns 0 only when every step succeeds and the
        /// device reports no error. The steps are: send header, send any payload, read response
        /// header, read any reply payload into Input. The first nonzero transport or protocol
        /// status ends the exchange and is returned as it is.
        /// </summary>
        internal UInt32 SendCommand(ref CommandHeaderType CommandHeaderOut, ref CommandHeaderType CommandHeaderIn, ref byte[] Output, ref byte[] Input, COMMUNICATION_SCHEME_VERSION CommunicationScheme, bool WritesToFlash, bool UseChecksum)
        {
            LastCommand_BytesSent = 0;
            LastCommand_PacketsSent = 0;
            LastCommand_PacketsRetried = 0;
            LastCommand_Timeouts = 0;
            LastCommand_ChecksumErrors = 0;
            LastCommand_TimeTaken = 0;
            LastCommand_DataBytes = 0;
            UInt32 RetStat;

            if (ConnectedDeviceIndex >= ConnectedDevices.Count)
            {
                return Host_Error_Codes.NO_DEVICE_PRESENT;
            }

            CONNECTION_TYPE ThisDeviceConnectionType = ConnectedDevices[ConnectedDeviceIndex].ConnectionType;

            // The checksum computed here is computed again inside SendCommandHeader; both give the
            // same value because none of the summed fields change in between.
            CommandHeaderOut.u32_CommandChecksum = CalcHeaderChecksum(ref CommandHeaderOut);

            // The spin delay before the header applies only to plain USB; USB_GEN_2 and the other
            // transports send at once.
            if (ThisDeviceConnectionType == CONNECTION_TYPE.USB)
            {
                OCTSleepTicks(1500);
            }

            RetStat = SendCommandHeader(ref CommandHeaderOut);

            if (RetStat != 0)
            {
                return RetStat;
            }

            // An odd payload is copied into a buffer one byte longer and sent as DataSize + 1
            // bytes, while the header keeps the odd size; for example, DataSize 7 sends 8 bytes.
            // The copy needs Output to hold at least DataSize bytes.
            if (CommandHeaderOut.u32_DataSize % 2 != 0)
            {
                byte[] TempOutput = new byte[Output.Length + 1];
                Array.Copy(Output, TempOutput, Output.Length);
                TempOutput[Output.Length] = 0;
                OCTSleep(5); //5ms
                RetStat = SendData(ref TempOutput, CommandHeaderOut.u32_DataSize + 1, WritesToFlash, CommunicationScheme);
            }
            else if (CommandHeaderOut.u32_DataSize > 0)
            {
                OCTSleep(5); //5ms
                RetStat = SendData(ref Output, CommandHeaderOut.u32_DataSize, WritesToFlash, CommunicationScheme);
            }

            // For REBOOT the method returns 0 straight after sending, even when the payload send
            // failed, and reads no response.
            if (CommandHeaderOut.u32_Command == (UInt32)(COMMAND.REBOOT))
            {
                return 0;
            }

            if (RetStat != 0)
            {
                return RetStat;
            }

            if (ThisDeviceConnectionType == CONNECTION_TYPE.USB)
            {
                OCTSleep(0); //0ms
            }

            RetStat = ReadResonseHeader(ref CommandHeaderIn, WritesToFlash, UseChecksum);
            if (RetStat != 0)
            {
                return RetStat;
            }

            if (ThisDeviceConnectionType == CONNECTION_TYPE.USB)
            {
                OCTSleep(0); //0ms
            }

            // The reply length comes from the device's response header, so Input must be large
            // enough for it; ReadData refuses any packet that would run past Input's end.
            RetStat = ReadData(ref Input, CommandHeaderIn.u32_DataSize, CommunicationScheme, ThisDeviceConnectionType);

            if (RetStat != 0)
            {
                return RetStat;
            }
            // A successful transfer still returns the device's own error word when the response
            // header carries a nonzero one, after the reply payload has been read.
            if (CommandHeaderIn.u32_Error != 0)
            {
                return CommandHeaderIn.u32_Error;
            }

            return 0;
        }

        #region Constructor Destructor and MergeDevice

        /// <summary>
        /// Builds the control, creates the USB device object with the shared log and creates the
        /// four mutexes. It then hooks the USB events, reads the close-after-command setting, sets
        /// up the network DAQ, scans for devices and starts the RS232 and Gen2 setup. The
        /// init-complete event is raised before Gen2Init runs.
        /// </summary>
        public ValvoVan()
        {
            InitializeComponent();
            CurrentlyConnectedOCTUSBDevice = new BeldevioOCTUSBDevice(DebugLog);
            LastCommandTime = DateTime.Now;
            // The mutexes exist before the USB handlers are attached, because ProcessConnect and
            // ProcessDisconnect wait on the device-connect and command mutexes.
            CreateCommandMutex();
            CreateUSBOpenMutex();
            CreateDeviceConnectMutex();
            CreateNetworkThreadMutex();
            CurrentlyConnectedOCTUSBDevice.USBDeviceConnectEvent += new USBDeviceConnectHandler(CurrentlyConnectedOCTUSBDevice_USBDeviceConnectEvent);
            CurrentlyConnectedOCTUSBDevice.USBDeviceDisconnectEvent += new USBDeviceDisconnectHandler(CurrentlyConnectedOCTUSBDevice_USBDeviceDisconnectEvent);
            CurrentlyConnectedOCTUSBDevice.USBDeviceStartConnectDisconnectEvent += new USBDeviceStartConnectDisconnectHandler(CurrentlyConnectedOCTUSBDevice_USBDeviceStartConnectDisconnectEvent);
            CurrentlyConnectedOCTUSBDevice.SetParent(this);
            // The registry value sets both flags, and the default is true when the value is
            // absent.
            CloseAfterEveryCommandReg = Utilities.ReadRegistryKeyBoolDebug("CloseAfterEveryCommand", true);
            CloseAfterEveryCommand = CloseAfterEveryCommandReg;
            ConnectedDAQDevice.Initialize(this);
            // When ScanForOCTDevices returns false, a new USB device object replaces the current
            // one; the event subscriptions and the SetParent call above were made on the previous
            // instance.
            if (!ScanForOCTDevices())
            {
                CurrentlyConnectedOCTUSBDevice = new BeldevioOCTUSBDevice(DebugLog);
            }
            RS232ScanInit();
            OnUSBInitComplete();
            Gen2Init();
            // The USB device is closed as the last step, so it is closed when the constructor
            // returns.
            CurrentlyConnectedOCTUSBDevice.closeUSBDevice();
        }

        /// <summary>
        /// Returns another process with the same name that runs the same program file as the
        /// current process.
        /// </summary>
        public static Process RunningInstance()
        {
            Process CurrentProcess = Process.GetCurrentProcess();
            Process[] SameNameProcesses = Process.GetProcessesByName(CurrentProcess.ProcessName);
            foreach (Process ThisProcess in SameNameProcesses)
            {
                if (ThisProcess.Id != CurrentProcess.Id)
                {
                    // Comparing the executable path as well as the process name excludes other
                    // programs that share the name; the first match found is returned, and null
                    // when there is none.
                    if (ThisProcess.MainModule.FileName == CurrentProcess.MainModule.FileName)
                    {
                        return ThisProcess;
                    }
                }
            }
            return null;
        }

        public void ShutdownOCTControl()
        {
            // The flag is set before waiting on the command mutex, so other threads can already
            // see it while this call waits for a running command to release the mutex.
            ShuttingDown = true;
            WaitForCommandMutex();
            CurrentlyConnectedOCTUSBDevice.closeUSBDevice();
            // Removing a newly created delegate detaches the handler added in the constructor,
            // because delegate equality compares the target and the method.
            CurrentlyConnectedOCTUSBDevice.USBDeviceConnectEvent -= new USBDeviceConnectHandler(CurrentlyConnectedOCTUSBDevice_USBDeviceConnectEvent);
            CurrentlyConnectedOCTUSBDevice.USBDeviceDisconnectEvent -= new USBDeviceDisconnectHandler(CurrentlyConnectedOCTUSBDevice_USBDeviceDisconnectEvent);
            CurrentlyConnectedOCTUSBDevice.Dispose();
            ConnectedDAQDevice.Shutdown();
            // The serial scanner is only flagged to stop; this call does not wait for it to
            // finish.
            RS232ScannerObject.Shutdown = true;
            ReleaseCommandMutex();
        }

        /// <summary>
        /// The device list is rebuilt before OCTDeviceConnectEvent fires, so its subscribers see
        /// the new device. OCTDeviceConnectOrDisconnectEvent fires once inside ProcessConnect and
        /// again from OnOCTDeviceConnect when the connect event has a subscriber.
        /// </summary>
        private void CurrentlyConnectedOCTUSBDevice_USBDeviceConnectEvent()
        {
            ProcessConnect();
            OnOCTDeviceConnect();
        }

        private void CurrentlyConnectedOCTUSBDevice_USBDeviceDisconnectEvent()
        {
            ProcessDisconnect();
            OnOCTDeviceDisconnect();
        }

        private void CurrentlyConnectedOCTUSBDevice_USBDeviceStartConnectDisconnectEvent()
        {
            // Drops only plain USB entries; USB_GEN_2, network and serial entries stay in the
            // list.
            EraseOneDeviceType(CONNECTION_TYPE.USB);
            OnOCTDeviceConnectOrDisconnect();
        }

        /// <summary>
        /// Keeps the RS232 entries, discards every other type, sets the DAQ's DeviceID to 0 and
        /// adds the kept entries back in their original order.
        /// </summary>
        private void EraseAllConnectedDevices()
        {
            List<OCTDevice> TempDevices = new List<OCTDevice>();
            foreach(OCTDevice thisDevice in ConnectedDevices)
            {
                if(thisDevice.ConnectionType == CONNECTION_TYPE.RS232)
                {
                    OCTDevice ThisOCTDevice = new OCTDevice();
                    ThisOCTDevice = thisDevice;
                    TempDevices.Add(ThisOCTDevice);
                }
            }
            ConnectedDevices.Clear();
            ConnectedDAQDevice.DeviceID = 0;

            foreach(OCTDevice thisDevice in TempDevices)
            {
                ConnectedDevices.Add(thisDevice);
            }
        }

        private void EraseOneDeviceType(CONNECTION_TYPE ConnectionType)
        {
            // Walking backwards stops RemoveAt from shifting entries that have not been checked
            // yet.
            for (int i = ConnectedDevices.Count - 1; i >= 0; i--)
            {
                if (ConnectedDevices[i].ConnectionType == ConnectionType)
                {
                    ConnectedDevices.RemoveAt(i);
                }
            }
        }

        #endregion

        #region CommunicationEvents

        /// <summary>
        /// Public rescan that takes the same path as a USB connect notification but raises no
        /// OCTDeviceConnectEvent.
        /// </summary>
        public void ManualScanForUSBDevices()
        {
            ProcessConnect();
        }

        private void ProcessConnect()
        {
            DebugLog.WriteToDebugLog("Process Connect");

            // Only a mutex that was taken is released.
            bool HaveDeviceConnectMutex = WaitForDeviceConnectMutex();
            // The refresh and the change event run even when WaitForDeviceConnectMutex returns
            // false; in that case they run without the device-connect mutex.
            FillInUSBDevicesInfo();
            OnOCTDeviceConnectOrDisconnect();
            if (HaveDeviceConnectMutex) ReleaseDeviceConnectMutex();
        }

        private void ProcessDisconnect()
        {
            DebugLog.WriteToDebugLog("Process Disconnect");

            bool HaveDeviceConnectMutex = WaitForDeviceConnectMutex();
            // Taking the command mutex and releasing it at once makes the refresh wait until any
            // command that holds it has finished.
            WaitForCommandMutex();
            ReleaseCommandMutex();

            FillInUSBDevicesInfo();
            OnOCTDeviceConnectOrDisconnect();
            if (HaveDeviceConnectMutex) ReleaseDeviceConnectMutex();
        }

        public String GetControlName()
        {
            // ProductName and ProductVersion are the inherited Control properties, which come from
            // the assembly that contains this control.
            return ProductName;
        }
        public String GetControlVersion()
        {
            return ProductVersion;
        }

        #endregion
    }



}
