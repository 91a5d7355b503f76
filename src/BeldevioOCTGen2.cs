/*
 * Defines the fixed-size command packet exchanged with a Gen2 device and converts it to and from
 * bytes. A packet has a 20-byte header of five uints, a 16-byte data block of four uints, 96
 * payload bytes and a 4-byte checksum, 136 bytes in all. OCTGen2Utilities writes and reads these
 * fields in one fixed order with BinaryWriter and BinaryReader. CommandPacketClass.CalcChecksum
 * serializes the packet without its checksum and sums the bytes. The other classes hold FPGA image
 * data and file details, and the file details are stored as bytes through a BinaryFormatter
 * limited to one type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using LibUsbDotNet.Main;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;
using Microsoft.Win32.SafeHandles;
using USBClassLibrary;
 
namespace ValvoVan
{
    internal class GEN2DEFINES
    {
        /// <summary>
        /// Five uint header fields of 4 bytes each, in the order the serializers write them.
        /// </summary>
        public const int PACKET_HEADER_STRUCT_SIZE = 20;
        /// <summary>
        /// Four uint fields: ThisPacketNumber and the three spares.
        /// </summary>
        public const int PACKET_DATA_STRUCT_SIZE = 16;
        public const int PACKET_DATA_SIZE = 96;
        public const int PACKET_CHECKSUM_SIZE = 4;
        public const int PACKET_SIZE = PACKET_HEADER_STRUCT_SIZE + PACKET_DATA_STRUCT_SIZE + PACKET_DATA_SIZE + PACKET_CHECKSUM_SIZE;    // 136
        public const int FLASH_SECTOR_SIZE = 4096;
        public const int PACKET_TIMEOUT = 2000;
        public const int PACKET_TIMEOUT_WRITES_TO_FLASH = 10000;
        public const int MAX_TOTAL_DATA_SIZE = 16384;
        /// <summary>
        /// 16384 minus nine ints of 4 bytes gives 16384 - 36 = 16348 bytes, which sizes
        /// Gen2CommandDataClass.Data.
        /// </summary>
        public const int MAX_DATA_SIZE = MAX_TOTAL_DATA_SIZE - (9 * sizeof(int));
        public const int PING_TIMEOUT = 2000;
        public const int INTEGER_ARRAY_DATA_HEADER_COUNT = 6;
        /// <summary>
        /// 6 ints times 4 bytes gives 24.
        /// </summary>
        public const int INTEGER_ARRAY_DATA_HEADER_BYTE_COUNT = INTEGER_ARRAY_DATA_HEADER_COUNT * sizeof(int);
    }
    
    /// <summary>
    /// Buffer pair for one command: a six-int header array and a data array of MAX_DATA_SIZE bytes,
    /// both allocated with each instance.
    /// </summary>
    internal class Gen2CommandDataClass
    {
        public int[] IntegerArray = new int[GEN2DEFINES.INTEGER_ARRAY_DATA_HEADER_COUNT];           
        public byte[] Data = new byte[GEN2DEFINES.MAX_DATA_SIZE]; 
    }     
    
    /// <summary>
    /// One command with separate input and output buffers; each instance allocates two
    /// Gen2CommandDataClass objects, about 32 KB of data arrays.
    /// </summary>
    internal class Gen2CommandClass
    {
        public Gen2CommandClass()
        {
        }

        /// <summary>
        /// Sets only CommandID; the other counters stay zero and both buffers are new.
        /// </summary>
        public Gen2CommandClass(uint NewCommandID)
        {
            CommandID = NewCommandID;   
        }

        public uint CommandID;      
        public uint ResponseErrorCode;     
        public uint BytesOut; 
        public uint BytesIn;
        public Gen2CommandDataClass DataIn = new Gen2CommandDataClass();
        public Gen2CommandDataClass DataOut = new Gen2CommandDataClass();
    }
    
    internal class CommandPacketClass
    {
        public PacketHeaderClass PacketHeader;  
        public PacketDataClass PacketData;
        public uint PacketChecksum;
        
        public CommandPacketClass()
        {
            PacketHeader = new PacketHeaderClass();
            PacketData = new PacketDataClass();
            PacketChecksum = 0;
        }

        /// <summary>
        /// Adds every byte of the packet, serialized without its checksum, into a uint that wraps
        /// modulo 2^32, so PacketChecksum itself never contributes. The serializer returns the
        /// stream's internal buffer, which can be longer than the 132 bytes written, but the unused
        /// tail is zero and adds nothing. For example, a packet whose only nonzero field is
        /// CommandID = 0x0102 serializes to bytes 02 01 and gives 3.
        /// </summary>
        public uint CalcChecksum()
        {
            uint chk = 0;
            byte[] PacketByteArray = OCTGen2Utilities.Gen2CommandPacketToByteArrayNoChecksum(this);

            for (int i = 0; i < PacketByteArray.Length; i++)
            {
                chk += PacketByteArray[i];
            }
            return chk;
        }

        public override string ToString()
        {
            return PacketHeader.ToString() + " " + PacketData.ToString() + " Chk: " + PacketChecksum.ToString();
        }
    }
    
    /// <summary>
    /// Mirrors the 20-byte packet header; ReadWrite is written and read as a uint.
    /// </summary>
    internal class PacketHeaderClass
    {
        public PacketHeaderClass()
        {
            CommandID = 0;
        }

        public uint CommandID;      
        public uint ResponseErrorCode;     
        public ReadWriteEnum ReadWrite;
        public uint PacketSequenceNumber;
        public uint TotalBytes;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("ID: " + CommandID.ToString());
            sb.AppendLine("Seq: " + PacketSequenceNumber.ToString());
            sb.AppendLine("R/W: " + ReadWrite.ToString());
            sb.AppendLine("Seq: " + PacketSequenceNumber.ToString());
            sb.AppendLine("Total B: " + TotalBytes.ToString());

            return sb.ToString();
            
        }
    }
    
    /// <summary>
    /// Mirrors the 16-byte data block plus the 96-byte payload; Data is allocated at
    /// PACKET_DATA_SIZE so the serializers can index all 96 bytes.
    /// </summary>
    internal class PacketDataClass
    {
        public PacketDataClass()
        {
        }
        
        public uint ThisPacketNumber;       
        public uint Spare1;        
        public uint Spare2;        
        public uint Spare3;           
        public byte[] Data = new byte[GEN2DEFINES.PACKET_DATA_SIZE]; 
        
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Data");
            sb.Append("PN: " + ThisPacketNumber.ToString());
            sb.Append("  SP1: " + Spare1.ToString());
            sb.Append("  DB: " + Spare2.ToString());
            sb.Append("  SI: " + Spare3.ToString());
            sb.Append("  D: ");

            // Dumps all 96 payload bytes as lowercase hex without leading zeros, so 0x05 prints as
            // 5.
            for (int i = 0; i < GEN2DEFINES.PACKET_DATA_SIZE; i++)
                sb.Append(Data[i].ToString("x") + " ");

            sb.AppendLine("");
            
            return sb.ToString();            
        }
    }

    /// <summary>
    /// Holds one FPGA image in memory with its sizes and file details.
    /// </summary>
    public class OCTGen2FPGAImageClass
    {
        public int Sectors;
        public int Bytes;
        public int Index;
        public FPGAFileInfoClass FPGAFileInfo = new FPGAFileInfoClass();
        public byte[] DataArray;
        
        /// <summary>
        /// Adds every image byte into a uint that wraps on overflow; a null DataArray gives 0, the
        /// same as an empty or all-zero array.
        /// </summary>
        public uint GetChecksum()
        {
            uint checksum = 0;
            if (this.DataArray == null) return 0;
            
            for (int i = 0; i < DataArray.Length; i++)
                checksum += DataArray[i];

            return checksum;
        }		
    }

    /// <summary>
    /// Marked serializable so BinaryFormatter can write and read it in ToByteArray and
    /// FromByteArray.
    /// </summary>
    [Serializable()]
    public class FPGAFileInfoClass
    {
        public string FileName = "";
        public DateTime FileDate;
        public DateTime LoadDate;
        public int NonZeros;

        /// <summary>
        /// Limits deserialization to FPGAFileInfoClass: any other type name in the stream throws,
        /// and FromByteArray catches and ignores that exception.
        /// </summary>
        private sealed class FPGAFileInfoBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(FPGAFileInfoClass).FullName)
                    return typeof(FPGAFileInfoClass);
                throw new System.Runtime.Serialization.SerializationException("Unexpected type: " + typeName);
            }
        }

        /// <summary>
        /// Copies the four fields; FileName is a shared string reference, and the dates and count
        /// are value types.
        /// </summary>
        public void CopyFrom(FPGAFileInfoClass FI)
        {
            this.FileName = FI.FileName;
            this.FileDate = FI.FileDate;
            this.LoadDate = FI.LoadDate;
            this.NonZeros = FI.NonZeros;
        }

        /// <summary>
        /// Serializes this object with BinaryFormatter; if serialization throws, an empty array is
        /// returned instead of a partial stream.
        /// </summary>
        public byte[] ToByteArray()
        {
            MemoryStream ms = new MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter Formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            try
            {
                Formatter.Serialize(ms, this);
            }
            catch (Exception)
            {
                return new byte[0];
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Deserializes into a temporary object and copies it into this one only on success, so a
        /// corrupt array or an unexpected type leaves the current values unchanged. The bytes are
        /// copied into the stream and the position is rewound to 0 first, because Deserialize reads
        /// from the current position.
        /// </summary>
        public void FromByteArray(byte[] ba)
        {
            FPGAFileInfoClass FileInfoRead = new FPGAFileInfoClass();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter Formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            Formatter.Binder = new FPGAFileInfoBinder();
            MemoryStream ms = new MemoryStream();
            ms.Write(ba, 0, ba.Length);
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            try
            {
                FileInfoRead = (FPGAFileInfoClass)Formatter.Deserialize(ms);
                this.CopyFrom(FileInfoRead);
            }
            catch (Exception)
            {
            }
        }
    }


    public class OCTGen2OneFPGATableOfContentsEntryClass
    {
        public int Index;
        public int FilenameLength;
        public int Bytes;
        public int Sectors;
        public FPGAFileInfoClass TableName = new FPGAFileInfoClass();
    }

    /// <summary>
    /// Creates exactly three empty entries, so indexes 0 to 2 are valid on a new instance.
    /// </summary>
    public class OCTGen2FPGATableOfContentsClass
    {
        public OCTGen2FPGATableOfContentsClass()
        {
            this.TableOfContents.Add(new OCTGen2OneFPGATableOfContentsEntryClass());
            this.TableOfContents.Add(new OCTGen2OneFPGATableOfContentsEntryClass());
            this.TableOfContents.Add(new OCTGen2OneFPGATableOfContentsEntryClass());
        }

        public List<OCTGen2OneFPGATableOfContentsEntryClass> TableOfContents = new List<OCTGen2OneFPGATableOfContentsEntryClass>();
    }


    internal static class OCTGen2Utilities
    {
        /// <summary>
        /// Writes the header, data block, 96 payload bytes and checksum in the order
        /// ByteArrayToCommandPacket reads them, each integer little-endian as BinaryWriter writes
        /// it. The returned array is the stream's internal buffer, so it can be longer than the 136
        /// bytes written, with zeros after them.
        /// </summary>
        internal static byte[] Gen2CommandPacketToByteArrayWithChecksum(CommandPacketClass CommandPacket)
        {
            MemoryStream ms = new MemoryStream();
            System.IO.BinaryWriter bw = new BinaryWriter(ms);

            bw.Write(CommandPacket.PacketHeader.CommandID);
            bw.Write(CommandPacket.PacketHeader.ResponseErrorCode);
            bw.Write((uint)CommandPacket.PacketHeader.ReadWrite);
            bw.Write(CommandPacket.PacketHeader.PacketSequenceNumber);
            bw.Write(CommandPacket.PacketHeader.TotalBytes);

            bw.Write(CommandPacket.PacketData.ThisPacketNumber);
            bw.Write(CommandPacket.PacketData.Spare1);
            bw.Write(CommandPacket.PacketData.Spare2);
            bw.Write(CommandPacket.PacketData.Spare3);
            for (int i = 0; i < GEN2DEFINES.PACKET_DATA_SIZE; i++)
                bw.Write(CommandPacket.PacketData.Data[i]);

            bw.Write(CommandPacket.PacketChecksum);

            return ms.GetBuffer();
        }

        /// <summary>
        /// Same layout without the trailing checksum, 132 bytes; CalcChecksum sums this output.
        /// </summary>
        internal static byte[] Gen2CommandPacketToByteArrayNoChecksum(CommandPacketClass CommandPacket)
        {
            MemoryStream ms = new MemoryStream();
            System.IO.BinaryWriter bw = new BinaryWriter(ms);

            bw.Write(CommandPacket.PacketHeader.CommandID);
            bw.Write(CommandPacket.PacketHeader.ResponseErrorCode);
            bw.Write((uint)CommandPacket.PacketHeader.ReadWrite);
            bw.Write(CommandPacket.PacketHeader.PacketSequenceNumber);
            bw.Write(CommandPacket.PacketHeader.TotalBytes);

            bw.Write(CommandPacket.PacketData.ThisPacketNumber);
            bw.Write(CommandPacket.PacketData.Spare1);
            bw.Write(CommandPacket.PacketData.Spare2);
            bw.Write(CommandPacket.PacketData.Spare3);
            for (int i = 0; i < GEN2DEFINES.PACKET_DATA_SIZE; i++)
                bw.Write(CommandPacket.PacketData.Data[i]);

            return ms.GetBuffer();
        }

        /// <summary>
        /// Reads the 136-byte layout back field by field, little-endian. An array shorter than that
        /// makes BinaryReader throw EndOfStreamException, and extra bytes are ignored. ReadWrite is
        /// cast from the raw uint without being checked against the enum's values.
        /// </summary>
        internal static CommandPacketClass ByteArrayToCommandPacket(byte[] ByteArray)
        {
            CommandPacketClass RetPacket = new CommandPacketClass();
            BinaryReader br = new BinaryReader(new MemoryStream(ByteArray));

            RetPacket.PacketHeader.CommandID = br.ReadUInt32();
            RetPacket.PacketHeader.ResponseErrorCode = br.ReadUInt32();
            RetPacket.PacketHeader.ReadWrite = (ReadWriteEnum)br.ReadUInt32();
            RetPacket.PacketHeader.PacketSequenceNumber = br.ReadUInt32();
            RetPacket.PacketHeader.TotalBytes = br.ReadUInt32();
            RetPacket.PacketData.ThisPacketNumber = br.ReadUInt32();
            RetPacket.PacketData.Spare1 = br.ReadUInt32();
            RetPacket.PacketData.Spare2 = br.ReadUInt32();
            RetPacket.PacketData.Spare3 = br.ReadUInt32();

            for (int i = 0; i < GEN2DEFINES.PACKET_DATA_SIZE; i++)
                RetPacket.PacketData.Data[i] = br.ReadByte();

            RetPacket.PacketChecksum = br.ReadUInt32();

            return RetPacket;
        }

    }
}
