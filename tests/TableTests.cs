using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValvoVan;
using Xunit;
using Control = ValvoVan.ValvoVan;

namespace ValvoVanTests
{
    /// <summary>Settings, tables and images through files and the network stand-in.</summary>
    public class TableTests
    {
        /// <summary>
        /// Path.GetTempFileName creates an empty file and returns its path; with text, the file
        /// becomes a ready-made input, as used for the broken scan settings file.
        /// </summary>
        private static string TempFile(string text = null)
        {
            string path = Path.GetTempFileName();
            if (text != null) File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void FPGASettingsThroughFileAndDevice()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                string file = TempFile();
                // Five values, one of them negative, so the sign must survive both the file and
                // the device path.
                int[] values = { 5, -6, 7, 8, 9 };
                Assert.Equal(0u, c.WriteFPGASettingsToLocalFile(file, ref values, 5));
                // The buffer holds 14 values and count reports how many were filled, so
                // comparisons take only the first count entries.
                int[] read = new int[14];
                uint count = 0;
                Assert.Equal(0u, c.ReadFPGASettingsFromLocalFile(file, ref read, ref count));
                Assert.Equal(values, read.Take((int)count));
                string[] names = new string[14];
                Assert.Equal(0u, c.GetFPGASettingNamesFromFile(file, ref names, ref count));
                Assert.Equal(5u, count);

                Assert.Equal(0u, c.SendFPGASettingsToDevice(ref values, 5));
                Assert.Equal(values, rig.Board.FPGASettings.Ints.Select(x => x.Value));
                Assert.Equal(0u, c.GetFPGASettingsFromDevice(ref read, ref count));
                Assert.Equal(values, read.Take((int)count));
                Assert.Equal(0u, c.GetFPGASettingNamesFromDevice(ref names, ref count));
                Assert.Equal("FPGA int 1", names[1]);

                // The class-based path: fetch from the device, change the first int to 77, write
                // it to a file, read it into a fresh object, then send it.
                var settings = new Control.FPGASettingsClass();
                Assert.Equal(0u, c.GetFPGASettings(ref settings));
                settings.IntScanSettings[0].val = 77;
                Assert.Equal(0u, c.WriteFPGASettingsToFile(file, settings));
                var fromFile = c.CreateInitialFPGASettings();
                Assert.Equal(0u, c.ReadFPGASettingsFromFile(file, ref fromFile));
                // Both the field name and the changed value must survive the file.
                Assert.Equal(("FPGA int 0", 77), (fromFile.IntScanSettings[0].FieldName, fromFile.IntScanSettings[0].val));
                Assert.Equal(0u, c.SendFPGASettings(fromFile));
                Assert.Equal(77, rig.Board.FPGASettings.Ints[0].Value);

                int[] tooMany = new int[15];
                // Fifteen values are refused with code 1 by both the file writer and the sender,
                // while five were accepted.
                Assert.Equal(1u, c.WriteFPGASettingsToLocalFile(file, ref tooMany, 15));
                Assert.Equal(1u, c.SendFPGASettingsToDevice(ref tooMany, 15));
                File.WriteAllText(file, "not xml");
                // Content the reader cannot parse gives 1012 instead of an exception.
                Assert.Equal(1012u, c.ReadFPGASettingsFromLocalFile(file, ref read, ref count));
                File.Delete(file);
            }
        }

        [Fact]
        public void ScanDAQAndModuleSettingsThroughFileAndDevice()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                string file = TempFile();

                var scan = new Control.AllScanSettingsClass();
                Assert.Equal(0u, c.GetScanSettings(ref scan));
                Assert.Equal(new[] { "Scan float 0", "Scan float 1", "Scan float 2" }, scan.FloatScanSettings.Select(x => x.FieldName));
                Assert.True(scan.BoolScanSettings[0].val);
                scan.FloatScanSettings[2].val = 9.25f;
                scan.IntScanSettings[1].val = -3;
                scan.BoolScanSettings[1].val = true;
                Assert.Equal(0u, c.WriteScanSettingsToFile(file, scan));
                var scanFile = c.CreateInitialScanSettings();
                Assert.Equal(0u, c.ReadScanSettingsFromFile(file, ref scanFile));
                Assert.Equal(0u, c.SendScanSettings(scanFile));
                // A float, a negative int and a bool changed before the file write all reach the
                // board after the file read.
                Assert.Equal((9.25f, -3, true), (rig.Board.ScanSettings.Floats[2].Value, rig.Board.ScanSettings.Ints[1].Value, rig.Board.ScanSettings.Bools[1].Value));
                // A settings object built with new, rather than fetched or read from a file, is
                // refused with 1006.
                Assert.Equal(1006u, c.SendScanSettings(new Control.AllScanSettingsClass()));
                Assert.Equal(1007u, c.ReadScanSettingsFromFile(TempFile("<broken"), ref scanFile));
                // After the failed read scanFile holds a single float setting instead of the three
                // it held before, so a failed read does not leave the target unchanged.
                Assert.Single(scanFile.FloatScanSettings);

                var daq = new Control.DAQSettingsClass();
                Assert.Equal(0u, c.GetDAQSettings(ref daq));
                Assert.Equal(new[] { 10, 20, 30 }, daq.IntScanSettings.Select(x => x.val));
                daq.IntScanSettings[2].val = 333;
                daq.BoolScanSettings[0].val = false;
                Assert.Equal(0u, c.WriteDAQSettingsToFile(file, daq));
                var daqFile = c.CreateInitialDAQSettings();
                Assert.Equal(0u, c.ReadDAQSettingsFromFile(file, ref daqFile));
                Assert.Equal(0u, c.SendDAQSettings(daqFile));
                Assert.Equal((333, false), (rig.Board.DAQSettings.Ints[2].Value, rig.Board.DAQSettings.Bools[0].Value));

                var module = new Control.ModuleSettingsClass();
                Assert.Equal(0u, c.GetModuleSettings(ref module));
                Assert.Equal("Module int 1", module.ModuleSettingsInt[1].FieldName);
                module.ModuleSettingsFloat[0].val = 0.125f;
                Assert.Equal(0u, c.WriteModuleSettingsToFile(file, module));
                var moduleFile = c.CreateInitialModuleSettings();
                Assert.Equal(0u, c.ReadModuleSettingsFromFile(file, ref moduleFile));
                Assert.Equal(0u, c.SendModuleSettings(moduleFile));
                Assert.Equal(0.125f, rig.Board.ModuleSettings.Floats[0].Value);
                File.Delete(file);
            }
        }

        [Fact]
        public void FPGAConfigurationTableAndDataWords()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                // Three register and data pairs; 65535 is included to check that a large data
                // value is not cut on its way through the file.
                var table = new Control.FPGAConfigTableClass { Points = 3 };
                table.Register[0] = 1; table.Register[1] = 2; table.Register[2] = 40;
                table.Data[0] = 100; table.Data[1] = 200; table.Data[2] = 65535;
                string file = TempFile();
                // The save call's result is not checked; the read that follows shows whether the
                // file was written.
                c.SaveFPGAConfigFile(file, table);
                var fromFile = new Control.FPGAConfigTableClass();
                Assert.Equal(0u, c.ReadFPGAConfigFile(file, ref fromFile));
                Assert.Equal((3u, 40, 65535), (fromFile.Points, (int)fromFile.Register[2], (int)fromFile.Data[2]));
                Assert.Equal(0u, c.SendFPGAConfig(fromFile));
                var back = new Control.FPGAConfigTableClass();
                Assert.Equal(0u, c.RequestFPGAConfig(ref back));
                Assert.Equal((3u, 2, 200), (back.Points, (int)back.Register[1], (int)back.Data[1]));
                // A header followed by a row with only one field is refused with 1010.
                File.WriteAllLines(file, new[] { "Register,Data", "1,2", "3" });
                Assert.Equal(1010u, c.ReadFPGAConfigFile(file, ref fromFile));

                // One word per line, in decimal or with a 0x prefix, so this file reads as 10, 32
                // and 30, giving a count of 3.
                File.WriteAllLines(file, new[] { "10", "0x20", "30" });
                ushort[] words = new ushort[10];
                int read = 0;
                Assert.Equal(0u, c.ReadFPGADataFile(file, ref words, ref read));
                Assert.Equal(3, read);
                // Sends 3 words to location 2 at start address 0x100; the board records this as
                // its only transfer.
                Assert.Equal(0u, c.SendFPGAData(words, read, 2, 0x100));
                var sent = rig.Board.FPGAData.Single();
                Assert.Equal((2u, 0x100u), (sent.Location, sent.StartAddr));
                Assert.Equal(words.Take(3), sent.Words);
                ushort[] small = new ushort[2];
                // A 2-word buffer for a 3-word file gives 0x403, the same code as a missing file.
                Assert.Equal(0x403u, c.ReadFPGADataFile(file, ref small, ref read));
                Assert.Equal(0x403u, c.ReadFPGADataFile(file + ".missing", ref words, ref read));
                File.Delete(file);
            }
        }

        [Fact]
        public void Gen1DACTableThroughFileAndDevice()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                // 500 points, with FilterDAC rising by 3 per point up to 1497 and LaserDAC falling
                // from 60000 to 59501.
                var table = new Control.DACTableClass { Points = 500, Speed = 3, Timer1Time = 10, Timer1Duration = 11, Timer2Time = 12, Timer2Duration = 13 };
                for (int i = 0; i < 500; i++) { table.FilterDAC[i] = (ushort)(i * 3); table.LaserDAC[i] = (ushort)(60000 - i); }
                string file = TempFile();
                c.SaveDACFile(file, table);
                var fromFile = new Control.DACTableClass();
                Assert.Equal(0u, c.ReadDACFile(file, ref fromFile));
                Assert.Equal((500u, 3u, 13u), (fromFile.Points, fromFile.Speed, fromFile.Timer2Duration));
                Assert.Equal(table.LaserDAC.Take(500), fromFile.LaserDAC.Take(500));
                var packets = new List<PacketsSentArgs>();
                // The handler copies the four fields into a new object on each call, so the list
                // keeps each report's values as they were when it was raised.
                c.PacketSentEvent += (s, e) => packets.Add(new PacketsSentArgs(e.BytesTotal, e.BytesSent, e.Errors, e.Done));
                Assert.Equal(0u, c.SendDAC(fromFile));
                // The send raises six reports: the fifth has 1600 bytes sent and the sixth is
                // marked done.
                Assert.Equal(6, packets.Count);
                Assert.Equal(1600, packets[4].BytesSent);
                Assert.True(packets[5].Done);
                var back = new Control.DACTableClass();
                Assert.Equal(0u, c.RequestDAC(ref back));
                // The request reads the table back from the board, timers and both 500-point
                // arrays included.
                Assert.Equal((500u, 3u, 11u), (back.Points, back.Speed, back.Timer1Duration));
                Assert.Equal(table.FilterDAC.Take(500), back.FilterDAC.Take(500));
                Assert.Equal(table.LaserDAC.Take(500), back.LaserDAC.Take(500));

                bool flag = false;
                Assert.Equal(0u, c.SetSaveDACTableToFlash(true));
                Assert.Equal(0u, c.GetSaveDACTableToFlash(ref flag));
                Assert.True(flag);
                Assert.Equal(0u, c.SetHighVoltageOnDuringDACDownload(true));
                Assert.Equal(0u, c.GetHighVoltageOnDuringDACDownload(ref flag));
                Assert.True(flag);
                // Setting the flag back to false checks that the getter follows the setter and is
                // not stuck at true.
                Assert.Equal(0u, c.SetHighVoltageOnDuringDACDownload(false));
                Assert.Equal(0u, c.GetHighVoltageOnDuringDACDownload(ref flag));
                Assert.False(flag);
                File.Delete(file);
            }
        }

        [Fact]
        public void Gen2DACFiles()
        {
            // No rig is needed because only file reading and writing are tested.
            var c = Rig.NewControl();
            var table = new Control.OCTGen2DACTableClass { Speed = 4, FastOrSlow = 1 };
            // SetSize(3) is called before the arrays are filled, and the read back later reports
            // Points as 3.
            table.SetSize(3);
            for (int i = 0; i < 3; i++) { table.Filter[i] = (ushort)(i + 1); table.Pump[i] = (ushort)(100 * i); table.BlankingTrigger[i] = 1; }
            string file = TempFile(), gen1 = TempFile();
            c.SaveGen2DACFile(file, table);
            Assert.True(c.IsThisAGen2DACFile(file));
            var read = new Control.OCTGen2DACTableClass();
            Assert.Equal(0u, c.ReadGen2DACFile(file, ref read));
            Assert.Equal((3, 4, 1), (read.Points, read.Speed, read.FastOrSlow));
            Assert.Equal(new ushort[] { 0, 100, 200 }, read.Pump);

            // A Gen 1 DAC file is not recognised as Gen 2, and neither is the arbitrary text
            // written next.
            c.SaveDACFile(gen1, new Control.DACTableClass { Points = 2 });
            Assert.False(c.IsThisAGen2DACFile(gen1));
            File.WriteAllText(gen1, "DAC table\r\n1,2\r\n");
            Assert.False(c.IsThisAGen2DACFile(gen1));
            // The Gen 1 file is saved again because the text above replaced it; reading it as Gen
            // 2 gives 0x3F2.
            c.SaveDACFile(gen1, new Control.DACTableClass { Points = 2 });
            Assert.Equal(0x3F2u, c.ReadGen2DACFile(gen1, ref read));
            // An extra three-field row after a valid Gen 2 table makes the read fail with 1122.
            File.AppendAllText(file, "1,2,3\r\n");
            Assert.Equal(1122u, c.ReadGen2DACFile(file, ref read));
            File.Delete(file);
            File.Delete(gen1);
            c.ShutdownOCTControl();
        }

        [Fact]
        public void EngineDACRegisterSetup()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                var setup = new Control.DACRegisterSetupTableClass { Key = 0x55, TableSize = 3 };
                // Entry 0 keeps its default values; entries 1 and 2 carry the values checked after
                // the file and device round trips.
                setup.WhichDAC[1] = 1; setup.Register[1] = 7; setup.Value[1] = 0x1FF; setup.Register[2] = 9; setup.Value[2] = 42;
                string file = TempFile();
                c.WriteGen2DACSetupFile(file, setup);
                var fromFile = new Control.DACRegisterSetupTableClass();
                Assert.Equal(0u, c.ReadGen2DACSetupFile(file, ref fromFile));
                Assert.Equal((3, 1, 7, 0x1FF), (fromFile.TableSize, fromFile.WhichDAC[1], fromFile.Register[1], fromFile.Value[1]));
                Assert.Equal(0u, c.SendDACRegisterSetupTable(ref fromFile));
                var back = new Control.DACRegisterSetupTableClass();
                Assert.Equal(0u, c.GetDACRegisterSetupTable(ref back));
                Assert.Equal((3, 9, 42), (back.TableSize, back.Register[2], back.Value[2]));
                // A row with two fields gives 1010, and so do an empty file and a missing file.
                File.WriteAllText(file, "Which DAC (0/1),Register,Value\n1,2\n");
                Assert.Equal(1010u, c.ReadGen2DACSetupFile(file, ref fromFile));
                File.WriteAllText(file, "");
                Assert.Equal(1010u, c.ReadGen2DACSetupFile(file, ref fromFile));
                Assert.Equal(1010u, c.ReadGen2DACSetupFile(file + ".missing", ref fromFile));

                // The third argument picks the DAC: 0 writes the filter value and 1 the laser
                // value, as the read of register 3 shows.
                Assert.Equal(0u, c.WriteEngineDACRegister(3, 0xAB, 0));
                Assert.Equal(0u, c.WriteEngineDACRegister(3, 0xCD, 1));
                Assert.Equal(0u, c.WriteEngineDACRegister(5, 0xEF, 1));
                uint filter = 0, laser = 0;
                Assert.Equal(0u, c.ReadEngineDACRegister(3, ref filter, ref laser));
                Assert.Equal((0xABu, 0xCDu), (filter, laser));
                uint[] filters = null, lasers = null;
                // The bulk read returns eight registers for each DAC, including the values written
                // to registers 3 and 5.
                Assert.Equal(0u, c.ReadEngineDACRegisters(ref filters, ref lasers));
                Assert.Equal((8, 0xABu, 0xEFu), (filters.Length, filters[3], lasers[5]));
                File.Delete(file);

                // A table that no device received is not reported as sent.
                c.StopNetworkControlInterface();
                Assert.Equal(1002u, c.SendDACRegisterSetupTable(ref fromFile));
            }
        }

        [Fact]
        public void FirmwareAndFPGAImages()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                // 1001 bytes, not a round size, with each value i*7 wrapped to a byte; last must
                // report the full length.
                byte[] firmware = Enumerable.Range(0, 1001).Select(i => (byte)(i * 7)).ToArray();
                string file = TempFile();
                File.WriteAllBytes(file, firmware);
                byte[] loaded = null;
                int last = 0;
                c.LoadFirmwareFromFile(file, ref loaded, ref last);
                Assert.Equal(firmware, loaded);
                Assert.Equal(1001, last);
                // ReadFully gets 10 as its second argument, far less than the 1001-byte file, and
                // still returns every byte, so that argument is only a starting size.
                using (var stream = File.OpenRead(file)) Assert.Equal(firmware, Control.ReadFully(stream, 10));
                Assert.Equal(0u, c.LoadFirmware(ref loaded));
                Assert.Equal(firmware, rig.Board.Firmware);
                byte[] none = null;
                // A null image is refused with 1030.
                Assert.Equal(1030u, c.LoadFirmware(ref none));

                // 140000 bytes, each i mod 251, arrive at the board as three sections numbered 0
                // to 2.
                byte[] image = Enumerable.Range(0, 140000).Select(i => (byte)(i % 251)).ToArray();
                File.WriteAllBytes(file, image);
                c.LoadFPGAFromFile(file, ref loaded, ref last);
                Assert.Equal(image.Length, last);
                var sections = new List<int>();
                c.FPGASectionSentEvent += (s, e) => sections.Add(e.FPGASectionsSent);
                Assert.Equal(0u, c.LoadFPGAMultisection(ref loaded, true));
                Assert.Equal(new uint[] { 0, 1, 2 }, rig.Board.FPGASectionsReceived);
                Assert.Equal(image, rig.Board.FPGAImage);
                Assert.True(sections.Count >= 3);
                ushort[] words = new ushort[64];
                Assert.Equal(0u, c.GetFPGAImage(64, 65500, ref words));
                // The call reads 64 words from byte offset 65500, so words[1] is built from bytes
                // 65502 and 65503. Those bytes are 242 and 243, since 65502 = 251*260 + 242, and
                // BitConverter joins them low byte first into 62450.
                Assert.Equal(BitConverter.ToUInt16(image, 65502), words[1]);

                byte[] small = { 1, 2, 3, 4, 5 };
                // With true the five-byte image replaces the stored one; with false the board
                // keeps that five-byte image even though the larger image is passed.
                Assert.Equal(0u, c.LoadFPGA(ref small, true));
                Assert.Equal(small, rig.Board.FPGAImage);
                Assert.Equal(0u, c.LoadFPGA(ref loaded, false));
                Assert.Equal(small, rig.Board.FPGAImage);
                Assert.Equal(new uint[6], rig.Sent(202, c.ResetFPGA));
                Assert.Equal(new uint[6], rig.Sent(206, c.JustProgramFPGA));
                Assert.Equal(new uint[6], rig.Sent(156, c.EraseFlash));
                Assert.Equal(new uint[6], rig.Sent(153, c.EraseNVRAM));
                Assert.Equal(new uint[6], rig.Sent(122, c.RebootSystem));
                File.Delete(file);
            }
        }
    }
}
