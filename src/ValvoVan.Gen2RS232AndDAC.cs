/*
 * Handles a Gen2 OCT device over USB and RS232, and reads, writes and transfers DAC tables. A
 * firmware load turns an Intel hex file into a temporary DFU file, brings the device into DFU mode
 * (connect, EnterDFU, then poll for the DFU VID/PID), and hands the file to firmwareUpdate;
 * RebootGen2 follows the same DFU entry path and then reboots. SendCommandGen2 splits a command's
 * data into fixed-size packets, and each packet is one write/read exchange in SendCommandPacket;
 * the reply packets are then joined back into the command. RS232 scans work in three steps:
 * StartSearchForRS232Devices, then AddConnectedRS232Device per port found, then
 * CompletedSearchingForRS232Devices to merge the result into ConnectedDevices. DAC text files are
 * parsed into table objects, which SendDAC and RequestDAC move to and from the device.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Security.Cryptography;

using USBClassLibrary;
using System.Security.Permissions;
using System.Threading;
using LibUsbDotNet;

namespace ValvoVan
{
    public partial class ValvoVan : UserControl, IValvoVan
    {
        /// <summary>
        /// Returns 0 when the update has been started, or a Host_Error_Codes value. Every failure
        /// sends a message event with the third argument true, shows a message box, and deletes the
        /// temporary DFU file before returning.
        /// </summary>
        public uint LoadGen2FirmwareFromFile( string FileName)
        {
            ushort VID = (ushort)ST_DFU_VID;
            // PID 0 is only passed to the hex converter. ParseDFU_File then overwrites VID and PID
            // through its out parameters, so the error text below reports the values read back
            // from the DFU file.
            ushort PID = 0;
            ushort VersionNum;

            string ErrorString = "";
            int WaitPasses = 0;

            // GetTempFileName creates an empty file that the converter fills. Every return path
            // below deletes it.
            string DFUFile = System.IO.Path.GetTempFileName();

            HEX2DFUClass HEX2DFU = new HEX2DFUClass();

            //Try to open the Intel Hex file.  Make delta DFU file in DFUFile
            if (HEX2DFU.ConvertHexToDFU(FileName, DFUFile, VID, PID, 0) == false)
            {
                ErrorString = "Error converting hex file " + FileName;
                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(ErrorString, false, true));
                MessageBox.Show(ErrorString, Application.ProductName);
                File.Delete(DFUFile);
                return Host_Error_Codes.ERROR_READING_GEN2_FIRMWARE_FILE;
            }

            //Check that file is gen2 firmware file
            if (firmwareUpdate.ParseDFU_File(DFUFile, out VID, out PID, out VersionNum) == false)
            {
                ErrorString = FileName + " is not a valid gen2 firmware file.  VID: " + VID.ToString() +
                    "   PID: " + PID.ToString() +   "   Version: " + VersionNum.ToString();
                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(ErrorString, false, true));
                MessageBox.Show(ErrorString, Application.ProductName);
                File.Delete(DFUFile);
                return Host_Error_Codes.ERROR_READING_GEN2_FIRMWARE_FILE;
            }
            
            //Check if device is already in DFU mode
            if (!USBClass.GetUSBDevice(ST_DFU_VID, ST_DFU_PID, ref ListOfUSBDeviceProperties, false))
            {
                //If device is not present (and not in dfu mode), attempt to connect
                if (!ConnectToGen2Device())
                {
                    ErrorString = "Could not connect to Gen2 OCT Device";
                    OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(ErrorString, false,true));
                    MessageBox.Show(ErrorString, Application.ProductName);
                    File.Delete(DFUFile);
                    return Host_Error_Codes.ERROR_CONNECTING_TO_GEN2_FIRMWARE_DEVICE;
                }

                //Make sure that device isn't in bootloader mode and stuck there
                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("Entering DFU Mode", false, false));
                // Any nonzero result from EnterDFU is reported as a connection failure, with the
                // same text as the failed connect above.
                if (EnterDFU() != 0)
                {
                    ErrorString = "Could not connect to Gen2 OCT Device";
                    OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(ErrorString, false, true));
                    MessageBox.Show(ErrorString, Application.ProductName);
                    File.Delete(DFUFile);
                    return Host_Error_Codes.ERROR_CONNECTING_TO_GEN2_FIRMWARE_DEVICE;
                }

                //EnterDFU has sent the message to disconnect, wait for device to sleep and unplug
                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("Unplug and re-plug in USB cable", false, false));
                // Polls for the DFU VID/PID every 100 ms until the device re-enumerates in DFU
                // mode. A device that is already in DFU mode skips this whole block.
                while (!USBClassLibrary.USBClass.GetUSBDevice(ST_DFU_VID, ST_DFU_PID, ref ListOfUSBDeviceProperties, false))
                {
                    // On the fifth pass (WaitPasses still 4), the prompt is posted and then an
                    // empty line. The dot messages below pass true as the second argument, as the
                    // progress handler does for ReplaceLastMessage, so they overwrite that empty
                    // line.
                    if (WaitPasses == 4)
                    {
                        OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("Waiting for re-plug", false, false));
                        OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("", false, false));
                    }

                    // The comparison uses the value before the increment, so the error fires on
                    // the pass where WaitPasses was already 401. That is about 401 sleeps of 100
                    // ms, roughly 40 seconds of waiting.
                    if (WaitPasses++ > ((10 * 40)))
                    {
                        ErrorString = "Could not detect system in DFU mode";
                        OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(ErrorString, false, true));
                        MessageBox.Show(ErrorString, Application.ProductName);
                        File.Delete(DFUFile);
                        return Host_Error_Codes.ERROR_CONNECTING_TO_GEN2_FIRMWARE_DEVICE;
                    }
                    if (WaitPasses > 4)
                    {
                        // WaitPasses has just been incremented, so 5 gives ".", 6 gives "..", 7
                        // gives "...", and both 8 and 9 give "....". The cycle then repeats.
                        switch (WaitPasses % 5)
                        {
                            case 0:
                                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(".", true, false));
                                break;
                            case 1:
                                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("..", true, false));
                                break;
                            case 2:
                                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("...", true, false));
                                break;
                            case 3:
                                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("....", true, false));
                                break;
                            case 4:
                            default:
                                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("....", true, false));
                                break;
                       }
                    }
                    // The sleep blocks the calling thread for the whole wait.
                    Thread.Sleep(100);
                 }
            }

            // Any exception from UpdateFirmware is turned into ERROR_UPDATING_GEN2_FIRMWARE, with
            // the exception message shown to the user.
            try
            {
                //Device plugged in and in DFU mode, or already was in DFU
                firmwareUpdate.UpdateFirmware(DFUFile, true);
            }
            catch (Exception ex)
            {
                ErrorString = "Error Starting Firmware Update:\r\n" + ex.Message;
                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(ErrorString, false, true));
                MessageBox.Show(ErrorString, Application.ProductName);
                File.Delete(DFUFile);
                return Host_Error_Codes.ERROR_UPDATING_GEN2_FIRMWARE;
            }
            File.Delete(DFUFile);
            return 0;
        }

        /// <summary>
        /// Forwards firmware progress to the message event. ReplaceLastMessage decides whether the
        /// text overwrites the previous line or starts a new one.
        /// </summary>
        void FirmwareUpdateProgressHandler(object sender, FirmwareUpdateProgressEventArgs e)
        {
            // This passes only when Percentage has no fractional part. For an integral Percentage,
            // every event passes.
            if (e.Percentage % 1 == 0)
            {
                if (e.ReplaceLastMessage == true)
                    OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(e.Message, true, false));
                else
                    OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(e.Message, false ,false));
            }

            // A failed event forwards its message a second time as a new line, followed by a fixed
            // failure line. So the failure text can appear twice.
            if (e.Failed == true)
            {
                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(e.Message, false, false));
                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("Firmware update failed", false, false));
            }

        }

        /// <summary>
        /// Uses the same DFU entry sequence as LoadGen2FirmwareFromFile but with no unplug prompt,
        /// then asks firmwareUpdate to reboot the device. Returns 0 or a Host_Error_Codes value.
        /// </summary>
        public uint RebootGen2()
        {
            string ErrorString = "";
            int WaitPasses = 0;

            //Check if device is already in DFU mode
            if (!USBClassLibrary.USBClass.GetUSBDevice(ST_DFU_VID, ST_DFU_PID, ref ListOfUSBDeviceProperties, false))
            {
                //If device is not present (and not in dfu mode), attempt to connect
                if (!ConnectToGen2Device())
                {
                    ErrorString = "Could not connect to Gen2 OCT Device";
                    OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(ErrorString, false, true));
                    MessageBox.Show(ErrorString, Application.ProductName);
                    return Host_Error_Codes.ERROR_CONNECTING_TO_GEN2_FIRMWARE_DEVICE;
                }

                //Make sure that device isn't in bootloader mode and stuck there
                if (EnterDFU() != 0)
                {
                    ErrorString = "Could not connect to Gen2 OCT Device";
                    OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(ErrorString, false, true));
                    MessageBox.Show(ErrorString, Application.ProductName);
                    return Host_Error_Codes.ERROR_CONNECTING_TO_GEN2_FIRMWARE_DEVICE;
                }

                //EnterDFU has sent the message to disconnect, wait for device to sleep and unplug
                Thread.Sleep(1000);

                // After a fixed one-second pause, polls like the firmware loader: 100 ms per pass,
                // giving up once WaitPasses is past 400.
                while (!USBClassLibrary.USBClass.GetUSBDevice(ST_DFU_VID, ST_DFU_PID, ref ListOfUSBDeviceProperties, false))
                {
                    if (WaitPasses == 4)
                    {
                        OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("Waiting for re-plug", false, false));
                        OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("", false, false));
                    }

                    if (WaitPasses++ > ((10 * 40) ))
                    {
                        ErrorString = "Could not detect system in DFU mode";
                        OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(ErrorString, false, true));
                        MessageBox.Show(ErrorString, Application.ProductName);
                        return Host_Error_Codes.ERROR_CONNECTING_TO_GEN2_FIRMWARE_DEVICE;
                    }
                    if (WaitPasses > 4)
                    {
                        switch (WaitPasses % 5)
                        {
                            case 0:
                                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(".", true, false));
                                break;
                            case 1:
                                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("..", true, false));
                                break;
                            case 2:
                                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("...", true, false));
                                break;
                            case 3:
                                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("....", true, false));
                                break;
                            case 4:
                            default:
                                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs("....", true, false));
                                break;
                        }
                    }

                    Thread.Sleep(100);

                }
            }

            // A reboot exception returns ERROR_UPDATING_GEN2_FIRMWARE, the same code as a failed
            // firmware update.
            try
            {
                //Device plugged in and in DFU mode, or already was in DFU
                firmwareUpdate.RebootDevice();
            }
            catch (Exception ex)
            {
                ErrorString = "Error Rebooting:\r\n" + ex.Message;
                OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(ErrorString, false, true));
                MessageBox.Show(ErrorString, Application.ProductName);
                return Host_Error_Codes.ERROR_UPDATING_GEN2_FIRMWARE;
            }
            return 0;
        }

        /// <summary>
        /// The main routine that sends commands and handles data chunking on the lower level Gen2 protocol
        /// </summary>
        /// <param name="Command">Gen2 command class instance</param>
        /// <param name="WritesToFlash">commands that write to flash require a longer timeout, so this member must be set for those commands</param>
        /// <returns>0 for success, error code otherwise</returns>
        internal uint SendCommandGen2(ref Gen2CommandClass Command, bool WritesToFlash)
        {
            // There are two phases. The write phase sends every chunk of the command data. The
            // reply to the last write packet carries the response's total size and its first chunk
            // of data. The read phase then requests the remaining response packets by number,
            // starting at 1.
            int i, Packets;
            int InPackets = 0;
            int BytesThisPacket = 0;
            int DataIndex = 0;
            int Index = 0;

            byte[] InputBuffer;
            uint InPacketBytes;

            CommandPacketClass CommandOut = new CommandPacketClass();
            CommandPacketClass CommandIn = new CommandPacketClass();
            uint Error = 0;

            System.Diagnostics.Stopwatch MyStopWatch = new System.Diagnostics.Stopwatch();
            MyStopWatch.Reset();
            MyStopWatch.Start();
            
            CommandOut.PacketHeader.CommandID = Command.CommandID;
            // TotalBytes counts the integer-array header as well, because CommandDataToByteArray
            // writes those integers in front of the data bytes.
            CommandOut.PacketHeader.TotalBytes = Command.BytesOut + GEN2DEFINES.INTEGER_ARRAY_DATA_HEADER_BYTE_COUNT; // global header
            CommandOut.PacketHeader.ReadWrite = ReadWriteEnum.WRITE;

            // Ceiling division. With a data size of 100 and 250 total bytes, (250 + 99) / 100 = 3
            // packets.
            Packets = ((int)CommandOut.PacketHeader.TotalBytes + GEN2DEFINES.PACKET_DATA_SIZE - 1) / GEN2DEFINES.PACKET_DATA_SIZE;

            byte[] CommandDataArray = CommandDataToByteArray(Command.DataOut);

            for (i = 0; i < Packets; i++)
            {
                BytesThisPacket = GEN2DEFINES.PACKET_DATA_SIZE;
                // Every packet carries the packet count in Spare1 and its zero-based index in
                // ThisPacketNumber.
                CommandOut.PacketData.Spare1 = (uint)Packets;
                CommandOut.PacketData.Spare2 = 0;
                CommandOut.PacketData.Spare3 = 0;
                CommandOut.PacketData.ThisPacketNumber = (uint)i;
                DataIndex = GEN2DEFINES.PACKET_DATA_SIZE * i;
                // The last packet copies only the remaining bytes. Because CommandOut is reused,
                // the rest of its Data buffer keeps the bytes from the previous packet.
                BytesThisPacket = Math.Min(CommandDataArray.Length - DataIndex, GEN2DEFINES.PACKET_DATA_SIZE);
                Array.Copy(CommandDataArray, DataIndex, CommandOut.PacketData.Data, 0, BytesThisPacket);


                Error = SendCommandPacket(ref CommandOut, ref CommandIn, WritesToFlash);
                // In the write phase, the device's error code is checked before the transport
                // error and is also stored in Command.ResponseErrorCode. The read loop below
                // checks them in the opposite order and does not store it.
                if (CommandIn.PacketHeader.ResponseErrorCode != 0)
                {
                    Command.ResponseErrorCode = CommandIn.PacketHeader.ResponseErrorCode;
                    return CommandIn.PacketHeader.ResponseErrorCode;
                }
                if (Error != 0)
                {
                    return Error;
                }
            }

            // The response size comes from the header of the reply to the final write packet.
            InPackets = ((int)CommandIn.PacketHeader.TotalBytes + GEN2DEFINES.PACKET_DATA_SIZE - 1) / GEN2DEFINES.PACKET_DATA_SIZE;
            // The same CommandOut object is reused for reads. CommandID, TotalBytes and the Spare
            // fields keep their write-phase values; only the direction and the packet number
            // change.
            CommandOut.PacketHeader.ReadWrite = ReadWriteEnum.READ;
            InPacketBytes = (uint)CommandIn.PacketHeader.TotalBytes;

            // Rejects a response shorter than the header. Also rejects a size so large that the
            // buffer length computed below would overflow int.
            if (InPacketBytes < GEN2DEFINES.INTEGER_ARRAY_DATA_HEADER_BYTE_COUNT || InPacketBytes > int.MaxValue - GEN2DEFINES.INTEGER_ARRAY_DATA_HEADER_BYTE_COUNT - GEN2DEFINES.PACKET_DATA_SIZE)
            {
                return Host_Error_Codes.GEN2_COMM_PROTOCOL_ERROR_1; // packet size error
            }

            // One packet of slack lets whole packets be copied below without overrunning. For
            // example, 250 response bytes at 100 per packet fill 300 bytes, which fits because the
            // buffer has 250 + header + 100 bytes.
            InputBuffer = new byte[InPacketBytes + GEN2DEFINES.INTEGER_ARRAY_DATA_HEADER_BYTE_COUNT + GEN2DEFINES.PACKET_DATA_SIZE];

            // Packet 0 of the response has already arrived with the last write reply, so its data
            // goes in first.
            Array.Copy(CommandIn.PacketData.Data, 0, InputBuffer, 0, GEN2DEFINES.PACKET_DATA_SIZE);

            for (i = 1; i < InPackets; i++)
            {
                CommandOut.PacketData.ThisPacketNumber = (uint)i;
                Error = SendCommandPacket(ref CommandOut, ref CommandIn, WritesToFlash);

                if (Error != 0)
                {
                    return Error;
                }
                else if (CommandIn.PacketHeader.ResponseErrorCode != 0)
                {
                    return CommandIn.PacketHeader.ResponseErrorCode;
                }
                else
                {
                    // Every packet, including the last, is copied in full at offset i times the
                    // packet size.
                    Index = i * GEN2DEFINES.PACKET_DATA_SIZE;
                    Array.Copy(CommandIn.PacketData.Data, 0, InputBuffer, Index, GEN2DEFINES.PACKET_DATA_SIZE);
                }
            }

            // The buffer is larger than the response, so DataIn.Data ends with padding bytes.
            // BytesIn below gives the meaningful length.
            Command.DataIn = ByteArrayToCommandData(InputBuffer);
            MyStopWatch.Stop();

            // BytesIn is the response payload size after the integer-array header.
            Command.BytesIn = InPacketBytes - GEN2DEFINES.INTEGER_ARRAY_DATA_HEADER_BYTE_COUNT; // response;

            if (Command.BytesIn < 0)
            {
                return Host_Error_Codes.GEN2_COMM_PROTOCOL_ERROR_1; // packet size error, but is unclear meaning
            }

            return 0x00;
        }

        /// <summary>
        /// Performs one request/response exchange of exactly PACKET_SIZE bytes each way. On any
        /// error it returns early and leaves CommandIn unchanged, so the caller then sees the
        /// previous reply's header.
        /// </summary>
        internal uint SendCommandPacket(ref CommandPacketClass CommandOut, ref CommandPacketClass CommandIn, bool WritesToFlash)
        {
            string ErrorString = "";
            uint ErrorCode = 0;
            //                    
            // convert data to a byte array and assign by reference for annotation;
            //
            PacketHeaderClass CommandOutHeader = CommandOut.PacketHeader;
            // The shared sequence counter is incremented before every packet, including read
            // requests.
            CommandOutHeader.PacketSequenceNumber = ++Global_PacketSequence_Number;
            CommandOut.PacketHeader.ResponseErrorCode = 0;
            // The checksum is computed after the sequence number and error code are set, so it
            // covers their final values.
            CommandOut.PacketChecksum = CommandOut.CalcChecksum();
            byte[] OutputBuffer = OCTGen2Utilities.Gen2CommandPacketToByteArrayWithChecksum(CommandOut);
            byte[] InputBuffer = new byte[GEN2DEFINES.PACKET_SIZE];
            int SizeRead = GEN2DEFINES.PACKET_SIZE;

            //
            // output the data;
            //
            Stopwatch WriteTimer = new Stopwatch();

            WriteTimer.Start();
            ErrorCode = Write(ref OutputBuffer, GEN2DEFINES.PACKET_SIZE, 0, WritesToFlash);
            WriteTimer.Stop();

            if (ErrorCode != 0)
            {
                return ErrorCode;
            }

            Stopwatch ReadTimer = new Stopwatch();
            int TimeOut = GEN2DEFINES.PACKET_TIMEOUT;

            // Commands that write to flash get the longer read timeout.
            if (WritesToFlash == true)
                TimeOut = GEN2DEFINES.PACKET_TIMEOUT_WRITES_TO_FLASH;

            try
            {
                ReadTimer.Start();
                // A nonzero code from Read is returned as is, and any exception becomes
                // GEN2_USB_READ_ERROR. The last argument is true only for COMMAND_TEST.
                ErrorCode = CurrentlyConnectedOCTUSBDevice.Read(ref InputBuffer, ref SizeRead, 0, TimeOut, ref ErrorString, (CommandOut.PacketHeader.CommandID == COMMAND_IDs.COMMAND_TEST));
                ReadTimer.Stop();

                if (ErrorCode != 0)
                {
                    return ErrorCode;
                }
            }
            catch (Exception)
            {
                return Host_Error_Codes.GEN2_USB_READ_ERROR; // non-Beldevio exception
            }


            CommandIn = OCTGen2Utilities.ByteArrayToCommandPacket(InputBuffer);

            return 0;
        }

        /// <summary>
        /// Serialises the header integers and then the data bytes with BinaryWriter, which is
        /// little-endian. ByteArrayToCommandData reverses this. A null Data array makes
        /// BinaryWriter.Write throw.
        /// </summary>
        internal byte[] CommandDataToByteArray(Gen2CommandDataClass CommandData)
        {
            MemoryStream MS = new MemoryStream();
            BinaryWriter BW = new BinaryWriter(MS);
            for (int i = 0; i < GEN2DEFINES.INTEGER_ARRAY_DATA_HEADER_COUNT; i++)
            {
                BW.Write(CommandData.IntegerArray[i]);
            }

            BW.Write(CommandData.Data);

            return MS.ToArray();
        }

        /// <summary>
        /// Reads INTEGER_ARRAY_DATA_HEADER_COUNT Int32 values, then takes every remaining byte as
        /// Data. An array shorter than the header makes ReadInt32 throw EndOfStreamException.
        /// </summary>
        internal Gen2CommandDataClass ByteArrayToCommandData(byte[] ByteArray)
        {
            BinaryReader BR = new BinaryReader(new MemoryStream(ByteArray));
            Gen2CommandDataClass CommandData = new Gen2CommandDataClass();

            for (int i = 0; i < GEN2DEFINES.INTEGER_ARRAY_DATA_HEADER_COUNT; i++)
            {
                CommandData.IntegerArray[i] = BR.ReadInt32();
            }

            CommandData.Data = BR.ReadBytes(ByteArray.Length - GEN2DEFINES.INTEGER_ARRAY_DATA_HEADER_BYTE_COUNT);

            return CommandData;
        }

        /// <summary>
        /// Raises RS232ScanCompleteEvent only when a handler is attached.
        /// </summary>
        internal virtual void OnRS232ScanComplete()
        {
            if (RS232ScanCompleteEvent != null)
                RS232ScanCompleteEvent();
        }

        /// <summary>
        /// Must run before StartRS232Scan and CloseAllRS232Ports, which both use
        /// RS232ScannerObject. Calling it again replaces the scanner object.
        /// </summary>
        internal void RS232ScanInit()
        {
            RS232ScannerObject = new RS232ScannerClass();
            RS232ScannerObject.ParentControl = this;
        }

     

        /// <summary>
        /// Sets no handshake and 500 ms read and write timeouts, and keeps the baud rate and
        /// framing of the SerialPort passed in. On an open failure it returns 1 and sets
        /// ErrorString.
        /// </summary>
        internal UInt32 OpenSerialPort(string port, SerialPort SP, ref string ErrorString)
        {
            SP.Handshake = Handshake.None;
            SP.WriteTimeout = 500;
            SP.ReadTimeout = 500;
            SP.PortName = port;
            try
            {
                SP.Open();
            }
            catch (Exception Ex)
            {
                ErrorString = "Error Opening port " + port + "\r\n" + Ex.Message;
                return 0x1;
            }
            return 0;
        }

        /// <summary>
        /// Opens the port at 115200 baud, 8N1, and probes it for a device type at most twice. On
        /// success the open port is kept in a new RS232 device entry, which is connected and filled
        /// in. On failure the port is closed and NO_ANSWER_FROM_RS232_PORT is returned.
        /// </summary>
        public uint ManualRS232Connect(string port, ref string ErrorString, ref int NewDeviceIndex)
        {
            UInt32 ret;
            string ErrorString2 = "";
            SerialPort NewPort = new SerialPort(port, 115200, Parity.None, 8, StopBits.One);
            ret = OpenSerialPort(port, NewPort, ref ErrorString2);
            if (ret!=0)
            {
                ErrorString = "Error Reading From Device.  GetDeviceType Returned " + ret.ToString() + "\r\n" + ErrorString2;
                return ret;
            }

            ret = GetDeviceTypeUnconnected(CONNECTION_TYPE.RS232, NewPort);
            // The second probe runs only if the first one failed.
            if (ret!=0)
                ret = GetDeviceTypeUnconnected(CONNECTION_TYPE.RS232, NewPort);

            if(ret == 0)
            {
                OCTDevice NewOCTDevice = new OCTDevice();
                NewOCTDevice.ConnectionType = CONNECTION_TYPE.RS232;
                NewOCTDevice.SP = NewPort;
                // These are the same fixed firmware version, scheme, serial text and board type
                // that AddConnectedRS232Device sets.
                NewOCTDevice.U32_FirmwareVersion = 11100;
                NewOCTDevice.CommunicationScheme = COMMUNICATION_SCHEME_VERSION.SCHEME_1;
                NewOCTDevice.DeviceSerialNum = "Unknown";
                NewOCTDevice.BoardType = OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_SOURCE;
                ConnectedDevices.Add(NewOCTDevice);
                // NewDeviceIndex is set before connecting, so the caller gets the index of the
                // entry just added.
                NewDeviceIndex = ConnectedDevices.IndexOf(NewOCTDevice);

                ConnectToOCTDevice(NewDeviceIndex);                
                FillInDeviceInfo(ref NewOCTDevice);
            }
            else
            {
                NewPort.Close();
                return Host_Error_Codes.NO_ANSWER_FROM_RS232_PORT;  //Not Recognized Gen2 device message
            }
            return 0;
            
        }

        /// <summary>
        /// Each call starts a new named thread running the scanner's task and overwrites
        /// RS232Thread. RS232ScanInit must have run first.
        /// </summary>
        public void StartRS232Scan()
        {
            RS232Thread= new Thread(new ThreadStart(RS232ScannerObject.ScanForDeviceTask));
            RS232Thread.Name = "RS232 Scanner Thread";
            RS232Thread.Start();
        }

        /// <summary>
        /// Write exceptions are logged and returned as ERROR_WRITING_1, so callers do not go on as
        /// if the data had been sent.
        /// </summary>
        internal uint RS232Write(SerialPort SP, ref byte[] ByteBuffer, long BytesToWrite, long StartIndex)
        {
            try
            {
                // The long arguments are narrowed to int for SerialPort.Write.
                SP.Write(ByteBuffer, (int)StartIndex, (int)BytesToWrite);

            }
            catch (Exception ex)
            {
                DebugLog.WriteToDebugLog(ex.Message);
                return Host_Error_Codes.ERROR_WRITING_1;
            }
            return 0;
        }

        /// <summary>
        /// SerialPort.Read may return fewer bytes than asked for, so this loops until BytesToRead
        /// bytes are in place from StartIndex. Timeout applies to each Read call, so the total wait
        /// can exceed it. A request for 0 bytes returns 0 at once.
        /// </summary>
        internal uint RS232Read(SerialPort SP, ref byte[] ByteBuffer, int BytesToRead, int StartIndex, int Timeout)
        {
            int ReadBytesThisTime;
            int BytesInBuffer = 0;

            while (BytesInBuffer < BytesToRead)
            {
                SP.ReadTimeout = Timeout;

                try
                {

                    ReadBytesThisTime = SP.Read(ByteBuffer, (StartIndex + BytesInBuffer), (BytesToRead - BytesInBuffer));
                    BytesInBuffer += ReadBytesThisTime;


                }
                catch (Exception)
                {
                    // timeout generally occurs on disconnect
                    return Host_Error_Codes.ERROR_READING_RS232;
                }

            }

            return 0;
        }

        /// <summary>
        /// Returns true only for an RS232 entry whose port name equals PortName exactly. The string
        /// comparison is case-sensitive, and entries with no port or port name are skipped.
        /// </summary>
        internal bool IsThisRS232DeviceConnected(string PortName)
        {
            if (ConnectedDevices.Count > 0)
            {
                foreach (OCTDevice Device in ConnectedDevices)
                {
                    if (Device.ConnectionType != CONNECTION_TYPE.RS232)
                        continue;
                    else
                        if(Device.SP != null)
                            if(Device.SP.PortName != null)
                                if (Device.SP.PortName == PortName)
                                    return true;

                }


            }

            return false;
        }


        /// <summary>
        /// Sets the scanner's Shutdown flag without waiting for its thread. It then closes every
        /// RS232 port and drops all RS232 entries, leaving other connection types in place.
        /// </summary>
        public void CloseAllRS232Ports()
        {
            RS232ScannerObject.Shutdown = true;

            foreach (OCTDevice Device in ConnectedDevices)
            {
                if (Device.ConnectionType != CONNECTION_TYPE.RS232)
                    continue;
                else
                {
                    if (Device.SP != null)
                        if (Device.SP.PortName != null)
                        {
                            Device.SP.Close();
                        }
                }

            }

            RemoveAllRS232Devices();
        }

        internal uint RemoveAllRS232Devices()
        {
            ConnectedDevices.RemoveAll(x => x.ConnectionType == CONNECTION_TYPE.RS232);

            return 0;
        }

        /// <summary>
        /// Starts a scan pass with an empty list. It must be called before AddConnectedRS232Device,
        /// which appends to this list.
        /// </summary>
        internal uint StartSearchForRS232Devices()
        {
            RS232ConnectedDevices = new List<OCTDevice>();
            return 0;
        }

        /// <summary>
        /// Records a port found during the pass, using the same fixed defaults as
        /// ManualRS232Connect. The device is added to the scan list, not to ConnectedDevices;
        /// CompletedSearchingForRS232Devices merges it later.
        /// </summary>
        internal UInt32 AddConnectedRS232Device(SerialPort SP)
        {
            OCTDevice NewDevice = new OCTDevice();
            NewDevice.ConnectionType = CONNECTION_TYPE.RS232;
            RS232ConnectedDevices.Add(NewDevice);
            NewDevice.SP = SP;
            NewDevice.U32_FirmwareVersion = 11100;
            NewDevice.CommunicationScheme = COMMUNICATION_SCHEME_VERSION.SCHEME_1;
            NewDevice.DeviceSerialNum = "Unknown";
            NewDevice.BoardType = OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_SOURCE;
           
            return 0;
        }

        /// <summary>
        /// Reconciles the scan with ConnectedDevices by port name. Example: connected COM3 and
        /// COM4, scan found COM4 and COM5. COM5 is added, with one connect/disconnect event. COM3
        /// is removed, and one more event follows the scan-complete event. Exceptions in either
        /// loop are swallowed, which ends that loop early.
        /// </summary>
        internal UInt32 CompletedSearchingForRS232Devices()
        {
            bool PortFound = false;

            try
            {
                foreach (OCTDevice NewlyConnectedDevice in RS232ConnectedDevices)
                {
                    PortFound = false;

                    foreach (OCTDevice CurrentDevice in ConnectedDevices)
                    {
                        if (CurrentDevice.ConnectionType != CONNECTION_TYPE.RS232)
                            continue;

                        // An RS232 entry with a null SP throws here, and the outer catch then ends
                        // the whole add loop.
                        if (CurrentDevice.SP.PortName == NewlyConnectedDevice.SP.PortName)
                        {
                            PortFound = true;
                            break;
                        }
                    }


                    if (PortFound == false)
                    {
                        ConnectedDevices.Add(NewlyConnectedDevice);
                        OnOCTDeviceConnectOrDisconnect();
                    }

                }
            }
            catch (Exception)
            {

            }

            // Removals are collected first, because removing from ConnectedDevices while iterating
            // it with foreach would throw.
            List<OCTDevice> DevicesToRemove = new List<OCTDevice>();

            try
            {
                foreach (OCTDevice CurrentDevice in ConnectedDevices)
                {
                    if (CurrentDevice.ConnectionType != CONNECTION_TYPE.RS232)
                        continue;

                    PortFound = false;

                    foreach (OCTDevice NewlyConnectedDevice in RS232ConnectedDevices)
                    {
                        if (CurrentDevice.SP.PortName == NewlyConnectedDevice.SP.PortName)
                        {
                            PortFound = true;
                            break;
                        }

                    }
                    if (PortFound == false)
                    {
                        DevicesToRemove.Add(CurrentDevice);
                    }

                }

            }
            catch (Exception)
            {

            }



            ConnectedDevices.RemoveAll(x => DevicesToRemove.Contains(x));

            OnRS232ScanComplete();

            if (DevicesToRemove.Count > 0)
                OnOCTDeviceConnectOrDisconnect();

            return 0;
        }

        /// <summary>
        /// Does nothing for non-RS232 devices. Otherwise it attaches the port before
        /// FillInDeviceInfo runs.
        /// </summary>
        private void FillInRS232DeviceInfo(ref OCTDevice ThisOCTDevice, SerialPort SP)
        {
            if (ThisOCTDevice.ConnectionType != CONNECTION_TYPE.RS232)
                return;

            ThisOCTDevice.SP = SP;

            FillInDeviceInfo(ref ThisOCTDevice);

            return;

        }

        /// <summary>
        /// Reads a Gen2 DAC file. The first line must contain GEN2 or GEN 2 in any case. The first
        /// line whose first field parses as UInt32 gives Speed, and the next line gives FastOrSlow.
        /// Data rows start at the first line whose first field parses as UInt16, and each row needs
        /// exactly six fields.
        /// </summary>
        public uint ReadGen2DACFile(string FileName, ref OCTGen2DACTableClass DACTable)
        {
            string[] s_split;
            string s;
            uint x = 0;
            ushort u16 = 0;
            int CurrIndex = 0;

            // GetTempFileName creates the file, so it is deleted first; otherwise File.Copy, which
            // does not overwrite, would fail. The file is then parsed from this copy.
            string TempFile = System.IO.Path.GetTempFileName();
            System.IO.File.Delete(TempFile);
            System.IO.File.Copy(FileName, TempFile);

            System.IO.StreamReader myFile;
            try
            {
                myFile = new  System.IO.StreamReader(TempFile);
            }
            catch
            {
                return Host_Error_Codes.ERROR_READING_DAC_FILE;
            }

            s = myFile.ReadLine();

            //Check for "Gen2" in first line
            if(!s.ToUpper().Contains("GEN2") && !s.ToUpper().Contains("GEN 2"))
            {
                myFile.Close();
                System.IO.File.Delete(TempFile);
                return Host_Error_Codes.ERROR_READING_DAC_FILE;
            }

            s_split = s.Split(',');

            // The first line is tested as well. A title such as "Gen2 DAC file," fails to parse,
            // so the next line is read.
            while ((GetU32(s_split[0], ref x) != 0))
            {
                s = myFile.ReadLine();
                s_split = s.Split(',');
            }

            // Speed is parsed as Int32 from the line that passed the UInt32 test. A value above
            // int.MaxValue therefore leaves Speed unchanged.
            GetI32(s.Split(',')[0], ref DACTable.Speed);

            s = myFile.ReadLine();
            GetI32(s.Split(',')[0], ref DACTable.FastOrSlow);
  
            s = myFile.ReadLine();
            s_split = s.Split(',');

            // The line that stops this skip loop is not read again: it becomes the first data row
            // in the loop below.
            while (GetU16(s_split[0], ref u16) != 0)
            {
                s = myFile.ReadLine();
                s_split = s.Split(',');
            }

            CurrIndex = 0;

            DACTable.SetSize(MAX_DAC_TABLE_SIZE);
           
            while (s != null)
            {
                s_split = s.Split(',');
                // A trailing comma adds a seventh, empty field, so such a line is rejected.
                if (s_split.Length != 6)
                {
                    myFile.Close();
                    System.IO.File.Delete(TempFile);
                    return Host_Error_Codes.DAC_FILE_LINE_DID_NOT_CONTAIN_6_VALUES;    //File format error
                }

                // Returns 1122 once there are more than MAX_DAC_TABLE_SIZE rows.
                if (CurrIndex >= MAX_DAC_TABLE_SIZE)
                {
                    myFile.Close();
                    System.IO.File.Delete(TempFile);
                    return 1122;    //File format error
                }

                // A field that fails to parse leaves that table entry at the value it had after
                // SetSize.
                GetU16(s_split[0], ref DACTable.Filter[CurrIndex]);
                GetU16(s_split[1], ref DACTable.Pullin[CurrIndex]);
                GetU16(s_split[2], ref DACTable.SOA[CurrIndex]);
                GetU16(s_split[3], ref DACTable.Pump[CurrIndex]);
                GetU16(s_split[4], ref DACTable.SweepTrigger[CurrIndex]);
                GetU16(s_split[5], ref DACTable.BlankingTrigger[CurrIndex]);

                CurrIndex++;
                s = myFile.ReadLine();
                if (s == null)
                    break;

            }

            // Trims the table from its maximum size down to the number of rows read.
            DACTable.Resize(CurrIndex);

            myFile.Close();
            System.IO.File.Delete(TempFile);

            return 0;

        }

        /// <summary>
        ///  Determine if file is gen2 or not automatically
        /// </summary>
        public bool IsThisAGen2DACFile(string FileName)
        {
            System.IO.StreamReader myFile;
            string s="";
            int i;

            // The marker check runs on a temporary copy, made the same way as in ReadGen2DACFile.
            // This test accepts a marker on line two or three, but ReadGen2DACFile accepts it only
            // on the first line.
            string TempFile = System.IO.Path.GetTempFileName();
            System.IO.File.Delete(TempFile);
            System.IO.File.Copy(FileName, TempFile);

            try
            {
                myFile = new System.IO.StreamReader(TempFile);
            }
            catch
            {
                return false;
            }

            // Only the first three lines are searched for the marker, in any letter case, with or
            // without a space. The copy is closed and deleted on every return.
            try
            {
                for (i = 0; i < 3; i++)
                {
                    s = myFile.ReadLine();
                    if (s == null)
                        return false;

                    //Check for "Gen2" in first line
                    if (s.ToUpper().Contains("GEN2"))
                        return true;
                    if (s.ToUpper().Contains("GEN 2"))
                        return true;
                }
            }
            finally
            {
                myFile.Close();
                System.IO.File.Delete(TempFile);
            }

            return false;

        }

        /// <summary>
        /// Reads the older two-column format that SaveDACFile writes. Title lines are skipped until
        /// a UInt32 gives Speed; the next four lines give the timer values from their first fields.
        /// Rows start at the first UInt16 line, as filter,laser pairs. Parsing stops at end of
        /// file.
        /// </summary>
        public uint ReadDACFile(string FileName, ref DACTableClass DACTable)
        {
            string[] s_split;
            string s;
            uint x = 0;
            ushort u16 = 0;

            System.IO.StreamReader myFile;

            string TempFile = System.IO.Path.GetTempFileName();
            System.IO.File.Delete(TempFile);
            System.IO.File.Copy(FileName, TempFile);

            try
            {
                myFile = new System.IO.StreamReader(TempFile);
            }
            catch
            {
                return Host_Error_Codes.ERROR_READING_DAC_FILE;
            }

            s = myFile.ReadLine();
            s_split = s.Split(',');

            while ((GetU32(s_split[0], ref x) != 0))
            {
                s = myFile.ReadLine();
                s_split = s.Split(',');
            }

            GetU32(s.Split(',')[0], ref DACTable.Speed);
            s = myFile.ReadLine();
            // If the file ends after any header value, the method returns 0 with a partial header
            // and Points untouched.
            if (s == null)
            {
                myFile.Close();
                System.IO.File.Delete(TempFile);
                return 0;
            }

            GetU32(s.Split(',')[0], ref DACTable.Timer1Time);
            s = myFile.ReadLine();
            if (s == null)
            {
                myFile.Close();
                System.IO.File.Delete(TempFile);
                return 0;
            }
            GetU32(s.Split(',')[0], ref DACTable.Timer1Duration);
            s = myFile.ReadLine();
            if (s == null)
            {
                myFile.Close();
                System.IO.File.Delete(TempFile);
                return 0;
            }
            GetU32(s.Split(',')[0], ref DACTable.Timer2Time);
            s = myFile.ReadLine();
            if (s == null)
            {
                myFile.Close();
                System.IO.File.Delete(TempFile);
                return 0;
            }
            GetU32(s.Split(',')[0], ref DACTable.Timer2Duration);

            /* read file name */
            s = myFile.ReadLine();
            s_split = s.Split(',');

            while (GetU16(s_split[0], ref u16) != 0)
            {
                s = myFile.ReadLine();
                s_split = s.Split(',');
            }

            /* read the DAC table data */
            DACTable.Points = 0;

            // Each row needs at least two fields. A one-field row makes s_split[1] throw
            // IndexOutOfRangeException.
            while (s != null)
            {
                s_split = s.Split(',');

                // Rows are limited by the shorter of the two arrays. Going past it returns 1122.
                if (DACTable.Points >= DACTable.FilterDAC.Length || DACTable.Points >= DACTable.LaserDAC.Length)
                {
                    myFile.Close();
                    System.IO.File.Delete(TempFile);
                    return 1122;    //File format error
                }

                GetU16(s_split[0], ref DACTable.FilterDAC[DACTable.Points]);
                GetU16(s_split[1], ref DACTable.LaserDAC[DACTable.Points]);
                DACTable.Points++;

                s = myFile.ReadLine();
                if (s == null)
                    break;

            }

            myFile.Close();
            System.IO.File.Delete(TempFile);

            return 0;

        }


        /// <summary>
        /// On success returns 0 and sets val. On any parse failure (null, bad format or overflow)
        /// returns -1 and leaves val unchanged. Parse uses the current culture and accepts
        /// surrounding whitespace, so " 300" gives 300.
        /// </summary>
        private int GetU32(string s, ref UInt32 val)
        {
            try
            {
                val = UInt32.Parse(s);
                return 0;
            }
            catch { }

            return -1;
        }

        /// <summary>
        /// Same contract as GetU32, for the signed 32-bit range.
        /// </summary>
        private int GetI32(string s, ref Int32 val)
        {
            try
            {
                val = Int32.Parse(s);
                return 0;
            }
            catch { }

            return -1;

        }

        private int GetI16(string s, ref Int16 val)
        {
            try
            {
                val = Int16.Parse(s);
                return 0;
            }
            catch { }

            return -1;

        }

        /// <summary>
        /// Same contract as GetU32. "70000" is outside 0 to 65535, so it fails and val keeps its
        /// old value.
        /// </summary>
        private int GetU16(string s, ref UInt16 val)
        {
            try
            {
                val = UInt16.Parse(s);
                return 0;
            }
            catch { }

            return -1;

        }

        /// <summary>
        /// Writes the first InputArraySize values, two little-endian bytes each, into bytearray
        /// starting at OutputStartIndex; 0x1234 becomes 0x34 then 0x12. If the count exceeds the
        /// source length, nothing is written and no error is reported.
        /// </summary>
        private void UInt16ArrayToByteArray(ref ushort[] UInt16Array, ref byte[] bytearray, uint InputArraySize, uint OutputStartIndex)
        {

            MemoryStream memstream = new MemoryStream();
            BinaryWriter BW = new BinaryWriter(memstream);
            BinaryReader BR = new BinaryReader(memstream);

            if (InputArraySize > UInt16Array.Length)
                return;

            for (int i = 0; i < InputArraySize; i++)
            {
                BW.Write(UInt16Array[i]);
            }

            memstream.Seek(0, SeekOrigin.Begin);

            for (int i = 0; i < memstream.Length; i++)
            {
                bytearray[i + OutputStartIndex] = BR.ReadByte();
            }

        }

        /// <summary>
        /// InputArraySize is a byte count. That many bytes are copied from InputStartIndex, then
        /// read back as little-endian UInt16 values into UInt16Array from index 0. An odd last byte
        /// is ignored. The guard compares the count only with the whole array length.
        /// </summary>
        private void ByteArrayToUInt16(ref byte[] bytearray, ref ushort[] UInt16Array, uint InputArraySize, uint InputStartIndex)
        {
            MemoryStream memstream = new MemoryStream();
            BinaryWriter BW = new BinaryWriter(memstream);
            BinaryReader BR = new BinaryReader(memstream);

            if (InputArraySize > bytearray.Length)
                return;

            for (int i = 0; i < InputArraySize; i++)
            {
                BW.Write(bytearray[i + InputStartIndex]);
            }

            memstream.Seek(0, SeekOrigin.Begin);

            for (int i = 0; i < memstream.Length / 2; i++)
            {
                UInt16Array[i] = BR.ReadUInt16();
            }
        }


        /// <summary>
        /// Packs FilterDAC into bytes 0 to 2*Points-1 and LaserDAC into the next 2*Points bytes,
        /// then sends LOAD_DAC with 4*Points data bytes. The 240000-byte buffer holds up to 60000
        /// points. Returns 0 only when both the send status and the returned sequence value are
        /// zero.
        /// </summary>
        public uint SendDAC(DACTableClass DACTable)
        {
            uint ReturnBytes = 0;
            uint returnstatus = 0;
            uint ReturnSeqence = 0;
            byte[] data1 = new byte[10];
            byte[] sendbytes = new byte[240000];

            // Processes pending window messages before the blocking send.
            Application.DoEvents();

            UInt16ArrayToByteArray(ref DACTable.FilterDAC, ref sendbytes, DACTable.Points, 0);
            UInt16ArrayToByteArray(ref DACTable.LaserDAC, ref sendbytes, DACTable.Points, DACTable.Points * 2);


            returnstatus = SendCommand(COMMAND_IDs.LOAD_DAC,
                101, //command id, no checksum,
                // bytes sent
                2 * 2 * DACTable.Points,
                // local parameters
                ref DACTable.Points,
                ref DACTable.Speed,
                ref DACTable.Timer1Time,
                ref DACTable.Timer1Duration,
                ref DACTable.Timer2Time,
                ref DACTable.Timer2Duration,
                // data out
                ref sendbytes,
                // data in
                ref data1,
                ref ReturnBytes,
                ref ReturnSeqence,
                true);

            if (returnstatus != 0)
                return returnstatus;

            return ReturnSeqence;

        }

        /// <summary>
        /// Sends RETURN_DAC with no data. SendCommand fills Points and the header values through
        /// the ref parameters. The reply bytes are unpacked as FilterDAC at offset 0 and LaserDAC
        /// at offset 2*Points, so both arrays must hold at least Points entries.
        /// </summary>
        public uint RequestDAC(ref DACTableClass DACTable)
        {
            uint ret;
            uint ReturnBytes = 0;
            uint ReturnSequence = 0;
            byte[] data1 = new byte[240000];
            byte[] sendbytes = new byte[10];
            ret = SendCommand(COMMAND_IDs.RETURN_DAC,
                0, //command id, no checksum,
                // bytes sent
                0,
                // local parameters
                ref DACTable.Points,
                ref DACTable.Speed,
                ref DACTable.Timer1Time,
                ref DACTable.Timer1Duration,
                ref DACTable.Timer2Time,
                ref DACTable.Timer2Duration,
                // data out
                ref sendbytes,
                // data in
                ref data1,
                ref ReturnBytes,
                ref ReturnSequence,
                false);

            if (ret != 0)
                return ret;

            // A nonzero returned sequence value is treated as an error, and the arrays are left
            // untouched.
            if (ReturnSequence != 0)
                return ReturnSequence;

            ByteArrayToUInt16(ref data1, ref DACTable.FilterDAC, DACTable.Points * 2, 0);
            ByteArrayToUInt16(ref data1, ref DACTable.LaserDAC, DACTable.Points * 2, DACTable.Points * 2);

            return 0;

        }

        /// <summary>
        /// Writes the layout ReadDACFile expects. The title line and the "Filter and Source" line
        /// fail the numeric tests and are skipped; each value line starts with its number. No GEN2
        /// marker is written, so IsThisAGen2DACFile returns false for these files. If the file
        /// cannot be opened, a message box is shown and no error is returned.
        /// </summary>
        public void SaveDACFile(string FileName, DACTableClass DACTable)
        {
            System.IO.StreamWriter myFile;

            try
            {
                myFile = new System.IO.StreamWriter(FileName);
            }
            catch
            {
                MessageBox.Show("Error.  File " + FileName + " is open.");
                return;
            }

            myFile.WriteLine("Beldevio OCT DAC File,");
            myFile.WriteLine(DACTable.Speed.ToString() + ",Clock Divisor");
            myFile.WriteLine(DACTable.Timer1Time.ToString() + ",Timer 1 Turn on time");
            myFile.WriteLine(DACTable.Timer1Duration.ToString() + ",Timer 1 Duration");
            myFile.WriteLine(DACTable.Timer2Time.ToString() + ",Timer 2 Turn on time");
            myFile.WriteLine(DACTable.Timer2Duration.ToString() + ",Timer 2 Duration");
            myFile.WriteLine("Filter and Source Current Dac Tables,");

            for (int i = 0; i < DACTable.Points; i++)
            {
                myFile.WriteLine(DACTable.FilterDAC[i].ToString() + "," + DACTable.LaserDAC[i].ToString());

            }

            myFile.Close();

        }

    }

}
