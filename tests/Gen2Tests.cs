using System.Collections.Generic;
using System.IO;
using System.Linq;
using OctDeviceStandIn;
using ValvoVan;
using Xunit;
using Control = ValvoVan.ValvoVan;

namespace ValvoVanTests
{
    /// <summary>Gen 2 FPGA slots and Gen 2 DAC tables on the Gen 2 USB device.</summary>
    public class Gen2Tests
    {
        [Fact]
        public void FPGASlotsDownloadListReadBackAndSwitch()
        {
            using (var rig = new UsbRig(UsbKind.Gen2))
            {
                var c = rig.Control;
                UsbDeviceStandIn gen2 = rig.Engine;
                // Each value is truncated to a byte, so i = 20 gives 261, stored as 5;
                // neighbouring bytes differ, so a shifted or reordered sector fails the
                // comparison.
                byte[] bits = Enumerable.Range(0, 10000).Select(i => (byte)(i * 13 + 1)).ToArray();
                string file = Path.Combine(Path.GetTempPath(), "engine_fpga.bit");
                File.WriteAllBytes(file, bits);
                var image = new OCTGen2FPGAImageClass();
                Assert.Equal(0u, c.LoadGen2FPGAFromFile(file, ref image));
                // The loader must report 3 sectors for 10000 bytes and keep the bare file name
                // rather than the temp folder path.
                Assert.Equal((10000, 3, "engine_fpga.bit"), (image.Bytes, image.Sectors, image.FPGAFileInfo.FileName));

                var messages = new List<FirmwareDownloadMessageArgs>();
                c.Gen2FPGADownloadMessageEvent += (s, e) => messages.Add(e);
                Assert.Equal(0u, c.SendGen2FPGA(image, 1));
                Assert.Contains(messages, m => m.Message == "Erasing");
                Assert.Contains(messages, m => m.Message == "66 % Downloaded");
                // A successful download raises progress messages, but none of them is flagged
                // Done.
                Assert.DoesNotContain(messages, m => m.Done);
                Assert.Equal(bits, gen2.Board.FPGASlots[1].Data.Take(10000));

                var toc = new OCTGen2FPGATableOfContentsClass();
                Assert.Equal(0u, c.ReadFPGATableOfContents(ref toc));
                OCTGen2OneFPGATableOfContentsEntryClass entry = toc.TableOfContents[1];
                Assert.Equal(("engine_fpga.bit", 10000, 3), (entry.TableName.FileName, entry.Bytes, entry.Sectors));
                // Slot 0 was never written, so its entry stays empty while slot 1 describes the
                // downloaded image.
                Assert.Equal(0, toc.TableOfContents[0].Bytes);

                var back = new OCTGen2FPGAImageClass();
                c.ReadFPGAFromOCTGen2(1, ref back);
                Assert.Equal((10000, 3), (back.Bytes, back.Sectors));
                Assert.Equal(bits, back.DataArray.Take(10000));

                Assert.Equal(0u, c.SwitchFPGAProgram(1));
                Assert.Equal(1u, gen2.Board.ActiveFPGASlot);
                Assert.Equal(0u, c.TestCommand());

                messages.Clear();
                // Messages were cleared first, so the last one belongs to this send: slot 3 is
                // refused with 1127, and that send ends with a Done message.
                Assert.Equal(1127u, c.SendGen2FPGA(image, 3));
                Assert.True(messages.Last().Done);
                File.Delete(file);
            }
        }

        [Fact]
        public void Gen2DACTableOfSeveralSectorsRoundTrips()
        {
            using (var rig = new UsbRig(UsbKind.Gen2))
            {
                var c = rig.Control;
                UsbDeviceStandIn gen2 = rig.Engine;
                var table = new Control.OCTGen2DACTableClass { Speed = 7, FastOrSlow = 1 };
                table.SetSize(450);
                for (int i = 0; i < 450; i++)
                {
                    // Each column gets its own pattern, so swapped or shifted columns show up on
                    // read-back.
                    table.Filter[i] = (ushort)i; table.Pullin[i] = (ushort)(2 * i); table.SOA[i] = 3; table.Pump[i] = (ushort)(450 - i);
                    table.SweepTrigger[i] = (ushort)(i % 2); table.BlankingTrigger[i] = (ushort)(i % 3 == 0 ? 1 : 0);
                }
                Assert.Equal(0u, c.SendGen2DAC(table));
                Assert.Equal(2, gen2.Board.DACSectors.Count);
                var back = new Control.OCTGen2DACTableClass();
                Assert.Equal(0u, c.RequestGen2DAC(ref back));
                // The table is filled only by the request, so these values come from the board and
                // not from the table that was sent.
                Assert.Equal((450, 7, 1), (back.Points, back.Speed, back.FastOrSlow));
                Assert.Equal(table.Filter, back.Filter);
                Assert.Equal(table.Pump, back.Pump);
                Assert.Equal(table.SweepTrigger, back.SweepTrigger);
                Assert.Equal(table.BlankingTrigger, back.BlankingTrigger);
            }
        }
    }
}
