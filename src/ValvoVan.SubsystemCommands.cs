/// <summary>
/// Do all of the USB and subsystem communication stuff that is needed to control an Beldevio OCT engine
/// </summary>

using System;
using System.IO;
using System.Text;
using LibUsbDotNet;
using System.Threading;
using System.Collections.Generic;
using LibUsbDotNet.Main;
using System.Security.Permissions;


namespace ValvoVan
{
    #region CodeZone

    #region ControlFunctions
    public partial class ValvoVan : System.Windows.Forms.UserControl, IValvoVan
    {

        //---*** Methods ***---------------------------------------------------------------------------------------------------------------------------------
        #region non-GUI Methods

        #region SubsystemComm

        public UInt32 ClearNamedDataEntry(int Index)
        {
            // Every command method follows one pattern: fixed-size byte buffers and zeroed 32-bit
            // words are handed by reference to SendCommand, and any reply comes back in those same
            // variables. Here only the success or failure of the clear matters, so the receive
            // buffer and the reply words are not read afterwards.
            Byte[] ReceiveBuffer = new Byte[100];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 DataParameter = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            // The entry index travels in the first data word. A negative index is cast
            // bit-for-bit, so -1 goes out as 0xFFFFFFFF.
            DataParameter = (UInt32)Index;

            // Data4 is passed as both the fifth and the sixth data word, so a reply written to
            // either of those positions lands in the same variable. The last argument is true here
            // and in SetNamedData and false in the read commands.
            USBError = SendCommand(COMMAND_IDs.CLEAR_NAMED_DATA_ENTRY, 0, 0, ref DataParameter, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4, 
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, true);
            // Errors are checked in a fixed order: a non-zero SendCommand result wins over the
            // subsystem's own error code, and 0 is returned only when both are zero. The same
            // order is used by most methods below.
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;
            return 0;
        }
        public UInt32 ClearAllNamedData()
        {
            Byte[] ReceiveBuffer = new Byte[100];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 DataParameter = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            // All six data words are left at zero because the clear-all command takes no
            // arguments. The caller gets back the USB error, else the subsystem error, else 0.
            USBError = SendCommand(COMMAND_IDs.CLEAR_ALL_NAMED_DATA, 0, 0, ref DataParameter, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, true);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;
            return 0;
        }

        public UInt32 GetNamedData(int Index, ref int Value, ref String Name)
        {
            // The three typed overloads share one pattern. They read the raw 32-bit word and its
            // reported type through the UInt32 overload, check the type against the one they
            // expect, and only then convert the word with a Utilities helper into the caller's
            // Value.
            UInt32 IntValue = 0;
            NamedDataTypeEnum DataType = NamedDataTypeEnum.TypeBool;
            UInt32 USBError = 0;

            USBError = GetNamedData(Index, ref DataType, ref IntValue, ref Name);
            // A failed call returns its own error before the type is checked, since DataType then
            // keeps its initial TypeBool. The bool form returns the USB error and sets Value from 0.
            if (USBError != 0) return USBError;
            // A type mismatch returns the host error code and leaves Value untouched. For example,
            // an entry stored as a float cannot be read through this int overload.
            if (DataType != NamedDataTypeEnum.TypeInt)
            {
                return Host_Error_Codes.INCORRECT_NAMED_DATA_TYPE;       //Error out of range, so is read data type mismatch error
            }
            // The conversion runs only after both the error check and the type check have passed.
            Value = Utilities.U32ToInt(IntValue);
            return USBError;
        }
        public UInt32 GetNamedData(int Index, ref float Value, ref String Name)
        {
            // This works the same way as the int overload, but it expects TypeSingle and
            // reinterprets the raw word as a float.
            UInt32 SingleValue = 0;
            NamedDataTypeEnum DataType = NamedDataTypeEnum.TypeBool;
            UInt32 USBError = 0;

            USBError = GetNamedData(Index, ref DataType, ref SingleValue, ref Name);
            if (USBError != 0) return USBError;
            // If the stored entry is an int or a bool, this returns INCORRECT_NAMED_DATA_TYPE and
            // leaves the caller's float unchanged.
            if (DataType != NamedDataTypeEnum.TypeSingle)
            {
                return Host_Error_Codes.INCORRECT_NAMED_DATA_TYPE;       //Error out of range, so is read data type mismatch error
            }
            Value = Utilities.U32ToSingle(SingleValue);
            return USBError;
        }
        public UInt32 GetNamedData(int Index, ref bool Value, ref String Name)
        {
            // Bool form of the typed read. It expects TypeBool and converts the raw word with
            // U32ToBool.
            UInt32 BoolValue = 0;
            NamedDataTypeEnum DataType = NamedDataTypeEnum.TypeBool;
            UInt32 USBError = 0;

            USBError = GetNamedData(Index, ref DataType, ref BoolValue, ref Name);
            if (DataType != NamedDataTypeEnum.TypeBool)
            {
                return Host_Error_Codes.INCORRECT_NAMED_DATA_TYPE;       //Error out of range, so is read data type mismatch error
            }
            Value = Utilities.U32ToBool(BoolValue);
            return USBError;
        }
        /// <summary>
        /// This is the single place where a named entry is fetched over the wire, and the typed
        /// overloads build on it. The index goes out in the first data word, and the same variable
        /// comes back holding the entry's raw value.
        /// </summary>
        public UInt32 GetNamedData(int Index, ref NamedDataTypeEnum DataType, ref UInt32 Value, ref String Name)
        {
            // The receive buffer is 1000 bytes here, not 100, because the entry's name text comes
            // back in it.
            Byte[] ReceiveBuffer = new Byte[1000];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 DataParameter = 0;
            // The second data word carries the entry's type code back from the subsystem. It is
            // cast to NamedDataTypeEnum only after both error checks pass.
            UInt32 DataType32 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            DataParameter = (UInt32)Index;

            USBError = SendCommand(COMMAND_IDs.GET_NAMED_DATA, 0, 0, ref DataParameter, ref DataType32, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;

            // The name is decoded as ASCII from the whole receive buffer. Every NUL character is
            // removed, not only trailing ones, and surrounding whitespace is trimmed, so zero
            // padding after the text disappears.
            Name = Encoding.ASCII.GetString(ReceiveBuffer).Replace("\0", string.Empty).Trim();
            // DataParameter carried the index out and now holds the reply value. That is why it is
            // read back after the call instead of being used as the index.
            Value = DataParameter;
            // The output parameters are assigned only on success, so after an error the caller's
            // Value, DataType and Name keep what they held before the call.
            DataType = (NamedDataTypeEnum)DataType32;

            return 0;
        }

        /// <summary>
        /// This reads the whole named-data table in one command and turns the raw reply into
        /// OneNamedDataClass objects. The entries are appended to the list the caller passes in,
        /// which must already exist and is not cleared first.
        /// </summary>
        public UInt32 GetAllNamedData(ref List<OneNamedDataClass> NamedDataList)
        {
            Byte[] ReceiveBuffer = new Byte[10000];
            Byte[] SendBuffer = new Byte[100];
            Int32 i;
            Byte[] NameBuffer = new Byte[100];

            // The raw reply is copied into a MemoryStream so that a BinaryReader can walk it as
            // little-endian 32-bit words and fixed-length byte runs. The writer and reader share
            // this one stream.
            MemoryStream strm = new MemoryStream();
            BinaryWriter Wrtr = new BinaryWriter(strm);
            BinaryReader Rdr = new BinaryReader(strm);

            UInt32 BytesReturned = 0;

            UInt32 EntryLength = 0;
            UInt32 NumberValidEntries = 0;
            UInt32 NumberAvailableSlots = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            USBError = SendCommand(COMMAND_IDs.GET_ALL_NAMED_DATA, 0, 0, ref EntryLength, ref NumberValidEntries, ref NumberAvailableSlots, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);

            // Code 157 is treated as an empty table. The caller's list is replaced with a new
            // empty list and 0 is returned, so any entries the caller's list held before are
            // dropped from its view.
            if (USBError == 157)       //At least PCIe Error 157 (File Not Found) is not considered unusual
            {
                NamedDataList = new List<OneNamedDataClass>();
                return 0;
            }
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;
            // A reply longer than the 10000-byte buffer is refused with 1005 without touching the
            // caller's list.
            if (BytesReturned > 10000)
            {
                return Host_Error_Codes.INTERNAL_DATA_ERROR;
            }

            //Convert the raw read into an array of classes
            // The slot count comes back in the third out-parameter and the name length per entry
            // in the first. Each entry is a 4-byte value, a 4-byte type and EntryLength name
            // bytes, after one 4-byte header word. With EntryLength 60 and 50 slots that is 4 + 50
            // * 68 = 3404 bytes.
            UInt32 TypeFromData = 0;
            // The slot count reported by the subsystem is bounded before it drives the parsing
            // loop, which would otherwise read as many entries as the reply claims.
            if (NumberAvailableSlots > OCT_DATA_SIZES.MAX_NUM_NAMED_DATA) return Host_Error_Codes.ERROR_STRUCTURE_SIZE_DOES_NOT_MATCH;
            // Only the BytesReturned bytes actually received are copied into the stream. Any read
            // past them therefore hits the end of the stream instead of stale zeros from the
            // 10000-byte buffer.
            for (i=0; i<BytesReturned; i++)      //Stuff the raw buffer received from USB into a memory stream to simplify processing
            {
                Wrtr.Write(ReceiveBuffer[i]);
            }
            // The stream is rewound after writing, because the writer left its position at the end
            // and the reader shares that same position.
            strm.Seek(0, System.IO.SeekOrigin.Begin);
            Rdr.ReadUInt32();   //the first word in the file is file length
            for (i=0; i<NumberAvailableSlots; i++)
            {
                OneNamedDataClass ThisEntry = new OneNamedDataClass();
                try
                {
                    // Each entry is read in this order: value word, type word, then EntryLength
                    // name bytes. If the stream runs out during either word read, an exception
                    // jumps to the catch below, and the entries already added stay in the list.
                    ThisEntry.Value = Rdr.ReadUInt32();
                    TypeFromData = Rdr.ReadUInt32();
                    // A type word of all ones marks a slot that was never written, and it is
                    // mapped to the Uninitialized member instead of being cast.
                    if (TypeFromData == 0xFFFFFFFF)
                    {
                        ThisEntry.DataType = NamedDataTypeEnum.Uninitialized;
                    }
                    else
                    {
                        ThisEntry.DataType = (NamedDataTypeEnum)TypeFromData;
                    }
                    //Stuff the raw data into the structure with extra parsing as lookup needs to be handled as well
                    NameBuffer = Rdr.ReadBytes((Int32)EntryLength);
                    // Unwritten name bytes are 0xFF, and they are turned into zeros so that
                    // TrimEnd can remove them. For example, the bytes 'A','B',0xFF,0xFF become
                    // "AB".
                    for (Int32 j=0; j< NameBuffer.Length; j++)
                    {
                        if (NameBuffer[j] == 0xFF)      //convert unitialized strings to empty
                        {
                            NameBuffer[j] = 0x00;
                        }
                    }
                    // Only trailing NULs are trimmed here; a zero byte in the middle of a name
                    // stays in the string.
                    ThisEntry.Name = Encoding.ASCII.GetString(NameBuffer).TrimEnd('\0');
                    NamedDataList.Add(ThisEntry);
                }
                catch
                {
                    // Any read failure inside an entry is reported as a structure size mismatch.
                    // The list keeps the entries parsed before the failure.
                    return Host_Error_Codes.ERROR_STRUCTURE_SIZE_DOES_NOT_MATCH;    //Entry Point Not Found
                }
            }

            //strip off all entries at the end that are uninitialized - just makes handling the list on the GUI simpler
            for (i = (NamedDataList.Count-1); i >= 0; i--)
            {
                if (NamedDataList[i].DataType != 0)
                {
                    break;
                }
                NamedDataList.RemoveAt(i);
            }


            return 0;
        }

        public UInt32 SetNamedData(int Index, int Value, String Name)
        {
            // This converts the int to its raw 32-bit word and tags the entry as TypeInt before
            // handing it to the UInt32 overload, which does the actual send.
            return SetNamedData(Index, NamedDataTypeEnum.TypeInt, Utilities.IntToUInt32(Value), Name);
        }
        public UInt32 SetNamedData(int Index, bool Value, String Name)
        {
            // The bool is stored as a raw word tagged TypeBool.
            return SetNamedData(Index, NamedDataTypeEnum.TypeBool, Utilities.BoolToUInt32(Value), Name);
        }
        public UInt32 SetNamedData(int Index, float Value, String Name)
        {
            // The float is stored as its raw word tagged TypeSingle.
            return SetNamedData(Index, NamedDataTypeEnum.TypeSingle, Utilities.SingleToUInt32(Value), Name);
        }

        /// <summary>
        /// Writes one named entry. The index, raw value and type code travel in the first three
        /// data words, and the name's bytes travel in the send buffer.
        /// </summary>
        public UInt32 SetNamedData(int Index, NamedDataTypeEnum DataType, UInt32 Value, String Name)
        {
            Byte[] ReceiveBuffer = new Byte[100];
            // This 1000-byte buffer is replaced below by the encoded name, so the buffer actually
            // sent is exactly as long as the name's UTF-8 bytes.
            Byte[] SendBuffer = new Byte[1000];
            UInt32 BytesReturned = 0;

            UInt32 DataParameter = 0;
            UInt32 Data1 = 0;
            UInt32 DataType32=0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;
            UInt32 NameLength = 0;

            UInt32 USBError = 0;

            // Names are cut to 60 characters. NameLength is the UTF-8 byte count sent.
            if (Name.Length > 60)
            {
                // The cut is made in characters, not bytes, so a 60-character name with non-ASCII
                // letters can still encode to more than 60 bytes. For example, 60 two-byte
                // characters give a NameLength of 120.
                Name = Name.Substring(0, 60);
            }
            DataParameter = (UInt32)Index;
            Data1 = Value;
            DataType32 = (UInt32)DataType;
            NameLength = (UInt32)Encoding.UTF8.GetByteCount(Name);
            // The payload length is given twice: as the third positional argument to SendCommand
            // and again in the fourth data word.
            SendBuffer = Encoding.UTF8.GetBytes(Name);

            USBError = SendCommand(COMMAND_IDs.WRITE_NAMED_DATA, 0, NameLength, ref DataParameter, ref Data1, ref DataType32, ref NameLength, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, true);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;

            return 0;

        }

        /// <summary>
        /// Reads one status bitmap word and splits it into individual flags. Every flag comes from
        /// the same first reply word, each tested against its own mask by GetBoolFromBitmap.
        /// </summary>
        public UInt32 GetSystemErrorStates(ref SystemErrorStateType SystemErrorStates)
        {
            Byte[] ReceiveBuffer = new Byte[400];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned=0;

            UInt32 Data0 = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            // Nothing goes out in the data words. The bitmap comes back in Data0.
            USBError = SendCommand(COMMAND_IDs.GET_SYSTEM_ERROR_STATES, 0, 0, ref Data0, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);

            // The whole flag structure is filled here, before the error checks below.
            SystemErrorStates.SystemIsInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_SYSTEM);
            SystemErrorStates.BPowerMonitorInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_POWER_MONITOR);          //Power Monitor IC in error
            SystemErrorStates.B33RefInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_33_REF);                 //Power Monitor 3.3Vref in error
            SystemErrorStates.BMinus5VInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_M5V);               //Power Monitor Minus 5 in error
            SystemErrorStates.B5VInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_5V);                    //Power Monitor 5V in error
            SystemErrorStates.B15VInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_15V);                   //Power Monitor 15V in error
            SystemErrorStates.BHighVoltageInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_HIGH_VOLTAGE);
            SystemErrorStates.TEC0Error = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_TEC_0);                     //TEC in error
            SystemErrorStates.TEC1Error = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_TEC_1);                     //Laser 1 TEC in error
            SystemErrorStates.BoardTempError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_BOARD_TEMP_ERROR);                //SPI temp in error
            SystemErrorStates.B12VInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_12V);                  //Power Monitor 12 input Voltage in error
            SystemErrorStates.B6VInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_6V);                   //Power Monitor 6V input Voltage in error

            SystemErrorStates.B2P5VInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_2P5V);                 //Power Monitor 2.5V input in error
            SystemErrorStates.B1P8VInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_1P8V);                 //Power Monitor 1.8V input in error
            SystemErrorStates.BM15VInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_M15V);                //Power Monitor -15V in error
            SystemErrorStates.CPUTemperatureInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_CPU_TEMP);        //CPU die temperature exceeded
            SystemErrorStates.ClockBoardInError = GetBoolFromBitmap(Data0, ERROR_STATE_MASKS.ERROR_STATE_MASK_CLOCK_BOARD);            //Clock board in error

            // The USB error takes precedence, then the subsystem error. Only when both are zero is
            // 0 returned.
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;

            return 0;
        }

        /// <summary>
        /// Parks both devices with one command. The filter value goes in the first data word and
        /// the laser value in the second.
        /// </summary>
        public UInt32 ParkFilterAndLaser(UInt32 FilterVal, UInt32 LaserVal)
        {
            Byte[] ReceiveBuffer = new Byte[100];
            Byte[] SendBuffer = new Byte[100];

            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 BytesReturned = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError;

            USBError = SendCommand(COMMAND_IDs.PARK_FILTER, 0, 0, ref FilterVal, ref LaserVal, ref Data1, ref Data2, ref Data3, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            // A non-zero USB result is returned first. Otherwise the subsystem error is passed
            // through as is, which is 0 on success.
            if (USBError != 0) return USBError;
            return SubsystemError;
        }
        /// <summary>
        /// This sends the same PARK_FILTER command as the single-channel form, but it fills the
        /// third and fourth data words with the second filter and laser values instead of zeros.
        /// </summary>
        public UInt32 ParkFilterAndLaser2Channels(UInt32 FilterVal, UInt32 LaserVal, UInt32 FilterVal2, UInt32 LaserVal2)
        {
            Byte[] ReceiveBuffer = new Byte[100];
            Byte[] SendBuffer = new Byte[100];

            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 BytesReturned = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError;

            // The order of the data words is filter 1, laser 1, filter 2, laser 2.
            USBError = SendCommand(COMMAND_IDs.PARK_FILTER, 0, 0, ref FilterVal, ref LaserVal, ref FilterVal2, ref LaserVal2, 
            ref Data2, ref Data3,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            return SubsystemError;
        }
        /// <summary>
        /// Fetches the list of boot error codes. The count arrives in the first data word, and the
        /// codes themselves arrive as consecutive 32-bit words in the receive buffer.
        /// </summary>
        public UInt32 GetBootErrors(ref UInt32[] BootErrors, ref UInt32 NumBootErrors)
        {
            Byte[] ReceiveBuffer = new Byte[1000];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BootErrorCount = 0;
            UInt32 BytesReturned = 0;

            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            NumBootErrors = 0;  //initialize the output in case the command doesn't make it to a subsystem for some reason.
            // BootErrorCount is sent as zero and receives the number of live entries in the reply.
            USBError = SendCommand(COMMAND_IDs.GET_BOOT_ERRORS, 0, 0, ref BootErrorCount, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;

            // The count may not exceed 1000 / 4 = 250 words, so BootErrorCount * 4 bytes always fit
            // inside the receive buffer.
            if (BootErrorCount > (UInt32)(ReceiveBuffer.Length / 4)) return 1120;       //bad data returned

            NumBootErrors = BootErrorCount;     //the value 'returned' in the first parameter is the number of live boot error entries.
            BootErrors = new UInt32[NumBootErrors];     //make a new array of exactly this size and point the caller's reference at it
            // The conversion covers exactly BootErrorCount * 4 bytes. For example, 3 entries use
            // bytes 0 to 11.
            ByteArrayToUInt32(ref ReceiveBuffer, ref BootErrors, (BootErrorCount * 4), 0);

            return 0;
        }

        /// <summary>
        /// Copies a block of 32-bit debug values into the caller's array. The header word Data0 is
        /// sent, but it is not read afterwards.
        /// </summary>
        public UInt32 GetDebugData(ref Int32[] DebugData, ref UInt32 NumOfEntries)
        {
            Byte[] ReceiveBuffer = new Byte[4096];      //Max 1024 DWords
            Byte[] SendBuffer = new Byte[100];
            UInt32 Bytes = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;
            UInt32 Data0 = 0;
            // The entry count comes back in the second parameter; that many values (four bytes
            // each) are converted into DebugData, which must already be large enough for them.
            USBError = SendCommand(COMMAND_IDs.GET_DEBUG_BUFFER, 0, 0, ref Data0, ref NumOfEntries, ref Data1, ref Data2, ref Data3, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref Bytes, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;
            // The conversion covers NumOfEntries * 4 bytes starting at offset 0. For example, 5
            // entries use bytes 0 to 19 of the 4096-byte buffer.
            ByteArrayToInt32(ref ReceiveBuffer, ref DebugData, NumOfEntries * 4, 0);
            return 0;
        }

        /// <summary>
        /// Returns six raw debug words. They are written back by reference into F1 to F6 as the six
        /// data words of the reply. The method returns SendCommand's result directly, with no
        /// separate subsystem-error check.
        /// </summary>
        public UInt32 GetDebugDataFields(int CommandOut, ref UInt32 F1, ref UInt32 F2, ref UInt32 F3, ref UInt32 F4, ref UInt32 F5, ref UInt32 F6)
        {
            Byte[] ReceiveBuffer = new Byte[4096];      //Max 1024 DWords
            Byte[] SendBuffer = new Byte[100];
            UInt32 Bytes=0;
            UInt32 SubsystemError = 0;
            return SendCommand(COMMAND_IDs.GET_DEBUG_DATA, 0, 0, ref F1, ref F2, ref F3, ref F4, ref F5, ref F6,
            ref SendBuffer, ref ReceiveBuffer, ref Bytes, ref SubsystemError, false);
        }

        //With the message level parameter given to OCT_Log, carriage returns are added back in when doing ToString
        //to make output in device debug GUI look same as old style.
        public UInt32 GetConsoleMessages(ref string ConsoleMessages, ref UInt32 NumCharacters)
        {
            // ToStringBuffer is the same size as ReceiveBuffer. The reformatting loop below writes
            // at most one output byte per input byte, so its index can never run past the end.
            Byte[] ReceiveBuffer = new Byte[2000];
            Byte[] ToStringBuffer = new Byte[2000];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;
            UInt32 CharacterCount = 0;
            UInt32 UnusedParams = 0;
            UInt32 SubsystemError = 0;
            UInt32 USBError = 0;
            UInt32 NumEntries = 0;
            UInt32 EntrySize = 0;

            // The reply header carries three values: the character count in the first data word,
            // the number of fixed-size text entries in the second, and the size of each entry in
            // the third.
            USBError = SendCommand(COMMAND_IDs.GET_DEBUG_TEXT, 0, 0, ref CharacterCount, ref NumEntries, ref EntrySize, ref UnusedParams, ref UnusedParams, ref UnusedParams,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false); //standard version
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;
            NumCharacters = CharacterCount;  //returned in data1

            ConsoleMessages = "";
            StringBuilder builder = new System.Text.StringBuilder();

            // The layout depends on the connected device type. Gen-2 engines return fixed-size
            // records, and all other devices return NUL-separated text.
            if (ConnectedDevices[ConnectedDeviceIndex].DeviceType == OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_ENGINE_GEN_2)
            {
                // The product is computed in 64 bits so that it cannot wrap before the comparison.
                // For example, 20 entries of 80 bytes need 1600 bytes, which fits in 2000; 30
                // entries of 80 bytes need 2400 bytes and are rejected.
                if ((UInt64)NumEntries * EntrySize > (UInt64)ReceiveBuffer.Length) return 1120;       //bad data returned
                for (Int32 Idx = 0; Idx < NumEntries; ++Idx)
                {
                    Int32 n;
                    // Entry Idx starts at byte Idx * EntrySize. With EntrySize 80, entry 2 covers
                    // bytes 160 to 239.
                    string L = System.Text.Encoding.UTF8.GetString(ReceiveBuffer, (Idx * (int)EntrySize), (int)EntrySize);
                    n = L.IndexOf("\0");
                    // Each record is cut at its first NUL when that NUL is past position 0. Every
                    // record then becomes one line of the output.
                    if (n > 0) L = L.Substring(0, n);
                    builder.AppendLine(L);
                }
                ConsoleMessages = builder.ToString();
            }
            else
            {
                //add new-line codes to create table for device debug messages
                //first replace FFs with 00s in buffer then build up string with carraige return characters in it.
                for (Int32 i = 0; i < ReceiveBuffer.Length; ++i)
                {
                    // Unwritten 0xFF bytes are first turned into NULs, so that the pass below
                    // treats them the same way as separators.
                    if (ReceiveBuffer[i] == 0xFF) ReceiveBuffer[i] = 0;
                }
                // CRFlag marks that a newline has just been emitted. Further NULs are skipped
                // until a non-zero byte appears, so a run of NULs collapses into one newline. For
                // example, "AB\0\0\0CD" becomes "AB\nCD".
                Boolean CRFlag = false;
                Int32 j = 0;
                for (Int32 i = 0; i < ReceiveBuffer.Length; ++i)
                {
                    if (CRFlag == true)
                    {
                        if (ReceiveBuffer[i] != 0)
                        {
                            ToStringBuffer[j++] = ReceiveBuffer[i];
                            CRFlag = false;
                        }
                    }
                    else
                    {
                        if (ReceiveBuffer[i] == 0)
                        {
                            ToStringBuffer[j++] = 0x0A;//new line character
                            CRFlag = true;
                        }
                        else
                        {
                            ToStringBuffer[j++] = ReceiveBuffer[i];
                        }
                    }
                }

                // The NULs left in the unused tail of ToStringBuffer are stripped after decoding.
                ConsoleMessages = Encoding.ASCII.GetString(ToStringBuffer);
                ConsoleMessages = ConsoleMessages.Replace("\0", string.Empty);
                //strip out early messages if this is a boot message
                if (ConsoleMessages.Contains("Firmware Boot") == false)
                {
                    // Unless the text contains the "Firmware Boot" marker, everything before the
                    // first newline is dropped, and the newline itself is kept. For example,
                    // "xyz\nA\n" becomes "\nA\n". When the text starts with a newline,
                    // LineFeedLocation is 0 and nothing is cut.
                    int LineFeedLocation = ConsoleMessages.IndexOf("\n");
                    if (LineFeedLocation > 0)
                    {
                        ConsoleMessages = ConsoleMessages.Substring(LineFeedLocation, ConsoleMessages.Length - LineFeedLocation);
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Reads a text block of system information. The character count comes back in the first
        /// data word and the text in the receive buffer.
        /// </summary>
        public UInt32 GetSystemInfo(ref String SystemInfo, ref UInt32 NumCharacters)
        {
            Byte[] ReceiveBuffer = new Byte[2000];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;
            UInt32 USBError = 0;
            USBError = SendCommand(COMMAND_IDs.GET_SYSTEM_INFO, 0, 0, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;
            NumCharacters = Data1;  //returned in data1

            // The index check keeps a count of 2000 or more from writing past the end of the
            // buffer. In that case no terminator is placed.
            if (Data1 < ReceiveBuffer.Length)
            {
                ReceiveBuffer[Data1] = 0x00;    //make sure unfilled space is zeroed--should be already, but in case
            }
            SystemInfo = Encoding.ASCII.GetString(ReceiveBuffer);

            return 0;
        }

        /// <summary>
        /// Asks the subsystem to empty its console text store. No data words are used, and errors
        /// are returned in the usual order.
        /// </summary>
        public UInt32 ClearConsoleMessages()
        {
            Byte[] ReceiveBuffer = new Byte[100];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            USBError = SendCommand(COMMAND_IDs.CLEAR_DEBUG_TEXT, 0, 0, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;

            return 0;
        }
       /// <summary>
       /// Fills the caller's ErrorList from one reply. The system error count comes back in the
       /// first data word and the number of table entries in the second.
       /// </summary>
       public UInt32 GetErrorMessages(ref ErrorListClass ErrorList)
        {
            Byte[] ReceiveBuffer = new Byte[2000];
            Byte[] SendBuffer = new Byte[100];
            MemoryStream strm = new MemoryStream();
            BinaryWriter Wrtr = new BinaryWriter(strm);
            BinaryReader Rdr = new BinaryReader(strm);

            UInt32 BytesReturned = 0;

            UInt32 NumSystemErrors = 0;
            UInt32 NumErrors = 0;
            UInt32 Data12 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0, USBError;

            UInt32 i;

            USBError = SendCommand(COMMAND_IDs.GET_CURRENT_ERRORS, 0, 0, ref NumSystemErrors, ref NumErrors, ref Data12, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;
            // The entry count is bounded before it is used to index the ErrorList arrays, which
            // are expected to hold at least MAX_ERRORS entries each.
            if (NumErrors > OCT_DATA_SIZES.MAX_ERRORS) return Host_Error_Codes.ERROR_STRUCTURE_SIZE_DOES_NOT_MATCH;

            for (i = 0; i < BytesReturned; i++)      //Stuff the raw buffer received from USB into a memory stream to simplify processing
            {
                Wrtr.Write(ReceiveBuffer[i]);
            }
            //Reset the memory stream back to the beginning (seek) and read from there
            strm.Seek(0, System.IO.SeekOrigin.Begin);
            // The system error count is stored before parsing, so it is kept even if the table
            // read fails.
            ErrorList.NumSystemErrors = NumSystemErrors;
            try
            {
                Rdr.ReadUInt32();   //the first word in the file is file length

                // Entry i in each array belongs to the same error, so the five loops must stay in
                // this order to match the reply layout.
                for (i = 0; i < NumErrors; i++)
                {
                    ErrorList.ErrorList[i] = Rdr.ReadUInt32();
                }
                for (i = 0; i < NumErrors; i++)
                {
                    ErrorList.ErrorBoardType[i] = Rdr.ReadUInt32();
                }
                for (i = 0; i < NumErrors; i++)
                {
                    ErrorList.ErrorDAQTime[i] = Rdr.ReadUInt32();
                }
                for (i = 0; i < NumErrors; i++)
                {
                    ErrorList.ErrorSouceTime[i] = Rdr.ReadUInt32();
                }
                for (i = 0; i < NumErrors; i++)
                {
                    ErrorList.ErrorData[i] = Rdr.ReadUInt32();
                }
            }    
            catch
            {
            	//error as this should not fail just because there were no errors in the table....
            }

            // The method returns 0 even when a read inside the try failed. In that case the arrays
            // are only partly filled.
            return 0;
        }

        /// <summary>
        /// Asks the subsystem to clear its current error table. No data words are used.
        /// </summary>
        public UInt32 ClearErrorMessages()
        {
            Byte[] ReceiveBuffer = new Byte[100];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            USBError = SendCommand(COMMAND_IDs.CLEAR_CURRENT_ERRORS, 0, 0, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;

            return 0;
        }

        /// <summary>
        /// Reads a block of status words. The word count comes back in the first data word, and
        /// that many 32-bit words come back in the receive buffer.
        /// </summary>
        public UInt32 GetSystemStatusGen2(ref UInt32[] StatusArray, ref UInt32 StatusWordsReturned)
        {
            Byte[] ReceiveBuffer = new Byte[400];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 Data0 = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            USBError = SendCommand(COMMAND_IDs.GET_SYSTEM_STATUS_GEN_2, 0, 0, ref Data0, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);

            // The count is zeroed before the error checks, so a failed call reports zero words.
            StatusWordsReturned = 0;    //initialize the output in case the command doesn't make it to a subsystem for some reason.
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;
            // The count is bounded at 400 / 4 = 100 words, which keeps the conversion inside the
            // receive buffer. For example, a count of 12 converts bytes 0 to 47.
            if (Data0 > (UInt32)(ReceiveBuffer.Length / 4)) return 1120;       //bad data returned


            StatusWordsReturned = Data0;
            ByteArrayToUInt32(ref ReceiveBuffer, ref StatusArray, (Data0 * 4), 0);
            return 0;
        }

        /// <summary>
        /// The bool is sent as 1 or 0 in the first data word. The reply words are not read.
        /// </summary>
        public UInt32 BypassInterlock(bool BypassTheInterlock)
        {
            Byte[] ReceiveBuffer = new Byte[100];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 Data0 = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            if (BypassTheInterlock == true)
            {
                Data0 = 1;
            }
            else
            {
                Data0 = 0;
            }

            USBError = SendCommand(COMMAND_IDs.BYPASS_INTERLOCK, 0, 0, ref Data0, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);

            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;

            return 0;
        }

        /// <summary>
        /// The program index is sent in the first data word. A negative index is cast bit-for-bit,
        /// so -1 goes out as 0xFFFFFFFF.
        /// </summary>
        public UInt32 SwitchFPGAProgram(int ProgramIndex)
        {
            Byte[] ReceiveBuffer = new Byte[400];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 Data0 = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            Data0 = (UInt32)ProgramIndex;

            USBError = SendCommand(COMMAND_IDs.SWITCH_FPGA_PROGRAM, 0, 0, ref Data0, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;

            return 0;
        }

        /// <summary>
        /// This has the same layout and bounds as GetSystemStatusGen2, but it sends the older
        /// GET_SYSTEM_STATUS command.
        /// </summary>
        public UInt32 GetSystemStatus(ref UInt32[] StatusArray, ref UInt32 StatusWordsReturned)
        {
            Byte[] ReceiveBuffer = new Byte[400];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 Data0 = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError;
            
            USBError = SendCommand(COMMAND_IDs.GET_SYSTEM_STATUS, 0, 0, ref Data0, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);

            StatusWordsReturned = 0;    //initialize the output in case the command doesn't make it to a subsystem for some reason.
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;
            // The count is bounded at 100 words, the capacity of the 400-byte receive buffer.
            if (Data0 > (UInt32)(ReceiveBuffer.Length / 4)) return 1120;       //bad data returned


            StatusWordsReturned = Data0;
            ByteArrayToUInt32(ref ReceiveBuffer, ref StatusArray, (Data0 * 4), 0);
            return 0;
        }

        public UInt32 ReadSystemStatus(ref UInt32 StatusWordsReturned)
        {
            // This passes the StatusArray field, so the result is kept on the object.
            // GetOneSystemStatus reads from that same field, so this must run first for its values
            // to be current.
            return GetSystemStatus(ref StatusArray, ref  StatusWordsReturned); //this is the same command as GetSystemStatus but it stashes result away on object rather than returning in var
        }

        public void GetOneSystemStatus(UInt32 StatusIndex, ref UInt32 StatusValue)
        {
            // An index of 20 or more leaves StatusValue unchanged, with no error reported.
            if (StatusIndex < 20)   //Gen2
            {
                StatusValue = StatusArray[StatusIndex];
            }
        }

        /// <summary>
        /// Reads every DAC register for the filter and the laser in one reply. The total number of
        /// words comes back in the first data word and the words per DAC in the second. The filter
        /// block comes first in the buffer, followed by the laser block.
        /// </summary>
        public UInt32 ReadEngineDACRegisters(ref UInt32[] FilterRegisters, ref UInt32[] LaserRegisters)
        {
            Byte[] ReceiveBuffer = new Byte[400];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 Data0 = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;
            UInt32 TotalDWords=0;
            UInt32 DWordsPerDAC = 0;

            USBError = SendCommand(COMMAND_IDs.GET_DAC_REGISTERS, 0, 0, ref TotalDWords, ref DWordsPerDAC, ref Data0, ref Data1, ref Data2, ref Data3,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);

            if (USBError != 0) return USBError;
            // A zero per-DAC count is rejected before it is used as a divisor.
            if (DWordsPerDAC == 0) return Host_Error_Codes.ERROR_READING_DAC_REGISTERS;       //bad data returned
            if (TotalDWords > (UInt32)(ReceiveBuffer.Length / 4)) return Host_Error_Codes.ERROR_READING_DAC_REGISTERS;       //bad data returned
            // This check ensures that reading TotalDWords / 2 words fits into arrays of
            // TotalDWords / DWordsPerDAC. With 40 total words and 2 per DAC, each array holds 20
            // words and 20 are read. With 4 per DAC, 20 is greater than 10 and the reply is
            // rejected.
            if ((TotalDWords / 2) > (TotalDWords / DWordsPerDAC)) return Host_Error_Codes.ERROR_READING_DAC_REGISTERS;       //bad data returned

            FilterRegisters = new UInt32[TotalDWords / DWordsPerDAC];
            LaserRegisters = new UInt32[TotalDWords / DWordsPerDAC];

            // A new stream over the raw buffer is read sequentially. The second loop therefore
            // continues where the first stopped, which puts the laser words right after the filter
            // words.
            BinaryReader BinReader = new BinaryReader(new MemoryStream(ReceiveBuffer));
            //Copy the received bytes into uint32 byte arrays for return to calling function
            for (Int32 i=0; i< (TotalDWords/2); i++)
            {
                FilterRegisters[i] = BinReader.ReadUInt32();
            }
            for (Int32 i = 0; i < (TotalDWords/2); i++)
            {
                LaserRegisters[i] = BinReader.ReadUInt32();
            }
            return 0;
        }

        /// <summary>
        /// The register number goes out in the first data word. The filter register's value comes
        /// back in the second and the laser register's value in the third.
        /// </summary>
        public UInt32 ReadEngineDACRegister(UInt32 Register, ref UInt32 FilterRegister, ref UInt32 LaserRegister)
        {
            Byte[] ReceiveBuffer = new Byte[400];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError;

            USBError = SendCommand(COMMAND_IDs.GET_DAC_REGISTER, 0, 0, ref Register, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);

            if (USBError != 0) return USBError;

            FilterRegister = Data1;
            LaserRegister = Data2;

            return 0;
        }

        /// <summary>
        /// The register number, the value and the DAC selector are sent in the first three data
        /// words. Only the USB result decides what is returned.
        /// </summary>
        public UInt32 WriteEngineDACRegister(UInt32 RegisterNumber, UInt32 Value, UInt32 WhichDAC)
        {
            Byte[] ReceiveBuffer = new Byte[400];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned=0;

            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError=0;

            USBError = SendCommand(COMMAND_IDs.SET_DAC_REGISTER, 0, 0, ref RegisterNumber, ref Value, ref WhichDAC, ref Data2, ref Data3, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);

            if (USBError != 0) return USBError;

            return 0;
        }



        /// <summary>
        /// Reads the DAC setup table. The table size comes back in the second data word and is
        /// bounded by MAX_G2_DAC_CONFIG_TABLE_SIZE.
        /// </summary>
        public UInt32 GetDACRegisterSetupTable(ref DACRegisterSetupTableClass DACRegisterSetupTable) 
        {
            Byte[] ReceiveBuffer = new Byte[400];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;
            UInt32 TableSize32 = 0;
            UInt32 WordsPerTable = 0;


            USBError = SendCommand(COMMAND_IDs.GET_DAC_REGISTER_SETUP_TABLE, 0, 0, ref WordsPerTable, ref TableSize32, ref Data1, ref Data2, ref Data3, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);

            if (USBError != 0) return USBError;
            if (TableSize32 > MAX_G2_DAC_CONFIG_TABLE_SIZE) return Host_Error_Codes.ERROR_READING_DAC_REGISTERS;       //bad data returned

            // The caller's reference is replaced with a new table whose three arrays are sized to
            // the maximum, not to TableSize. On a read failure the caller therefore holds a partly
            // filled new table.
            DACRegisterSetupTable = new DACRegisterSetupTableClass();
            DACRegisterSetupTable.WhichDAC = new int[MAX_G2_DAC_CONFIG_TABLE_SIZE];
            DACRegisterSetupTable.Register = new int[MAX_G2_DAC_CONFIG_TABLE_SIZE];
            DACRegisterSetupTable.Value = new int[MAX_G2_DAC_CONFIG_TABLE_SIZE];

            BinaryReader BinReader = new BinaryReader(new MemoryStream(ReceiveBuffer));
            try
            {
                // The reply starts with two reserved words. After them come three parallel arrays,
                // each with the full maximum number of entries, in the order DAC selector,
                // register, value.
                BinReader.ReadInt32();      //Reserved for future use
                BinReader.ReadInt32();      //Reserved for future use
                DACRegisterSetupTable.TableSize = (int)TableSize32;
                // Every maximum-size slot is read whatever TableSize says. If the reads pass the
                // end of the 400-byte buffer, the exception below turns that into the setup-table
                // read error.
                for (Int32 i = 0; i < MAX_G2_DAC_CONFIG_TABLE_SIZE; i++)
                {
                    DACRegisterSetupTable.WhichDAC[i] = BinReader.ReadInt32();
                }
                for (Int32 i = 0; i < MAX_G2_DAC_CONFIG_TABLE_SIZE; i++)
                {
                    DACRegisterSetupTable.Register[i] = BinReader.ReadInt32();
                }
                for (Int32 i = 0; i < MAX_G2_DAC_CONFIG_TABLE_SIZE; i++)
                {
                    DACRegisterSetupTable.Value[i] = BinReader.ReadInt32();
                }
            }
            catch
            {
                return Host_Error_Codes.ERROR_READING_DAC_SETUP_TABLE;
            }
            return 0;
        }

        /// <summary>
        /// Sends the whole setup table. The first data word carries the number of entries per
        /// array, and the payload is the table's own byte form.
        /// </summary>
        public UInt32 SendDACRegisterSetupTable(ref DACRegisterSetupTableClass DACRegisterSetupTable)
        {
            Byte[] ReceiveBuffer = new Byte[100];
            Byte[] SendBuffer = new Byte[1000];
            UInt32 BytesReturned = 0;

            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 WordsPerTable = (UInt32)(DACRegisterSetupTable.WhichDAC.Length);
            // The 1000-byte buffer allocated above is replaced by ToByteArray's result. Its length
            // is passed as the third positional argument to SendCommand.
            SendBuffer = DACRegisterSetupTable.ToByteArray();
            UInt32 USBError = SendCommand(COMMAND_IDs.SET_DAC_REGISTER_SETUP_TABLE, 0, (UInt32)SendBuffer.Length, ref WordsPerTable, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;

            return 0;
        }

        /// <summary>
        /// Looks up the heartbeat version of the current device in ConnectedDevices without any USB
        /// traffic.
        /// </summary>
        public HEARTBEAT_VERSION GetCurrentDeviceHeartbeatVersion()        //will be HEARTBEAT_NONE for prior versions
        {
            // An index at or past the end of the list means no device is selected, and the method
            // then reports HEARTBEAT_NONE instead of indexing out of range.
            if (ConnectedDeviceIndex >= ConnectedDevices.Count)
            {
                return HEARTBEAT_VERSION.HEARTBEAT_NONE;     //Form was opened without being connected to any device!
            }

            return ConnectedDevices[ConnectedDeviceIndex].HeartbeatVersion;

        }


        /// <summary>
        /// The polling switch is sent as 1 or 0 in the first data word.
        /// </summary>
        public UInt32 SetLowSpeedADPolling(bool PollingOn)
        {
            Byte[] ReceiveBuffer = new Byte[100];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 Data0 = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError;

            if (PollingOn == true)
            {
                Data0 = 1;
            }
            else
            {
                Data0 = 0;
            }

            USBError = SendCommand(COMMAND_IDs.SET_LOW_SPEED_AD_POLLING, 0, 0, ref Data0, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            // A non-zero USB result is returned first. Otherwise the subsystem error is passed
            // through as is, which is 0 on success.
            if (USBError != 0) return USBError;
            return SubsystemError;

        }

        /// <summary>
        /// Returns the USB data block as 32-bit words. The number of words is derived from the
        /// bytes received, not from any data word.
        /// </summary>
        public UInt32 GetUSBInfo(ref UInt32[] USBDataArray, ref UInt32 WordsReturned)
        {
            Byte[] ReceiveBuffer = new Byte[80];
            Byte[] SendBuffer = new Byte[200];
            UInt32 BytesReturned = 0;

            UInt32 Data0 = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError;
            
            USBError = SendCommand(COMMAND_IDs.GET_USB_DATA, 0, 0, ref Data0, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;

            // Integer division drops any partial word. For example, 10 bytes received give 2
            // words.
            WordsReturned = BytesReturned / 4;

            // The conversion's own return code becomes this method's result, and it is given all
            // the bytes returned.
            return ByteArrayToUInt32(ref ReceiveBuffer, ref USBDataArray, BytesReturned, 0);

        }

        /// <summary>
        /// The enable flag is sent as 1 or 0 in the first data word. Errors are returned in the
        /// usual order.
        /// </summary>
        public UInt32 SetTimerEnable(bool TimerEnable)
        {
            Byte[] ReceiveBuffer = new Byte[100];
            Byte[] SendBuffer = new Byte[100];
            UInt32 BytesReturned = 0;

            UInt32 Data0 = 0;
            UInt32 Data1 = 0;
            UInt32 Data2 = 0;
            UInt32 Data3 = 0;
            UInt32 Data4 = 0;
            UInt32 SubsystemError = 0;

            UInt32 USBError = 0;

            if (TimerEnable == true)
            {
                Data0 = 1;
            }
            else
            {
                Data0 = 0;
            }

            USBError = SendCommand(COMMAND_IDs.SET_TIMER_ENABLE, 0, 0, ref Data0, ref Data1, ref Data2, ref Data3, ref Data4, ref Data4,
            ref SendBuffer, ref ReceiveBuffer, ref BytesReturned, ref SubsystemError, false);
            if (USBError != 0) return USBError;
            if (SubsystemError != 0) return SubsystemError;
            return 0;
        }

        public UInt32 GetTECStatus(ref UInt32 LaserTECState, ref UInt32 CountsInRange, ref UInt32 CountsWarmingUp, ref UInt32 CountsOutOfRange, 
            ref UInt32 TECError, ref Int32 TECTemp, ref UInt32 PointsReturned, ref Int32[] TECTemps, ref UInt32[] TECTimes, ref UInt32[] TECStates)
        {
            // This passes 0 as the first argument to GetInternalTECStatus and forwards every
            // output parameter to it unchanged, so all results and the return code come from that
            // call.
            return GetInternalTECStatus(0, ref LaserTECState, ref CountsInRange, ref CountsWarmingUp, ref CountsOutOfRange, ref TECError, ref TECTemp, 
                                    ref PointsReturned, ref TECTemps, ref TECTimes, ref TECStates);
        }


        #endregion
        #endregion

    }
    #endregion
}
#endregion
