/*
 * Provides the host-side command API for an OCT device as a Windows Forms user control. Most
 * public methods build six zeroed arguments and throwaway buffers, make one SendCommand call with
 * a COMMAND_IDs value, and return the transport error if there is one, otherwise the device's
 * ReturnState. The FPGA-settings wrappers turn flat caller arrays into FPGASettingsClass objects,
 * or back, and hand them to file or device routines. Status codes of 1000 and up are host-side and
 * are turned into text locally by GetErrorString; lower codes are looked up on the device. The
 * multisection FPGA loader splits an image into fixed-size sections and raises a progress event
 * after each one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms.VisualStyles;
using System.Security;
using System.Security.Permissions;
using System.Linq;

namespace ValvoVan
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    
    public partial class ValvoVan : UserControl, IValvoVan
    {
        private uint ChannelsReturned = 0;
        /// <summary>
        /// Upper bound on FPGA settings for every array-based FPGA settings method below. A larger
        /// count makes them return 1 without copying into the caller's arrays, whether the count is
        /// passed in or comes back from a file or the device.
        /// </summary>
        public const int MAX_FPGA_SETTINGS = 14;
        private uint RegsReturned = 0;

        private const uint ST_DFU_VID = 0x0483;
        private const uint ST_DFU_PID = 0xDF11;
        internal uint Global_PacketSequence_Number;
        internal Thread RS232Thread;
        internal RS232ScannerClass RS232ScannerObject;
        public const int MAX_DAC_TABLE_SIZE = 60000;
        public const int MAX_FPGA_CONFIG_TABLE_SIZE = 40000;
        public const int MAX_G2_DAC_CONFIG_TABLE_SIZE = 30;
        public const int MAX_DEVICE_SETTINGS = 50;
        public const int MAX_SCAN_SETTINGS = 50;
        private int LastCommand_BytesSent;
        private int LastCommand_PacketsSent;
        private int LastCommand_PacketsRetried;
        private int LastCommand_Timeouts;
        private int LastCommand_ChecksumErrors;
        private int LastCommand_TimeTaken;
        private int LastCommand_DataBytes;
        private const int MAX_OCT_DEVICES = 50;
        internal BeldevioOCTUSBDevice CurrentlyConnectedOCTUSBDevice;
        private int ConnectedDeviceIndex;
        /// <summary>
        /// Static, so all ValvoVan instances in the process share these three mutexes rather than
        /// each control having its own.
        /// </summary>
        private static Mutex CommandMutex;
        private static Mutex USBOpenMutex;
        private static Mutex NetworkThreadMutex;
        internal bool ShuttingDown;
        internal DateTime LastCommandTime;
        internal bool MutexAquired;
        private bool HaveOpenMutex;
        private uint TotalCommandsSent;
        private uint TotalCommandErrors;
        private uint ZeroPacketError1Count;
        private uint ZeroPacketError2Count;
        private IContainer components;

        /// <summary>
        /// Copies the first NumFPGASettings values of the caller's array into a new
        /// FPGASettingsClass, then returns whatever WriteFPGASettingsToFile returns. A count above
        /// MAX_FPGA_SETTINGS returns 1 before anything is written. The array must hold at least
        /// NumFPGASettings elements. Entries added here carry an empty name, so only the values are
        /// meaningful.
        /// </summary>
        public uint WriteFPGASettingsToLocalFile(string filename, ref Int32[] FPGASettings, UInt32 NumFPGASettings)
        {
            FPGASettingsClass NewObject = new FPGASettingsClass();
            if (NumFPGASettings > MAX_FPGA_SETTINGS)
            {
                return 1;
            }

            // Grow the list before indexing it, because assigning IntScanSettings[i] on a list
            // shorter than i+1 would throw.
            while (NewObject.IntScanSettings.Count < NumFPGASettings)
            {
                NewObject.IntScanSettings.Add(new IntScanSetting("", 0));

            }

            for (int i = 0; i < NumFPGASettings; i++)
            {
                NewObject.IntScanSettings[i].val = FPGASettings[i];
            }

            return (WriteFPGASettingsToFile(filename, NewObject));

        }

        /// <summary>
        /// Fills FPGASettings from ReadFPGASettingsFromFile in list order and sets NumFPGASettings
        /// to the entry count. A nonzero read status is passed straight back, and more than
        /// MAX_FPGA_SETTINGS entries returns 1. On either failure neither output changes, so the
        /// caller's array needs room for MAX_FPGA_SETTINGS values to accept any file this method
        /// takes.
        /// </summary>
        public uint ReadFPGASettingsFromLocalFile(string filename, ref Int32[] FPGASettings, ref UInt32 NumFPGASettings)
        {
            FPGASettingsClass NewObject = new FPGASettingsClass();

            uint success = 0;

            success = ReadFPGASettingsFromFile(filename, ref NewObject);
            if (success != 0)
            {
                return success;
            }

            if (NewObject.IntScanSettings.Count > MAX_FPGA_SETTINGS)
            {
                return 1;
            }

            for (int i = 0; i < NewObject.IntScanSettings.Count; i++)
            {
                FPGASettings[i] = NewObject.IntScanSettings[i].val;
            }

            // The count is written only after every value has been copied, so on success it always
            // matches the number of filled array slots.
            NumFPGASettings = (UInt32)NewObject.IntScanSettings.Count;


            return 0;
        }

        /// <summary>
        /// Same packing as WriteFPGASettingsToLocalFile, but the object goes to SendFPGASettings,
        /// so the values reach the connected device rather than a file. Over-limit counts return 1
        /// before any traffic.
        /// </summary>
        public uint SendFPGASettingsToDevice(ref Int32[] FPGASettings, UInt32 NumFPGASettings)
        {
            FPGASettingsClass NewObject = new FPGASettingsClass();
            if (NumFPGASettings > MAX_FPGA_SETTINGS)
            {
                return 1;
            }

            while (NewObject.IntScanSettings.Count < NumFPGASettings)
            {
                NewObject.IntScanSettings.Add(new IntScanSetting("", 0));

            }

            for (int i = 0; i < NumFPGASettings; i++)
            {
                NewObject.IntScanSettings[i].val = FPGASettings[i];
            }

            return (SendFPGASettings(NewObject));

        }

        /// <summary>
        /// Mirror of ReadFPGASettingsFromLocalFile with GetFPGASettings as the source. A device
        /// status other than 0 is passed back, and an over-limit count returns 1. Otherwise the
        /// values are copied in order and the count is set.
        /// </summary>
        public uint GetFPGASettingsFromDevice(ref Int32[] FPGASettings, ref UInt32 NumFPGASettings)
        {
            FPGASettingsClass MyFPGASettings = new FPGASettingsClass();

            uint success = 0;

            success = GetFPGASettings(ref MyFPGASettings);
            if (success != 0)
            {
                return success;
            }

            if (MyFPGASettings.IntScanSettings.Count > MAX_FPGA_SETTINGS)
            {
                return 1;
            }

            for (int i = 0; i < MyFPGASettings.IntScanSettings.Count; i++)
            {
                FPGASettings[i] = MyFPGASettings.IntScanSettings[i].val;
            }

            NumFPGASettings = (UInt32)MyFPGASettings.IntScanSettings.Count;


            return 0;
        }

        /// <summary>
        /// Same flow as ReadFPGASettingsFromLocalFile, but it copies each entry's FieldName instead
        /// of its value. Names and values read from the same file therefore line up index by index.
        /// The names array needs room for up to MAX_FPGA_SETTINGS strings.
        /// </summary>
        public uint GetFPGASettingNamesFromFile(string filename, ref string[] FPGASettingNames, ref UInt32 NumFPGASettings)
        {
            FPGASettingsClass NewObject = new FPGASettingsClass();

            uint success = 0;

            success = ReadFPGASettingsFromFile(filename, ref NewObject);
            if (success != 0)
            {
                return success;
            }

            if (NewObject.IntScanSettings.Count > MAX_FPGA_SETTINGS)
            {
                return 1;
            }

            for (int i = 0; i < NewObject.IntScanSettings.Count; i++)
            {
                FPGASettingNames[i] = NewObject.IntScanSettings[i].FieldName;
            }

            NumFPGASettings = (UInt32)NewObject.IntScanSettings.Count;


            return 0;
        }

        /// <summary>
        /// Device-side counterpart of GetFPGASettingNamesFromFile. It reads the settings with
        /// GetFPGASettings and returns their names in device order, with the same status and limit
        /// rules.
        /// </summary>
        public uint GetFPGASettingNamesFromDevice(ref string[] FPGASettingNames, ref UInt32 NumFPGASettings)
        {
            FPGASettingsClass MyFPGASettings = new FPGASettingsClass();

            uint success = 0;

            success = GetFPGASettings(ref MyFPGASettings);
            if (success != 0)
            {
                return success;
            }

            if (MyFPGASettings.IntScanSettings.Count > MAX_FPGA_SETTINGS)
            {
                return 1;
            }

            for (int i = 0; i < MyFPGASettings.IntScanSettings.Count; i++)
            {
                FPGASettingNames[i] = MyFPGASettings.IntScanSettings[i].FieldName;
            }

            NumFPGASettings = (UInt32)MyFPGASettings.IntScanSettings.Count;


            return 0;
        }

        /// <summary>
        /// Sends START_SWEEP with no arguments or payload. Like most commands below, a nonzero
        /// result from SendCommand itself is returned ahead of the device's ReturnState, so 0 means
        /// both the exchange and the device reported success.
        /// </summary>
        public uint StartScan()
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            DataOut = new Byte[100];

            DataInLen = 0;

            // The third argument is the outgoing payload length: LoadFirmware and the set-number
            // methods put their data size there, so 0 sends only the command and arguments. The
            // final flag is false for queries and sweeps like this one, and true for the flash,
            // firmware, FPGA and serial/part-number writes.
            err = SendCommand(COMMAND_IDs.START_SWEEP, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            if (err != 0)
            {
                return err;
            }

            return ReturnState;
        }

        /// <summary>
        /// Counterpart of StartScan: it sends END_SWEEP with the same empty arguments and the same
        /// error precedence.
        /// </summary>
        public uint StopScan()
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = 0;

            err = SendCommand(COMMAND_IDs.END_SWEEP, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            if (err != 0)
            {
                return err;
            }

            return ReturnState;

        }


        /// <summary>
        /// Sends LIGHT_SOURCE_CURRENT_ON with no arguments. It returns the transport error first,
        /// otherwise the device status.
        /// </summary>
        public uint SourceCurrentOn()
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = SendCommand(COMMAND_IDs.LIGHT_SOURCE_CURRENT_ON, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            if (err != 0)
            {
                return err;
            }

            return ReturnState;
        }


        /// <summary>
        /// Sends LIGHT_SOURCE_CURRENT_OFF. This is the same exchange as SourceCurrentOn with the
        /// opposite command ID.
        /// </summary>
        public uint SourceCurrentOff()
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = SendCommand(COMMAND_IDs.LIGHT_SOURCE_CURRENT_OFF, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            if (err != 0)
            {
                return err;
            }

            return ReturnState;
        }


        /// <summary>
        /// Maps the flag to 1 or 0 and writes it with SetDiagnostic using the fixed selectors 11
        /// and 32. GetPointingLaserEnable reads through the same pair, so the two methods must keep
        /// the same selectors.
        /// </summary>
        public uint SetPointingLaserEnable(bool PointingLaserOn)
        {
            UInt32 Val = 0;


            if (PointingLaserOn)
            {
                Val = 1;
            }
            else
            {
                Val = 0;
            }

            return (SetDiagnostic(11, 32, Val));

        }


        /// <summary>
        /// Reads the same diagnostic pair and treats any nonzero value as on. Val is decoded before
        /// err is examined, so the output flag is written even when the read fails. Because Val
        /// starts at 0, a call that leaves it unset reports off.
        /// </summary>
        public uint GetPointingLaserEnable(ref Boolean PointingLaserOn)
        {
            UInt32 Val = 0;
            uint err;

            err = GetDiagnostic(11, 32, ref Val);

            if (Val == 0)
            {
                PointingLaserOn = false;
            }
            else
            {
                PointingLaserOn = true;

            }

            return err;
        }



        /// <summary>
        /// The device returns four integer readings in Arg1 to Arg4, each scaled by 100. Dividing
        /// by 100f restores the fraction: Arg1 = 4525 gives FPGATemp = 45.25, and Arg3 = 3000 gives
        /// EngineTemp = 30.
        /// </summary>
        public uint GetBoardTemp(ref float FPGATemp, ref float FPGABoardTemp, ref float EngineTemp, ref float HandpieceTemp)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;

            DataIn = new Byte[100];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = 0;

            err = SendCommand(COMMAND_IDs.GET_BOARD_TEMP, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            // The outputs are written before err is checked, so after a failed exchange they hold
            // whatever the arguments contain divided by 100. That is 0 if SendCommand left them at
            // their initial value.
            FPGATemp = Arg1 / 100f;
            FPGABoardTemp = Arg2 / 100f;
            EngineTemp = Arg3 / 100f;
            HandpieceTemp = Arg4 / 100f;

            if (err != 0)
            {
                return err;
            }

            return ReturnState;

        }


        /// <summary>
        /// Reboots the device selected by ConnectedDeviceIndex, with a path for each connection
        /// type. With no connected devices it returns 0 without sending anything. Gen 2 devices go
        /// through RebootGen2, and the method then returns ReturnState, which is still 0 on that
        /// path. Other types send SW_RESET and then, only if the exchange succeeded, update
        /// host-side link state for USB or network connections.
        /// </summary>
        public uint RebootSystem()
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;


            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            DataOut = new Byte[100];

            DataInLen = 0;

            // Guard so that the ConnectedDevices lookups below have an entry to read.
            if (ConnectedDevices.Count == 0)
            {
                return (0);
            }

            if (ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB_GEN_2)
            {
                RebootGen2();
            }
            else
            {

                err = SendCommand(COMMAND_IDs.SW_RESET, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

                if (err != 0)
                {
                    return err;
                }

                // After a successful reset of a USB device, the connected USB object is told
                // through SetUSBToRebooting.
                if (ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB)
                {
                    CurrentlyConnectedOCTUSBDevice.SetUSBToRebooting();
                }

                // For a network device the host clears the DAQ connected flag, closes the TCP
                // connection and marks the DAQ disconnected, in that order. It then blocks the
                // calling thread for 2000 ms before returning the device status.
                if (ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.NETWORK)
                {

                    ConnectedDAQDevice.DAQIsConnected = false;
                    ConnectedDAQDevice.CloseTCPConnectionWithDAQ();
                    ConnectedDAQDevice.SetDAQAsDisconnected();


                    Thread.Sleep(2000);


                }


                return (ReturnState);

            }


            return (ReturnState);

            
        }

        /// <summary>
        /// Sends ERASE_FLASH with no arguments or payload, with the final flag set to true like the
        /// other flash and programming commands.
        /// </summary>
        public uint EraseFlash()
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;


            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = 0;

            err = SendCommand(COMMAND_IDs.ERASE_FLASH, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, true);

            if (err != 0)
            {
                return err;
            }

            return ReturnState;
        }

        /// <summary>
        /// Reads up to 400 bytes of ASCII text, keeps the part before the first NUL byte and trims
        /// surrounding whitespace. FirmwareVersion is left unchanged when SendCommand reports an
        /// error, because the method returns before touching it.
        /// </summary>
        public uint GetFirmwareVersion(ref string FirmwareVersion)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[400];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = 0;

            err = SendCommand(COMMAND_IDs.GET_FW_VERSION, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            if (err != 0)
            {
                return err;
            }

            // DataIn starts as 400 zero bytes, so decoding the whole buffer yields the reply
            // followed by NUL characters. Cutting at the first NUL leaves only the reply text.
            String strVal = System.Text.Encoding.ASCII.GetString(DataIn);

            FirmwareVersion = strVal.Substring(0, strVal.IndexOf('\0'));
            FirmwareVersion = FirmwareVersion.Trim();

            return (ReturnState);
        }

        /// <summary>
        /// Same exchange shape, using GET_NUMERICAL_FV_VERSION. The three version parts come back
        /// in Arg1 to Arg3 and are copied out whenever the exchange itself succeeds, even if
        /// ReturnState is nonzero.
        /// </summary>
        public uint GetNumericalFirmwareVersion(ref UInt32 V1, ref UInt32 V2, ref UInt32 V3)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[400];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = 0;

            err = SendCommand(COMMAND_IDs.GET_NUMERICAL_FV_VERSION, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            if (err != 0)
            {
                return err;
            }
            V1 = Arg1;
            V2 = Arg2;
            V3 = Arg3;


            return (ReturnState);
        }







        /// <summary>
        /// Turns any status code from this class into text. Codes of 1000 and up are host-side
        /// Host_Error_Codes and are resolved by the switch below without contacting the device.
        /// Lower codes are looked up on the device by sending GET_ERROR_STRING with the code in
        /// Arg1.
        /// </summary>
        public String GetErrorString(UInt32 ErrorCode)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            // Arg1 carries the code to look up. Only the device path below sends it.
            UInt32 Arg1 = ErrorCode;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[400];
            DataOut = new Byte[400];

            DataInLen = 0;

            if (ErrorCode >= 1000)
            {
                switch (ErrorCode)
                {

                    case Host_Error_Codes.ERROR_READING: return ("OCT Control: Error Reading");
                    case Host_Error_Codes.ERROR_WRITING_1: return ("OCT Control: Error Writing 1");
                    case Host_Error_Codes.ERROR_WRITING_2: return ("OCT Control: Error Writing 2");
                    case Host_Error_Codes.ERROR_WRITING_3: return ("OCT Control: Error Writing 3");
                    case Host_Error_Codes.ERROR_WRITING_4: return ("OCT Control: Error Writing 4");
                    case Host_Error_Codes.ERROR_WRITING_5: return ("OCT Control: Error Writing 5");
                    case Host_Error_Codes.NO_DEVICE_PRESENT: return ("OCT Control: No Device Present");
                    case Host_Error_Codes.CHECKSUM_ERROR: return ("OCT Control: Checksum Error");
                    case Host_Error_Codes.TOO_MANY_PACKET_TRIES: return ("OCT Control: Too Many Packet Tries");
                    case Host_Error_Codes.INTERNAL_DATA_ERROR: return ("OCT Control: Internal Data Error");
                    case Host_Error_Codes.SCAN_SETTINGS_ARE_EMPTY: return ("Scan Settings are Empty");
                    case Host_Error_Codes.DAQ_SETTINGS_ARE_EMPTY: return ("DAQ Settings are Empty");
                    case Host_Error_Codes.HANDPIECE_SETTINGS_ARE_EMPTY: return ("Handpiece Settings are Empty");
                    case Host_Error_Codes.ERROR_READING_SCAN_SETTINGS: return ("Error Reading Scan Settings");
                    case Host_Error_Codes.ERROR_WRITING_SCAN_SETTINGS: return ("Error Writing Scan Settings");
                    case Host_Error_Codes.ERROR_WRITING_HANDPIECE_SETTINGS: return ("Error Writing Handpiece Settings");
                    case Host_Error_Codes.ERROR_SAVING_DAC_FILE: return ("Error Saving DAC File");
                    case Host_Error_Codes.ERROR_READING_DAC_FILE: return ("Error Reading DAC File");
                    case Host_Error_Codes.ERROR_WRITING_FPGA_SETTINGS: return ("Error Writing FPGA Settings");
                    case Host_Error_Codes.ERROR_READING_FPGA_SETTINGS: return ("Error Reading FPGA Settings");
                    case Host_Error_Codes.ERROR_READING_HANDPIECE_SETTINGS: return ("Error Reading Handpiece Settings");
                    case Host_Error_Codes.ERROR_CONNECTING_TO_DEVICE_FOR_HEARTBEAT: return ("Error connecting to device for Heartbeat");
                    case Host_Error_Codes.TCP_CONNECT_ERROR: return ("TCP Connect Error");
                    case Host_Error_Codes.TCP_EVENT_SOCKET_ERROR: return ("TCP Event Socket Error");
                    case Host_Error_Codes.TCP_READ_ERROR: return ("TCP Read Error");
                    case Host_Error_Codes.TCP_WRITE_ERROR: return ("TCP Write Error");
                    case Host_Error_Codes.ERROR_READING_RS232: return ("Error Reading RS232");
                    case Host_Error_Codes.BOARD_DOES_NOT_SUPPORT_THIS_COMMAND: return ("Board Type Does not Support This Command");
                    case Host_Error_Codes.ERROR_READING_FPGA_DATA_FILE: return ("Error reading fpga data file");
                    case Host_Error_Codes.ERROR_STRUCTURE_SIZE_DOES_NOT_MATCH: return ("Error structure size does not match");
                    case Host_Error_Codes.ERROR_DATA_SIZE_TOO_BIG: return ("Returned Data size too large");
                    case Host_Error_Codes.ERROR_FIRMWARE_IS_EMPTY: return ("Firmware is empty");
                    case Host_Error_Codes.DAC_TABLE_NOT_LOADED: return ("Warning: DAC Table is not loaded");

                    case Host_Error_Codes.ERROR_USB_WRITE_INIT: return ("USB Write Initialization Error - Please Reboot Device");
                    case Host_Error_Codes.ERROR_USB_READ_INIT: return ("USB Read Initialization Error - Please Reboot Device");
                    case Host_Error_Codes.ERROR_USB_INIT: return ("USB Initialization Error - Please Reboot Device");
                    case Host_Error_Codes.USB_READ_LEVEL_1_TIMEOUT: return ("USB Level 1 Timeout - Please Reboot Device");
                    case Host_Error_Codes.USB_READ_LEVEL_2_TIMEOUT: return ("USB Level 2 Timeout - Please Reboot Device");
                    case Host_Error_Codes.USB_DEVICE_CLOSED: return ("USB Device Removed Error - Please Reboot Device");
                    case Host_Error_Codes.USB_READ_READFILE_ERROR: return ("USB Readfile Error - Please Reboot Device");
                    case Host_Error_Codes.USB_COMM_ERROR: return ("USB Communications Error - Please Reboot Device");
                    case Host_Error_Codes.NO_ANSWER_FROM_RS232_PORT: return ("No response from RS232 port");

                    case Host_Error_Codes.GEN2_COMM_PROTOCOL_ERROR_1: return ("Gen 2 COMM Protocol Error 1");
                    case Host_Error_Codes.GEN2_USB_READ_ERROR: return ("Gen 2 USB Read Error");
                    case Host_Error_Codes.GEN2_ERROR_WRITING_1: return ("Gen 2 Error Writing 1");
                    case Host_Error_Codes.GEN2_ERROR_WRITING_2: return ("Gen 2 Error Writing 2");
                    case Host_Error_Codes.GEN2_DEVICE_CONNECTING: return ("Gen 2 Device Connecting Error");
                    case Host_Error_Codes.GEN2_DEVICE_REBOOTING: return ("Gen 2 Device Rebooting Error");
                    case Host_Error_Codes.GEN2_DEVICE_CONNECTING_2: return ("Gen 2 Device Connecting 2 Error");
                    case Host_Error_Codes.GEN2_HARD_ERROR: return ("Gen 2 Hard Error");
                    case Host_Error_Codes.GEN2_ERROR_WRITING_3: return ("Gen 2 Error Writing 3");
                    case Host_Error_Codes.GEN2_ERROR_READING: return ("Gen 2 Error Reading");
                    case Host_Error_Codes.GEN2_ERROR_WRITING_4: return ("Gen 2 Error Writing 4");
                    case Host_Error_Codes.GEN2_USB_READ_TIMEOUT: return ("Gen 2 USB Read Timeout");

                    case Host_Error_Codes.ERROR_READING_DAC_REGISTERS: return ("ERROR_READING_DAC_REGISTERS");
                    case Host_Error_Codes.TIMEOUT_WAITING_FOR_DAC_DOWNLOAD: return ("TIMEOUT_WAITING_FOR_DAC_DOWNLOAD");
                    case Host_Error_Codes.DAC_FILE_LINE_DID_NOT_CONTAIN_6_VALUES: return ("DAC_FILE_LINE_DID_NOT_CONTAIN_6_VALUES");
                    case Host_Error_Codes.ERROR_READING_DAC_SETUP_FILE: return ("ERROR_READING_DAC_SETUP_FILE");
                    case Host_Error_Codes.ERROR_READING_GEN2_FIRMWARE_FILE: return ("ERROR_READING_GEN2_FIRMWARE_FILE");
                    case Host_Error_Codes.ERROR_CONNECTING_TO_GEN2_FIRMWARE_DEVICE: return ("ERROR_CONNECTING_TO_GEN2_FIRMWARE_DEVICE");
                    case Host_Error_Codes.ERROR_UPDATING_GEN2_FIRMWARE: return ("ERROR_UPDATING_GEN2_FIRMWARE");
                    case Host_Error_Codes.ERROR_SENDING_FPGA_FILE: return ("ERROR_SENDING_FPGA_FILE");
                    case Host_Error_Codes.ERROR_READING_DAC_SETUP_TABLE: return ("ERROR_READING_DAC_SETUP_TABLE");
                    case Host_Error_Codes.USB_OPEN_MUTEX_TIMEOUT: return ("USB_OPEN_MUTEX_TIMEOUT");
                    // Host-side codes with no case still produce text: code N yields "OCT Control:
                    // Unknown Error  " followed by N, with two spaces before the number.
                    default: return ("OCT Control: Unknown Error  " + ErrorCode);
                }
            }

            // The text is built from DataIn whatever SendCommand returns. If DataIn stays as
            // allocated, all zeros, the method returns an empty string.
            err = SendCommand(COMMAND_IDs.GET_ERROR_STRING, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            string MyString;

            // Trailing NULs from the 400-byte buffer are stripped first. If the reply itself
            // contains a NUL, everything from it onward is dropped as well, so "Bad arg\0xx\0\0"
            // becomes "Bad arg".
            MyString = System.Text.Encoding.ASCII.GetString(DataIn).TrimEnd('\0');
            if (MyString.Contains("\0"))
            {
                MyString = MyString.Substring(0, MyString.IndexOf('\0'));
            }

            return (MyString.Trim('\0'));
        }


        /// <summary>
        /// Sends the whole firmware image as one LOAD_FIRMWARE payload, with its length as the
        /// data-out size and the final flag true. A null image returns ERROR_FIRMWARE_IS_EMPTY
        /// without contacting the device. A zero-length array is not caught here and is sent with
        /// length 0.
        /// </summary>
        public UInt32 LoadFirmware(ref Byte[] Firmware)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            UInt32 DataOutLen;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            DataInLen = 0;
            DataOutLen = 0;


            if (Firmware == null)
            {
                return Host_Error_Codes.ERROR_FIRMWARE_IS_EMPTY;  // Error - Firmware is Null
            }

            DataOutLen = (UInt32)Firmware.GetLongLength(0);

            err = SendCommand(COMMAND_IDs.LOAD_FIRMWARE, 0, DataOutLen, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref Firmware, ref DataIn, ref DataInLen, ref ReturnState, true);

            if (err != 0)
            {
                return err;
            }

            return ReturnState;
            

        }

        /// <summary>
        /// Sends the whole FPGA image in a single LOAD_FPGA command. The image size goes both as
        /// the data-out length and in Arg1, and Arg2 carries the flash option picked from
        /// WriteToFlash. FPGAImage must be non-null, because its length is read before any other
        /// step.
        /// </summary>
        public UInt32 LoadFPGA(ref Byte[] FPGAImage, Boolean WriteToFlash)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            UInt32 ImageSizeTotal;
            UInt32 ReturnState = 0;


            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;


            DataIn = new Byte[100];
            ImageSizeTotal = (UInt32)FPGAImage.GetLongLength(0);

            DataInLen = 0;

            if (WriteToFlash == true)
            {
                Arg2 = OCT_FPGA_WRITE_TO_FLASH_OPTIONS.WRITE_FPGA_TO_FLASH_AFTER_PROGRAMMING;
            }
            else
            {
                Arg2 = OCT_FPGA_WRITE_TO_FLASH_OPTIONS.DONT_WRITE_FPGA_TO_FLASH_AFTER_PROGRAMMING;
            }

            
            // ImageSizeTotal fills both the length parameter and, by ref, the Arg1 slot, so the
            // device receives the same size in two places.
            err = SendCommand(COMMAND_IDs.LOAD_FPGA, 0, ImageSizeTotal, ref ImageSizeTotal, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref FPGAImage, ref DataIn, ref DataInLen, ref ReturnState, true);


            if (err != 0)
            {
                return err;
            }

            return ReturnState;

            
        }

        /// <summary>
        /// Sends RESET_FPGA with no arguments, with the final flag true.
        /// </summary>
        public UInt32 ResetFPGA()
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = 0;

            err = SendCommand(COMMAND_IDs.RESET_FPGA, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, true);

            if (err != 0)
            {
                return err;
            }

            return ReturnState;
        }


        /// <summary>
        /// Splits the FPGA image into FPGA_MULTIPART_PROGRAM_SIZE sections and sends each with
        /// LOAD_FPGA_MULTISECTION, raising OnFPGASectionSent after every section for progress
        /// display. It stops at the first transport error or nonzero device status and returns it.
        /// A null image returns 0 without sending anything; WriteToFlash is not sent on this path.
        /// </summary>
        public UInt32 LoadFPGAMultisection(ref Byte[] FPGAImage, Boolean WriteToFlash)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            UInt32 ImageSizeTotal;
            UInt32 ReturnState = 0;

            DataIn = new Byte[100];
            DataInLen = 0;

            if (FPGAImage == null)
            {
                return 0;
            }

            ImageSizeTotal = (UInt32)FPGAImage.GetLongLength(0);

            
            UInt32 OffsetToSend = 0;
            FPGASectionsSentArgs ProgressArgs = new FPGASectionsSentArgs(0, 0, false);


            Byte[] SectionBuf;
            // One entry per 65500-byte section, one for the last part and one spare that the last
            // send reads as the next section's length.
            UInt32[] BytesInSections = new UInt32[ImageSizeTotal / OCT_DATA_SIZES.FPGA_MULTIPART_PROGRAM_SIZE + 2];
            UInt32[] StartOffsetInSections = new UInt32[ImageSizeTotal / OCT_DATA_SIZES.FPGA_MULTIPART_PROGRAM_SIZE + 2];
            UInt32 Remaining;
            UInt32 NumSectionsTotal;

            // One buffer, sized for a full section, is reused for every send. A short last section
            // overwrites only its own length at the start, so later bytes still hold the previous
            // section's data, but the length argument limits what counts as payload.
            SectionBuf = new Byte[OCT_DATA_SIZES.FPGA_MULTIPART_PROGRAM_SIZE];

            OffsetToSend = 0;
            NumSectionsTotal = 0;


            // Walks the image in full sections until less than one section remains, and that
            // remainder becomes the last section, possibly 0 bytes. With 65500-byte sections and a
            // 140000-byte image, the arrays hold 4 entries and the sections are 65500@0,
            // 65500@65500 and 9000@131000, with NumSectionsTotal = 3. An image of exactly 131000
            // bytes ends with a 0-byte third section, and an empty array sends one 0-byte section.
            for (UInt32 i = 0; i < BytesInSections.Length; i++)
            {
                NumSectionsTotal += 1;

                StartOffsetInSections[i] = OffsetToSend;

                Remaining = ImageSizeTotal - OffsetToSend;

                if (Remaining < OCT_DATA_SIZES.FPGA_MULTIPART_PROGRAM_SIZE)
                {

                    BytesInSections[i] = Remaining;
                    break;
                }
                else
                {
                    BytesInSections[i] = OCT_DATA_SIZES.FPGA_MULTIPART_PROGRAM_SIZE;
                    OffsetToSend += BytesInSections[i];
                }
            }


            for (UInt32 i = 0; i < NumSectionsTotal; i++)
            {

                System.Array.Copy(FPGAImage, StartOffsetInSections[i], SectionBuf, 0, BytesInSections[i]);

                // Each section carries six arguments: its length, its start offset, the next
                // section's length (0 after the last one), the total section count, the total
                // image size and its own index. The loop counter i itself is passed by ref as the
                // sixth argument.
                err = SendCommand(COMMAND_IDs.LOAD_FPGA_MULTISECTION, 0, BytesInSections[i], ref BytesInSections[i], ref StartOffsetInSections[i], ref BytesInSections[i + 1], ref NumSectionsTotal, ref ImageSizeTotal, ref i, ref SectionBuf, ref DataIn, ref DataInLen, ref ReturnState, true);

                // FPGASectionsTotal is the count minus 1, so it equals FPGASectionsSent on the
                // last section. With 3 sections, listeners see 0/2, 1/2 and 2/2.
                ProgressArgs.FPGASectionsSent = (int)i;
                ProgressArgs.FPGASectionsTotal = (int)NumSectionsTotal - 1;
                ProgressArgs.Done = false;
                

                // On failure the event is raised once with Done set instead of the normal
                // in-progress event, and then the status is returned.
                if (err != 0)
                {
                    ProgressArgs.Done = true;
                    OnFPGASectionSent(ProgressArgs);

                    return err;
                }

                if (ReturnState != 0)
                {
                    ProgressArgs.Done = true;
                    OnFPGASectionSent(ProgressArgs);

                    return ReturnState;
                }

                OnFPGASectionSent(ProgressArgs);
            }

            // After the loop, listeners see the last section's counts a second time, now with Done
            // true. Any nonzero ReturnState has already returned inside the loop, so reaching this
            // point means every section succeeded.
            ProgressArgs.Done = true;
            OnFPGASectionSent(ProgressArgs);

            return 0;
        }

        /// <summary>
        /// Sends JUST_PROGRAM_FPGA with no arguments or payload. Unlike LoadFPGA and
        /// LoadFPGAMultisection, it carries no image data.
        /// </summary>
        public UInt32 JustProgramFPGA()
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = 0;

            err = SendCommand(COMMAND_IDs.JUST_PROGRAM_FPGA, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, true);

            if (err != 0)
            {
                return err;
            }

            return ReturnState;
        }




        /// <summary>
        /// Requests data with GET_FPGA_IMAGE, passing BytesToRead in Arg1 and StartAddr in Arg2.
        /// The buffer roles are swapped compared with the other methods: the small DataIn goes in
        /// the outgoing slot, and DataOut receives the reply, with DataOutLen getting its length.
        /// </summary>
        public UInt32 GetFPGAImage( UInt32 BytesToRead, UInt32 StartAddr, ref UInt16[] ImageBuf )
        {
            uint err;
            Byte[] DataIn;
            Byte[] DataOut;
            UInt32 DataOutLen;

            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            // Room for four bytes per requested unit. The response is copied into ImageBuf only
            // when that buffer holds at least BytesToRead elements; otherwise the data is dropped
            // and only the status is returned.
            DataOut = new Byte[BytesToRead * 4];

            DataOutLen = 0;


            err = SendCommand(COMMAND_IDs.GET_FPGA_IMAGE, 0, 0, ref BytesToRead, ref StartAddr, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataIn, ref DataOut, ref DataOutLen, ref ReturnState, true);

            if (err != 0)
            {
                return err;
            }

            if (ImageBuf.Length >= BytesToRead)
            {
                // BlockCopy counts bytes rather than elements, so DataOutLen bytes fill DataOutLen
                // / 2 UInt16 slots. For example, a 200-byte reply fills ImageBuf[0] through
                // ImageBuf[99].
                System.Buffer.BlockCopy(DataOut, 0, ImageBuf, 0, (int)DataOutLen);
            }

            return ReturnState;
        }


        /// <summary>
        /// Decodes all 400 bytes of DataIn as ASCII without cutting at a NUL, so BuildDate ends
        /// with NUL characters for the unused buffer space. It is left unchanged when SendCommand
        /// reports an error.
        /// </summary>
        public uint GetFirmwareBuildDate(ref String BuildDate)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[400];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = 0;
            err = SendCommand(COMMAND_IDs.GET_BUILD_DATE, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            if (err != 0)
            {
                return err;
            }
            BuildDate = System.Text.Encoding.ASCII.GetString(DataIn);

            return ReturnState;
        }

        /// <summary>
        /// Reads into a 500-byte buffer, turns every 0xFF byte into 0, decodes the buffer as ASCII
        /// and keeps the text before the first NUL. A reply of only 0xFF bytes therefore yields an
        /// empty string. SerialNum is assigned before err is checked, so a failed exchange still
        /// overwrites it, with an empty string if DataIn stays all zeros.
        /// </summary>
        public uint GetSerialNum(ref String SerialNum)
        {
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;
            UInt32 err;

            DataIn = new Byte[500];
            DataOut = new Byte[100];

            DataInLen = 0;

            string s;
            int i;

            err = SendCommand(COMMAND_IDs.GET_SERIAL_NUM, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            // The replacement covers the whole buffer, not just the reply length, so a 0xFF in the
            // middle of the text also ends the string there.
            for (i = 0; i < DataIn.Length; i++)
            {
                if (DataIn[i] == 0xff)
                {
                    DataIn[i] = 0;
                }
            }

            s = System.Text.Encoding.ASCII.GetString(DataIn);

            SerialNum = s.Substring(0, s.IndexOf('\0'));

            if (err != 0)
            {
                return err;
            }

            return ReturnState;
        }

        /// <summary>
        /// Sends the serial number as a UTF-8 payload under SET_SERIAL_NUM with the final flag
        /// true. The length sent, both as the data-out size and as the first argument, is the
        /// string's character count, which equals its byte count for ASCII text. A null string
        /// throws at Length.
        /// </summary>
        public uint SetSerialNum(string SerialNumber)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;
            UInt32 DataOutLen;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            DataOut = new Byte[500];

            DataInLen = 0;
            DataOutLen = 0;

            DataOutLen = (UInt32)SerialNumber.Length;
            // This replaces the 500-byte buffer allocated above, so the payload array is exactly
            // the encoded string.
            DataOut = System.Text.Encoding.UTF8.GetBytes(SerialNumber);


            // DataOutLen takes the first argument slot and the zero Arg1 moves to the sixth.
            // SetPartNum uses the same layout.
            err = SendCommand(COMMAND_IDs.SET_SERIAL_NUM, 0, DataOutLen, ref DataOutLen, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg1, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, true);

            if (err != 0)
            {
                return err;
            }

            return ReturnState;

        }

        /// <summary>
        /// Same decoding as GetSerialNum, using GET_PART_NUM: 0xFF bytes become 0, the text is cut
        /// at the first NUL, and PartNum is written even when the exchange fails.
        /// </summary>
        public uint GetPartNum(ref String PartNum)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[500];
            DataOut = new Byte[100];

            DataInLen = 0;


            err = SendCommand(COMMAND_IDs.GET_PART_NUM, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            for (int i = 0; i < DataIn.Length; i++)
            {
                if (DataIn[i] == 0xff)
                {
                    DataIn[i] = 0;
                }
            }

            string s = System.Text.Encoding.ASCII.GetString(DataIn);
            PartNum = s.Substring(0, s.IndexOf('\0'));


            if (err != 0)
            {
                return err;
            }

            return ReturnState;

        }

        /// <summary>
        /// Sends the part number exactly as SetSerialNum sends a serial number: UTF-8 bytes, the
        /// character count as both length and first argument, and the final flag true.
        /// </summary>
        public uint SetPartNum(string PartNumber)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;
            UInt32 DataOutLen;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 ReturnState = 0;

            DataIn = new Byte[100];
            DataOut = new Byte[500];

            DataInLen = 0;
            DataOutLen = 0;

            DataOutLen = (UInt32)PartNumber.Length;
            DataOut = System.Text.Encoding.UTF8.GetBytes(PartNumber);


            err = SendCommand(COMMAND_IDs.SET_PART_NUM, 0, DataOutLen, ref DataOutLen, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg1, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, true);

            if (err != 0)
            {
                return err;
            }

            return ReturnState;

        }

        /// <summary>
        /// Decodes the reply, trims NULs from both ends and cuts at any embedded NUL left. When the
        /// device gives a positive length in Arg1, the text is also truncated to that many
        /// characters. With text "ABCDEF\0\0", Arg1 = 0 or 6 gives "ABCDEF" and Arg1 = 3 gives
        /// "ABC". Manufacturer is written before err is checked.
        /// </summary>
        public uint GetManufacturer(ref String Manufacturer)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[500];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = SendCommand(COMMAND_IDs.GET_MANUFACTURER, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            Manufacturer = System.Text.Encoding.ASCII.GetString(DataIn).Trim('\0');
            int loc = Manufacturer.IndexOf("\0");
            if (loc >= 0)
            {
                Manufacturer = Manufacturer.Substring(0, loc);
            }
            if ((Arg1 > 0) && (Manufacturer.Length > Arg1))
            {
                Manufacturer = Manufacturer.Substring(0, (int)Arg1);
            }

            if (err != 0)
            {
                return err;
            }

            return ReturnState;
        }

        /// <summary>
        /// Zeroes the output first, so it reads 0 after any failure. Unlike most commands here,
        /// both a transport error and a nonzero device status return early. Only a clean reply has
        /// Arg1 converted through U32ToSingle into Wavelength.
        /// </summary>
        public uint GetWavelengthAtEndTrigger(ref double Wavelength)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[400];
            DataOut = new Byte[100];

            DataInLen = 0;
            Wavelength = 0;

            err = SendCommand(COMMAND_IDs.GET_WAVELENGTH_AT_END_TRIGGER, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            if (err != 0)
            {
                return err;
            }

            if (ReturnState != 0)
            {
                return ReturnState;
            }

            Wavelength = U32ToSingle(Arg1);

            return 0;
        }

        /// <summary>
        /// Same pattern as GetWavelengthAtEndTrigger, using GET_KCLOCK_FSR. The output is zeroed
        /// first and set from Arg1 through U32ToSingle only when both the exchange and the device
        /// report success.
        /// </summary>
        public uint GetKClockFSR(ref double KClockFSR)
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;

            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[400];
            DataOut = new Byte[100];

            DataInLen = 0;
            KClockFSR = 0;

            err = SendCommand(COMMAND_IDs.GET_KCLOCK_FSR, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            if (err != 0)
            {
                return err;
            }

            if (ReturnState != 0)
            {
                return ReturnState;
            }

            KClockFSR = U32ToSingle(Arg1);

            return 0;
        }

        /// <summary>
        /// Sends RESET_SYSTEM_ERROR_STATE with no arguments. The result is the transport error if
        /// there is one, otherwise the device status, with 0 meaning the reset was accepted.
        /// </summary>
        public uint ResetSystemErrorState()
        {
            uint err;
            Byte[] DataIn;
            UInt32 DataInLen;
            Byte[] DataOut;


            UInt32 Arg1 = 0;
            UInt32 Arg2 = 0;
            UInt32 Arg3 = 0;
            UInt32 Arg4 = 0;
            UInt32 Arg5 = 0;
            UInt32 Arg6 = 0;
            UInt32 ReturnState = 0;


            DataIn = new Byte[100];
            DataOut = new Byte[100];

            DataInLen = 0;

            err = 0;

            err = SendCommand(COMMAND_IDs.RESET_SYSTEM_ERROR_STATE, 0, 0, ref Arg1, ref Arg2, ref Arg3, ref Arg4, ref Arg5, ref Arg6, ref DataOut, ref DataIn, ref DataInLen, ref ReturnState, false);

            if (err != 0)
            {
                return err;
            }

            if (ReturnState != 0)
            {
                return ReturnState;
            }

            return 0;
        }


        /// <summary>
        /// Tests one bit, with Position counted from the least significant bit. Bitmap 0b1010 with
        /// Position 1 shifts to 0b101, and AND 1 gives 1, so true. Position 2 gives 0b10 AND 1 = 0,
        /// so false.
        /// </summary>
        private bool GetBoolFromBitmap(UInt32 Bitmap, int Position)
        {
            if (((Bitmap >> Position) & 1) != 0)
            {
                return true;
            }

            return false;
        }




    }
}
