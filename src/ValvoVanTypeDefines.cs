/*
 * Declares plain field-only records for command, packet, sync and event data, plus holders for
 * socket and device state. Each record's size constant equals its fixed fields times four bytes,
 * with the event record adding a fixed string area. SMnemonics and RECORD_COMPLETE supply the zero
 * values that the state holder starts from.
 */
namespace ValvoVan
{
    using LibUsbDotNet;
    using LibUsbDotNet.Main;
    using System;
    using System.Collections.Concurrent;
    using System.Windows.Forms;

    using System.Security.Permissions;




    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    internal class CommandHeaderType
    {
        public uint u32_CommandChecksum;
        public uint u32_DataSize;
        public uint u32_Command;
        public uint u32_Destination;
        public uint u32_CommandNumber;
        public uint u32_Error;
        public uint u32_Data1;
        public uint u32_Data2;
        public uint u32_Data3;
        public uint u32_Data4;
        public uint u32_Data5;
        public uint u32_Data6;
        /// <summary>
        /// Twelve uint fields of four bytes each give 48, the same length as the buffer
        /// OpenUSBDevice writes during pipe recovery.
        /// </summary>
        public const int COMMAND_HEADER_SIZE_BYTES = 48;
    }
    internal class PacketHeaderType
    {
        public uint u32_DataBytes;
        public uint u32_StartIndex;
        public uint u32_Checksum;
        /// <summary>
        /// Three uint fields of four bytes each give 12.
        /// </summary>
        public const int PACKET_HEADER_SIZE_BYTES = 12;
    }
    internal class SyncHeaderType
    {
        public uint u32_LastPacketNum;
        public uint u32_BytesRecieved;
        public uint u32_CommandSize;
        public uint u32_Error;
        /// <summary>
        /// Four uint fields of four bytes each give 16.
        /// </summary>
        public const int SYNC_HEADER_SIZE_BYTES = 16;
    }

    public class DAQEventType
    {
        public uint u32_Checksum;
        public uint u32_EventType;
        public uint u32_EventCode;
        public uint u32_Error;
        public uint u32_EventData1;
        public uint u32_EventData2;
        public uint u32_EventData3;
        public uint u32_EventData4;
        public uint u32_EventData5;
        public uint u32_EventData6;
        public uint u32_StringSize;
        public string str_EventString;
        public const int EVENT_STRING_SIZE = 200;
        /// <summary>
        /// Eleven uint fields from u32_Checksum to u32_StringSize give 44 bytes, and the 200-byte
        /// string area brings the total to 244; str_EventString itself is counted only through
        /// EVENT_STRING_SIZE.
        /// </summary>
        public const int DAQ_EVENT_SIZE_BYTES = 4 * 11 + EVENT_STRING_SIZE;
    }

    public class SocketConnectStateClass
    {
        /// <summary>
        /// Both connections start as not connected.
        /// </summary>
        public bool EventSocketConnected = false;
        public bool CommandSocketConnected = false;
    }

    public class DAQStateClass
    {
        public bool Connected = false;
        public bool RequestImageOn = false;
        public bool ErrorsArePresent = false;
        public bool JoggingComplete = false;
        public bool Sweeping = false;
        public bool LightSourceOn = false;
        public bool PointingSourceOn = false;
        public uint NumberOfErrorsPresent = 0;
        public float PullbackPosition = 0;
        public float VDLPosition = 0;

        /// <summary>
        /// Motor modes are stored as raw uint values, so both start at MOTOR_MODE_RDY, which is 0.
        /// </summary>
        public uint PullbackMotorMode = (uint)(SMnemonics.SM_MODE.MOTOR_MODE_RDY);
        public uint VDLMotorMode = (uint)(SMnemonics.SM_MODE.MOTOR_MODE_RDY);

        public uint NumHeartbeats = 0;

        public bool HandpieceConnected = false;
        public bool EngineConnected = false;
        public bool CatheterConnected = false;

        public UInt32 FrameCount = 0;

        public bool RequestRecord = false;
        public bool RecordComplete = false;
        public bool RecordAbort = false;

        /// <summary>
        /// Starts at SUCCESS, which is 0, stored as a raw uint.
        /// </summary>
        public uint RecordStopReason = (uint)(RECORD_COMPLETE.SUCCESS);

        public TECState TEC1State = TECState.TEC_NOT_INSTALLED;
        public TECState TEC2State = TECState.TEC_NOT_INSTALLED;

        public UInt32 EngineUptime;
        public UInt32 HandpieceUptime;

        public bool EngineIOUpdated;
        public bool HandpieceIOUpdated;
    }

    class SMnemonics
    {
        /// <summary>
        /// Has one member, MOTOR_MODE_RDY, which is the default for both motor mode fields.
        /// </summary>
        internal enum SM_MODE : uint
        {
            MOTOR_MODE_RDY = 0
        }
    }

    enum RECORD_COMPLETE : uint
    {
        SUCCESS = 0
    }
}
