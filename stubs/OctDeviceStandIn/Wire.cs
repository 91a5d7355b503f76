// Stand-in for the OCT device: the byte layouts both sides share: the 48-byte
// command header with its checksum, the packet headers and the sync units of the data exchange.
using System;
using System.IO;

namespace OctDeviceStandIn
{
    /// <summary>Reads whole units and writes each unit in one piece, whatever carries them.</summary>
    public interface IUnitLink
    {
        /// <summary>Exactly count bytes, or null when the link is gone.</summary>
        byte[] ReadExact(int count);
        void WriteUnit(byte[] unit);
    }

    public class StreamLink : IUnitLink
    {
        private readonly Stream stream;
        public StreamLink(Stream stream) { this.stream = stream; }

        public byte[] ReadExact(int count)
        {
            byte[] buffer = new byte[count];
            for (int got = 0; got < count;)
            {
                int n;
                try { n = stream.Read(buffer, got, count - got); } catch (Exception) { return null; }
                if (n <= 0) return null;
                got += n;
            }
            return buffer;
        }

        public void WriteUnit(byte[] unit) => stream.Write(unit, 0, unit.Length);
    }

    public static class Wire
    {
        /// <summary>Little-endian 16-bit words summed into a wrapping u32; an odd last byte adds 8 bits.</summary>
        public static uint Checksum(byte[] data, int offset, int count)
        {
            uint sum = 0;
            int i = 0;
            for (; i + 1 < count; i += 2) sum += (uint)(data[offset + i] | data[offset + i + 1] << 8);
            if (i < count) sum += data[offset + i];
            return sum;
        }

        public static uint U32(byte[] b, int at) => BitConverter.ToUInt32(b, at);

        public static byte[] Words(params uint[] words)
        {
            byte[] b = new byte[words.Length * 4];
            for (int i = 0; i < words.Length; i++) BitConverter.GetBytes(words[i]).CopyTo(b, i * 4);
            return b;
        }

        /// <summary>The 48-byte header: checksum (of bytes 4..47), DataSize, Command, Destination, CommandNumber, Error, Data1..6.</summary>
        public static byte[] Header(uint dataSize, uint command, uint destination, uint commandNumber, uint error, uint[] data)
        {
            byte[] h = Words(0, dataSize, command, destination, commandNumber, error, data[0], data[1], data[2], data[3], data[4], data[5]);
            BitConverter.GetBytes(Checksum(h, 4, 44)).CopyTo(h, 0);
            return h;
        }

        public static uint[] HeaderData(byte[] h, int at)
        {
            uint[] d = new uint[6];
            for (int i = 0; i < 6; i++) d[i] = U32(h, at + i * 4);
            return d;
        }

        public static uint FloatBits(float f) => BitConverter.ToUInt32(BitConverter.GetBytes(f), 0);
        public static float BitsFloat(uint u) => BitConverter.ToSingle(BitConverter.GetBytes(u), 0);
    }

    /// <summary>The device side of the generic exchange (header, synced data chunks, reply), for network, RS232 and USB Gen 1.</summary>
    public class Exchange
    {
        private readonly IUnitLink link;
        private readonly Func<uint, Board> boardFor;

        public Exchange(IUnitLink link, Func<uint, Board> boardFor)
        {
            this.link = link;
            this.boardFor = boardFor;
        }

        /// <summary>Answers commands until the link closes.</summary>
        public void Run()
        {
            while (RunOne()) { }
        }

        private bool RunOne()
        {
            byte[] h = link.ReadExact(48);
            if (h == null) return false;
            uint dataSize = Wire.U32(h, 4), command = Wire.U32(h, 8), destination = Wire.U32(h, 12);
            uint[] d = Wire.HeaderData(h, 24);
            Board board = boardFor(destination);
            byte[] data = new byte[dataSize + (dataSize & 1)];
            for (uint off = 0, refused = 0; off < data.Length;)
            {
                if (board.ZeroPacketSyncs > 0)
                {
                    // A zero-packet sync ends this command; the host sends it again from the header.
                    board.ZeroPacketSyncs--;
                    link.WriteUnit(Wire.Words(0, 0, 0, 0x99999999));
                    return true;
                }
                link.WriteUnit(new byte[16]);
                byte[] ph = link.ReadExact(12);
                if (ph == null) return false;
                bool reject = board.RejectChunks > 0 && board.RejectChunks-- > 0;
                link.WriteUnit(Wire.Words(0, 0, 0, reject ? 1u : 0));
                uint bytes = Wire.U32(ph, 0), start = Wire.U32(ph, 4);
                byte[] chunk = link.ReadExact((int)bytes);
                if (chunk == null) return false;
                if (reject)
                {
                    // The host gives up on a chunk after its eleventh failure; so does the device.
                    if (++refused > 10) return true;
                    continue;
                }
                refused = 0;
                Array.Copy(chunk, 0, data, start, Math.Min(bytes, data.Length - start));
                off = start + bytes;
            }
            Reply r = board.Handle(command, d, data, (int)dataSize);
            // RebootSystem (122) gets no reply: the board restarts.
            if (command == 122) return true;
            byte[] reply = r.Data ?? new byte[0];
            link.WriteUnit(Wire.Header((uint)reply.Length, command, destination, 10, r.Error, r.D));
            for (int off = 0; off < reply.Length;)
            {
                if (link.ReadExact(16) == null) return false;
                int count = Math.Min(400, reply.Length - off);
                link.WriteUnit(Wire.Words((uint)count, (uint)off, Wire.Checksum(reply, off, count)));
                if (link.ReadExact(16) == null) return false;
                byte[] chunk = new byte[count];
                Array.Copy(reply, off, chunk, 0, count);
                link.WriteUnit(chunk);
                off += count;
            }
            return true;
        }
    }
}
