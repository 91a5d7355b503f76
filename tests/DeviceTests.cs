using System.Collections.Generic;
using System.Linq;
using ValvoVan;
using Xunit;

namespace ValvoVanTests
{
    /// <summary>Device commands through the control on the network link.</summary>
    public class DeviceTests
    {
        [Fact]
        public void DeviceIdentity()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                uint major = 0, minor = 0, build = 0, type = 0, board = 0;
                string text = "", typeName = "", boardName = "";
                // The version is expected to come back as the three numbers 1, 12 and 0, each in
                // its own ref argument.
                Assert.Equal(0u, c.GetNumericalFirmwareVersion(ref major, ref minor, ref build));
                Assert.Equal((1u, 12u, 0u), (major, minor, build));
                Assert.Equal(0u, c.GetFirmwareBuildDate(ref text));
                // Only the build date has trailing NUL characters stripped before the compare, so
                // the control may hand it back padded. The other strings are compared exactly.
                Assert.Equal(rig.Board.BuildDate, text.TrimEnd('\0'));
                // Serial and part numbers are written to the device first and then read back, so
                // each check covers both directions of the exchange.
                Assert.Equal(0u, c.SetSerialNum("SN-4711"));
                Assert.Equal(0u, c.GetSerialNum(ref text));
                Assert.Equal("SN-4711", text);
                Assert.Equal(0u, c.SetPartNum("PN-77"));
                Assert.Equal(0u, c.GetPartNum(ref text));
                Assert.Equal("PN-77", text);
                Assert.Equal(0u, c.GetManufacturer(ref text));
                Assert.Equal(rig.Board.Manufacturer, text);
                Assert.Equal(0u, c.GetSystemType(ref type, ref typeName));
                Assert.Equal((42u, "DAQ"), (type, typeName));
                // BoardVersion is changed on the board right before the query, so the returned
                // board number 5 and its name "Rev F" can only come from this read.
                rig.Board.BoardVersion = 5;
                Assert.Equal(0u, c.GetSystemTypeAndBoardVersion(ref type, ref board, ref typeName, ref boardName));
                Assert.Equal((5u, "Rev F"), (board, boardName));
                uint[] usb = new uint[20];
                uint words = 0;
                // The array has room for 20 words, but the device reports only 4; just the first
                // word is checked.
                Assert.Equal(0u, c.GetUSBInfo(ref usb, ref words));
                Assert.Equal(4u, words);
                Assert.Equal(0x1343u, usb[0]);
                uint chars = 0;
                Assert.Equal(0u, c.GetSystemInfo(ref text, ref chars));
                // StartsWith rather than Equal, so any extra text after the board's SystemInfo is
                // tolerated.
                Assert.StartsWith(rig.Board.SystemInfo, text);
            }
        }

        [Fact]
        public void ScanAndLightSourceChangeTheDeviceState()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                bool pointing = true;
                // Each pair of commands is followed by a check of the board's own flags, so both
                // the on path and the off path are confirmed on the device side.
                Assert.Equal(0u, c.StartScan());
                Assert.Equal(0u, c.SourceCurrentOn());
                Assert.True(rig.Board.Sweeping && rig.Board.LightSourceOn);
                Assert.Equal(0u, c.StopScan());
                Assert.Equal(0u, c.SourceCurrentOff());
                Assert.False(rig.Board.Sweeping || rig.Board.LightSourceOn);
                Assert.Equal(0u, c.SetPointingLaserEnable(true));
                Assert.Equal(0u, c.GetPointingLaserEnable(ref pointing));
                Assert.True(pointing && rig.Board.PointingLaserOn);
                Assert.Equal(0u, c.SetPointingLaserEnable(false));
                Assert.Equal(0u, c.GetPointingLaserEnable(ref pointing));
                Assert.False(pointing);
                Assert.Equal(0u, c.SetTimerEnable(true));
                Assert.Equal(0u, c.BypassInterlock(true));
                Assert.Equal((1u, 1u), (rig.Board.TimerEnable, rig.Board.InterlockBypass));
                // ParkFilterAndLaser and its two-channel variant share command 119. The arguments
                // fill the first two or four data words in order, and the remaining words are
                // expected to stay zero.
                Assert.Equal(new uint[] { 100, 200, 0, 0, 0, 0 }, rig.Sent(119, () => c.ParkFilterAndLaser(100, 200)));
                Assert.Equal(new uint[] { 1, 2, 3, 4, 0, 0 }, rig.Sent(119, () => c.ParkFilterAndLaser2Channels(1, 2, 3, 4)));
            }
        }

        [Fact]
        public void DiagnosticsAndClockDelayRoundTrip()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                uint value = 0;
                // Two diagnostics under the same first argument, 3, are set, one with the extra
                // float. Reading each back checks that entries 1 and 2 keep separate values.
                Assert.Equal(0u, c.SetDiagnostic(3, 1, 77));
                Assert.Equal(0u, c.SetDiagnostic(3, 2, 88, 1.5f));
                Assert.Equal(0u, c.GetDiagnostic(3, 1, ref value));
                Assert.Equal(77u, value);
                Assert.Equal(0u, c.GetDiagnostic(3, 2, ref value));
                Assert.Equal(88u, value);
                Assert.Equal(0u, c.SetClockDelay(200));
                Assert.Equal(0u, c.GetClockDelay(ref value));
                Assert.Equal(200u, value);
                // 200 is accepted, but 256 is expected to fail with 1008 before anything is sent.
                // The board's command count must not change, and the earlier delay of 200 must
                // survive.
                int sent = rig.Board.CommandsSeen.Count;
                Assert.Equal(1008u, c.SetClockDelay(256));
                Assert.Equal(sent, rig.Board.CommandsSeen.Count);
                Assert.Equal(0u, c.GetClockDelay(ref value));
                Assert.Equal(200u, value);
            }
        }

        [Fact]
        public void StatusTemperaturesAndCounters()
        {
            // The rig is built with PassthroughBoard1 set to 0. The last check of this test,
            // AreOtherBoardsAttached, expects both flags to come back false.
            using (var rig = new NetworkRig(d => d.Network.PassthroughBoard1 = 0))
            {
                var c = rig.Control;
                uint[] status = new uint[100];
                uint words = 0, one = 0, seconds = 0;
                Assert.Equal(0u, c.GetSystemStatus(ref status, ref words));
                Assert.Equal(5u, words);
                Assert.Equal(13u, status[2]);
                // The return code of GetOneSystemStatus is not checked. The test only expects that
                // index 4 holds 19 after the preceding ReadSystemStatus.
                Assert.Equal(0u, c.ReadSystemStatus(ref words));
                c.GetOneSystemStatus(4, ref one);
                Assert.Equal(19u, one);
                Assert.Equal(0u, c.GetSystemStatusGen2(ref status, ref words));
                Assert.Equal(17u, status[3]);
                float a = 0, b = 0, e = 0, h = 0;
                Assert.Equal(0u, c.GetBoardTemp(ref a, ref b, ref e, ref h));
                Assert.Equal(41.25f, a);
                // 41.25 is exact in binary floating point and is compared exactly. 33.1 is not
                // exact, so it is compared to 3 decimal places.
                Assert.Equal(33.1f, h, 3);
                Assert.Equal(0u, c.GetLaserOnTime(ref seconds));
                Assert.Equal(3600u, seconds);
                // Each on-time counter is set, read back, reset and read again, so the set path
                // and the reset path are each proven by a read.
                Assert.Equal(0u, c.SetLaserOnTime(99));
                Assert.Equal(0u, c.GetLaserOnTime(ref seconds));
                Assert.Equal(99u, seconds);
                Assert.Equal(0u, c.ResetLaserOnTime());
                Assert.Equal(0u, c.GetLaserOnTime(ref seconds));
                Assert.Equal(0u, seconds);
                Assert.Equal(0u, c.SetSystemOnTime(1234));
                Assert.Equal(0u, c.GetSystemOnTime(ref seconds));
                Assert.Equal(1234u, seconds);
                Assert.Equal(0u, c.ResetSystemOnTime());
                Assert.Equal(0u, c.GetSystemOnTime(ref seconds));
                Assert.Equal(0u, seconds);
                double value = 0;
                // The wavelength and FSR values arrive as doubles and are compared to 3 decimal
                // places.
                Assert.Equal(0u, c.GetWavelengthAtSweepTrigger(ref value));
                Assert.Equal(1310.5, value, 3);
                Assert.Equal(0u, c.GetWavelengthAtEndTrigger(ref value));
                Assert.Equal(1360.25, value, 3);
                Assert.Equal(0u, c.GetKClockFSR(ref value));
                Assert.Equal(5.5, value, 3);
                bool comm1 = true, comm2 = true;
                Assert.Equal(0u, c.AreOtherBoardsAttached(ref comm1, ref comm2));
                Assert.False(comm1 || comm2);
            }
        }

        [Fact]
        public void DeviceErrorsAreReadAndCleared()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                var states = new SystemErrorStateType();
                // The mask sets three bits, 1 + 32 + 16384 = 16417. These are expected to show up
                // as SystemIsInError, B15VInError and BM15VInError, with every other flag false.
                rig.Board.SystemErrorStates = 1 | 1 << 5 | 1 << 14;
                Assert.Equal(0u, c.GetSystemErrorStates(ref states));
                Assert.True(states.SystemIsInError && states.B15VInError && states.BM15VInError);
                Assert.False(states.B5VInError || states.CPUTemperatureInError);
                // A second read with only bit 14 set proves the flags are rebuilt on each read
                // rather than accumulated, since B15VInError must drop back to false.
                rig.Board.SystemErrorStates = 1 << 14;
                Assert.Equal(0u, c.GetSystemErrorStates(ref states));
                Assert.True(states.BM15VInError);
                Assert.False(states.B15VInError);
                // After ResetSystemErrorState, the next read is expected to show BM15VInError
                // cleared, even though the test itself never changes SystemErrorStates again.
                Assert.Equal(0u, c.ResetSystemErrorState());
                Assert.Equal(0u, c.GetSystemErrorStates(ref states));
                Assert.False(states.BM15VInError);
                uint[] boot = new uint[250];
                uint count = 0;
                // The 250-word buffer is larger than needed. The count of 2 tells how many
                // entries, here 101 and 202, are valid.
                Assert.Equal(0u, c.GetBootErrors(ref boot, ref count));
                Assert.Equal((2u, 101u, 202u), (count, boot[0], boot[1]));
                // The board's error list is expected to hold two entries, codes 5 and 9 with data
                // 50 and 90. The second entry has DAQ time 101.
                var list = new ErrorListClass();
                Assert.Equal(0u, c.GetErrorMessages(ref list));
                Assert.Equal(2u, list.NumSystemErrors);
                Assert.Equal(new uint[] { 5, 9 }, new[] { list.ErrorList[0], list.ErrorList[1] });
                Assert.Equal(new uint[] { 50, 90 }, new[] { list.ErrorData[0], list.ErrorData[1] });
                Assert.Equal(101u, list.ErrorDAQTime[1]);
                Assert.Equal(0u, c.ClearErrorMessages());
                // A fresh list is used so that entries left over from the first read cannot
                // satisfy the zero-count check.
                list = new ErrorListClass();
                Assert.Equal(0u, c.GetErrorMessages(ref list));
                Assert.Equal(0u, list.NumSystemErrors);
            }
        }

        [Fact]
        public void ErrorStringsBelow1000ComeFromTheDevice()
        {
            using (var rig = new NetworkRig())
            {
                string text = "";
                // Codes below 1000 are expected to be answered by the device as "Device error N".
                // Code 1003 is expected to be resolved by the host: the number of command 109
                // requests seen by the board must stay the same.
                Assert.Equal("Device error 42", rig.Control.GetErrorString(42));
                rig.Control.GetCErrorString(7, ref text);
                Assert.Equal("Device error 7", text);
                int asked = rig.Board.CommandsSeen.FindAll(x => x.Command == 109).Count;
                Assert.Equal("OCT Control: Checksum Error", rig.Control.GetErrorString(1003));
                Assert.Equal(asked, rig.Board.CommandsSeen.FindAll(x => x.Command == 109).Count);
            }
        }

        [Fact]
        public void TECStatusOfBothChannels()
        {
            using (var rig = new NetworkRig())
            {
                // tecError starts at 9, so the later expectation of 0 proves the call actually
                // wrote it.
                uint state = 0, inRange = 0, warming = 0, outOfRange = 0, tecError = 9, points = 0;
                int temp = 0;
                int[] temps = new int[100];
                uint[] times = new uint[100], states = new uint[100];
                Assert.Equal(0u, rig.Control.GetTECStatus(ref state, ref inRange, ref warming, ref outOfRange, ref tecError, ref temp, ref points, ref temps, ref times, ref states));
                // The first channel reports temperature 2500 with two history points. The second
                // channel, read next, is told apart by its temperature of 2600.
                Assert.Equal((3u, 40u, 2u, 1u, 0u, 2500), (state, inRange, warming, outOfRange, tecError, temp));
                Assert.Equal(2u, points);
                Assert.Equal((2490, 2500), (temps[0], temps[1]));
                Assert.Equal((2u, 3u), (times[1], states[1]));
                Assert.Equal(0u, rig.Control.GetTEC2Status(ref state, ref inRange, ref warming, ref outOfRange, ref tecError, ref temp, ref points, ref temps, ref times, ref states));
                Assert.Equal(2600, temp);
                // Both resets use command 116, and the first data word selects the channel: 0 for
                // the first, 1 for the second.
                Assert.Equal(new uint[] { 0, 0, 0, 0, 0, 0 }, rig.Sent(116, rig.Control.ResetTEC));
                Assert.Equal(new uint[] { 1, 0, 0, 0, 0, 0 }, rig.Sent(116, rig.Control.ResetTEC2));
            }
        }

        [Fact]
        public void LowSpeedADChannels()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                uint[] raw = new uint[40];
                float[] scaled = new float[40];
                string[] names = new string[40];
                uint channels = 0, rawOne = 0;
                float scaledOne = 0;
                string name = "";
                Assert.Equal(0u, c.GetLowSpeedAD(ref raw, ref scaled, ref names, ref channels));
                Assert.Equal(3u, channels);
                Assert.Equal(("Laser temp", 2048u), (names[1], raw[1]));
                // 3.3 is not exact as a float, so the scaled value is compared to 3 decimal
                // places.
                Assert.Equal(3.3f, scaled[2], 3);
                Assert.Equal(0u, c.ReadLowSpeedAD(ref channels));
                c.GetLowSpeedADOneChannel(2, ref rawOne, ref scaledOne, ref name);
                Assert.Equal(("Supply 5V", 3300u), (name, rawOne));
                float[] stdDev = new float[40];
                Assert.Equal(0u, c.GetLowSpeedADStdDev(ref stdDev, ref channels));
                Assert.Equal(1.5f, stdDev[1]);
                Assert.Equal(0u, c.SetLowSpeedADPolling(true));
                Assert.Equal(1u, rig.Board.ADPolling);
                // After the board is given 41 channels, ReadLowSpeedAD is expected to fail with
                // 1005, while the earlier read of 3 channels succeeded.
                rig.Board.LowSpeedAD = System.Linq.Enumerable.Range(0, 41).Select(i => ("Channel " + i, (ushort)i)).ToArray();
                Assert.Equal(1005u, c.ReadLowSpeedAD(ref channels));
            }
        }

        [Fact]
        public void FPGARegisters()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                uint[] values = new uint[40];
                string[] names = new string[40];
                uint count = 0, value = 0;
                bool is32 = false;
                string name = "";
                // The board is expected to report three 32-bit registers, with register 2 named
                // "Sweep rate" and holding 100000.
                Assert.Equal(0u, c.GetFPGARegisters(ref values, ref names, ref count, ref is32));
                Assert.Equal((3u, true, "Sweep rate", 100000u), (count, is32, names[2], values[2]));
                Assert.Equal(0u, c.ReadFPGARegisters(ref count));
                c.GetOneFPGARegister(1, ref value);
                c.GetOneFPGARegisterName(1, ref name);
                Assert.Equal(("Status", 0x22u), (name, value));
                // Index 3 lies past the three registers just read. The test expects value to keep
                // 0x22 from the previous call.
                c.GetOneFPGARegister(3, ref value);
                Assert.Equal(0x22u, value);
                Assert.Equal(0u, c.SetFPGARegister(5, 0xBEEF));
                Assert.Equal(0u, c.SetFPGARegister(6, 0x1234));
                Assert.Equal(0u, c.GetFPGARegister(5, ref value));
                Assert.Equal(0xBEEFu, value);
                uint[] range = new uint[10];
                // The range 4 to 6 is inclusive and yields three words. Register 4 was never
                // written and reads 0, while 5 and 6 hold the values set above.
                Assert.Equal(0u, c.GetFPGARegisterRange(4, 6, ref range));
                Assert.Equal(new uint[] { 0, 0xBEEF, 0x1234 }, new[] { range[0], range[1], range[2] });
                Assert.Equal(0u, c.FPGAADCEnable(true));
                Assert.Equal(1u, rig.Board.ADCEnable);
                // ResetPHY is expected to send command 145 with all six data words zero.
                Assert.Equal(new uint[6], rig.Sent(145, c.ResetPHY));
            }
        }

        [Fact]
        public void MotionOfVDLAndStepper()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                // An absolute move to 12.5 followed by a relative move of 2.5 should leave the
                // board's VDL at 15.
                Assert.Equal(0u, c.MoveAbsVDL(12.5f, 1));
                Assert.Equal(0u, c.MoveRelVDL(2.5f, 1));
                Assert.Equal(15f, rig.Board.VDLPosition);
                // StopVDL is expected to send command 376 with all six data words zero.
                Assert.Equal(new uint[6], rig.Sent(376, c.StopVDL));
                DAQStateClass state = null;
                // The handler stores the state from each heartbeat. WaitFor polls until a
                // heartbeat reports the VDL at position 15.
                c.DAQHeartbeatEvent += (s, e) => state = e.DAQState;
                Assert.True(Rig.WaitFor(() => state != null && state.VDLPosition == 15f));
                Assert.Equal(0u, c.HomeVDL());
                Assert.Equal(0f, rig.Board.VDLPosition);

                float position = 0, target = 0, speed = 0;
                uint stepperState = 0, lastMove = 0, error = 0;
                bool home = false, limit = true;
                int homeError = 0;
                // An absolute move to 10 at speed 2, then a relative move of -3 at speed 4, gives
                // position and target 7. The speed reported is that of the last move, 4.
                Assert.Equal(0u, c.MoveAbsStepper(10f, 2f));
                Assert.Equal(0u, c.MoveRelStepper(-3f, 4f));
                Assert.Equal(0u, c.GetStepperStatus(ref position, ref target, ref speed, ref stepperState, ref home, ref limit, ref homeError, ref lastMove, ref error));
                Assert.Equal((7f, 7f, 4f, 1u), (position, target, speed, stepperState));
                Assert.Equal(0u, c.StopStepper());
                Assert.Equal(0u, c.HomeStepper());
                Assert.Equal(0u, c.GetStepperStatus(ref position, ref target, ref speed, ref stepperState, ref home, ref limit, ref homeError, ref lastMove, ref error));
                // After homing, the position is expected to be 0 and the stepper state 2, where
                // the state after moving was 1.
                Assert.Equal((0f, 2u), (position, stepperState));
            }
        }

        [Fact]
        public void NamedDataOfEachType()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                int i = 0;
                float f = 0;
                bool b = false;
                string name = "";
                // Entry 0 holds an int, entry 1 a float and entry 2 a bool. Each is read back with
                // a ref of the same type.
                Assert.Equal(0u, c.SetNamedData(0, 42, "Answer"));
                Assert.Equal(0u, c.SetNamedData(1, 2.5f, "Gain"));
                Assert.Equal(0u, c.SetNamedData(2, true, "Armed"));
                Assert.Equal(0u, c.GetNamedData(0, ref i, ref name));
                Assert.Equal((42, "Answer"), (i, name));
                Assert.Equal(0u, c.GetNamedData(1, ref f, ref name));
                Assert.Equal((2.5f, "Gain"), (f, name));
                Assert.Equal(0u, c.GetNamedData(2, ref b, ref name));
                Assert.True(b);
                // Reading the float entry through an int ref is expected to fail with 1049.
                Assert.Equal(1049u, c.GetNamedData(1, ref i, ref name));
                var all = new List<ValvoVan.ValvoVan.OneNamedDataClass>();
                Assert.Equal(0u, c.GetAllNamedData(ref all));
                Assert.Equal("Gain", all[1].Name);
                Assert.Equal(3, all.Count);
                Assert.Equal(0u, c.ClearNamedDataEntry(0));
                // Clearing entry 0 should leave keys 1 and 2 in the board's dictionary, in that
                // order.
                Assert.Equal(new uint[] { 1, 2 }, new List<uint>(rig.Board.NamedData.Keys).ToArray());
                Assert.Equal(0u, c.ClearAllNamedData());
                Assert.Empty(rig.Board.NamedData);
            }
        }

        [Fact]
        public void ConfigurationSwitching()
        {
            using (var rig = new NetworkRig())
            {
                int config = 0, loaded = 0;
                // Switching to 2 and then to 1 is checked through GetConfiguration. The loaded
                // configuration is expected to stay 3 regardless of either switch.
                Assert.Equal(0u, rig.Control.SwitchConfiguration(2));
                Assert.Equal(0u, rig.Control.GetConfiguration(ref config));
                Assert.Equal(2, config);
                Assert.Equal(0u, rig.Control.SwitchConfiguration(1));
                Assert.Equal(0u, rig.Control.GetConfiguration(ref config));
                Assert.Equal(1, config);
                Assert.Equal(0u, rig.Control.GetLoadedConfiguration(ref loaded));
                Assert.Equal(3, loaded);
            }
        }

        [Fact]
        public void ConsoleDebugAndTransferStatistics()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                string console = "";
                uint chars = 0, commandIn = 0, valueIn = 0, bytes = 0, value = 0;
                Assert.Equal(0u, c.GetConsoleMessages(ref console, ref chars));
                // The console log is expected to contain the boot line and the "laser ready" line.
                // Clearing it must empty the board's ConsoleLines.
                Assert.Contains("Firmware Boot 1.12.0", console);
                Assert.Contains("laser ready", console);
                Assert.Equal(0u, c.ClearConsoleMessages());
                Assert.Empty(rig.Board.ConsoleLines);
                int[] debug = new int[1024];
                uint entries = 0;
                Assert.Equal(0u, c.GetDebugData(ref debug, ref entries));
                Assert.Equal(5u, entries);
                // Five debug entries are expected, including the negative value -20, out of a
                // 1024-entry buffer.
                Assert.Equal(new[] { 10, -20, 30, 40, 50 }, new[] { debug[0], debug[1], debug[2], debug[3], debug[4] });
                uint f1 = 0, f2 = 0, f3 = 0, f4 = 0, f5 = 0, f6 = 0;
                Assert.Equal(0u, c.GetDebugDataFields(1, ref f1, ref f2, ref f3, ref f4, ref f5, ref f6));
                Assert.Equal((3u, 18u), (f1, f6));
                // The device is expected to echo command 4 and return the value plus one, 10
                // becoming 11.
                Assert.Equal(0u, c.DebugCommand(4, 10, ref commandIn, ref valueIn));
                Assert.Equal((4u, 11u), (commandIn, valueIn));
                uint[] readback = new uint[0];
                // The readback array is passed with length 0 and must come back replaced by the
                // two words 6 and 20.
                Assert.Equal(0u, c.DebugCommandWithDataReadback(6, 20, ref bytes, ref readback));
                Assert.Equal(new uint[] { 6, 20 }, readback);
                Assert.Equal(0u, c.WriteDAQRegisterBit(3, 1, 1));
                Assert.Equal(0u, c.ReadDAQRegisterBit(3, 1, ref value));
                Assert.Equal(1u, value);
                Assert.Equal(0u, c.WriteDAQPHYRegister(0, 4, 0x55));
                Assert.Equal(0u, c.ReadDAQPHYRegister(0, 4, ref value));
                Assert.Equal(0x55u, value);
                var zero = new ValvoVan.ValvoVan.ZeroPacketErrorDataClass();
                c.GetZeroPacketErrors(ref zero);
                // By this point in the test, more than 10 commands have gone through the exchange,
                // and none of them should have counted as a zero-packet error.
                Assert.True(zero.TotalCommands > 10);
                Assert.Equal(0u, zero.TotalErrors);
                int sent = 0, packets = 0, retried = 0, timeouts = 0, checksums = 0, time = 0, dataBytes = 0;
                // "SN-ABCDEFG" is 10 characters long. The last-command statistics are expected to
                // show 10 data bytes sent in one packet with no retries.
                Assert.Equal(0u, c.SetSerialNum("SN-ABCDEFG"));
                c.GetLastCommandInfo(ref sent, ref packets, ref retried, ref timeouts, ref checksums, ref time, ref dataBytes);
                Assert.Equal((10, 1, 0), (dataBytes, packets, retried));
                Assert.NotNull(c.GetLastDebugString());
            }
        }
    
        [Fact]
        public void RefusedChunksAreResentAndZeroPacketsRetried()
        {
            using (var rig = new NetworkRig())
            {
                var c = rig.Control;
                int sent = 0, packets = 0, retried = 0, timeouts = 0, checksums = 0, time = 0, dataBytes = 0;
                string serial = "";
                // With RejectChunks at 3, the Exchange refuses three chunk attempts in a row by
                // answering with status word 1. The host is expected to resend the chunk, giving 4
                // packets, with each refusal counted as both a retry and a checksum error.
                rig.Board.RejectChunks = 3;
                Assert.Equal(0u, c.SetSerialNum("RETRIED-1"));
                c.GetLastCommandInfo(ref sent, ref packets, ref retried, ref timeouts, ref checksums, ref time, ref dataBytes);
                Assert.Equal((4, 3, 3), (packets, retried, checksums));
                Assert.Equal("RETRIED-1", rig.Board.SerialNumber);

                // With 11 refusals, the Exchange stops after more than 10 refusals and waits for a
                // new header. The host is expected to report 1004 and leave the serial number
                // unchanged.
                rig.Board.RejectChunks = 11;
                Assert.Equal(1004u, c.SetSerialNum("NEVER"));
                Assert.Equal("RETRIED-1", rig.Board.SerialNumber);
                rig.Board.RejectChunks = 0;

                var before = new ValvoVan.ValvoVan.ZeroPacketErrorDataClass();
                c.GetZeroPacketErrors(ref before);
                // Each zero-packet sync makes the Exchange drop the command and answer with a sync
                // whose last word is 0x99999999. After two of these, the host is expected to
                // restart from the header, still succeed, and count two ZeroPacketError1 events.
                rig.Board.ZeroPacketSyncs = 2;
                Assert.Equal(0u, c.SetSerialNum("AFTER-ZERO"));
                Assert.Equal(0u, c.GetSerialNum(ref serial));
                Assert.Equal("AFTER-ZERO", serial);
                var after = new ValvoVan.ValvoVan.ZeroPacketErrorDataClass();
                c.GetZeroPacketErrors(ref after);
                Assert.Equal(2u, after.ZeroPacketError1Count - before.ZeroPacketError1Count);
                // Two syncs were tolerated above. With five in a row, the host is expected to give
                // up with 1130.
                rig.Board.ZeroPacketSyncs = 5;
                Assert.Equal(1130u, c.SetSerialNum("GIVES-UP"));
            }
        }
}
}
