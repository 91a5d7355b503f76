using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OctDeviceStandIn;
using ValvoVan;
using Xunit;

namespace ValvoVanTests
{
    /// <summary>Gen 2 firmware update through the stand-in's DFU bootloader.</summary>
    public class DfuTests
    {
        /// <summary>One Intel HEX record with its checksum.</summary>
        private static string Record(int type, int offset, params byte[] data)
        {
            // A record is the byte count, the 16-bit offset high byte first, the type, the data
            // and a checksum. The checksum is the two's complement of the byte sum, so the whole
            // record sums to zero mod 256. For example, Record(1, 0) has bytes 00 00 00 01, which
            // sum to 1, so the checksum is FF.
            var bytes = new List<byte> { (byte)data.Length, (byte)(offset >> 8), (byte)offset, (byte)type };
            bytes.AddRange(data);
            bytes.Add((byte)(-bytes.Sum(b => b)));
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>Two runs: 40 bytes at 0x08000000 (in 16-byte records) and 6 bytes at 0x08004010.</summary>
        private static (string File, Dictionary<uint, byte> Bytes) HexFile()
        {
            var expected = new Dictionary<uint, byte>();
            // The type 4 record sets the upper address to 0x0800, so the data offsets that follow
            // are relative to 0x08000000.
            var lines = new List<string> { Record(4, 0, 0x08, 0x00) };
            for (int offset = 0; offset < 40; offset += 16)
            {
                // Records start at offsets 0, 16 and 32, and the last one holds only 40 - 32 = 8
                // bytes. Each byte is i*3+1, giving 1, 4, 7 and so on.
                byte[] data = Enumerable.Range(offset, Math.Min(16, 40 - offset)).Select(i => (byte)(i * 3 + 1)).ToArray();
                lines.Add(Record(0, offset, data));
                for (int i = 0; i < data.Length; i++) expected[0x08000000u + (uint)(offset + i)] = data[i];
            }
            byte[] second = { 0xDE, 0xAD, 0xBE, 0xEF, 0x01, 0x02 };
            lines.Add(Record(0, 0x4010, second));
            for (int i = 0; i < second.Length; i++) expected[0x08004010u + (uint)i] = second[i];
            // After the data come a type 5 start address record and the type 1 end-of-file record
            // with no data.
            lines.Add(Record(5, 0, 0x08, 0x00, 0x01, 0x01));
            lines.Add(Record(1, 0));
            string file = Path.Combine(Path.GetTempPath(), "engine_firmware.hex");
            File.WriteAllLines(file, lines);
            return (file, expected);
        }

        [Fact]
        public void FirmwareUpdateWritesTheHexImageAndTheEngineComesBack()
        {
            using (var rig = new UsbRig(UsbKind.Gen2))
            {
                var c = rig.Control;
                UsbDeviceStandIn gen2 = rig.Engine;
                var (hex, expected) = HexFile();
                // The existing tmp*.tmp files are recorded so the test can check that loading the
                // firmware leaves no new ones behind.
                string[] tempFiles = Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp");
                Assert.True(c.CheckIfGen2FirmwareIsValid(hex));
                var messages = new List<string>();
                c.FirmwareDownloadMessageEvent += (s, e) => { lock (messages) messages.Add(e.Message); };
                // After the load, the comparison expects the byte at 0x08001000 to be kept and the
                // byte at 0x08000100 to be gone. The flash must also enumerate in ascending
                // address order to match the sorted expected pairs.
                gen2.Board.Flash[0x08001000] = 0x55;
                gen2.Board.Flash[0x08000100] = 0x66;
                Assert.Equal(0u, c.LoadGen2FirmwareFromFile(hex));
                Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp").Except(tempFiles));
                expected[0x08001000] = 0x55;
                Assert.Equal(expected.OrderBy(x => x.Key), gen2.Board.Flash);
                // Progress messages may arrive on another thread, so the list is locked both when
                // it is filled and when it is read.
                lock (messages)
                {
                    Assert.Contains("Entering DFU Mode", messages);
                    Assert.Contains("Downloading 100 %", messages);
                    Assert.Contains("Firmware update complete", messages);
                }
                // The update is complete only once DFU mode is gone, a Gen 2 device is listed
                // again, and a reconnect to that device answers a firmware version query.
                Assert.True(Rig.WaitFor(() => !c.CheckForGen2USBDFU() && rig.Device.UsbDevices.SingleOrDefault() is Gen2UsbDevice));
                string firmware = "";
                Assert.True(Rig.WaitFor(() => c.ConnectToOCTDevice(c.ConnectedDevices.FindIndex(d => d.ConnectionType == CONNECTION_TYPE.USB_GEN_2))
                    && c.GetFirmwareVersion(ref firmware) == 0));
                File.Delete(hex);
            }
        }

        [Fact]
        public void EnterLeaveAndRebootThroughDFUMode()
        {
            using (var rig = new UsbRig(UsbKind.Gen2))
            {
                var c = rig.Control;
                StandIn device = rig.Device;
                Assert.False(c.CheckForGen2USBDFU());
                Assert.Equal(0u, c.EnterDFU());
                Assert.True(Rig.WaitFor(() => c.CheckForGen2USBDFU()));
                Assert.IsType<DfuUsbDevice>(device.UsbDevices.Single());
                int arrivals = 0;
                c.OCTDeviceConnectEvent += () => arrivals++;
                Assert.Equal(0u, c.LeaveDFU());
                Assert.True(Rig.WaitFor(() => device.UsbDevices.SingleOrDefault() is Gen2UsbDevice && !c.CheckForGen2USBDFU()));
                // A new FirmwareUpdate is expected to return 1 from LeaveDFU once the device is
                // already out of DFU mode.
                Assert.Equal(1u, new FirmwareUpdate().LeaveDFU());

                // The handler is attached after entering DFU, so the single expected arrival is
                // the one caused by leaving DFU.
                Assert.True(Rig.WaitFor(() => arrivals == 1));
                c.ConnectToOCTDevice(c.ConnectedDevices.FindIndex(d => d.ConnectionType == CONNECTION_TYPE.USB_GEN_2));
                Assert.Equal(0u, c.RebootGen2());
                Assert.True(Rig.WaitFor(() => device.UsbDevices.SingleOrDefault() is Gen2UsbDevice));
            }
        }

        [Fact]
        public void DfuFilesAreCheckedAndMalformedHexIsRefused()
        {
            var (hex, _) = HexFile();
            string dfu = Path.GetTempFileName();
            Assert.True(new HEX2DFUClass().ConvertHexToDFU(hex, dfu, 0x0483, 0xDF11, 0x2200));
            var update = new FirmwareUpdate();
            Assert.True(update.ParseDFU_File(dfu, out ushort vid, out ushort pid, out ushort version));
            Assert.Equal((0x0483, 0xDF11, 0x2200), (vid, pid, version));
            byte[] bytes = File.ReadAllBytes(dfu);
            // Flipping one bit in the file's last byte must make ParseDFU_File fail.
            bytes[bytes.Length - 1] ^= 0x40;
            File.WriteAllBytes(dfu, bytes);
            Assert.False(update.ParseDFU_File(dfu, out vid, out pid, out version));

            string[] lines = File.ReadAllLines(hex);
            lines[1] = lines[1].Substring(0, lines[1].Length - 2) + "00";
            File.WriteAllLines(hex, lines);
            Assert.False(new HEX2DFUClass().ConvertHexToDFU(hex, dfu, 0x0483, 0, 0));
            Assert.False(new HEX2DFUClass().ConvertHexToDFU(hex + ".missing", dfu, 0x0483, 0, 0));
            File.Delete(hex);
            File.Delete(dfu);
        }
    }
}
