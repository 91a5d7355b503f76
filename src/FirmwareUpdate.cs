/*
 * Reads a DfuSe image file, checks its suffix and CRC, and writes its elements into flash with USB
 * DFU 1.1 class requests through LibUsbDotNet, reporting progress through an event. UpdateFirmware
 * parses the file with ReadDfuFile and opens the first bootloader with OpenDfuDevice. It then
 * resets the device state with MakeIdle, erases each page the elements touch, and sends each
 * element in blocks, each one preceded by an address-pointer command. After closing its handle it
 * calls LeaveDFU, which reopens the device and asks it to start at ApplicationStart. Download
 * follows every transfer with GETSTATUS polling that sleeps the poll time the device reports, so
 * all requests on a handle run strictly one after another.
 */
namespace ValvoVan
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using LibUsbDotNet;
    using LibUsbDotNet.Main; 

    /// <summary>
    /// Delegate for progress feedback during firmware update
    /// </summary>
    internal delegate void FirmwareUpdateProgressEventHandler(object sender, FirmwareUpdateProgressEventArgs e);

    /// <summary>
    /// Implements firmware update using the DFU 1.1 mode in LibUsb
    /// Not intended for direct use by client.
    /// </summary>
    internal interface IFirmwareUpdate
    {
        /// <summary>
        /// Perform the firmware update operation 
        /// </summary>
        /// <param name="DFU_FilePath">Complete path to the Firmware update file</param>
        /// <param name="DoMassErase">Erase the entire flash memory prior to update - not currently used</param>
        void UpdateFirmware(string DFU_FilePath, bool DoMassErase);

        /// <summary>
        /// Reboot the device after the firmware update is complete
        /// </summary>
        void RebootDevice();

        /// <summary>
        /// Leave DFU or app mode on the device and restart - done after the firmware update, same as rebooting
        /// </summary>
        /// <returns>
        /// 0 = OK
        /// 1 = DeviceNotPresent
        /// 2 = DeviceOpenFailed
        /// 3 = SetConfiguration failed
        /// 4 = need to re-enumerate and call again
        /// 9 = other failure
        /// </returns>
        uint LeaveDFU();

        /// <summary>
        /// Perform a Mass Erase - not currently used
        /// </summary>
        void MassErase();

        /// <summary>
        /// Open the firmware update file and extract the VID, PID, Version specified in the file name
        /// </summary>
        /// <param name="Filepath">Complete path for the firmware update file</param>
        /// <param name="VID">UInt16 contains the VID</param>
        /// <param name="PID">UInt16 contains the PID</param>
        /// <param name="Version">UInt16 contains the Version</param>
        bool ParseDFU_File(string Filepath,out UInt16 VID, out UInt16 PID, out UInt16 Version);

        /// <summary>
        /// Raised to report progress during the firmware update.
        /// </summary>
        event FirmwareUpdateProgressEventHandler OnFirmwareUpdateProgress;
    }

    /// <summary>
    /// Carries one progress report. ReplaceLastMessage is true for the running "Downloading N %"
    /// updates so a listener can overwrite the previous line, and Failed is true on the error
    /// reports UpdateFirmware sends.
    /// </summary>
    internal class FirmwareUpdateProgressEventArgs : EventArgs
    {
        public double Percentage;
        public string Message;
        public bool ReplaceLastMessage;
        public bool Failed;

        public FirmwareUpdateProgressEventArgs(double Percentage, string Message, bool ReplaceLastMessage, bool Failed)
        {
            this.Percentage = Percentage;
            this.Message = Message;
            this.ReplaceLastMessage = ReplaceLastMessage;
            this.Failed = Failed;
        }
    }

    /// <summary>
    /// DfuSe download to the ST bootloader (0483:DF11) of the Gen 2 engine: DFU 1.1 class requests
    /// on interface 0, with the DfuSe commands set address pointer (0x21) and erase (0x41) sent as
    /// block 0.
    /// </summary>
    internal class FirmwareUpdate : IFirmwareUpdate
    {
        /// <summary>
        /// OpenDfuDevice matches this VID/PID pair and uses only the first device found.
        /// </summary>
        private const int ST_DFU_VID = 0x0483;
        private const int ST_DFU_PID = 0xDF11;
        private const byte DFU_DNLOAD = 1;
        private const byte DFU_GETSTATUS = 3;
        private const byte DFU_CLRSTATUS = 4;
        private const byte DFU_ABORT = 6;
        /// <summary>
        /// These are DFU 1.1 bState values, compared with byte 4 of the GETSTATUS reply.
        /// </summary>
        private const byte STATE_IDLE = 2;
        private const byte STATE_DNLOAD_IDLE = 5;
        private const byte STATE_MANIFEST_SYNC = 6;
        private const byte STATE_MANIFEST = 7;
        private const byte STATE_MANIFEST_WAIT_RESET = 8;
        private const byte STATE_ERROR = 10;
        /// <summary>
        /// Data goes out in blocks of at most TransferSize bytes. PageSize is the erase step, and
        /// each element's start is rounded down to a multiple of it.
        /// </summary>
        private const int TransferSize = 2048;
        private const int PageSize = 2048;
        /// <summary>
        /// LeaveDFU points the device at this address before asking it to leave.
        /// </summary>
        private const uint ApplicationStart = 0x08000000;

        /// <summary>
        /// The transfer helpers throw this type, and UpdateFirmware and LeaveDFU catch only this
        /// type to turn a failure into a report or a code.
        /// </summary>
        private class DfuError : Exception
        {
            public DfuError(string Message) : base(Message) { }
        }

        public event FirmwareUpdateProgressEventHandler OnFirmwareUpdateProgress;

        /// <summary>
        /// The event is raised only when a handler is attached. Failed defaults to false for
        /// ordinary progress.
        /// </summary>
        private void Progress(double Percentage, string Message, bool ReplaceLastMessage, bool Failed = false)
        {
            if (OnFirmwareUpdateProgress != null)
            {
                OnFirmwareUpdateProgress(this, new FirmwareUpdateProgressEventArgs(Percentage, Message, ReplaceLastMessage, Failed));
            }
        }

        /// <summary>The suffix and CRC must be right; the elements of every target come back, or null.</summary>
        private static List<HEX2DFUClass.ImageElement> ReadDfuFile(string Filepath, out UInt16 VID, out UInt16 PID, out UInt16 Version)
        {
            // The outs are zeroed so each early return leaves them defined. Once the suffix
            // passes, they keep its values even if parsing the body then fails.
            VID = PID = Version = 0;
            byte[] File;
            try
            {
                File = System.IO.File.ReadAllBytes(Filepath);
            }
            catch (Exception)
            {
                return null;
            }
            // For a 1000-byte file, Suffix is 984: Version sits at 984, PID at 986, VID at 988,
            // "UFD" at 992, the length byte at 995 (must be 16) and the CRC at 996. Suffix < 11
            // rejects files under 27 bytes, so the 11-byte prefix and the suffix both fit.
            int Suffix = File.Length - 16;
            if (Suffix < 11 || Encoding.ASCII.GetString(File, Suffix + 8, 3) != "UFD" || File[Suffix + 11] != 16
                || BitConverter.ToUInt32(File, Suffix + 12) != HEX2DFUClass.DfuCrc(File, Suffix + 12))
            {
                return null;
            }
            Version = BitConverter.ToUInt16(File, Suffix);
            PID = BitConverter.ToUInt16(File, Suffix + 2);
            VID = BitConverter.ToUInt16(File, Suffix + 4);
            if (Encoding.ASCII.GetString(File, 0, 5) != "DfuSe")
            {
                return null;
            }
            List<HEX2DFUClass.ImageElement> Elements = new List<HEX2DFUClass.ImageElement>();
            try
            {
                // The prefix is 11 bytes with the target count at byte 10. Each target has a
                // 274-byte prefix whose element count sits at offset 270, and each element is a
                // 4-byte address, a signed 4-byte size and the data.
                int At = 11;
                for (int Target = 0; Target < File[10]; Target++)
                {
                    uint Count = BitConverter.ToUInt32(File, At + 270);
                    At += 274;
                    for (uint i = 0; i < Count; i++)
                    {
                        var Element = new HEX2DFUClass.ImageElement { Address = BitConverter.ToUInt32(File, At) };
                        int Size = BitConverter.ToInt32(File, At + 4);
                        // A negative Size or an offset past the end makes ArraySegment or
                        // BitConverter throw, and the catch turns that into null.
                        Element.Data.AddRange(new ArraySegment<byte>(File, At + 8, Size));
                        Elements.Add(Element);
                        At += 8 + Size;
                    }
                }
                // Elements that run into the suffix make the whole file invalid.
                if (At > Suffix) return null;
            }
            catch (Exception)
            {
                return null;
            }
            return Elements;
        }

        public bool ParseDFU_File(string Filepath, out UInt16 VID, out UInt16 PID, out UInt16 Version)
        {
            // Only validity is reported. On false, the outs may still hold the suffix values.
            return ReadDfuFile(Filepath, out VID, out PID, out Version) != null;
        }

        /// <summary>Opens the first DFU bootloader present: 0 or a LeaveDFU failure code.</summary>
        private uint OpenDfuDevice(out UsbDevice Device)
        {
            Device = null;
            UsbRegDeviceList All = UsbDevice.AllLibUsbDevices;
            for (int i = 0; i < All.Count; i++)
            {
                if (All[i].Vid == ST_DFU_VID && All[i].Pid == ST_DFU_PID)
                {
                    // Open failure gives 2 and a SetConfiguration failure gives 3, matching
                    // LeaveDFU's codes. Reaching the end of the list gives 1.
                    if (!All[i].Open(out Device))
                        return 2;
                    // If the opened device does not expose IUsbDevice, configuring and claiming
                    // interface 0 are skipped and the device is used as opened.
                    IUsbDevice WholeDevice = Device as IUsbDevice;
                    if (!ReferenceEquals(WholeDevice, null))
                    {
                        if (!WholeDevice.SetConfiguration(1))
                        {
                            Device.Close();
                            return 3;
                        }
                        WholeDevice.ClaimInterface(0);
                    }
                    return 0;
                }
            }
            return 1;
        }

        private static void Request(UsbDevice Device, byte Request, short Value, byte[] Data)
        {
            // 0x21 is a host-to-device class request to an interface, and wIndex 0 selects
            // interface 0. An empty array sends a request with no data stage.
            UsbSetupPacket Setup = new UsbSetupPacket(0x21, Request, Value, 0, (short)Data.Length);
            if (!Device.ControlTransfer(ref Setup, Data, Data.Length, out int Transferred))
                throw new DfuError("DFU request " + Request.ToString() + " failed");
        }

        private static byte[] ReadStatus(UsbDevice Device)
        {
            byte[] Status = new byte[6];
            // 0xA1 reads from the interface. The 6-byte reply is bStatus, a 3-byte poll timeout,
            // bState and a string index.
            UsbSetupPacket Setup = new UsbSetupPacket(0xA1, DFU_GETSTATUS, 0, 0, 6);
            if (!Device.ControlTransfer(ref Setup, Status, 6, out int Transferred) || Transferred != 6)
                throw new DfuError("DFU GETSTATUS failed");
            return Status;
        }

        /// <summary>GETSTATUS: the state, after waiting the poll time the device asks for.</summary>
        private static byte GetStatus(UsbDevice Device)
        {
            byte[] Status = ReadStatus(Device);
            if (Status[0] != 0)
                throw new DfuError("DFU status " + Status[0].ToString() + " in state " + Status[4].ToString());
            // The poll timeout is 24-bit little-endian. For example, bytes 0x10, 0x27, 0x00 give
            // 10000 ms.
            System.Threading.Thread.Sleep(Status[1] | Status[2] << 8 | Status[3] << 16);
            return Status[4];
        }

        /// <summary>Downloads one block and polls until the device has taken it.</summary>
        private static void Download(UsbDevice Device, short Block, byte[] Data)
        {
            Request(Device, DFU_DNLOAD, Block, Data);
            // Each GetStatus call sleeps first. The loop throws when Polls reaches 101, that is,
            // after 102 replies with no dfuDNLOAD-IDLE. Any nonzero bStatus throws sooner, inside
            // GetStatus.
            for (int Polls = 0; GetStatus(Device) != STATE_DNLOAD_IDLE; Polls++)
            {
                if (Polls > 100)
                    throw new DfuError("DFU download did not finish");
            }
        }

        private static byte[] Command(byte Code, uint Address)
        {
            byte[] Data = new byte[5];
            Data[0] = Code;
            // The command is 5 bytes: the code, then the address in BitConverter's machine byte
            // order.
            BitConverter.GetBytes(Address).CopyTo(Data, 1);
            return Data;
        }

        /// <summary>Brings the device to dfuIDLE whatever state an earlier session left.</summary>
        private static void MakeIdle(UsbDevice Device)
        {
            // ReadStatus is used here instead of GetStatus, so an error status left by an earlier
            // session is read without throwing and without a poll wait. CLRSTATUS clears the error
            // state, ABORT returns any other state to idle, and the final GetStatus throws if the
            // device still reports an error.
            byte State = ReadStatus(Device)[4];
            if (State == STATE_ERROR)
                Request(Device, DFU_CLRSTATUS, 0, new byte[0]);
            else if (State != STATE_IDLE)
                Request(Device, DFU_ABORT, 0, new byte[0]);
            if (GetStatus(Device) != STATE_IDLE)
                throw new DfuError("DFU device is not idle");
        }

        public void UpdateFirmware(string DFU_FilePath, bool DoMassErase)
        {
            List<HEX2DFUClass.ImageElement> Elements = ReadDfuFile(DFU_FilePath, out UInt16 VID, out UInt16 PID, out UInt16 Version);
            if (Elements == null)
            {
                Progress(0, "Invalid DFU file " + DFU_FilePath, false, true);
                return;
            }
            // Every nonzero code from OpenDfuDevice gives the same message, and the code itself is
            // not reported.
            if (OpenDfuDevice(out UsbDevice Device) != 0)
            {
                Progress(0, "No device in DFU mode", false, true);
                return;
            }
            try
            {
                // All erasing finishes before any data is written.
                MakeIdle(Device);
                foreach (HEX2DFUClass.ImageElement Element in Elements)
                {
                    // An element at 0x08000900 with 4096 bytes starts at 0x08000800 and erases
                    // 0x08000800, 0x08001000 and 0x08001800, stopping once Page reaches
                    // 0x08002000, past the element's end at 0x08001900.
                    for (uint Page = Element.Address - Element.Address % PageSize; Page < Element.Address + Element.Data.Count; Page += PageSize)
                        Download(Device, 0, Command(0x41, Page));
                }
                // Total is summed before any block is sent. Division by Total only happens inside
                // the block loop, where Total is above zero.
                int Total = 0, Done = 0;
                Elements.ForEach(e => Total += e.Data.Count);
                Progress(0, "Downloading 0 %", false);
                foreach (HEX2DFUClass.ImageElement Element in Elements)
                {
                    byte[] Data = Element.Data.ToArray();
                    for (int Offset = 0; Offset < Data.Length; Offset += TransferSize)
                    {
                        // A 5000-byte element is sent as blocks of 2048, 2048 and 904 bytes.
                        byte[] Block = new byte[Math.Min(TransferSize, Data.Length - Offset)];
                        Array.Copy(Data, Offset, Block, 0, Block.Length);
                        // Block number 0 carries the set-address command. Data sent as block 2 is
                        // written at the pointer itself, so the pointer is set to Address + Offset
                        // before every block.
                        Download(Device, 0, Command(0x21, Element.Address + (uint)Offset));
                        Download(Device, 2, Block);
                        Done += Block.Length;
                        // With Total 5000, the first block gives Done 2048, so Percentage is
                        // Floor(40.96) = 40 and the text reads "Downloading 40 %".
                        Progress(Math.Floor(Done * 100.0 / Total), "Downloading " + (Done * 100 / Total).ToString() + " %", true);
                    }
                }
            }
            catch (DfuError E)
            {
                // The handle is closed and the method returns without LeaveDFU, so the device
                // stays in its bootloader.
                Device.Close();
                Progress(0, E.Message, false, true);
                return;
            }
            // LeaveDFU opens its own handle, so this one is closed first.
            Device.Close();
            uint Left = LeaveDFU();
            if (Left != 0)
            {
                Progress(100, "Could not leave DFU mode: " + Left.ToString(), false, true);
                return;
            }
            Progress(100, "Firmware update complete", false);
        }

        public void RebootDevice()
        {
            // Unlike LeaveDFU, any nonzero code is raised as an exception.
            uint Result = LeaveDFU();
            if (Result != 0)
                throw new InvalidOperationException("Could not leave DFU mode: " + Result.ToString());
        }

        public uint LeaveDFU()
        {
            uint Result = OpenDfuDevice(out UsbDevice Device);
            if (Result != 0)
                return Result;
            try
            {
                MakeIdle(Device);
                // The pointer is set to ApplicationStart, then a zero-length DNLOAD as block 2
                // requests the leave. After that, only a manifest state counts as success; any
                // other state returns 4.
                Download(Device, 0, Command(0x21, ApplicationStart));
                Request(Device, DFU_DNLOAD, 2, new byte[0]);
                byte State = GetStatus(Device);
                if (State != STATE_MANIFEST && State != STATE_MANIFEST_SYNC && State != STATE_MANIFEST_WAIT_RESET)
                    return 4;
            }
            catch (DfuError)
            {
                // Every DfuError maps to 9. The finally block closes the device on every return
                // path, including 4.
                return 9;
            }
            finally
            {
                Device.Close();
            }
            return 0;
        }

        public void MassErase()
        {
            if (OpenDfuDevice(out UsbDevice Device) != 0)
                throw new InvalidOperationException("No device in DFU mode");
            try
            {
                MakeIdle(Device);
                // An erase command holding only the code byte, with no address, is the DfuSe form
                // that erases the whole flash. DfuError is not caught here and reaches the caller.
                Download(Device, 0, new byte[] { 0x41 });
            }
            finally
            {
                Device.Close();
            }
        }
    }
}
