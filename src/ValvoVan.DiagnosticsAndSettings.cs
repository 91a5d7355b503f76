/*
 * Wraps the device commands for TEC status and reset, diagnostic values, FPGA registers, low-speed
 * A/D readings, the scan, module, FPGA and DAQ setting tables, and system type queries. Most
 * methods send one command through SendCommand, passing up to six uint slots by ref and reading
 * the device's reply back from those same variables. Each then returns the error SendCommand
 * gives, else the device's own error code, else 0. Table readers copy the reply bytes into a
 * MemoryStream and read them with BinaryReader in a fixed order: numeric blocks first, then
 * fixed-width names padded with nulls. ReadLowSpeedAD and ReadFPGARegisters store their results in
 * class fields, which the one-channel and one-register accessors read afterwards.
 */
using System;
using System.Windows.Forms;

// API command functions, higher-level OCT, laser, and data acquisition control functions

namespace ValvoVan
{
    public partial class ValvoVan : UserControl, IValvoVan
    {
        /// <summary>
        /// Reads the second TEC channel by passing channel index 1. Outputs are exactly those of
        /// GetInternalTECStatus, including its early return on modules with a heartbeat version
        /// below 2.
        /// </summary>
        public uint GetTEC2Status(ref uint LaserTECState, ref uint CountsInRange, ref uint CountsWarmingUp, ref uint CountsOutOfRange, ref uint TECError, ref int TECTemp, ref uint PointsReturned, ref int[] TECTemps, ref uint[] TECTimes, ref uint[] TECStates)
        {
            return GetInternalTECStatus(1, ref LaserTECState, ref CountsInRange, ref CountsWarmingUp, ref CountsOutOfRange, ref TECError, ref TECTemp, ref PointsReturned, ref TECTemps, ref TECTimes, ref TECStates);
        }


        // NOTE: internal scope to prevent people from calling get status when LTA channel 2 doesn't exist, which
        // can lock up the system as of FW 11002.

        // function returns error code, but internal results RETURNED via REFs since large blocks of data are returned
        // errors can be from communicationa problems or from device returned info
        // if ((Error ==0) && (ReturnedError != 0)) error in device itself (ReturnedError ==0 if devive worked)
        internal uint GetInternalTECStatus(uint Channel, ref uint LaserTECState, ref uint CountsInRange, ref uint CountsWarmingUp, ref uint CountsOutOfRange, ref uint TECError,
                                                                  ref int TECTemp, ref uint PointsReturned, ref int[] TECTemps, ref uint[] TECTimes, ref uint[] TECStates)
        {
            uint Error;
            uint RawBytesReturned=0;
            uint DeviceError = 0;
            uint tmp;
            uint RawTECTemp = 0;
            // At 12 bytes per point, this 2000-byte reply buffer has room for at most 166 whole
            // points.
            byte[] InBuffer = new byte[ 2000] ;
            byte[] OutBuffer = new byte[10];


            // Copy of the channel, passed by ref so the command sends it in the first slot. The
            // value the reply leaves in that slot is read back afterwards as the laser TEC state.
            UInt32 xChannel = Channel;

            //legacy base LTA module does not have channel expected
            if ((int)ConnectedDevices[ConnectedDeviceIndex].HeartbeatVersion<2 && Channel==1)
          
            {
                // Returns success without sending any command, so every ref output keeps the value
                // the caller passed in.
                return 0;
          

            }

            // The counters and TECError are passed straight through, so the device's values land
            // in the caller's variables with no copy step. The raw temperature goes through
            // RawTECTemp and is converted below.
            Error = SendCommand(COMMAND_IDs.GET_TEC_STATE, 0, 0, ref xChannel, ref CountsInRange, ref CountsWarmingUp, ref CountsOutOfRange, ref TECError,
                                                            ref RawTECTemp, ref OutBuffer, ref InBuffer, ref RawBytesReturned, ref DeviceError, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            // A nonzero DeviceError is the device's own error code and is passed straight back to
            // the caller.
            if (DeviceError!=0)
                return DeviceError;




            // The first slot carries the channel out and the TEC state back.
            LaserTECState = xChannel;
            // The unchecked cast reinterprets the 32-bit raw value as signed, so a reply of
            // 0xFFFFFFF6 becomes -10.
            TECTemp = (int)RawTECTemp;
            // Each point takes 12 bytes: a 4-byte temperature, a 4-byte time and a 4-byte state,
            // stored as three consecutive blocks. For example, 120 bytes give 10 points, and any 1
            // to 11 leftover bytes are ignored.
            PointsReturned = RawBytesReturned / 12;
            // Temperatures are the first block, at offset 0 with length 4N bytes. For N = 10 that
            // is bytes 0 to 39.
            if ((tmp = ByteArrayToInt32(ref InBuffer, ref TECTemps, PointsReturned * 4, 0)) != Err.AXOCT2_NO_ERROR)
                return tmp;
            // Times follow at offset 4N, so for N = 10 they occupy bytes 40 to 79.
            if ((tmp = ByteArrayToUInt32(ref InBuffer, ref TECTimes, PointsReturned * 4, PointsReturned * 4)) != Err.AXOCT2_NO_ERROR)
                return tmp;
            // States are the last block, at offset 8N, so for N = 10 they occupy bytes 80 to 119.
            // A failed conversion returns its code at once, and any later arrays stay unfilled.
            if ((tmp = ByteArrayToUInt32(ref InBuffer, ref TECStates, PointsReturned * 4, PointsReturned * 8)) != Err.AXOCT2_NO_ERROR)
                return tmp;

            return Err.AXOCT2_NO_ERROR;

        }

        /// <summary>
        /// Resets the first TEC channel, index 0.
        /// </summary>
        public uint ResetTEC()
        {

            return ResetTECInternal(0);

        }

        /// <summary>
        /// Resets the second TEC channel, index 1. There is no heartbeat version check on this
        /// path, so the command is sent whatever the module version.
        /// </summary>
        public uint ResetTEC2()
        {
            return ResetTECInternal(1);
        }


        /// <summary>
        /// Sends RESET_TEC with the channel in the first slot and uses no reply data. The
        /// SendCommand error takes precedence over the device result code.
        /// </summary>
        internal uint ResetTECInternal(uint Channel)
        {
            byte[] tInBuffer = new byte[100], tOutBuffer = new byte[100];
            uint NotUsed = 0, NotUsedInt2 = 0, NotUsedInt3 = 0, NotUsedInt4 = 0;
            uint Result=0;
            uint Error;

            // send command to FPGA, contents of tInBuffer are ignored
            Error = SendCommand(COMMAND_IDs.RESET_TEC, 0, 0, ref Channel, ref NotUsedInt2, ref NotUsedInt3, ref NotUsedInt4, ref NotUsed, ref NotUsed,  ref tInBuffer,  ref tOutBuffer, ref NotUsed, ref Result, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
                                               
            if (Result !=0)
                return Result;

            return 0;
        }

        // general form: type and channel will depend on type; data should be limitted to 0-999 for power control
        public uint SetDiagnostic(uint type, uint channel, uint data)
        {
            // Writes one diagnostic value, with type, channel and data in the first three slots of
            // WRITE_TO_DIAGNOSTIC. The fourth slot is sent as 0; the float overload puts its
            // scaled value there instead.
            byte[] tInBuffer = new byte[100], tOutBuffer = new byte[100];
            uint NotUsed = 0, NotUsedInt1 = 0, NotUsedInt2 = 0, NotUsedInt3 = 0;
            uint Result = 0;
            uint Error;

            // send command to FPGA, contents of tInBuffer are ignored
            Error = SendCommand(COMMAND_IDs.WRITE_TO_DIAGNOSTIC, 0, 0, ref type, ref channel, ref data, ref NotUsedInt1, ref NotUsedInt2, ref NotUsedInt3,
                 ref tOutBuffer, ref tInBuffer, ref NotUsed, ref Result, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;

            if (Result!=0)
                    return Result;

            return 0;


        }

        /// <summary>
        /// Uses the same command as the three-argument overload, adding the float in the fourth
        /// slot as fixed-point thousandths.
        /// </summary>
        public uint SetDiagnostic(uint type, uint channel, uint data, float SingleData)
        {
            byte[] tInBuffer = new byte[100], tOutBuffer = new byte[100];
            uint NotUsed = 0, NotUsedInt2 = 0;
            uint ScaledData,NotUsedInt3 = 0;
            uint Result = 0, NotUsedInt4 = 0;
            uint Error;

            // Scales by 1000 and truncates toward zero: 2.5 becomes 2500 and 0.0019 becomes 1, so
            // precision below 0.001 is lost.
            ScaledData = (uint)(SingleData * 1000d);

            // send command to FPGA, contents of tInBuffer are ignored
            Error = SendCommand(COMMAND_IDs.WRITE_TO_DIAGNOSTIC, 0, 0, ref type, ref channel, ref data, ref ScaledData, ref NotUsedInt2,ref NotUsedInt3,  
                ref tOutBuffer, ref tInBuffer, ref NotUsedInt4, ref Result, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;

            if (Result!=0)
                    return Result;

            return 0;


        }

        /// <summary>
        /// Writes the acquisition clock delay as diagnostic type 12 on channel 0, the same type and
        /// channel that GetClockDelay reads.
        /// </summary>
        public uint SetClockDelay(uint Delay)
        {
            byte[] tInBuffer = new byte[100], tOutBuffer = new byte[100];
            uint NotUsed = 0, NotUsedInt3=0;
            uint Result = 0, channel = 0, data=0, NotUsedInt4=0;
            uint type;
            uint Error;

            type = 12;      // ACQ_CLOCK_DELAY_VCC
            channel = 0;
            data = Delay;
            // The range check runs on the host before any command. A Delay above
            // OCT_DATA_SIZES.MAX_CLOCK_DELAY returns 1008 and nothing is sent; a Delay equal to
            // the maximum is accepted.
            if (Delay > OCT_DATA_SIZES.MAX_CLOCK_DELAY)
                return 1008;

            // send command to FPGA, contents of tInBuffer are ignored
            Error = SendCommand(COMMAND_IDs.WRITE_TO_DIAGNOSTIC, 0, 0, ref type, ref channel, ref data, ref NotUsedInt3, ref NotUsedInt4, ref NotUsed,  ref tOutBuffer, ref tInBuffer, ref NotUsed, ref Result, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;

            if (Result!=0)
                    return Result;

            return 0;
        }

        /// <summary>
        /// Reads the clock delay with GET_DIAGNOSTIC type 12, channel 0, taking the value the reply
        /// leaves in the third slot.
        /// </summary>
        public uint GetClockDelay(ref uint Delay)
        {
            byte[] tInBuffer = new byte[100], tOutBuffer = new byte[100];
            uint NotUsed = 0; 
            uint Result = 0, channel = 0, data=0, NotUsedInt1=0, NotUsedInt2=0, NotUsedInt3 = 0, NotUsedInt4=0;
            uint type;
            uint Error;

        
            type = 12;      // ACQ_CLOCK_DELAY_VCC
            channel = 0;
            data = 0;
            Error = SendCommand(COMMAND_IDs.GET_DIAGNOSTIC, 0, 0, ref type, ref channel, ref data, ref NotUsedInt1, ref NotUsedInt2, ref NotUsedInt3, ref tOutBuffer, ref tInBuffer, ref NotUsed, ref Result, false);
            // Delay is assigned before the error checks, so on failure the caller gets whatever
            // data holds at that point, which is 0 if the reply never wrote it.
            Delay = data;
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;

            if (Result !=0)
                return Result;

            return 0;

        }


        /// <summary>
        /// General reader for any diagnostic type and channel. The incoming data is sent as given
        /// and then replaced by the device's value in the third slot, the same slot GetClockDelay
        /// reads.
        /// </summary>
        public uint GetDiagnostic(uint type, uint channel, ref uint data)
        {
            byte[] tInBuffer = new byte[100], tOutBuffer = new byte[100];
            uint NotUsed = 0; 
            uint Result = 0,  NotUsedInt1=0, NotUsedInt2=0, NotUsedInt3 = 0, NotUsedInt4=0;
            uint Error;

            // send command to FPGA, contents of tInBuffer are ignored
            Error = SendCommand(COMMAND_IDs.GET_DIAGNOSTIC, 0, 0, ref type, ref channel, ref data, ref NotUsedInt1, ref NotUsedInt2, ref NotUsedInt3, ref tOutBuffer, ref tInBuffer, ref NotUsed, ref Result, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;

            if (Result !=0)
                return Result;

            return 0;

        }




        /// <summary>
        /// Refreshes the class-level RawVals, SingleVals and ChannelNames caches. Call it before
        /// GetLowSpeedADOneChannel, which reads only those caches and sends nothing.
        /// </summary>
        public uint ReadLowSpeedAD( ref uint ChannelsReturned)
        {
            return GetLowSpeedAD( ref RawVals, ref SingleVals, ref ChannelNames,  ref ChannelsReturned);
        }

        public void GetLowSpeedADOneChannel(uint Channel, ref uint RawVal, ref float ScaledVal, ref string FieldName)
        {
            // A channel of 40 or more is ignored, and all three outputs are left as the caller
            // passed them.
            if (Channel < 40)
            {
                RawVal = RawVals[Channel];
                ScaledVal = SingleVals[Channel];
                FieldName = ChannelNames[Channel];
            }
        }

        /// <summary>
        /// Refreshes the RegVals, RegNames and RegsReturned fields that the one-register accessors
        /// read. The register-width flag from the reply is fetched but not kept.
        /// </summary>
        public uint ReadFPGARegisters(ref uint RegistersReturned)
        {
            bool Is32Bit = false;
            uint Error;
            Error = GetFPGARegisters(ref RegVals, ref RegNames, ref RegsReturned, ref Is32Bit);
            // This is copied even on error. GetFPGARegisters sets the count only after a full
            // parse, so after a failure it still holds the count from the last successful read.
            RegistersReturned = RegsReturned;
            return Error;
        }

        public void GetOneFPGARegister(uint RegNum, ref uint RegVal)
        {
            // The index must be below the count cached by the last ReadFPGARegisters; otherwise
            // RegVal is left unchanged.
            if (RegNum < RegsReturned)
            {
                RegVal = RegVals[RegNum];
            }
        }

        public void GetOneFPGARegisterName(uint RegNum, ref string RegName)
        {
            // Uses the same bound as GetOneFPGARegister; an index out of range leaves RegName
            // unchanged.
            if (RegNum < RegsReturned)
            {
                RegName = RegNames[RegNum];
            }
        }



        /// <summary>
        /// The reply is laid out as NoItems 16-bit raw values, then NoItems 4-byte floats, then
        /// NoItems names of fixed width. The name width comes back in the second slot
        /// (NameWidth). The caller's arrays must hold NoItems entries.
        /// </summary>
        public uint GetLowSpeedAD(ref uint[] RawVals, ref float[] ScaledVals, ref string[] FieldNames, ref uint ChannelsReturned)
        {
            // 2000 bytes, matching the InBufferNumBytes limit checked after the command.
            byte[] InBuffer = new byte[2000];
            byte[] OutBuffer = new byte[100];
            uint DeviceError=0, InBufferNumBytes = 0;
            uint NotUsed = 0, NoItems = 0;
            uint NameWidth = 0, NotUsedInt2 = 0, NotUsedInt3 = 0, NotUsedInt4 = 0;
            uint Error, i;
            char[] ValueString = new char[40];
            // The writer and reader share one stream, so after copying, the position must be
            // rewound to 0 before reading or the first read would hit the end.
            System.IO.MemoryStream LowSpeedDataStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter LowSpeedDataWriter = new System.IO.BinaryWriter(LowSpeedDataStream);
            System.IO.BinaryReader LowSpeedDataReader = new System.IO.BinaryReader(LowSpeedDataStream);


            // NoItems and NameWidth come back in the first two slots. If the reply leaves them at
            // 0, both loops are skipped and ChannelsReturned becomes 0.
            Error = SendCommand(COMMAND_IDs.GET_LOW_SPEED_AD, 0, 0, ref NoItems,  ref NameWidth, ref NotUsedInt2, ref NotUsedInt3, ref NotUsedInt4, ref NotUsed,  ref OutBuffer, ref InBuffer, ref InBufferNumBytes,  ref DeviceError,false );
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError !=0)
                return DeviceError;
            // Guards the copy loop, since a claimed count above 2000 would index past the end of
            // InBuffer.
            if ( InBufferNumBytes > 2000)
                return Host_Error_Codes.INTERNAL_DATA_ERROR; // return generic error for badn number returned


            for (i = 0; i < InBufferNumBytes; i++)
            {
                LowSpeedDataWriter.Write(InBuffer[i]);
            }
            // put back to first memory location for processing
            LowSpeedDataStream.Seek(0, System.IO.SeekOrigin.Begin);

            // Example with NoItems = 3 and NameWidth = 16: bytes 0 to 5 are three little-endian
            // UInt16 values, bytes 6 to 17 are three floats, and bytes 18 to 65 hold the names. A
            // reply too short for the numeric blocks throws EndOfStreamException. Caller arrays
            // shorter than NoItems throw IndexOutOfRangeException. Both are caught and mapped to
            // INTERNAL_DATA_ERROR.
            try
            {
                for (i = 0; i < NoItems; i++)
                {
                    // Entries written before a failure stay in the caller's array; only
                    // ChannelsReturned marks a complete read.
                    RawVals[i] = LowSpeedDataReader.ReadUInt16();
                }

                for (i = 0; i < NoItems; i++)
                {
                    ScaledVals[i] = LowSpeedDataReader.ReadSingle();
                }
            }

            catch
            {
                return Host_Error_Codes.INTERNAL_DATA_ERROR; // return generic error for badn number returned
            }

            // Names are read in a separate try, after both numeric arrays have already been
            // filled. ReadChars returns fewer characters at the end of the stream, so a short
            // reply gives shortened names rather than an exception.
            try
            {
                for (i = 0; i < NoItems; i++)
                {
                    // Each name occupies exactly NameWidth characters, padded with nulls that
                    // Trim removes.
                    ValueString = LowSpeedDataReader.ReadChars((int)NameWidth);
                    FieldNames[i] = (new string(ValueString)).Trim('\0');
                }

            }

            catch
            {
                return Host_Error_Codes.INTERNAL_DATA_ERROR; // return generic error for badn number returned
            }


            // Set only after every block has been read, so on any error the caller's variable
            // keeps its previous value.
            ChannelsReturned = NoItems;


            return 0;

        }


        /// <summary>
        /// Reads all FPGA registers. The reply gives the count, name width and register width in
        /// the first three slots. The bytes hold NoItems values of 2 or 4 bytes each, followed by
        /// NoItems names of NameWidth characters each.
        /// </summary>
        public uint GetFPGARegisters(ref uint[] RegVals, ref string[] FieldNames, ref uint RegistersReturned, ref bool Is32Bit)
        {
            byte[] InBuffer = new byte[20000];
            byte[] OutBuffer = new byte[100];
            uint DeviceError = 0, InBufferNumBytes = 0;
            uint NotUsed = 0, NoItems = 0;
            uint NameWidth = 0, RegisterWidth = 0, NotUsedInt3 = 0, NotUsedInt4 = 0;
            uint Error, i;
            System.IO.MemoryStream RegDataStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter RegDataWriter = new System.IO.BinaryWriter(RegDataStream);
            System.IO.BinaryReader RegDataReader = new System.IO.BinaryReader(RegDataStream);



            Error = SendCommand(COMMAND_IDs.GET_FPGA_REGISTERS, 0, 0, ref NoItems, ref NameWidth, ref RegisterWidth, ref NotUsedInt3, ref NotUsedInt4, ref NotUsed,  ref OutBuffer, ref InBuffer, ref InBufferNumBytes, ref DeviceError, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError != 0)
                return DeviceError;
            if (InBufferNumBytes > 1000000)
                return Host_Error_Codes.INTERNAL_DATA_ERROR; // return generic error for badn number returned

            // Only a width of exactly 32 selects 4-byte values; any other width, including 0,
            // falls back to 2-byte reads.
            Is32Bit = false;
            if (RegisterWidth == 32)
                Is32Bit = true;

            for (i = 0; i < InBufferNumBytes; i++)
            {
                RegDataWriter.Write(InBuffer[i]);
            }
            // put back to first memory location for processing
            RegDataStream.Seek(0, System.IO.SeekOrigin.Begin);

            // Example with NoItems = 4: at width 32 the values fill bytes 0 to 15 and the names
            // start at byte 16, while at width 16 the values fill bytes 0 to 7 and the names start
            // at byte 8.
            try
            {
                if (Is32Bit)
                {
                    for (i = 0; i < NoItems; i++)
                    {
                        RegVals[i] = RegDataReader.ReadUInt32();
                    }
                }
                else
                {
                    for (i = 0; i < NoItems; i++)
                    {
                        RegVals[i] = RegDataReader.ReadUInt16();
                    }
                }
            }

            catch
            {
                return Host_Error_Codes.INTERNAL_DATA_ERROR; // return generic error for badn number returned
            }

            string tmpString;
            try
            {
                // Each name is exactly NameWidth characters with nulls trimmed from both ends, so
                // a NameWidth of 0 gives empty names.
                for (i = 0; i < NoItems; i++)
                {
                    
                    tmpString = new string(RegDataReader.ReadChars((int)NameWidth));
                    FieldNames[i] = tmpString.Trim('\0');
                }

            }

            catch
            {
                return Host_Error_Codes.INTERNAL_DATA_ERROR; // return generic error for badn number returned
            }


            // Set only after both blocks parse, which keeps the count cached by ReadFPGARegisters
            // unchanged on failure.
            RegistersReturned = NoItems;


            return 0;

        }



        /// <summary>
        /// Writes one register, with the register number in the first slot and the value in the
        /// second. No reply data is read.
        /// </summary>
        public uint SetFPGARegister(uint RegNum, uint RegVal)
        {
            byte[] InBuffer = new byte[100];
            byte[] OutBuffer = new byte[100];
            uint NoBytes = 0,  NotUsed = 0, NotUsedInt3 = 0, NotUsedInt4 = 0;
            uint Error;
            uint DeviceError = 0;

            Error = SendCommand(COMMAND_IDs.SET_FPGA_REGISTER, 0, 0, ref RegNum, ref RegVal, ref NotUsedInt3, ref NotUsedInt4, ref NotUsed,  ref NotUsed, ref OutBuffer, ref InBuffer, ref NoBytes, ref DeviceError, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError !=0)
                return DeviceError;
            return 0;
        }

        /// <summary>
        /// Maps the flag to 1 or 0 for the first slot of FPGA_ADC_ENABLE.
        /// </summary>
        public uint FPGAADCEnable(bool Enable)
        {
            byte[] InBuffer = new byte[100];
            byte[] OutBuffer = new byte[100];
            uint NoBytes = 0,  NotUsed = 0, EnableValue, NotUsedInt2 = 0, NotUsedInt3 = 0, NotUsedInt4 = 0;
            uint Error;
            uint DeviceError = 0;

            if (Enable)
                EnableValue = 1;
            else
                EnableValue = 0;

            Error = SendCommand(COMMAND_IDs.FPGA_ADC_ENABLE, 0, 0, ref EnableValue, ref NotUsedInt2, ref NotUsedInt3, ref NotUsedInt4, ref NotUsed, ref NotUsed,  ref OutBuffer, ref InBuffer, ref NoBytes, ref DeviceError,false );
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError !=0)
                return DeviceError;
            return 0;
        }

        /// <summary>
        /// Serializes all floats, then all ints, then all bools, and sends the three counts in the
        /// first three slots so the device can split the payload.
        /// </summary>
        public uint SetScanSettings(uint NumFloatScanSettings, uint NumIntScanSettings, uint NumBoolScanSettings, float[] FloatScanSettings, int[] IntScanSettings, bool[] BoolScanSettings)

        {
            byte[] InBuffer = new byte[100];
            byte[] OutBuffer = new byte[1000];
            uint NoBytes = 0, NotUsed = 0, NotUsedInt4 = 0;
            uint Error, i;
            uint DeviceError = 0;
            System.IO.MemoryStream DataStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter FloatWriter = new System.IO.BinaryWriter(DataStream);

            // Floats and ints are each written as 4 little-endian bytes. The loops read only the
            // first NumX entries, so an array shorter than its count throws before anything is
            // sent.
            for (i = 0; i < NumFloatScanSettings; i++)
                FloatWriter.Write(FloatScanSettings[i]);
            for (i = 0; i < NumIntScanSettings; i++)
                FloatWriter.Write(IntScanSettings[i]);
            // Both branches write the bools the same way, one byte each, whatever the connection
            // type.
            if (ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB_GEN_2)
            {
                for (i = 0; i < NumBoolScanSettings; i++)
                    FloatWriter.Write(BoolScanSettings[i]);
            }
            else
            {
                for (i = 0; i < NumBoolScanSettings; i++)
                    FloatWriter.Write(BoolScanSettings[i]);
            }

            DataStream.Seek(0, System.IO.SeekOrigin.Begin);
            // ToArray returns the whole written stream regardless of position. It replaces the
            // 1000-byte buffer allocated above with one exactly the payload's size.
            OutBuffer = DataStream.ToArray();



            // Payload length is 4 bytes per float, 4 per int and 1 per bool: 2 floats, 3 ints and
            // 4 bools give 8 + 12 + 4 = 24 bytes, matching the stream length. The final true
            // appears on every setter here that sends a payload; the getters pass false.
            Error = SendCommand(COMMAND_IDs.LOAD_SCAN_SETTINGS, 0, NumFloatScanSettings*sizeof(float) + NumIntScanSettings*sizeof(int)+NumBoolScanSettings, 
                ref NumFloatScanSettings,  ref NumIntScanSettings, ref NumBoolScanSettings, ref NotUsedInt4, ref NotUsed, ref NotUsed,  ref OutBuffer, ref InBuffer, ref NoBytes,  ref  DeviceError, true);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError != 0)
                return DeviceError;
            return 0;
        }


        /// <summary>
        /// Reads the scan settings table. The counts come back in the first three slots and the
        /// fixed name width, MaxStringSize, in the fourth. The caller's arrays must be at least as
        /// large as the counts the device reports.
        /// </summary>
        public uint GetScanSettings(ref uint NumFloatScanSettings, ref uint NumIntScanSettings, ref uint NumBoolScanSettings, ref float[] FloatScanSettings, ref int[] IntScanSettings,ref bool[] BoolScanSettings, 
                ref string[] FloatScanSettingNames, ref string[] IntScanSettingNames, ref string[] BoolScanSettingNames)

        {
            byte[] InBuffer = new byte[10000];
            byte[] OutBuffer = new byte[100];
            uint DeviceError = 0;
            uint NotUsedInt1 = 0, NotUsedInt2 = 0;
            uint MaxStringSize = 0, InBufferNumBytes = 0;
            uint Error, i;
            System.IO.MemoryStream DataStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter DataWriter = new System.IO.BinaryWriter(DataStream);
            System.IO.BinaryReader DataReader = new System.IO.BinaryReader(DataStream);


            Error = SendCommand(COMMAND_IDs.GET_SCAN_SETTINGS, 0, 0,
                 ref NumFloatScanSettings, ref NumIntScanSettings, ref NumBoolScanSettings, 
                 ref MaxStringSize, ref NotUsedInt1, ref NotUsedInt2, ref OutBuffer, ref InBuffer, 
                 ref InBufferNumBytes,  ref  DeviceError, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError != 0)
                return DeviceError;
            if (InBufferNumBytes > 10000)
                return Err.AXOCT2_NO_ERROR;


            for (i = 0; i < InBufferNumBytes; i++)
            {
                DataWriter.Write(InBuffer[i]);
            }
            // put back to first memory location for processing
            DataStream.Seek(0, System.IO.SeekOrigin.Begin);

            try
            {
                // Value layout is NumFloat 4-byte floats, then NumInt 4-byte ints, then NumBool
                // 1-byte bools.
                for (i = 0; i < NumFloatScanSettings; i++)
                {
                    FloatScanSettings[i] = DataReader.ReadSingle();
                }

                for (i = 0; i < NumIntScanSettings; i++)
                {
                    IntScanSettings[i] = DataReader.ReadInt32();
                }
                if (ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB_GEN_2)
                {
                    for (i = 0; i < NumBoolScanSettings; i++)
                    {
                        BoolScanSettings[i] = DataReader.ReadBoolean();
                    }
                }
                else
                {
                    for (i = 0; i < NumBoolScanSettings; i++)
                    {
                        BoolScanSettings[i] = DataReader.ReadBoolean();
                    }
                }

                // From firmware 11100 on, the reply has a second block of NumBool bytes after the
                // bools, which is read and discarded so the names start at the right offset. For
                // example, 2 floats, 1 int and 3 bools put the names at byte 15 on older firmware
                // and at byte 18 on 11100 or later.
                if (ConnectedDevices[ConnectedDeviceIndex].U32_FirmwareVersion >= 11100)
                {
                    for (i = 0; i < NumBoolScanSettings; i++)
                    {
                        DataReader.ReadBoolean();
                    }
                }


                // Names follow in the same float, int, bool order, each exactly MaxStringSize
                // characters with nulls trimmed.
                for (i = 0; i < NumFloatScanSettings; i++)
                {
                    FloatScanSettingNames[i] = (new string(DataReader.ReadChars((int)MaxStringSize))).Trim('\0');
                }


                for (i = 0; i < NumIntScanSettings; i++)
                {
                    IntScanSettingNames[i] = (new string(DataReader.ReadChars((int)MaxStringSize))).Trim('\0');
                }
                for (i = 0; i < NumBoolScanSettings; i++)
                {
                    BoolScanSettingNames[i] = (new string(DataReader.ReadChars((int)MaxStringSize))).Trim('\0');
                }

            }

            catch (Exception)
            {
                return Host_Error_Codes.INTERNAL_DATA_ERROR; // return generic error for a reply that does not parse
            }


            return 0;

        }

        /// <summary>
        /// Uses the same payload scheme as SetScanSettings without bools, 4 bytes per item: 5
        /// floats and 2 ints send 28 bytes.
        /// </summary>
        public uint SetModuleSettings(uint NumFloatScanSettings, uint NumIntScanSettings, float[] FloatScanSettings, int[] IntScanSettings)

        {
            byte[] InBuffer = new byte[100];
            byte[] OutBuffer = new byte[1000];
            uint NotUsed = 0, NotUsedInt3 = 0, NotUsedInt4 = 0;
            uint Error, i;
            uint DeviceError = 0;
            System.IO.MemoryStream DataStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter FloatWriter = new System.IO.BinaryWriter(DataStream);
            uint NoBytes = 0;

            for (i = 0; i < NumFloatScanSettings; i++)
                FloatWriter.Write(FloatScanSettings[i]);
            for (i = 0; i < NumIntScanSettings; i++)
                FloatWriter.Write(IntScanSettings[i]);


            DataStream.Seek(0, System.IO.SeekOrigin.Begin);
            OutBuffer = DataStream.ToArray();



            Error = SendCommand(COMMAND_IDs.SET_MODULE_SETTINGS, 0, NumFloatScanSettings * sizeof(float) + NumIntScanSettings * sizeof(int),
                ref NumFloatScanSettings, ref NumIntScanSettings, ref NotUsedInt3, ref NotUsedInt4, ref NotUsed, ref NotUsed, ref OutBuffer, ref InBuffer,  ref NoBytes,  ref  DeviceError, true);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError != 0)
                return DeviceError;
            return 0;
        }



        /// <summary>
        /// Mirrors GetScanSettings without a bool block. The reply holds floats, then ints, then
        /// float names and int names, each name MaxStringSize characters.
        /// </summary>
        public uint GetModuleSettings(ref uint NumFloatScanSettings, ref uint NumIntScanSettings, ref float[] FloatScanSettings, ref int[] IntScanSettings,  ref string[] FloatScanSettingNames, ref string[] IntScanSettingNames)

        {
            byte[] InBuffer = new byte[10000];
            byte[] OutBuffer = new byte[100];
            uint DeviceError = 0, MaxStringSize = 0, InBufferNumBytes = 0;
            uint Error, i;
            uint NotUsedInt1 = 0, NotUsedInt2 = 0, NotUsedInt3 = 0;
            System.IO.MemoryStream DataStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter DataWriter = new System.IO.BinaryWriter(DataStream);
            System.IO.BinaryReader DataReader = new System.IO.BinaryReader(DataStream);


            // The device returns the float count, the int count and the name width in the first
            // three slots. Its error code comes back in the last slot.
            Error = SendCommand(COMMAND_IDs.GET_MODULE_SETTINGS, 0, 0,
                 ref NumFloatScanSettings, ref NumIntScanSettings, ref MaxStringSize,  ref NotUsedInt1, ref NotUsedInt2, ref NotUsedInt3,  ref OutBuffer,  ref InBuffer, 
                 ref InBufferNumBytes,  ref  DeviceError, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError != 0)
                return DeviceError;
            if (InBufferNumBytes > 10000)
                return Err.AXOCT2_NO_ERROR;


            for (i = 0; i < InBufferNumBytes; i++)
            {
                DataWriter.Write(InBuffer[i]);
            }
            // put back to first memory location for processing
            DataStream.Seek(0, System.IO.SeekOrigin.Begin);

            // There is no firmware-dependent skip here, so the float names start right after the
            // last int.
            try
            {
                for (i = 0; i < NumFloatScanSettings; i++)
                {
                    FloatScanSettings[i] = DataReader.ReadSingle();
                }

                for (i = 0; i < NumIntScanSettings; i++)
                {
                    IntScanSettings[i] = DataReader.ReadInt32();
                }

               


                for (i = 0; i < NumFloatScanSettings; i++)
                {
                    FloatScanSettingNames[i] = (new string(DataReader.ReadChars((int)MaxStringSize))).Trim('\0');
                }


                for (i = 0; i < NumIntScanSettings; i++)
                {
                    IntScanSettingNames[i] = (new string(DataReader.ReadChars((int)MaxStringSize))).Trim('\0');
                }
               

            }

            catch (Exception)
            {
                return Host_Error_Codes.INTERNAL_DATA_ERROR; // return generic error for a reply that does not parse
            }


            return 0;

        }


        /// <summary>
        /// Sends ints only, with the count in the first slot and 4 bytes each, so 10 settings give
        /// a 40-byte payload.
        /// </summary>
        public uint SetFPGASettings(uint NumIntScanSettings, int[] IntScanSettings )

        {
            byte[] InBuffer = new byte[100];
            byte[] OutBuffer = new byte[1000];
            uint NoBytes = 0, NotUsed = 0, NotUsedInt2=0, NotUsedInt3 = 0, NotUsedInt4 = 0;
            uint Error, i;
            uint DeviceError = 0;
            System.IO.MemoryStream DataStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter FloatWriter = new System.IO.BinaryWriter(DataStream);

            
            for (i = 0; i < NumIntScanSettings; i++)
                FloatWriter.Write(IntScanSettings[i]);


            DataStream.Seek(0, System.IO.SeekOrigin.Begin);
            OutBuffer = DataStream.ToArray();



            Error = SendCommand(COMMAND_IDs.SET_FPGA_SETTINGS, 0, NumIntScanSettings * sizeof(int),
                ref NumIntScanSettings, ref  NotUsedInt2, ref NotUsedInt3, ref NotUsedInt4,ref NotUsed, ref NotUsed, ref OutBuffer,  ref InBuffer,  ref NoBytes,  ref  DeviceError, true);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError != 0)
                return DeviceError;
            return 0;
        }


        /// <summary>
        /// Here the name width comes back in the second slot (NameWidth), not in a separate
        /// MaxStringSize.
        /// </summary>
        public uint GetFPGASettings(ref uint NumIntScanSettings, ref int[] IntScanSettings,  ref string[] IntScanSettingNames)

        {
            // The name width comes back in the second slot. There is no try block in this method,
            // so the check before reading is its only guard on the reply's size.
            byte[] InBuffer = new byte[4000];
            byte[] OutBuffer = new byte[100];
            uint NameWidth = 0, DeviceError = 0, NotUsedInt4 = 0, InBufferNumBytes = 0;
            uint Error, i;
            uint NotUsedInt1 = 0, NotUsedInt2 = 0, NotUsedInt3 = 0;
            System.IO.MemoryStream DataStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter DataWriter = new System.IO.BinaryWriter(DataStream);
            System.IO.BinaryReader DataReader = new System.IO.BinaryReader(DataStream);


            Error = SendCommand(COMMAND_IDs.GET_FPGA_SETTINGS, 0, 0,
                 ref NumIntScanSettings, ref NameWidth, ref NotUsedInt2, ref NotUsedInt3, ref NotUsedInt1, ref NotUsedInt4, ref OutBuffer,  ref InBuffer,
                 ref InBufferNumBytes, ref DeviceError, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError != 0)
                return DeviceError;
            for (i = 0; i < InBufferNumBytes; i++)
            {
                DataWriter.Write(InBuffer[i]);
            }
            // put back to first memory location for processing
            DataStream.Seek(0, System.IO.SeekOrigin.Begin);

            // The int count must fit in the reply as 4-byte values, and the name width must not
            // exceed the reply. For example, a 400-byte reply allows at most 100 ints; 101 returns
            // ERROR_READING_FPGA_SETTINGS.
            if (NumIntScanSettings > InBufferNumBytes / 4 || NameWidth > InBufferNumBytes)
                return Host_Error_Codes.ERROR_READING_FPGA_SETTINGS;          // return error since wll fail reading for NumIntScanSettings and NameWidth


            for (i = 0; i < NumIntScanSettings; i++)
            {
                IntScanSettings[i] = DataReader.ReadInt32();
            }


            // Names follow the int block, each NameWidth characters. ReadChars returns fewer
            // characters once the stream runs out, so names past the end of a short reply come
            // back shortened or empty.
            for (i = 0; i < NumIntScanSettings; i++)
            {
                string tmpString;
                tmpString =  new string(DataReader.ReadChars((int)NameWidth));
                IntScanSettingNames[i] = tmpString.Trim('\0');
            }


            return 0;

        }



        /// <summary>
        /// Uses the same layout as SetScanSettings (floats, ints, then one byte per bool) with no
        /// connection-type branch.
        /// </summary>
        public uint SetDAQSettings(uint NumFloatScanSettings, uint NumIntScanSettings, uint NumBoolScanSettings, float[] FloatScanSettings, int[] IntScanSettings, bool[] BoolScanSettings)

        {
            byte[] InBuffer = new byte[100];
            byte[] OutBuffer = new byte[1000];
            uint NoBytes = 0, NotUsed = 0, NotUsedInt4 = 0;
            uint Error, i;
            uint DeviceError = 0;
            System.IO.MemoryStream DataStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter FloatWriter = new System.IO.BinaryWriter(DataStream);

            for (i = 0; i < NumFloatScanSettings; i++)
                FloatWriter.Write(FloatScanSettings[i]);
            for (i = 0; i < NumIntScanSettings; i++)
                FloatWriter.Write(IntScanSettings[i]);
            for (i = 0; i < NumBoolScanSettings; i++)
                FloatWriter.Write(BoolScanSettings[i]);

            DataStream.Seek(0, System.IO.SeekOrigin.Begin);
            OutBuffer = DataStream.ToArray();



            Error = SendCommand(COMMAND_IDs.SET_DAQ_SETTINGS, 0, NumFloatScanSettings * sizeof(float) + NumIntScanSettings * sizeof(int) + NumBoolScanSettings,
                ref NumFloatScanSettings,  ref  NumIntScanSettings, ref NumBoolScanSettings,  ref NotUsedInt4, ref NotUsed, ref NotUsed,  ref OutBuffer, ref InBuffer, ref NoBytes, ref DeviceError, true);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError != 0)
                return DeviceError;
            return 0;
        }




        /// <summary>
        /// Reads the DAQ settings table with the same counts and MaxStringSize slots as
        /// GetScanSettings, parsed in a try that maps any read failure to INTERNAL_DATA_ERROR.
        /// </summary>
        public uint GetDAQSettings(ref uint NumFloatScanSettings, ref uint NumIntScanSettings, ref uint NumBoolScanSettings, ref float[] FloatScanSettings, ref int[] IntScanSettings, ref bool[] BoolScanSettings,  ref string[] FloatScanSettingNames, ref string[] IntScanSettingNames, ref string[] BoolScanSettingNames)

        {
            byte[] InBuffer = new byte[4000];
            byte[] OutBuffer = new byte[100];
            uint DeviceError = 0, MaxStringSize = 0, InBufferNumBytes = 0;
            uint Error, i;
            uint NotUsedInt1 = 0, NotUsedInt2 = 0;
            System.IO.MemoryStream DataStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter DataWriter = new System.IO.BinaryWriter(DataStream);
            System.IO.BinaryReader DataReader = new System.IO.BinaryReader(DataStream);


            Error = SendCommand(COMMAND_IDs.GET_DAQ_SETTINGS, 0, 0,
                 ref NumFloatScanSettings, ref NumIntScanSettings, ref NumBoolScanSettings, ref MaxStringSize,  ref NotUsedInt1, ref NotUsedInt2, ref OutBuffer,  ref InBuffer,
                 ref InBufferNumBytes,  ref  DeviceError, false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            if (DeviceError != 0)
                return DeviceError;
            for (i = 0; i < InBufferNumBytes; i++)
            {
                DataWriter.Write(InBuffer[i]);
            }
            // put back to first memory location for processing
            DataStream.Seek(0, System.IO.SeekOrigin.Begin);

            try
            {
                for (i = 0; i < NumFloatScanSettings; i++)
                {
                    FloatScanSettings[i] = DataReader.ReadSingle();
                }

                for (i = 0; i < NumIntScanSettings; i++)
                {
                    IntScanSettings[i] = DataReader.ReadInt32();
                }

                for (i = 0; i < NumBoolScanSettings; i++)
                {
                    BoolScanSettings[i] = DataReader.ReadBoolean();
                }

                // Unlike GetScanSettings, the second NumBool-byte block is always skipped here,
                // whatever the firmware version.
                for (i = 0; i < NumBoolScanSettings; i++)
                {
                    DataReader.ReadBoolean();
                }


                // Names follow in float, int, bool order, each MaxStringSize characters with nulls
                // trimmed.
                for (i = 0; i < NumFloatScanSettings; i++)
                {
                    FloatScanSettingNames[i] = (new string(DataReader.ReadChars((int)MaxStringSize))).Trim('\0');
                }


                for (i = 0; i < NumIntScanSettings; i++)
                {
                    IntScanSettingNames[i] = (new string(DataReader.ReadChars((int)MaxStringSize))).Trim('\0');
                }

                for (i = 0; i < NumBoolScanSettings; i++)
                {
                    BoolScanSettingNames[i] = (new string(DataReader.ReadChars((int)MaxStringSize))).Trim('\0');
                }

            }

            catch (Exception)
            {
                return Host_Error_Codes.INTERNAL_DATA_ERROR; // return generic error for a reply that does not parse
            }


            return 0;

        }


        /// <summary>
        /// Maps a system type code to display text; any code not listed returns an empty string.
        /// </summary>
        public string GetSystemTypeString(uint SystemType)
        {
            string SystemTypeString = "";
            switch (SystemType)
            {
                case OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_SOURCE: SystemTypeString = "Engine";
                    break;
                case OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_CAMERALINK: SystemTypeString = "Cameralink ADC";
                    break;
                case OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_DAQ: SystemTypeString = "DAQ";
                    break;
                case OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_ENGINE_GEN_2: SystemTypeString = "Engine Gen 2";
                    break;
               default: break;
            }

            return SystemTypeString;


        }

        /// <summary>
        /// Maps a board version code to display text; an unlisted code returns an empty string.
        /// </summary>
        public string GetBoardVersionString(uint BoardVersion)
        {
            string BoardVersionString = "";
            switch (BoardVersion)
            {
                case OCT_BOARD_VERSIONS.ENGINE_BOARD_REV_B: BoardVersionString = "Rev B"; 
                    break;
                case OCT_BOARD_VERSIONS.ENGINE_BOARD_REV_C: BoardVersionString = "Rev C";
                    break;
                case OCT_BOARD_VERSIONS.ENGINE_BOARD_REV_D: BoardVersionString = "Rev D";
                    break;
                case OCT_BOARD_VERSIONS.ENGINE_BOARD_REV_E: BoardVersionString = "Rev E";
                    break;
                case OCT_BOARD_VERSIONS.ENGINE_BOARD_REV_F: BoardVersionString = "Rev F";
                    break;
                case OCT_BOARD_VERSIONS.ENGINE_BOARD_SFF_REV_A: BoardVersionString = "SFF Rev A";
                    break;
                default:
                    BoardVersionString = "";
                    break;

            }

            return BoardVersionString;


        }







        /// <summary>
        /// Queries system type and board version in the first two slots and fills both strings. It
        /// returns the device error code, which can be nonzero even after the strings have been
        /// filled.
        /// </summary>
        public uint GetSystemTypeAndBoardVersion(ref uint SystemType, ref uint BoardVersion, ref string SystemTypeString, ref string BoardVersionString)
        {
            byte[] InBuffer = new byte[100], OutBuffer = new byte[100];
            uint NoBytes = 0, DeviceError = 0, NotUsedInt1 = 0, NotUsedInt2 = 0, NotUsedInt3 = 0, NotUsedInt4 = 0;
            uint Error;




            // Zeroed first because both are passed by ref into the command; whatever remains after
            // the reply is what the lookups decode.
            SystemType = 0;
            BoardVersion = 0;
            Error = SendCommand(COMMAND_IDs.GET_SYSTEM_TYPE, 0, 0, ref SystemType, ref BoardVersion, ref NotUsedInt1, ref NotUsedInt2, ref NotUsedInt3, ref NotUsedInt4,  ref OutBuffer, ref InBuffer, ref NoBytes,  ref  DeviceError,false);
            if (Error != Err.AXOCT2_NO_ERROR)
                return Error;
            // if loop is broken we assume this is a 41000a OCT source that doesn't have the GETSYSTYPE command, call board revB with no board rev
            
            if (DeviceError == 14)
            {
                // For device error 14, SystemType is forced to the OCT source code, and
                // BoardVersion keeps whatever the reply left, which is 0 if untouched. The 14
                // itself is still returned to the caller.
                SystemType = OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_SOURCE;
                SystemTypeString = "Assumed OCT Source";
                BoardVersionString = "Unknwon";
            }
            else
            {
                // Any other device error still runs both lookups, so unknown codes yield empty
                // strings.
                SystemTypeString = GetSystemTypeString(SystemType); 

            
                BoardVersionString = GetBoardVersionString(BoardVersion);
            }
                        

            // A SendCommand error has already returned above, so this gives 0 on success or the
            // device code, including 14 after the fallback.
            return DeviceError;


        }



        /// <summary>
        /// Convenience form that discards the board version and its string, returning the same code
        /// as GetSystemTypeAndBoardVersion.
        /// </summary>
        public uint GetSystemType(ref uint SystemType, ref string SystemTypeString)
        {
            uint BoardVersion = 0;
            string BoardVersionString="";
            return GetSystemTypeAndBoardVersion(ref SystemType, ref BoardVersion, ref SystemTypeString, ref BoardVersionString);
            
        }
    }





}
