/*
 * Drives a Gen2 device through a header-based command protocol: it downloads an FPGA image to
 * flash, reads it back, checks firmware files, queries the device type and exchanges heartbeats
 * whose replies are decoded into a DAQStateClass. SendGen2FPGA runs the download in a fixed order.
 * It starts the erase with InitializeFPGADownload, polls GetInitFPGADownloadStatus until no
 * sectors remain, then sends each flash sector through DownloadOneFPGASector. Heartbeat and
 * device-type calls build a header with a Setup method, serialize it with
 * GetArrayFromCommandHeader, write it and read a header-sized reply, parse that with
 * GetCommandHeaderFromArray and decode its data words with the FillIn methods. SendHeartbeat holds
 * the command mutex, the Unconnected variants take a serial port from the caller, and engine bit
 * layouts depend on the heartbeat version of the current ConnectedDevices entry.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Threading;
using System.IO;
using System.Resources;
using USBClassLibrary;

namespace ValvoVan
{
	public partial class ValvoVan : System.Windows.Forms.UserControl, IValvoVan
	{
		//to Update the dll,  Need to change variables and functions
		//in the Interface: IValvoVan
		//and in: OCTDllStrings.

		//Gen  2 specific Code

		private uint InitializeFPGADownload(OCTGen2FPGAImageClass FPGA)
		{
			// Sends INIT_FPGA_DOWNLOAD with the image index, FPGA.Bytes and the length of the
			// serialized FPGAFileInfo, and copies those serialized bytes into the 500-byte InByte
			// as payload. A transport failure in Result is returned ahead of the device's
			// ResponseError, and 0 means both succeeded. A FPGAFileInfo that serializes to more
			// than 500 bytes makes Array.Copy throw.
			byte[] OutByte = new byte[100];
			byte[] InByte = new byte[500];
			UInt32 FPGAIndex = 0;
			UInt32 Sectors = 0;
			UInt32 FPGABytes = 0;
			UInt32 ReadBytes = 0;
			UInt32 Dummy = 0;
			UInt32 Dummy2 = 0;
			UInt32 Dummy3 = 0;
			UInt32 ResponseError = 0;
			UInt32 Result;
			byte[] buffer = new byte[0];

			FPGAIndex = (UInt32)FPGA.Index;
			Sectors = (UInt32)FPGA.Bytes;
			buffer = FPGA.FPGAFileInfo.ToByteArray();
			FPGABytes = (UInt32)buffer.Length;
			buffer = FPGA.FPGAFileInfo.ToByteArray();
			Array.Copy(buffer, 0, InByte, 0, buffer.Length);

			Result = SendCommand(COMMAND_IDs.INIT_FPGA_DOWNLOAD, 0, FPGABytes, ref FPGAIndex, ref Sectors,
				ref FPGABytes, ref Dummy, ref Dummy2, ref Dummy3, ref InByte, ref OutByte,
				ref ReadBytes, ref ResponseError, true);
			if (Result != 0)
			{
				return Result;
			}
			if (ResponseError != 0)  //Check the Command Response Error Code
			{
				return ResponseError;
			}
			return Result;
		}

		private uint GetInitFPGADownloadStatus(ref Int32 TotalSectors, ref Int32 SectorsRemaining, ref Int32 TotalBytes)
		{
			// Polls the device's erase progress. The three ref outputs are written only when both
			// the transport Result and the device ResponseError are 0, so on failure the caller's
			// values stay as they were. SendGen2FPGA relies on SectorsRemaining reaching 0 to end
			// its erase loop.
			byte[] Ob = new byte[100];
			byte[] Ib = new byte[100];
			UInt32 ResponseError = 0;
			UInt32 TotalSectorsReturned = 0;
			UInt32 SectorsRemainingReturned = 0;
			UInt32 TotalBytesReturned = 0;
			UInt32 ReadBytes = 0;
			UInt32 Dummy = 0;
			UInt32 Dummy2 = 0;
			UInt32 Dummy3 = 0;
			UInt32 Result;

			Result = SendCommand(COMMAND_IDs.GET_INIT_FPGA_DOWNLOAD_STATUS, 0, 0, ref TotalSectorsReturned, ref SectorsRemainingReturned,
				ref TotalBytesReturned, ref Dummy, ref Dummy3, ref Dummy2, ref Ib, ref Ob,
				ref ReadBytes, ref ResponseError, false);

			if (Result != 0)
			{
				return Result;
			}
			// Any nonzero ResponseError is returned as the error.
			if (ResponseError != 0)
			{
				return ResponseError;
			}
			TotalSectors = (Int32)TotalSectorsReturned;
			SectorsRemaining = (Int32)SectorsRemainingReturned;
			TotalBytes = (Int32)TotalBytesReturned;
			return Result;
		}

		private uint DownloadOneFPGASector(
			Int32 ThisSector,
			Int32 TotalSectors,
			Int32 SectorBytes,
			Int32 FPGALocation,
			bool Verify,
			ref Int32 VerifyFailByte,
			byte[] FPGASectorOut,
			ref byte[] FPGASectorIn)
		{
			// Writes one sector of image data to flash with SAVE_FPGA_PACKET_TO_FLASH. The data
			// size sent is the full length of FPGASectorOut. SectorBytes, carried in the third ref
			// slot, holds the count of image bytes SendGen2FPGA copied into that buffer.
			byte[] Ob = new byte[100];
			UInt32 ResponseError = 0;
			UInt32 BytesReturned = 0;
			UInt32 dummy2 = 0;
			UInt32 TotalSectorsU32 = 0;            //total sectors
			UInt32 Sectors = 0;                     //this sector
			UInt32 FPGABytes = 0;                   //bytes in this sector
			UInt32 FPGALoc = 0;                    //address of this sector in flash
			UInt32 Result;
			UInt32 VerifyFlag = 0;

			Sectors = (UInt32)ThisSector;
			TotalSectorsU32 = (UInt32)TotalSectors;
			FPGABytes = (UInt32)SectorBytes;
			FPGALoc = (UInt32)FPGALocation;

			// VerifyFlag travels as 0 or 1 in the fifth ref slot.
			if (Verify)
			{
				VerifyFlag = 1;
			}

			Result = SendCommand(COMMAND_IDs.SAVE_FPGA_PACKET_TO_FLASH, 0, (UInt32)FPGASectorOut.Length, ref Sectors,
				ref TotalSectorsU32, ref FPGABytes, ref FPGALoc, ref VerifyFlag, ref dummy2, ref FPGASectorOut, ref FPGASectorIn,
				ref BytesReturned, ref ResponseError, false);

			if (Result != 0)
			{
				return Result;
			}
			// A nonzero ResponseError is a device error code.
			if (ResponseError != 0)
			{
				return ResponseError;
			}
			// Sectors was passed by ref, so after the call it holds whatever the device put in
			// that slot. With verification on, that returned value becomes VerifyFailByte; without
			// Verify the caller's VerifyFailByte is left untouched.
			if (Verify)
			{
				VerifyFailByte = (Int32)Sectors;
			}
			return Result;
		}

		public UInt32 GetLowSpeedADStdDev(ref float[] StdDevVals, ref UInt32 ChannelsReturned)
		{
			// Reads a per-channel block of standard deviations. The device reports the channel
			// count in the first ref slot and the values as consecutive little-endian 32-bit
			// floats in Rb.
			byte[] Rb = new byte[1000];
			byte[] Ob = new byte[100];
			UInt32 BytesRead = 0;
			UInt32 Dummy = 0;
			UInt32 Dummy2 = 0;
			UInt32 Dummy3 = 0;
			UInt32 Dummy4 = 0;
			UInt32 Dummy5 = 0;
			UInt32 ResponseError = 0;
			UInt32 Channels = 0;
			UInt32 FunctionResult;

			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			BinaryReader br = new BinaryReader(ms);

			FunctionResult = SendCommand(COMMAND_IDs.GET_ADC_STDDEV, 0, 0, ref Channels, ref Dummy,
				ref Dummy2, ref Dummy3, ref Dummy4, ref Dummy5, ref Ob, ref Rb,
				ref BytesRead, ref ResponseError, false);

			if (FunctionResult != 0)
			{
				return FunctionResult;
			}
			if (ResponseError != 0) //Check the Command Response Error Code
			{
				return ResponseError;
			}
			// Rb holds 1000 bytes, so a larger reported count would run the copy loop past its
			// end; such a count is rejected before the loop.
			if (BytesRead > 1000)
			{
				return Host_Error_Codes.INTERNAL_DATA_ERROR;
			}
			for (Int32 i = 0; i < BytesRead; i++)
			{
				bw.Write(Rb[i]);
			}
			ms.Seek(0, SeekOrigin.Begin);
			try
			{
				// A count larger than the data, say Channels 5 with BytesRead 16, fails on the
				// fifth ReadSingle with an end-of-stream exception. A StdDevVals shorter than
				// Channels fails on indexing. Both land in the catch. Entries filled before the
				// failure stay written, but ChannelsReturned is set only on success.
				for (Int32 i = 0; i < Channels; i++)
				{
					StdDevVals[i] = br.ReadSingle();
				}
			}
			catch
			{
				return Host_Error_Codes.INTERNAL_DATA_ERROR;
			}
			ChannelsReturned = Channels;
			return 0;
		}

		public UInt32 TestCommand()
		{
			// Round-trip check of the command channel: sends COMMAND_TEST with 2 in the second ref
			// slot and expects a 120-byte pattern back.
			byte[] Rb = new byte[120];
			byte[] Ob = new byte[100];
			UInt32 BytesRead = 0;
			UInt32 Dummy = 0;
			UInt32 Expected = 2;
			UInt32 Dummy2 = 0;
			UInt32 Dummy3 = 0;
			UInt32 Dummy4 = 0;
			UInt32 Dummy5 = 0;
			UInt32 ResponseError = 0;
			UInt32 FunctionResult;

			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			BinaryReader br = new BinaryReader(ms);

			FunctionResult = SendCommand(COMMAND_IDs.COMMAND_TEST, 0, 0, ref Dummy, ref Expected,
				ref Dummy2, ref Dummy3, ref Dummy4, ref Dummy5, ref Ob, ref Rb,
				ref BytesRead, ref ResponseError, false);
			if (FunctionResult != 0)
			{
				return FunctionResult;
			}
			if (ResponseError != 0) //Check the Command Response Error Code
			{
				return ResponseError;
			}
			if (BytesRead > 1000000)
			{
				return Host_Error_Codes.INTERNAL_DATA_ERROR;
			}

			// Each of the 120 bytes must equal its own index, 0 through 119. A reply whose byte 5
			// held 6, or one that left the tail of Rb at its initial zeros, is reported as
			// INTERNAL_DATA_ERROR. The check covers the whole buffer whatever BytesRead says.
			for (int i = 0; i < 120; i++)
			{
				if (Rb[i] != i)
				{
					return Host_Error_Codes.INTERNAL_DATA_ERROR;
				}
			}

			return 0;
		}

		public static byte[] ReadFully(Stream stream, int initialLength)
		{
			// Reads a stream to its end into a single array, doubling the buffer as it fills. A
			// non-positive initialLength falls back to 32768 bytes.
			if (initialLength < 1)
			{
				initialLength = 32768;
			}
			byte[] Buffer = new byte[initialLength];
			int TotalRead = 0;
			int ChunkSize;

			while ((ChunkSize = stream.Read(Buffer, TotalRead, Buffer.Length - TotalRead)) > 0)
			{
				TotalRead += ChunkSize;
				// Until the buffer fills, each Read just appends at TotalRead.
				if (TotalRead != Buffer.Length)
				{
					continue;
				}
				//Buffer is full, see whether there is more to come
				int NextByte = stream.ReadByte();
				// ReadByte returns -1 at end of stream. In that case the buffer is exactly full
				// and is returned as is, with no trimming copy.
				if (NextByte == -1)
				{
					return Buffer;
				}
				// Otherwise the probe byte is real data and must not be lost: the buffer doubles,
				// the probe byte goes at TotalRead and the count moves past it. For example, with
				// initialLength 4 and a 6-byte stream, the first Read fills 4 bytes and the probe
				// takes byte 5. The buffer grows to 8 with TotalRead 5, the next Read adds 1, the
				// following Read returns 0, and a 6-byte copy is returned.
				byte[] Larger = new byte[Buffer.Length * 2];
				Array.Copy(Buffer, Larger, Buffer.Length);
				Larger[TotalRead] = (byte)NextByte;
				Buffer = Larger;
				TotalRead++;
			}
			// Reached when Read returns 0 before the buffer is full. The result is cut to
			// TotalRead, so an empty stream yields an empty array.
			byte[] Trimmed = new byte[TotalRead];
			Array.Copy(Buffer, Trimmed, TotalRead);
			return Trimmed;
		}

		public UInt32 GetDeviceTypeUnconnected(CONNECTION_TYPE ConnectionType, System.IO.Ports.SerialPort SP)
		{
			// Queries the device type over the given serial port by exchanging bare headers. A
			// GET_SYSTEM_TYPE header goes out, a header of the same size comes back after a 4 ms
			// pause, and the type is taken from its Data1.
			CommandHeaderType CommandOut = new CommandHeaderType();
			CommandHeaderType CommandIn = new CommandHeaderType();
			UInt32 Result = 0;
			UInt32 DeviceType;

			byte[] OutArray = new byte[CommandHeaderType.COMMAND_HEADER_SIZE_BYTES];

			SetupDeviceTypeMessage(ref CommandOut);
			GetArrayFromCommandHeader(ref CommandOut, ref OutArray);
			Result = RS232Write(SP, ref OutArray, (UInt32)OutArray.Length, 0);
			if (Result != 0)
			{
				return Result;
			}
			System.Threading.Thread.Sleep(4);
			byte[] InArray = new byte[CommandHeaderType.COMMAND_HEADER_SIZE_BYTES];
			Result = RS232Read(SP, ref InArray, CommandHeaderType.COMMAND_HEADER_SIZE_BYTES, 0, OCT_DEVICE_DEFINES.READ_TIMEOUT);
			if (Result != 0)
			{
				return Result;
			}
			GetCommandHeaderFromArray(ref CommandIn, ref InArray);

			// The reply must echo the command id and carry no error and no payload. Any mismatch
			// returns 1 rather than a named host error code, and the checksum is checked only
			// after these tests.
			if (CommandIn.u32_Command != CommandOut.u32_Command)
			{
				return 1;
			}
			if (CommandIn.u32_Error != 0)
			{
				return 1;
			}
			if (CommandIn.u32_DataSize != 0)
			{
				return 1;
			}
			if (CalcHeaderChecksum(ref CommandIn) != CommandIn.u32_CommandChecksum)
			{
				return Host_Error_Codes.CHECKSUM_ERROR;
			}
			// The range check below uses unsigned wraparound. A DeviceType below ENGINE makes the
			// subtraction wrap to a huge value, so one comparison accepts exactly ENGINE through
			// HAND_VHR inclusive. With DeviceType one less than ENGINE the difference is
			// 0xFFFFFFFF and the method returns 1.
			DeviceType = CommandIn.u32_Data1;
			//Test against Engine Type and Probe Type
			if (DeviceType - ((uint)DEVICE_TYPE.ENGINE) > ((uint)DEVICE_TYPE.HAND_VHR - (uint)DEVICE_TYPE.ENGINE))
			{
				return 1;
			}
			return 0;
		}

		public UInt32 SendHeartbeatUnconnected(CONNECTION_TYPE ConnectionType, System.IO.Ports.SerialPort SP, ref DAQStateClass DAQState, bool SwitchBaudRate)
		{
			// Sends a DAQ heartbeat without taking the command mutex, over either the serial port
			// or ConnectedDAQDevice depending on ConnectionType, and decodes the reply header into
			// DAQState.
			CommandHeaderType CommandOut = new CommandHeaderType();
			CommandHeaderType CommandIn = new CommandHeaderType();
			UInt32 Result = 0;
			byte[] OutArray = new byte[CommandHeaderType.COMMAND_HEADER_SIZE_BYTES];

			SetupHeartbeatMessage(ref CommandOut);
			if (SwitchBaudRate)
			{
				CommandOut.u32_Data2 = 1;
			}
			GetArrayFromCommandHeader(ref CommandOut, ref OutArray);
			// For a ConnectionType that is neither RS232 nor NETWORK, no write or read runs and
			// Result stays 0. The zero-filled InArray is then decoded into DAQState, and the
			// CommandNumber test returns ERROR_CONNECTING_TO_DEVICE_FOR_HEARTBEAT.
			if (ConnectionType == CONNECTION_TYPE.RS232)
			{
				Result = RS232Write(SP, ref OutArray, (UInt32)OutArray.Length, 0);
			}
			else if (ConnectionType == CONNECTION_TYPE.NETWORK)
			{
				Result = ConnectedDAQDevice.Write(ref OutArray, (UInt32)OutArray.Length, 0);
			}

			if (Result != 0)
			{
				return Result;
			}

			System.Threading.Thread.Sleep(4);
			byte[] InArray = new byte[CommandHeaderType.COMMAND_HEADER_SIZE_BYTES];
			if (ConnectionType == CONNECTION_TYPE.RS232)
			{
				Result = RS232Read(SP, ref InArray, CommandHeaderType.COMMAND_HEADER_SIZE_BYTES, 0, OCT_DEVICE_DEFINES.READ_TIMEOUT);
			}
			else if (ConnectionType == CONNECTION_TYPE.NETWORK)
			{
				Result = ConnectedDAQDevice.Read(ref InArray, CommandHeaderType.COMMAND_HEADER_SIZE_BYTES, 0, OCT_DEVICE_DEFINES.READ_TIMEOUT);
			}
			if (Result != 0)
			{
				return Result;
			}
			GetCommandHeaderFromArray(ref CommandIn, ref InArray);

			// DAQState is updated before the reply is checked, so the caller sees the decoded
			// fields even when the error code is returned.
			GetDAQStateFromCommandHeader(ref DAQState, ref CommandIn);
			// Only non-network replies must carry 10 in CommandNumber; a network reply is accepted
			// whatever that field holds.
			if ((ConnectionType != CONNECTION_TYPE.NETWORK) && (CommandIn.u32_CommandNumber != 10))
			{
				return Host_Error_Codes.ERROR_CONNECTING_TO_DEVICE_FOR_HEARTBEAT;
			}
			return 0;
		}

		public UInt32 SendHeartbeat(ref DAQStateClass DAQState)
		{
			// Sends a heartbeat to the connected device while holding the command mutex, so it
			// cannot interleave with another command's write and read. Each return after the wait
			// releases the mutex.
			if (!WaitForCommandMutex())
			{
				return Host_Error_Codes.MUTEX_TIMEOUT;
			}
			CommandHeaderType CommandOut = new CommandHeaderType();
			CommandHeaderType CommandIn = new CommandHeaderType();
			UInt32 Result = 0;
			byte[] OutArray = new byte[CommandHeaderType.COMMAND_HEADER_SIZE_BYTES];

			SetupHeartbeatMessage(ref CommandOut);
			GetArrayFromCommandHeader(ref CommandOut, ref OutArray);

			Result = ConnectedDAQDevice.Write(ref OutArray, (UInt32)OutArray.Length, 0);
			if (Result != 0)
			{
				ReleaseCommandMutex();
				return Result;
			}

			byte[] InArray = new byte[CommandHeaderType.COMMAND_HEADER_SIZE_BYTES];
			Result = ConnectedDAQDevice.Read(ref InArray, CommandHeaderType.COMMAND_HEADER_SIZE_BYTES, 0, OCT_DEVICE_DEFINES.READ_TIMEOUT);
			// Only a failed read marks the device disconnected. A failed write returns its code
			// and leaves Connected as it was.
			if (Result != 0)
			{
				DAQState.Connected = false;
				ReleaseCommandMutex();
				return Result;
			}
			DAQState.Connected = true;

			GetCommandHeaderFromArray(ref CommandIn, ref InArray);
			GetDAQStateFromCommandHeader(ref DAQState, ref CommandIn);
			ReleaseCommandMutex();
			return 0;

		}
		private void GetDAQStateFromCommandHeader(ref DAQStateClass DAQState, ref CommandHeaderType CommandHeader)
		{
			// Decodes a DAQ heartbeat reply: Data2 carries engine bits, Data3 DAQ bits, Data5 the
			// raw bits of a float VDL position and Data6 the error count. This reply has no
			// uptimes, so both are zeroed. GetDAQStateFromEngineHeartbeat, by contrast, reads
			// engine uptime from Data5.
			FillInEngineState(ref DAQState, CommandHeader.u32_Data2);
			FillInDAQState(ref DAQState, CommandHeader.u32_Data3);
			DAQState.VDLPosition = U32ToSingle(CommandHeader.u32_Data5);
			DAQState.NumberOfErrorsPresent = CommandHeader.u32_Data6;
			DAQState.EngineUptime = 0;
			DAQState.HandpieceUptime = 0;
		}

		void FillInDAQState(ref DAQStateClass DAQState, UInt32 DAQState2)
		{
			// Bit 3 gives EngineConnected and the high 16 bits give the frame count. For example,
			// 0x002A0008 gives EngineConnected true and FrameCount 42. The other low bits are not
			// read.
			UInt32 Mask3 = 0x00000008;
			if ((DAQState2 & Mask3) == 0)
			{
				DAQState.EngineConnected = false;
			}
			else
			{
				DAQState.EngineConnected = true;
			}
			DAQState.FrameCount = ((DAQState2 & 0xffff0000) >> 16);
		}

		private void FillInEngineState(ref DAQStateClass DAQState, UInt32 EngineState)
		{
			// The bit layout depends on the heartbeat version of the current entry in
			// ConnectedDevices. If the current index is out of range, or the version is neither of
			// the two cases, DAQState is left unchanged.
			if (ConnectedDeviceIndex >= ConnectedDevices.Count)
			{
				return;
			}
			switch (ConnectedDevices[ConnectedDeviceIndex].HeartbeatVersion)
			{
				case HEARTBEAT_VERSION.HEARTBEAT_VERSION_1:
					DAQState.Sweeping = (EngineState & 0x01) != 0;
					DAQState.LightSourceOn = (EngineState & 0x02) != 0;
					DAQState.VDLMotorMode = (EngineState & 0xF0) >> 4;
					break;
				// Version 2 example: 0x000C3005 gives VDLMotorMode 5, TEC1State from value 3 and
				// TEC2State from 0. LightSourceOn and Sweeping are true, while ErrorsArePresent,
				// PointingSourceOn and EngineIOUpdated are false. Fields that version 1 does not
				// set, such as the TEC states, keep their previous values when version 1 is
				// decoded.
				case HEARTBEAT_VERSION.HEARTBEAT_VERSION_2:
					DAQState.VDLMotorMode = EngineState & 0xF;
					DAQState.TEC1State = NumToEnum<TECState>((EngineState & 0xF000) >> 12);
					DAQState.TEC2State = NumToEnum<TECState>((EngineState & 0x0F000000) >> 24);
					DAQState.ErrorsArePresent = (EngineState & 0x020000) != 0;
					DAQState.LightSourceOn = (EngineState & 0x040000) != 0;
					DAQState.Sweeping = (EngineState & 0x080000) != 0;
					DAQState.PointingSourceOn = (EngineState & 0x100000) != 0;
					DAQState.EngineIOUpdated = (EngineState & 0x10000000) != 0;
					break;
			}
		}

		private void GetDAQStateFromEngineHeartbeat(ref DAQStateClass DAQState, ref CommandHeaderType CommandHeader)
		{
			// Decodes an engine heartbeat reply, whose layout differs from the DAQ heartbeat.
			// Engine bits come from Data1, the VDL float from Data2, the error count from only the
			// low byte of Data6, and engine uptime from Data5. FrameCount is zeroed;
			// HandpieceUptime, EngineConnected and the other DAQ fields are not touched.
			FillInEngineState(ref DAQState, CommandHeader.u32_Data1);
			DAQState.FrameCount = 0;
			DAQState.VDLPosition = U32ToSingle(CommandHeader.u32_Data2);
			DAQState.NumberOfErrorsPresent = (CommandHeader.u32_Data6 & 0xff);
			DAQState.EngineUptime = CommandHeader.u32_Data5;
		}

		private void SetupDeviceTypeMessage(ref CommandHeaderType CommandOut)
		{
			// Builds a header-only request with every field zero except the command id. The
			// checksum is computed last, once all other fields hold their final values, so any
			// field changed afterwards needs a new CalcHeaderChecksum call.
			CommandOut.u32_CommandChecksum = 0;
			CommandOut.u32_DataSize = 0;
			CommandOut.u32_Command = COMMAND_IDs.GET_SYSTEM_TYPE;
			CommandOut.u32_Destination = 0;
			CommandOut.u32_CommandNumber = 0;
			CommandOut.u32_Error = 0;

			CommandOut.u32_Data1 = 0;
			CommandOut.u32_Data2 = 0;
			CommandOut.u32_Data3 = 0;
			CommandOut.u32_Data4 = 0;
			CommandOut.u32_Data5 = 0;
			CommandOut.u32_Data6 = 0;
			CommandOut.u32_CommandChecksum = CalcHeaderChecksum(ref CommandOut);
		}

		private void SetupEngineHeartbeatMessage(ref CommandHeaderType HeartbeatCommandOut)
		{
			// Same shape as SetupDeviceTypeMessage, with ENGINE_HEARTBEAT as the command.
			HeartbeatCommandOut.u32_CommandChecksum = 0;
			HeartbeatCommandOut.u32_DataSize = 0;
			HeartbeatCommandOut.u32_Command = COMMAND_IDs.ENGINE_HEARTBEAT;
			HeartbeatCommandOut.u32_Destination = 0;
			HeartbeatCommandOut.u32_CommandNumber = 0;
			HeartbeatCommandOut.u32_Error = 0;

			HeartbeatCommandOut.u32_Data1 = 0;
			HeartbeatCommandOut.u32_Data2 = 0;
			HeartbeatCommandOut.u32_Data3 = 0;
			HeartbeatCommandOut.u32_Data4 = 0;
			HeartbeatCommandOut.u32_Data5 = 0;
			HeartbeatCommandOut.u32_Data6 = 0;
			HeartbeatCommandOut.u32_CommandChecksum = CalcHeaderChecksum(ref HeartbeatCommandOut);
		}
		private void SetupHeartbeatMessage(ref CommandHeaderType HeartbeatCommandOut)
		{
			// Same shape again, with DAQ_HEARTBEAT as the command.
			HeartbeatCommandOut.u32_CommandChecksum = 0;
			HeartbeatCommandOut.u32_DataSize = 0;
			HeartbeatCommandOut.u32_Command = COMMAND_IDs.DAQ_HEARTBEAT;
			HeartbeatCommandOut.u32_Destination = 0;
			HeartbeatCommandOut.u32_CommandNumber = 0;
			HeartbeatCommandOut.u32_Error = 0;

			HeartbeatCommandOut.u32_Data1 = 0;
			HeartbeatCommandOut.u32_Data2 = 0;
			HeartbeatCommandOut.u32_Data3 = 0;
			HeartbeatCommandOut.u32_Data4 = 0;
			HeartbeatCommandOut.u32_Data5 = 0;
			HeartbeatCommandOut.u32_Data6 = 0;
			HeartbeatCommandOut.u32_CommandChecksum = CalcHeaderChecksum(ref HeartbeatCommandOut);
		}

		/// <summary>
		/// Field order and little-endian UInt32 writes define the wire header. It must match
		/// GetCommandHeaderFromArray and COMMAND_HEADER_SIZE_BYTES.
		/// </summary>
		private void GetArrayFromCommandHeader(ref CommandHeaderType CommandHeader, ref byte[] ByteArray)
		{
			// Twelve UInt32 fields give 48 bytes. The caller's array is replaced by ms.ToArray()
			// rather than filled in place, so its preallocated size plays no part.
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			bw.Write(CommandHeader.u32_CommandChecksum);
			bw.Write(CommandHeader.u32_DataSize);
			bw.Write(CommandHeader.u32_Command);
			bw.Write(CommandHeader.u32_Destination);
			bw.Write(CommandHeader.u32_CommandNumber);
			bw.Write(CommandHeader.u32_Error);
			bw.Write(CommandHeader.u32_Data1);
			bw.Write(CommandHeader.u32_Data2);
			bw.Write(CommandHeader.u32_Data3);
			bw.Write(CommandHeader.u32_Data4);
			bw.Write(CommandHeader.u32_Data5);
			bw.Write(CommandHeader.u32_Data6);

			ByteArray = ms.ToArray();
		}

		private void GetCommandHeaderFromArray(ref CommandHeaderType CommandHeader, ref byte[] ByteArray)
		{
			MemoryStream ms = new MemoryStream();
			BinaryReader br = new BinaryReader(ms);

			// A ByteArray shorter than COMMAND_HEADER_SIZE_BYTES throws here, outside the try.
			ms.Write(ByteArray, 0, CommandHeaderType.COMMAND_HEADER_SIZE_BYTES);
			br.BaseStream.Seek(0, SeekOrigin.Begin);
			// If ReadUInt32 runs out of data, the catch returns quietly and no error reaches the
			// caller. Fields read before the failure hold new values, and the rest keep whatever
			// CommandHeader held.
			try
			{
				CommandHeader.u32_CommandChecksum = br.ReadUInt32();
				CommandHeader.u32_DataSize = br.ReadUInt32();
				CommandHeader.u32_Command = br.ReadUInt32();
				CommandHeader.u32_Destination = br.ReadUInt32();
				CommandHeader.u32_CommandNumber = br.ReadUInt32();
				CommandHeader.u32_Error = br.ReadUInt32();
				CommandHeader.u32_Data1 = br.ReadUInt32();
				CommandHeader.u32_Data2 = br.ReadUInt32();
				CommandHeader.u32_Data3 = br.ReadUInt32();
				CommandHeader.u32_Data4 = br.ReadUInt32();
				CommandHeader.u32_Data5 = br.ReadUInt32();
				CommandHeader.u32_Data6 = br.ReadUInt32();
			}
			catch (System.Exception)
			{
				return;
			}
		}

		private uint SingleToU32(float num)
		{
			// Reinterprets the float's bits as a UInt32 by writing the float and reading it back
			// through a little-endian stream; 1.0f becomes 0x3F800000.
			MemoryStream ms = new MemoryStream();
			BinaryReader br = new BinaryReader(ms);
			BinaryWriter bw = new BinaryWriter(ms);
			bw.Write(num);
			br.BaseStream.Seek(0, SeekOrigin.Begin);
			return (br.ReadUInt32());
		}

		private float U32ToSingle(UInt32 num)
		{
			// Inverse of SingleToU32: 0x3F800000 reads back as 1.0f. Heartbeat replies carry the
			// VDL position this way.
			MemoryStream ms = new MemoryStream();
			BinaryReader br = new BinaryReader(ms);
			BinaryWriter bw = new BinaryWriter(ms);
			bw.Write(num);
			br.BaseStream.Seek(0, SeekOrigin.Begin);
			return (br.ReadSingle());
		}
		private T NumToEnum<T>(UInt32 number)
		{
			// Enum.ToObject does not check that the value is defined, so a number with no matching
			// member still yields an enum value holding that number.
			return (T)Enum.ToObject(typeof(T), number);
		}

		public bool IsRunningAs64Bit()
		{
			return (Environment.Is64BitProcess);
		}

		public string GetLastDebugString()
		{
			return (LastDebugString);
		}

		public bool SetAsOnlyOneInstanceRunning(bool OnlyOneInstanceRunning)
		{
			// Sets CloseAfterEveryCommand from CloseAfterEveryCommandReg and the caller's request.
			// It ends up true only when CloseAfterEveryCommandReg is true and the caller passes
			// false. In that case the USB device is closed under the command mutex and the
			// USB-open mutex is released. The method returns false only when the command mutex
			// wait fails.
			if (CloseAfterEveryCommandReg == true)
			{
				if (OnlyOneInstanceRunning == true)
				{
					//Registry Says CloseAfteEveryCommand, and user says don't.
					//This option is forbidden by IT department
					CloseAfterEveryCommand = false;
				}
				else
				{
					//Close after every command is true
					//If we used to only have one instance running, we now need to close the USB here
					//Because if another instance occurs, it will find MUTEX in use and not be able to
					//close the USB right.
					CloseAfterEveryCommand = true;

					if (WaitForCommandMutex() == false)
					{
						ReleaseCommandMutex();
						Console.WriteLine("CCE " + CloseAfterEveryCommand.ToString());
						return false;
					}
					else
					{
						CurrentlyConnectedOCTUSBDevice.closeUSBDevice();
						ReleaseCommandMutex();
						ReleaseUSBOpenMutex();
					}
				}
			}
			else
			{
				CloseAfterEveryCommand = false;
			}
			Console.WriteLine("CC " + CloseAfterEveryCommand.ToString());
			return true;

		}
		public bool GetOnlyOneInstanceRunning()
		{
			// Reports the inverse of CloseAfterEveryCommand.
			return (!CloseAfterEveryCommand);
		}

		private void Gen2Init()
		{
			// Subscribes FirmwareUpdateProgressHandler to firmwareUpdate's progress event. Each
			// call adds another subscription, so calling it twice would deliver each progress
			// event twice.
			firmwareUpdate.OnFirmwareUpdateProgress += FirmwareUpdateProgressHandler;
		}

		public uint SendGen2FPGA(OCTGen2FPGAImageClass FPGAToDownload, int FPGAIndex)
		{
			// Downloads an FPGA image in three stages: INIT_FPGA_DOWNLOAD starts the erase,
			// GetInitFPGADownloadStatus is polled until no sectors remain, then the data goes out
			// one flash sector at a time. Each failure is reported through
			// OnGen2FPGADownloadMessage with the inner code and returned as
			// ERROR_SENDING_FPGA_FILE.
			UInt32 Result;
			Int32 SectorsRemaining = 0;
			byte[] OutByte = new byte[GEN2DEFINES.FLASH_SECTOR_SIZE];
			byte[] InByte = new byte[GEN2DEFINES.FLASH_SECTOR_SIZE];
			Int32 Percentage = 0;
			Int32 TotalBytes = 0;
			Int32 ThisIndex = 0;
			bool Verify = false;
			Int32 ThisSector = 0;
			Int32 StartIndex = 0;
			Int32 EndIndex = 0;
			Int32 SectorLength = 0;
			Int32 VerifyFailByte = 0;

			OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs("Erasing FPGA Flash Sections...", false, false));

			// Index and LoadDate are set before InitializeFPGADownload because FPGAFileInfo is
			// serialized into that command's payload.
			FPGAToDownload.Index = FPGAIndex;
			FPGAToDownload.FPGAFileInfo.LoadDate = DateTime.Now;
			Result = InitializeFPGADownload(FPGAToDownload);
			if (Result != 0)
			{
				OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs(
					"Error initializing FPGA download " + Result.ToString(), false, true));
				return Host_Error_Codes.ERROR_SENDING_FPGA_FILE;
			}
			Result = GetInitFPGADownloadStatus(ref ThisIndex, ref SectorsRemaining, ref TotalBytes);
			if (Result != 0)
			{
				OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs(
					"Error Reading FPGA download Init Status " + Result.ToString(), false, true));
				return Host_Error_Codes.ERROR_SENDING_FPGA_FILE;
			}

			//Erase
			bool Finished = false;
			OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs("Erasing", false, false));
			while (!Finished)
			{
				Result = GetInitFPGADownloadStatus(ref ThisIndex, ref SectorsRemaining, ref TotalBytes);
				if (Result != 0)
				{
					OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs(
						"Error Reading FPGA Init Download Status " + Result.ToString(), false, true));
					return Host_Error_Codes.ERROR_SENDING_FPGA_FILE;
				}
				// With zero sectors no percentage can be computed, so Percentage stays 0 and the
				// message goes out without the progress flag.
				if (FPGAToDownload.Sectors == 0)
				{
					OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs(
						Percentage.ToString() + " % Erased of " + TotalBytes.ToString() + " bytes", false, false));
				}
				else
				{
					// ThisIndex holds the total sector count returned by the status call. With 40
					// sectors in the image and 30 of 40 reported remaining, this gives 25 %.
					Percentage = ((ThisIndex - SectorsRemaining) * 100) / FPGAToDownload.Sectors;
					OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs(
						Percentage.ToString() + " % Erased of " + TotalBytes.ToString() + " bytes", true, false));
				}
				Thread.Sleep(50);
				// The loop polls every 50 ms with no limit on the number of polls. It ends only on
				// a status error or when SectorsRemaining reaches 0.
				if (SectorsRemaining == 0)
				{
					Finished = true;
				}
			}

			//Download
			OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs("Downloading", false, false));
			// EndIndex starts at 0 and stops the loop once it reaches the data length, so an empty
			// DataArray skips the loop and returns 0. With data of 2.5 flash sectors the loop runs
			// for sectors 0, 1 and 2, the last with SectorLength half a sector.
			while (EndIndex < FPGAToDownload.DataArray.Length)
			{
				StartIndex = ThisSector * GEN2DEFINES.FLASH_SECTOR_SIZE;
				EndIndex = Math.Min(StartIndex + GEN2DEFINES.FLASH_SECTOR_SIZE, FPGAToDownload.DataArray.Length);
				SectorLength = EndIndex - StartIndex;
				// Only SectorLength bytes of OutByte are overwritten. For a short last sector the
				// rest of the buffer still holds the previous sector's bytes, and SectorLength is
				// passed alongside the full-length buffer.
				Array.Copy(FPGAToDownload.DataArray, StartIndex, OutByte, 0, SectorLength);

				Result = DownloadOneFPGASector(ThisSector, FPGAToDownload.Sectors, SectorLength,
					FPGAIndex, Verify, ref VerifyFailByte, OutByte, ref InByte);
				if (Result != 0)
				{
					OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs(
						"Error Loading FPGA Sector " + ThisSector.ToString() + "   " + Result.ToString(), false, true));
					return Host_Error_Codes.ERROR_SENDING_FPGA_FILE;
				}
				// Percentage is taken before ThisSector advances, so a 3-sector image reports 0,
				// 33 and 66 %.
				Percentage = (ThisSector * 100) / FPGAToDownload.Sectors;
				OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs(Percentage.ToString() + " % Downloaded", true, false));
				ThisSector++;
				// DoEvents lets the form process pending messages between sectors, so progress
				// messages can be shown during the loop.
				Application.DoEvents();
			}
			return 0;
		}

		public bool CheckForGen2USBDFU()
		{
			// Looks for a USB device with ST_DFU_VID and ST_DFU_PID; the lookup also fills
			// ListOfUSBDeviceProperties.
			if (USBClassLibrary.USBClass.GetUSBDevice(ST_DFU_VID, ST_DFU_PID, ref ListOfUSBDeviceProperties, false))
			{
				return true;
			}
			return false;
		}

		internal bool ConnectToGen2Device()
		{
			// An out-of-range ConnectedDeviceIndex returns false without trying any device. If the
			// current entry is already of type USB_GEN_2, the method returns true without calling
			// ConnectToOCTDevice.
			if (ConnectedDeviceIndex >= ConnectedDevices.Count)
			{
				return false;
			}
			//First try the last device number we connected to, then try them all
			if (ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB_GEN_2)
			{
				return true;
			}
			else
			{
				// Otherwise entries are tried in list order. The && short-circuit means
				// ConnectToOCTDevice runs only for USB_GEN_2 entries, and the first that connects
				// wins.
				for (int i = 0; i < ConnectedDevices.Count; i++)
				{
					//Only do this if we are USB Gen2
					if (ConnectedDevices[i].ConnectionType == CONNECTION_TYPE.USB_GEN_2 && ConnectToOCTDevice(i) == true)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool CheckIfGen2FirmwareIsValid(string FileName)
		{
			// The extension test upper-cases first, so .hex, .HEX and .Hex all pass.
			string MessageString = "";
			UInt16 USB_VID_Check = (UInt16)ST_DFU_VID;
			UInt16 USB_PID_Check = 0;
			UInt16 MicroType = 0;

			FileInfo FI = new FileInfo(FileName);
			if (FI.Extension.ToUpper() != ".HEX")
			{
				MessageString = "Gen2 firmware must be a .hex file: " + FileName;
				OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(MessageString, false, true));
				MessageBox.Show(MessageString, Application.ProductName);
				return false;
			}
			// The hex file is converted to a temporary DFU file, and validity is decided by
			// parsing that file. The temp file is deleted afterwards.
			string TmpDfuFileName = System.IO.Path.GetTempFileName();
			// GetTempFileName creates an empty file on disk, which is why both the failure path
			// and the success path delete it.
			HEX2DFUClass HEX2DFUConverter = new HEX2DFUClass();
			if (HEX2DFUConverter.ConvertHexToDFU(FileName, TmpDfuFileName, USB_VID_Check, USB_PID_Check, 0) != true)
			{
				MessageString = "Error converting hex file " + FileName;
				OnFirmwareDownloadMessage(new FirmwareDownloadMessageArgs(MessageString, false, true));
				MessageBox.Show(MessageString, Application.ProductName);
				File.Delete(TmpDfuFileName);
				return false;
			}

			// The conversion was given ST_DFU_VID and a product id of 0. ParseDFU_File overwrites
			// all three locals through its out parameters, and only its bool result is returned.
			bool Valid = firmwareUpdate.ParseDFU_File(TmpDfuFileName, out USB_VID_Check, out USB_PID_Check, out MicroType);
			File.Delete(TmpDfuFileName);
			return Valid;
		}

		public void ReadFPGAFromOCTGen2(int FPGAIndex, ref OCTGen2FPGAImageClass FPGAFromSystem)
		{
			string line;
			// Reads the image stored at FPGAIndex back from device flash, sector by sector, using
			// the sector count from the device's table of contents. The method returns nothing, so
			// results and errors are reported only through OnGen2FPGADownloadMessage.
			byte[] InByte = new byte[GEN2DEFINES.FLASH_SECTOR_SIZE];
			OCTGen2FPGATableOfContentsClass TableOfContents = new OCTGen2FPGATableOfContentsClass();

			UInt32 Result = ReadFPGATableOfContents(ref TableOfContents);
			if (Result != 0)
			{
				OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs(Result.ToString(), false, false));
			}
			else
			{
				if (TableOfContents.TableOfContents == null)
				{
					OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs("Table of contents was null", false, false));
					return;
				}
				if (TableOfContents.TableOfContents.Count == 0)
				{
					OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs("No FPGA Tables", false, false));
					return;
				}

				line = "Sectors: " + TableOfContents.TableOfContents[FPGAIndex].Sectors.ToString() +
					"  Bytes: " + TableOfContents.TableOfContents[FPGAIndex].Bytes.ToString() + "   " +
					TableOfContents.TableOfContents[FPGAIndex].TableName.FileName;
				OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs(line, false, false));
				//Read Back The FPGA through the USB
				Int32 VerifyIndex = 0;
				Int32 VerifyBytes = 0;

				//Length is rounded to an integer multiple of the Flash sector size
				FPGAFromSystem = new OCTGen2FPGAImageClass();
				FPGAFromSystem.DataArray = new byte[TableOfContents.TableOfContents[FPGAIndex].Sectors * GEN2DEFINES.FLASH_SECTOR_SIZE];
				for (int i = 0; i < FPGAFromSystem.DataArray.Length; i++)
				{
					FPGAFromSystem.DataArray[i] = 0;
				}

				// Bytes keeps the exact image length while DataArray is rounded up to whole
				// sectors, so a comparison with a file image should use Bytes.
				FPGAFromSystem.Bytes = TableOfContents.TableOfContents[FPGAIndex].Bytes;
				FPGAFromSystem.Sectors = TableOfContents.TableOfContents[FPGAIndex].Sectors;
				OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs("Reading...", false, false));
				for (int i = 0; i < (Int32)TableOfContents.TableOfContents[FPGAIndex].Sectors; i++)
				{
					// InByte is cleared before every read, so any part of the buffer a sector read
					// leaves unwritten comes out as zeros rather than the previous sector's data.
					for (int x = 0; x < InByte.Length; x++)
					{
						InByte[x] = 0;
					}
					Result = ReadOneFPGASector(FPGAIndex, i, ref VerifyIndex, ref VerifyBytes, ref InByte);
					if (Result != 0)
					{
						OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs("Error Reading FPGA Sector " + i.ToString() + "  " +
							Result.ToString(), false, false));
						// On a read error FPGAFromSystem has already been replaced; it holds the
						// sectors read so far, with zeros beyond them.
						return;
					}
					Array.Copy(InByte, 0, FPGAFromSystem.DataArray, i * GEN2DEFINES.FLASH_SECTOR_SIZE, GEN2DEFINES.FLASH_SECTOR_SIZE);
					OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs("Reading Sector " + i.ToString() + " of " +
						TableOfContents.TableOfContents[FPGAIndex].Sectors.ToString(), true, false));
					Application.DoEvents();
				}
				OnGen2FPGADownloadMessage(new FirmwareDownloadMessageArgs("Readback of " + TableOfContents.TableOfContents[FPGAIndex].Sectors.ToString() +
					" Sectors Complete", false, false));
			}
		}

		public uint LoadGen2FPGAFromFile(String FileName, ref OCTGen2FPGAImageClass FPGAFromDisk)
		{
			// Loads a raw image file into FPGAFromDisk, which must already exist with an
			// FPGAFileInfo, and derives the size fields from the data read.
			try
			{
				using (FileStream fs = File.OpenRead(FileName))
				{
					FPGAFromDisk.DataArray = Utilities.ReadFully(fs, 0);
				}
			}
			catch (Exception e)
			{
				string MessageString = "File " + FileName + "\r\n" + e.Message;
				MessageBox.Show(MessageString, Application.ProductName);
				// A file that cannot be opened or read gives the FPGA file read error.
				return Host_Error_Codes.ERROR_READING_FPGA_DATA_FILE;
			}
			FPGAFromDisk.Bytes = FPGAFromDisk.DataArray.Length;
			// Sectors is the byte count rounded up to whole flash sectors. With sector size S,
			// 2S+1 bytes gives 3 sectors, exactly 2S gives 2, and an empty file gives 0.
			FPGAFromDisk.Sectors = (FPGAFromDisk.Bytes + GEN2DEFINES.FLASH_SECTOR_SIZE - 1) / GEN2DEFINES.FLASH_SECTOR_SIZE;
			FPGAFromDisk.FPGAFileInfo.FileName = System.IO.Path.GetFileName(FileName);
			FPGAFromDisk.FPGAFileInfo.FileDate = System.IO.File.GetLastWriteTime(FileName);
			FPGAFromDisk.FPGAFileInfo.NonZeros = Utilities.CountNonZerosInByteArray(FPGAFromDisk.DataArray);
			return 0;
		}

		public uint LeaveDFU()
		{
			// Returns 0 whatever firmwareUpdate.LeaveDFU does; nothing from that call is passed
			// back.
			firmwareUpdate.LeaveDFU();
			return 0;
		}

	}
}
