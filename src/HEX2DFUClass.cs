/*
 * Turns an Intel HEX firmware image into a DfuSe file in two steps. ReadHexFile checks each
 * record's checksum and length and gathers the data into ImageElements, each a run of consecutive
 * addresses. ConvertHexToDFU lays those elements out as one target image and wraps it in the DfuSe
 * prefix and the target prefix. It then appends the DFU suffix with the given version, product and
 * vendor IDs, and ends the file with DfuCrc taken over every byte before it. A parse failure or a
 * write error comes back as null or false.
 */
namespace ValvoVan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Converts an Intel HEX firmware image into a DfuSe file (one target, alternate setting 0) for
    /// the Gen 2 engine's DFU bootloader.
    /// </summary>
    internal class HEX2DFUClass
    {
        /// <summary>
        /// One run of consecutive bytes, the first of which belongs at Address.
        /// </summary>
        internal class ImageElement
        {
            public uint Address;
            public List<byte> Data = new List<byte>();
        }

        /// <summary>
        /// Reads the HEX records: data (00), end of file (01), extended segment (02) and extended
        /// linear (04) addresses; start address records (03, 05) are skipped. Contiguous data forms
        /// one element. Null when the file cannot be read or a record is malformed.
        /// </summary>
        internal static List<ImageElement> ReadHexFile(string hexFile)
        {
            List<ImageElement> Elements = new List<ImageElement>();
            uint BaseAddress = 0;
            try
            {
                foreach (string RawLine in File.ReadAllLines(hexFile))
                {
                    string Line = RawLine.Trim();
                    if (Line.Length == 0)
                        continue;
                    // The shortest record is 11 characters: the colon plus ten hex digits for
                    // count, two address bytes, type and checksum; after the colon the digits must
                    // pair up into bytes.
                    if (Line[0] != ':' || Line.Length < 11 || (Line.Length - 1) % 2 != 0)
                        return null;
                    byte[] Record = new byte[(Line.Length - 1) / 2];
                    byte Sum = 0;
                    for (int i = 0; i < Record.Length; i++)
                    {
                        Record[i] = Convert.ToByte(Line.Substring(1 + 2 * i, 2), 16);
                        Sum += Record[i];
                    }
                    // Byte addition wraps, so a good record sums to 0 mod 256 with its checksum.
                    // For :0100000041BE the bytes 01+00+00+00+41 give 0x42, and adding 0xBE gives
                    // 0x100, which wraps to 0. Its length of 6 also equals count 1 plus 5.
                    if (Sum != 0 || Record.Length != Record[0] + 5)
                        return null;
                    // Big-endian 16-bit offset from bytes 1 and 2.
                    uint Offset = (uint)(Record[1] << 8 | Record[2]);
                    switch (Record[3])
                    {
                        case 0x00:
                            // For example, after an 04 record holding 0x0800 the base is
                            // 0x08000000, so offset 0x1234 lands at 0x08001234.
                            uint Address = BaseAddress + Offset;
                            ImageElement Last = Elements.Count > 0 ? Elements[Elements.Count - 1] : null;
                            // Data joins the last element only when it starts exactly where that
                            // element ends, so a gap or a jump back opens a new element, even if
                            // the jump continues an earlier one.
                            if (Last == null || Last.Address + Last.Data.Count != Address)
                            {
                                Last = new ImageElement { Address = Address };
                                Elements.Add(Last);
                            }
                            for (int i = 0; i < Record[0]; i++)
                                Last.Data.Add(Record[4 + i]);
                            break;
                        case 0x01:
                            // An end-of-file record returns at once, and any lines after it are
                            // ignored.
                            return Elements;
                        case 0x02:
                            // The segment value is multiplied by 16, so 0x1000 gives base 0x10000.
                            BaseAddress = (uint)(Record[4] << 8 | Record[5]) << 4;
                            break;
                        case 0x04:
                            BaseAddress = (uint)(Record[4] << 8 | Record[5]) << 16;
                            break;
                        case 0x03:
                        case 0x05:
                            break;
                        default:
                            return null;
                    }
                }
            }
            catch (Exception)
            {
                // Convert.ToByte throws on digits that are not hex, and file errors throw too;
                // both end here as null.
                return null;
            }
            // Reached only when the file has no 01 record; the data gathered so far is still
            // returned.
            return Elements;
        }

        /// <summary>
        /// DFU 1.1 file CRC: the reflected CRC-32 (polynomial 0xEDB88320, start 0xFFFFFFFF) without a
        /// final inversion, over every byte before the CRC field.
        /// </summary>
        internal static uint DfuCrc(byte[] Data, int Count)
        {
            uint Crc = 0xFFFFFFFF;
            for (int i = 0; i < Count; i++)
            {
                Crc ^= Data[i];
                for (int Bit = 0; Bit < 8; Bit++)
                    Crc = (Crc & 1) != 0 ? (Crc >> 1) ^ 0xEDB88320 : Crc >> 1;
            }
            return Crc;
        }

        public bool ConvertHexToDFU(string hexFile, string dfuFile, ushort VID, ushort PID, ushort version)
        {
            List<ImageElement> Elements = ReadHexFile(hexFile);
            if (Elements == null || Elements.Count == 0)
                return false;

            MemoryStream Target = new MemoryStream();
            BinaryWriter TargetWriter = new BinaryWriter(Target);
            foreach (ImageElement Element in Elements)
            {
                // BinaryWriter writes little-endian, so each element is u32 address, u32 size,
                // then its bytes.
                TargetWriter.Write(Element.Address);
                TargetWriter.Write((uint)Element.Data.Count);
                TargetWriter.Write(Element.Data.ToArray());
            }

            MemoryStream File = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(File);
            Writer.Write(Encoding.ASCII.GetBytes("DfuSe"));
            Writer.Write((byte)1);
            // Image size excludes the 16-byte suffix: the 11-byte prefix ("DfuSe", version, size,
            // target count) plus the 274-byte target prefix ("Target", alternate setting, named
            // flag, 255-byte name, size, element count) plus the element data.
            Writer.Write((uint)(11 + 274 + Target.Length));
            Writer.Write((byte)1);
            Writer.Write(Encoding.ASCII.GetBytes("Target"));
            Writer.Write((byte)0);
            // The named flag is 0, so the 255-byte name that follows stays zero.
            Writer.Write((uint)0);
            Writer.Write(new byte[255]);
            Writer.Write((uint)Target.Length);
            Writer.Write((uint)Elements.Count);
            Writer.Write(Target.ToArray());
            // The suffix is 16 bytes: device version, PID, VID, DFU version 0x011A, "UFD", the
            // length 16, and the 4-byte CRC.
            Writer.Write(version);
            Writer.Write(PID);
            Writer.Write(VID);
            Writer.Write((ushort)0x011A);
            Writer.Write(Encoding.ASCII.GetBytes("UFD"));
            Writer.Write((byte)16);
            // The bytes are taken before the CRC is written, so the CRC covers everything except
            // its own four bytes; the later File.ToArray includes them.
            byte[] Bytes = File.ToArray();
            Writer.Write(DfuCrc(Bytes, Bytes.Length));
            try
            {
                // Fully qualified because the local MemoryStream named File hides the
                // System.IO.File class.
                System.IO.File.WriteAllBytes(dfuFile, File.ToArray());
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
