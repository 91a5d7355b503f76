/*
 * Coordinates access to OCT hardware from one or more running copies of the control, and keeps the
 * list of connected devices. Named system-wide mutexes guard USB opening, command traffic, network
 * threads and device scans; each one is opened if another process already made it and created
 * unowned otherwise. SendCommand takes the USB open mutex (on USB links only) and then the command
 * mutex, sends through the Gen2 or the header path, and gives both back. ScanForOCTDevices
 * rebuilds ConnectedDevices from LibUsb enumeration, then appends a NETWORK entry for a DAQ and up
 * to two RS232 passthrough entries behind it. ConnectedDeviceIndex selects the entry that commands
 * go to, and it must be below ConnectedDevices.Count for a send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using LibUsbDotNet;
using USBClassLibrary;
using System.Net.Sockets;
using System.Diagnostics;
using System.Security.Permissions;

namespace ValvoVan
{
    public partial class ValvoVan : UserControl , IValvoVan
    {
        // **************** Method to Read App Versions ****************
        public void GetControlVersion(ref int Major, ref int Minor, ref int Build, ref int Private)
        {
            // The numbers come from the file version resource of the file the executing assembly
            // was loaded from, not from the assembly version attribute.
            var assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assemblyLocation);

            Major = versionInfo.FileMajorPart;
            Minor = versionInfo.FileMinorPart;
            Build = versionInfo.FileBuildPart;
            Private = versionInfo.FilePrivatePart;
        }

        // **************** Returns the build date of the control
        public string GetControlBuildDate()
        {
            // Reads the first 2048 bytes of the assembly file and follows the PE layout: the
            // 32-bit value at offset 60 gives where the PE header starts, and 8 bytes past that
            // lies the linker timestamp, in seconds since the Unix epoch. If the header offset
            // points past the 2048 bytes read, BitConverter throws.
            string strFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            byte[] b = new byte[2048];
            Stream s = null;

            try
            {
                s = new FileStream(strFilePath, FileMode.Open, FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            int i = System.BitConverter.ToInt32(b, c_PeHeaderOffset);
            int SecondsSince1970 = System.BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(SecondsSince1970);
            // The whole local UTC offset is added, so an offset such as +5:30 adds 5 hours 30
            // minutes.
            dt = dt.Add(TimeZone.CurrentTimeZone.GetUtcOffset(dt));

            // The text uses the current culture's date and time pattern.
            return dt.ToString();
        }

        /// <summary>
        /// Hands the text from GetErrorString back through a ref parameter.
        /// </summary>
        public void GetCErrorString(uint ErrorCode, ref string ErrorString)
        {
            ErrorString = GetErrorString(ErrorCode);
        }


        // **************** Interprocess Synchronization: Mutex for Send Commands  ****************
        void CreateCommandMutex()
        {
            // The mutex name is system-wide, so every copy of the control in any process shares
            // one CommandMutex. TryOpenExisting returns false when no process has created it yet,
            // and the new mutex starts unowned (false), so the first WaitForCommandMutex can take
            // it. Failures are only logged, and CommandMutex is left as it was.
            try
            {
                if (Mutex.TryOpenExisting(DEFINES.COMMAND_MUTEX_STRING, out CommandMutex) == true) //This Mutex has already been created by another copy of this app
                {
                    DebugLog.WriteToDebugLog("Opened existing Mutex: " + CommandMutex.ToString());
                }
                else //Create a new Mutex (should only be created on first instance of this application)
                {
                    CommandMutex = new Mutex(false, DEFINES.COMMAND_MUTEX_STRING);
                    DebugLog.WriteToDebugLog("Created New Mutex " + CommandMutex.ToString());
                }
            }
            catch (Exception e)
            {
                DebugLog.WriteToDebugLog("Error opening command mutex" + e.Message);
            }
        }

        /// <summary>
        /// OpenExisting throws when the named mutex does not exist yet. The catch treats any
        /// exception that way and creates the mutex unowned.
        /// </summary>
        void CreateUSBOpenMutex()
        {
            try
            {
                USBOpenMutex = Mutex.OpenExisting(DEFINES.USB_OPEN_MUTEX_STRING);
                DebugLog.WriteToDebugLog("Opened existing Mutex " + CommandMutex.ToString());
            }
            catch (Exception)
            {
                USBOpenMutex = new Mutex(false, DEFINES.USB_OPEN_MUTEX_STRING);
                DebugLog.WriteToDebugLog("Created New Mutex " + CommandMutex.ToString());
            }
        }

        /// <summary>
        /// Uses the same open-or-create pattern for the network thread mutex: any exception from
        /// OpenExisting leads to creating it unowned.
        /// </summary>
        void CreateNetworkThreadMutex()
        {
            try
            {
                NetworkThreadMutex = Mutex.OpenExisting(DEFINES.NETWORK_OPEN_MUTEX_STRING);
                DebugLog.WriteToDebugLog("Opened existing Network Thread Mutex " + CommandMutex.ToString());
            }
            catch
            {
                NetworkThreadMutex = new Mutex(false, DEFINES.NETWORK_OPEN_MUTEX_STRING);
                DebugLog.WriteToDebugLog("Created New Network Thread Mutex " + CommandMutex.ToString());
            }
        }

        /// <summary>
        /// Waits up to NETWORK_THREAD_MUTEX_TIMEOUT and sets the shared MutexAquired flag on
        /// success. A timeout or any exception gives false, and calling ReleaseNetworkThreadMutex
        /// after a false result makes ReleaseMutex throw there, which is only logged.
        /// </summary>
        internal bool WaitForNetworkThreadMutex()
        {
            try
            {
                DebugLog.WriteToDebugLog("Wait Network Thread");
                if (NetworkThreadMutex.WaitOne(OCT_DEVICE_DEFINES.NETWORK_THREAD_MUTEX_TIMEOUT))
                {
                    DebugLog.WriteToDebugLog("Aquired Mutex");
                    MutexAquired = true;
                    return true;
                }
                else
                {
                    DebugLog.WriteToDebugLog("Timeout Aquiring Mutex");
                    return false;
                }
            }
            catch (Exception e)
            {
                String Str = "Error Waiting Mutex " + e.Message;
                Console.WriteLine(Str);
                DebugLog.WriteToDebugLog(Str);
                return false;
            }
        }

        /// <summary>
        /// ReleaseMutex has to run on the thread that acquired the mutex. Otherwise it throws,
        /// MutexAquired stays as it was, and only a log entry and a console line record it.
        /// </summary>
        internal void ReleaseNetworkThreadMutex()
        {
            try
            {

                DebugLog.WriteToDebugLog("Release");
                NetworkThreadMutex.ReleaseMutex();
                MutexAquired = false;
            }
            catch (Exception e)
            {
                String Str= "Error Releasing Mutex" + e.Message;
                Console.WriteLine(Str);
                DebugLog.WriteToDebugLog(Str);
            }
        }

        void CreateDeviceConnectMutex()
        {
            try
            {
                DebugLog.WriteToDebugLog("Opened existing DeviceConnectMutex ");
            }
            catch
            {
                DebugLog.WriteToDebugLog("Created New DeviceConnectMutex ");
            }
        }


        // Blocking call to aquire the Mutex - FALSE if timeout
        internal bool WaitForCommandMutex()
        {
            // Success returns without touching MutexAquired, and the caller then owns the mutex on
            // this thread. Mutex ownership is recursive, so a thread that already holds it gets it
            // again at once and needs one more release.
            try
            {
                DebugLog.WriteToDebugLog("Wait");
                if (CommandMutex.WaitOne(OCT_DEVICE_DEFINES.COMMAND_MUTEX_TIMEOUT))
                {
                    DebugLog.WriteToDebugLog("Aquired Command Mutex");

                     return true;
                }
                else
                {
                    DebugLog.WriteToDebugLog("Timeout Aquiring Command Mutex");
                    System.Console.WriteLine("Timeout Aquiring Command Mutex");
                  
                    return false;
                }
            }
            catch (Exception e)
            {
                String Str = "Error Waiting Mutex " + e.Message;
                Console.WriteLine(Str);
                DebugLog.WriteToDebugLog(Str);
                return false;
            }
        }

        /// <summary>
        /// Each ReleaseMutex undoes one acquisition. Once the thread no longer owns the mutex, the
        /// next call throws and the empty catch ends the loop. A thread that acquired it three
        /// times is fully released after three passes, and at most 20 nested acquisitions are
        /// undone. When the mutex is not held at all, the first call throws and nothing changes.
        /// </summary>
        internal void ReleaseCommandMutex()
        {
            int tries = 0;
            try
            {
                //Release the mutex a bunch of times in case it was taken more than once
                while (tries++ < 20)
                {
                    DebugLog.WriteToDebugLog("Release");
                    CommandMutex.ReleaseMutex();
                    MutexAquired = false;
                    DebugLog.WriteToDebugLog("Released Command Mutex");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Blocks up to USB_OPEN_MUTEX_TIMEOUT. HaveOpenMutex is logged before the wait and shows
        /// whether this control already considered itself the holder; a thread that does hold the
        /// mutex reacquires it at once.
        /// </summary>
        internal bool WaitForUSBOpenMutex()
        {
            try
            {
                DebugLog.WriteToDebugLog("Wait USBOpenMutex   HO: " + HaveOpenMutex);
                if (USBOpenMutex.WaitOne(OCT_DEVICE_DEFINES.USB_OPEN_MUTEX_TIMEOUT))
                {
                    DebugLog.WriteToDebugLog("Aquired USBOpenMutex");
                    HaveOpenMutex = true;
                    return true;
                }
                else
                {
                    DebugLog.WriteToDebugLog("Timeout Aquiring USBOpenMutex");
                    System.Console.WriteLine("Timeout Aquiring USBOpenMutex  HO: " + HaveOpenMutex);
                    return false;
                }
            }
            catch (Exception e)
            {
                String Str = "Error Waiting USBOpenMutex " + e.Message + "  HO: " + HaveOpenMutex;
                DebugLog.WriteToDebugLog(Str);
                return false;
            }
        }

        /// <summary>
        /// Releases repeatedly, up to 400 times, until ReleaseMutex throws because this thread no
        /// longer owns the mutex. The count logged in the catch is the number of releases that
        /// succeeded. If all 400 releases run without an exception, nothing is logged.
        /// </summary>
        internal void ReleaseUSBOpenMutex()
        {
            int tries = 0;
            try
            {
                DebugLog.WriteToDebugLog("Release   HO: " + HaveOpenMutex);
                while (tries < 400)
                {
                    USBOpenMutex.ReleaseMutex();
                    MutexAquired = false;
                    HaveOpenMutex = false;
                    tries++;
                }
            }

            catch (Exception)
            {
                String Str = "Released USB Open Mutex  Count: " + tries;

                DebugLog.WriteToDebugLog(Str);
            }
        }


        /// <summary>
        /// Waits a fixed 2000 ms. An AbandonedMutexException means the previous owner ended without
        /// releasing; this path returns true, so the caller treats the guard as held.
        /// </summary>
        internal bool WaitForDeviceConnectMutex()
        {
            try
            {
                DebugLog.WriteToDebugLog("Wait DeviceConnectMutex");
                if (DeviceConnectMutex.WaitOne(2000))
                {
                    DebugLog.WriteToDebugLog("Aquired DeviceConnectMutex");
                    return true;
                }
                else
                {
                    DebugLog.WriteToDebugLog("Timeout Aquiring DeviceConnectMutex");
                    return false;
                }
            }
            catch (AbandonedMutexException)
            {
                CreateDeviceConnectMutex();
                return true;
            }
            catch (Exception e)
            {
                String Str = "Error Waiting DeviceConnectMutex " + e.Message;
                Console.WriteLine(Str);
                DebugLog.WriteToDebugLog(Str);
                return false;
            }
        }

        /// <summary>
        /// MutexAquired is cleared here as well, so that one flag is shared by all the guards in
        /// this control.
        /// </summary>
        internal void ReleaseDeviceConnectMutex()
        {
            try
            {

                DebugLog.WriteToDebugLog("Release DeviceConnectMutex");
                DeviceConnectMutex.Release();
                MutexAquired = false;
            }
            catch (Exception e)
            {
                String Str = "Error Releasing DeviceConnectMutex" + e.Message;
                Console.WriteLine(Str);
                DebugLog.WriteToDebugLog(Str);
            }
        }


        /// <summary>
        /// Indexes ConnectedDevices with ConnectedDeviceIndex, so the index must be in range.
        /// SendCommand checks it before calling.
        /// </summary>
        internal bool CheckIfThisCommandIsAllowed(uint CommandID)
        {
            CONNECTION_TYPE type;
            type = ConnectedDevices[ConnectedDeviceIndex].ConnectionType;
            return true;
        }


        /// <summary>
        /// Builds a fresh result object from the host-side counters kept by SendCommand. The
        /// firmware-side fields are filled through GetDebugDataFields with selector 1.
        /// </summary>
        public void GetZeroPacketErrors(ref ZeroPacketErrorDataClass ZeroPacketErrorData)
        {
            ZeroPacketErrorData = new ZeroPacketErrorDataClass();
            ZeroPacketErrorData.TotalCommands = TotalCommandsSent;
            ZeroPacketErrorData.TotalErrors = TotalCommandErrors;
            ZeroPacketErrorData.ZeroPacketError1Count = ZeroPacketError1Count;
            ZeroPacketErrorData.ZeroPacketError2Count = ZeroPacketError2Count;
            GetDebugDataFields(1, ref ZeroPacketErrorData.FirmwareAllZeroPacketErrors, ref ZeroPacketErrorData.CCDMin, ref ZeroPacketErrorData.CCDMax, ref ZeroPacketErrorData.FirmwareZeroPacketErrorsatData, ref ZeroPacketErrorData.FirmwareZeroPacketErrorsatHeader, ref ZeroPacketErrorData.CCDAverage);
        }

        /// <summary>
        /// Application.DoEvents processes this control's pending window messages, and only while
        /// another process of the same name is running. SendCommand calls this right after closing
        /// the USB device and releasing the USB open mutex.
        /// </summary>
        internal void LetOtherCopiesRun()
        {
            if (IsThereAnotherCopyRunning() == true)
            {
                Application.DoEvents();
            }
        }

        /// <summary>
        /// The name lookup includes the current process, so more than one match means at least one
        /// other copy is running.
        /// </summary>
        internal bool IsThereAnotherCopyRunning()
        {
            Process[] ProcessObjects;
            ProcessObjects = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            if (ProcessObjects.Length > 1)
            {
                return true;
            }
            return false;
        }

        // **************** Fundamental Command from OCT Software - Used by all others - Serializes commands to mutex when needed.
        internal uint SendCommand(uint CommandID, uint SubCommandID, uint DataSize, ref uint Data1, ref uint Data2, ref uint Data3, ref uint Data4, ref uint Data5, ref uint Data6, ref byte[] DataOut, ref byte[] DataIn, ref uint BytesReturned, ref uint ErrorReturned, bool WritesToFlash )
        {
            // error stays 0 (success) until a send sets it, and its value decides what the
            // exception handler returns.
            uint error = 0; //No error

            COMMUNICATION_SCHEME_VERSION CommunicationSchemeVersion = COMMUNICATION_SCHEME_VERSION.SCHEME_0;

            bool TheCommandHasChecksumSet;
            bool PortOpenedLocally;

            Stopwatch sw = new Stopwatch();
            int tries = 0;
            DebugLog.WriteToDebugLog("Command " + CommandID.ToString());

            // This return comes before any mutex is taken, so no release is needed on this path.
            if (ConnectedDeviceIndex >= ConnectedDevices.Count)
            {
                return SOFTWARE_ERROR.NO_OCT_DEVICE_CONNECTED;
            }


            CommunicationSchemeVersion = (COMMUNICATION_SCHEME_VERSION)ConnectedDevices[ConnectedDeviceIndex].CommunicationScheme;
            TheCommandHasChecksumSet = ConnectedDevices[ConnectedDeviceIndex].UseCommandChecksum;

            CommandHeaderType CommandToSend = new CommandHeaderType();
            CommandHeaderType ReturnedCommand = new CommandHeaderType();

            // The check runs before any mutex is taken, so COMMAND_BLOCKED also returns without
            // releasing anything.
            if (CheckIfThisCommandIsAllowed(CommandID) == false)
            {
                return SOFTWARE_ERROR.COMMAND_BLOCKED;
            }
            LastDebugString = "";
            PortOpenedLocally = false;

            // USB links take the system-wide open mutex first and the command mutex second. Every
            // release path gives them back in the reverse order. A timeout here returns before the
            // command mutex is tried.
            if (ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB ||
                ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB_GEN_2)
            {
                if (WaitForUSBOpenMutex() == false)
                {
                    return SOFTWARE_ERROR.MUTEX_TIMEOUT_U;
                }
            }

            // The stopwatch times only the wait for the command mutex.
            sw.Start();
            if (WaitForCommandMutex() == false)
            {
                // The USB open mutex taken above is given back.
                ReleaseUSBOpenMutex();
                return SOFTWARE_ERROR.MUTEX_TIMEOUT_C;
            }

            sw.Stop();
            // When getting the command mutex took longer than 5 ms, the thread sleeps another 200
            // ms before sending, with the mutexes still held. A quick acquisition sends at once.
            if (sw.ElapsedMilliseconds > 5)
            {                
                 System.Threading.Thread.Sleep(200);
            }

            try
            {
                // The index is checked again after the waits. If it is out of range, control falls
                // through to the end of the method, which releases both mutexes and returns
                // NO_OCT_DEVICE_CONNECTED.
                if (ConnectedDeviceIndex < ConnectedDevices.Count)
                {
                    if (ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB ||
                                 ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB_GEN_2)
                    {
                        // If the open fails, both mutexes are released before returning.
                        if (CurrentlyConnectedOCTUSBDevice.OpenUSBDevice(ConnectedDevices[ConnectedDeviceIndex].DeviceNum, false, ref PortOpenedLocally) == false)
                        {
                            ReleaseCommandMutex();
                            ReleaseUSBOpenMutex();
                            return SOFTWARE_ERROR.NO_OCT_DEVICE_CONNECTED;
                        }
                    }
                }
                if (ConnectedDeviceIndex < ConnectedDevices.Count)
                {
                    // Stores the local time in ticks on the device entry. The control-wide
                    // LastCommandTime is set only on the normal exit.
                    ConnectedDevices[ConnectedDeviceIndex].LastCommandTime = DateTime.Now.Ticks;


                    // Debug logging stays paused during the exchange with the device. It resumes
                    // after both the Gen2 and the header paths, and in the catch.
                    DebugLog.Pause();
                    if (ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB_GEN_2)
                    {
                        // Gen2 carries the six data words in the first six slots of an integer
                        // array, cast between uint and int. The same slots of DataIn give the
                        // replies, and DataSize becomes the outgoing byte count.
                        Gen2CommandClass Gen2Command = new Gen2CommandClass(CommandID);

                        Gen2Command.BytesOut = DataSize;
                        Gen2Command.DataOut.Data =  DataOut;

                        Gen2Command.DataOut.IntegerArray[0] = (int)Data1;
                        Gen2Command.DataOut.IntegerArray[1] = (int)Data2;
                        Gen2Command.DataOut.IntegerArray[2] = (int)Data3;
                        Gen2Command.DataOut.IntegerArray[3] = (int)Data4;
                        Gen2Command.DataOut.IntegerArray[4] = (int)Data5;
                        Gen2Command.DataOut.IntegerArray[5] = (int)Data6;

                        // The return value of SendCommandGen2 becomes this method's result. It is
                        // separate from ErrorReturned, which carries the device's own response
                        // code.
                        error = SendCommandGen2(ref Gen2Command, WritesToFlash);

                        Data1 = (uint)Gen2Command.DataIn.IntegerArray[0];
                        Data2 = (uint)Gen2Command.DataIn.IntegerArray[1];
                        Data3 = (uint)Gen2Command.DataIn.IntegerArray[2];
                        Data4 = (uint)Gen2Command.DataIn.IntegerArray[3];
                        Data5 = (uint)Gen2Command.DataIn.IntegerArray[4];
                        Data6 = (uint)Gen2Command.DataIn.IntegerArray[5];

                        DataIn = Gen2Command.DataIn.Data;
                        BytesReturned = Gen2Command.BytesIn;
                        ErrorReturned = Gen2Command.ResponseErrorCode;
                        // On the Gen2 path only the device's response error counts toward
                        // TotalCommandErrors, and TotalCommandsSent is not incremented.
                        if (ErrorReturned != SOFTWARE_ERROR.SUCCESS)
                        {
                            TotalCommandErrors++;
                        }
                    }
                    else
                    {
                        // The header is addressed to the Destination stored in the device entry,
                        // and u32_Error starts at 0 in the outgoing header.
                        CommandToSend.u32_Command = CommandID;
                        CommandToSend.u32_Destination = ConnectedDevices[ConnectedDeviceIndex].Destination;
                        CommandToSend.u32_DataSize =DataSize;
                        CommandToSend.u32_Error = 0;
                        CommandToSend.u32_Data1 = Data1;
                        CommandToSend.u32_Data2 = Data2;
                        CommandToSend.u32_Data3 = Data3;
                        CommandToSend.u32_Data4 = Data4;
                        CommandToSend.u32_Data5 = Data5;
                        CommandToSend.u32_Data6 = Data6;

                        // Makes up to five attempts. Only the two zero-packet errors lead to
                        // another try, after a 2 ms pause; success or any other error ends the
                        // loop at once. Every attempt counts in TotalCommandsSent and every failed
                        // one in TotalCommandErrors, so five zero-packet failures add 5 to both
                        // counters.
                        tries = 0;
                        while (tries++ < 5)
                        {
                            TotalCommandsSent++;
                            error = SendCommand(ref CommandToSend, ref ReturnedCommand, ref DataOut, ref DataIn, CommunicationSchemeVersion, WritesToFlash, TheCommandHasChecksumSet);

                            if (error != SOFTWARE_ERROR.SUCCESS)
                            {
                                TotalCommandErrors++;
                            }
                            if (error == SOFTWARE_ERROR.HOST_ZERO_CMD_PACKET_ERR )
                            {
                                ZeroPacketError1Count++;
                            }
                            if (error == SOFTWARE_ERROR.HOST_ZERO_DATA_PACKET_ERR)
                            {
                                ZeroPacketError2Count++;
                            }

                            if (error != SOFTWARE_ERROR.HOST_ZERO_CMD_PACKET_ERR && error != SOFTWARE_ERROR.HOST_ZERO_DATA_PACKET_ERR)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(2);
                        }
                        if (error != SOFTWARE_ERROR.SUCCESS)
                            {
                                Data1 = 10;
                            }
                        // The returned header supplies all six data words, the byte count and the
                        // device error, whatever the send result was.
                        Data1 = ReturnedCommand.u32_Data1;
                        Data2 = ReturnedCommand.u32_Data2;
                        Data3 = ReturnedCommand.u32_Data3;
                        Data4 = ReturnedCommand.u32_Data4;
                        Data5 = ReturnedCommand.u32_Data5;
                        Data6 = ReturnedCommand.u32_Data6;
                        BytesReturned = ReturnedCommand.u32_DataSize;
                        ErrorReturned = ReturnedCommand.u32_Error;
                    }
                    DebugLog.Resume();

                    if (ConnectedDeviceIndex < ConnectedDevices.Count)
                    {
                        if (ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB ||
                            ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB_GEN_2)
                        {
                            // OCTSleep(0) runs only when the returned header reports data bytes.
                            // This method does not fill ReturnedCommand on the Gen2 path.
                            if (ReturnedCommand.u32_DataSize > 0)
                            {
                                OCTSleep(0);
                            }
                        }
                        // The command mutex is released before the USB device is closed, and the
                        // USB open mutex after that.
                        ReleaseCommandMutex();

                        if (ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB ||
                            ConnectedDevices[ConnectedDeviceIndex].ConnectionType == CONNECTION_TYPE.USB_GEN_2)
                        {
                            // With CloseAfterEveryCommand set, the handle opened at the top of
                            // this call is closed before the USB open mutex is released. After
                            // that, other copies get a chance through LetOtherCopiesRun.
                            if (CloseAfterEveryCommand)
                            {
                                CurrentlyConnectedOCTUSBDevice.closeUSBDevice();
                                ReleaseUSBOpenMutex();
                                LetOtherCopiesRun();
                            }
                            else
                            {
                                ReleaseUSBOpenMutex();
                            }
                        }
                        DebugLog.WriteToDebugLog("Exit Normal  R " + error.ToString());
                        LastCommandTime = DateTime.Now;
                        return error;
                    }
                }
            }
            catch (Exception e)
            {
                // Both mutexes are released and logging resumes. The returned value is the error
                // last set, or INTERNAL_DATA_ERROR if the exception came before any send failed.
                DebugLog.Resume();
                ReleaseCommandMutex();
                ReleaseUSBOpenMutex();
                String Str = "Error in SendCommand() " + e.Message;
                Console.WriteLine(Str);
                DebugLog.WriteToDebugLog(Str);
                return error != SOFTWARE_ERROR.SUCCESS ? error : (uint)Host_Error_Codes.INTERNAL_DATA_ERROR;
            }

            // Reached when ConnectedDeviceIndex is no longer below ConnectedDevices.Count at one
            // of the later checks. For non-USB links the USB open release throws on its first try
            // and is caught.
            ReleaseCommandMutex();
            ReleaseUSBOpenMutex();

            DebugLog.WriteToDebugLog("No Device ");
            return SOFTWARE_ERROR.NO_OCT_DEVICE_CONNECTED;
        }


        // ********** Event publication and respnse******************    

        internal event EventHandler DeviceArrived;
        internal event EventHandler DeviceRemoved;


        /// <summary>
        /// Raises DeviceArrived synchronously on the caller's thread, with this control as sender.
        /// Nothing happens when no handler is attached.
        /// </summary>
        protected virtual void OnDeviceArrived(EventArgs args)
        {
            if (DeviceArrived != null)
                DeviceArrived(this, args);
        }

        /// <summary>
        /// Same pattern as above for DeviceRemoved.
        /// </summary>
        protected virtual void OnDeviceRemoved(EventArgs args)
        {
            if (DeviceRemoved != null)
                DeviceRemoved(this, args);
        }

        /// <summary>
        /// Handles the USB helper's removal event. When raised off the UI thread, it re-invokes
        /// itself on the control's thread through Invoke, which blocks until that call returns.
        /// </summary>
        private void OCTDevice_OnDeviceRemoved(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                Invoke(new EventHandler(OCTDevice_OnDeviceRemoved), new object[] { sender, e });
                return;
            }
         }

        internal void Initialize()
        {
        }

        internal void OCTDeviceDisconnected()
        {
        }


        /// <summary>
        /// USB hardware takes precedence. When the USB helper reports devices, the removal handler
        /// is attached and the parent is set, and the DAQ is not checked.
        /// </summary>
        public bool CheckIfOCTDevicePresent()
        {
            // Check for USB Devices 

            if (CurrentlyConnectedOCTUSBDevice.GetNumUSBDevicesPresent() > 0)
            {
                // The handler is removed before it is added, so repeated calls keep one subscription.
                CurrentlyConnectedOCTUSBDevice.OnDeviceRemoved -= new EventHandler(OCTDevice_OnDeviceRemoved);
                CurrentlyConnectedOCTUSBDevice.OnDeviceRemoved += new EventHandler(OCTDevice_OnDeviceRemoved);
                CurrentlyConnectedOCTUSBDevice.SetParent(this);
                return true;
            }

            // Check for DAQ Device
            if (CheckIfDAQPresent())
                {
                    return true;
                }
 
            return false;
        }

        /// <summary>
        /// Delegates to ConnectedDAQDevice, as the start and stop methods below also do.
        /// </summary>
        public bool CheckIfDAQPresent()
        {
            return ConnectedDAQDevice.CheckIfDAQPresent();
        }

        /// <summary>
        /// The status code from StartNetworkControlInterface is discarded here; the public
        /// StartNetworkControlInterface below returns it.
        /// </summary>
        public void StartDAQInterface()
        {
            ConnectedDAQDevice.StartNetworkControlInterface();
        }

        public uint StartNetworkControlInterface()
        {
            return ConnectedDAQDevice.StartNetworkControlInterface();
        }

        public uint StopNetworkControlInterface()
        {
            return ConnectedDAQDevice.StopNetworkControlInterface();
        }

        /// <summary>
        /// Only the DAQ network interface is stopped here; USB handles are not touched.
        /// </summary>
        public void CloseConnections()
        {
            ConnectedDAQDevice.StopNetworkControlInterface();
        }

        // Used in OCTPanel
        public bool IsOCTDeviceConnected()
        {
            // Tests only that the USB helper object exists, not that hardware is attached, so this
            // is true whenever that object is set. The DAQ check runs only when the object is
            // null.
            if (CurrentlyConnectedOCTUSBDevice != null)
            {
                return true;
            }
            if (CheckIfDAQPresent())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports the entry at ConnectedDeviceIndex. Port is the name of the entry's SP when that
        /// is set, and an empty string otherwise.
        /// </summary>
        public uint GetConnectionType(ref CONNECTION_TYPE ConnectionType, ref uint Destination, ref string Port)
        {
            if (ConnectedDeviceIndex >= ConnectedDevices.Count)
            {
                return SOFTWARE_ERROR.NO_OCT_DEVICE_CONNECTED;
            }
            ConnectionType = ConnectedDevices[ConnectedDeviceIndex].ConnectionType;
            Destination = ConnectedDevices[ConnectedDeviceIndex].Destination;
            if (ConnectedDevices[ConnectedDeviceIndex].SP != null)
            {
                Port = ConnectedDevices[ConnectedDeviceIndex].SP.PortName;
            }
            else
            {
                Port = "";
            }
            return SOFTWARE_ERROR.SUCCESS;
        }

        // ********************** Connected OCT Device Information Functions ******************

        internal bool ScanForOCTDevices()
        {
            // The scan goes ahead even after a 2 s timeout, but only a mutex that was taken is
            // released. The DAQ device is added after the mutex is released.
            bool HaveDeviceConnectMutex = WaitForDeviceConnectMutex();

            // EraseAllConnectedDevices runs before USB enumeration, and the DAQ entries are
            // appended after it, so USB entries come first in the rebuilt list.
            EraseAllConnectedDevices();
            bool Success = FillInUSBDevicesInfo();

            if (HaveDeviceConnectMutex) ReleaseDeviceConnectMutex();

            if (CheckIfDAQPresent())
            {
                AddDAQToDeviceList();
            }
            return Success;
        }

        /// <summary>
        /// Trys starts at 4 and is tested before it is decremented, so passes run while the test
        /// sees 4, 3, 2, 1 and 0. The value logged inside is already decremented and runs from 3
        /// down to -1.
        /// </summary>
        internal bool FillInUSBDevicesInfo()
        {
            OCTDevice Device;
            uint error;
            int i;
            int Trys = 4;

            // A pass that stops early, because a device cannot be connected or answers with no
            // device, is tried again, up to five passes; only a complete pass returns true.
            while (Trys-- >= 0)
            { 
                DebugLog.WriteToDebugLog("FillInUSBDevicesInfo Try " + Trys);
                // Each pass enumerates again: USB entries are dropped and one is added per device
                // that answers, so indices can shift between passes.
                GetNumberOfUSBOCTDevicesPresent();         // Get all the devices
                DebugLog.WriteToDebugLog("Devices: " + ConnectedDevices.Count);
                for (i = 0; i < ConnectedDevices.Count; i++)
                {
                    // Other connection type could be here - only fill in USB ones
                    if (ConnectedDevices[i].ConnectionType == CONNECTION_TYPE.USB ||
                            ConnectedDevices[i].ConnectionType == CONNECTION_TYPE.USB_GEN_2)
                    {
                        // Entries that are not USB are skipped without a query.
                        if (ConnectToOCTDevice(i) == false)
                        {
                            // Each break stops this pass over the list.
                            break;
                        }

                        Device = ConnectedDevices[i];
                        if (CurrentlyConnectedOCTUSBDevice != null)
                        {
                            error = FillInUSBDeviceInfo(ref Device);
                            DebugLog.WriteToDebugLog(" Device " + i + "  Result: " + error);
                            if (error == SOFTWARE_ERROR.NO_OCT_DEVICE_CONNECTED)
                            {
                                break;
                            }
                            // Any error other than NO_OCT_DEVICE_CONNECTED ends the whole scan
                            // with false, with no further passes.
                            if (error != SOFTWARE_ERROR.SUCCESS)
                            {
                                return false;
                            }
                        }

                    }
                }
                // A pass that visits every entry leaves i equal to Count. An empty list therefore
                // returns true on the first pass.
                if (i == ConnectedDevices.Count) return true;
            }
            return false;
        }

        /// <summary>
        /// Appends the NETWORK entry after any USB entries and makes it the selected device.
        /// ConnectedDAQDevice.DeviceID then records its index.
        /// </summary>
        internal void AddDAQToDeviceList()
        {
            OCTDevice Device;
            bool BoardOnComm1 = false;
            bool BoardOnComm2 = false;


            // Create list device of network type, will run in parallel with usb devices
            Device = new OCTDevice();
            Device.ConnectionType = CONNECTION_TYPE.NETWORK;
            ConnectedDevices.Add(Device);

            // The DAQ is queried through the entry just added.
            ConnectedDeviceIndex = ConnectedDevices.Count - 1;
            FillInDAQDeviceInfo(ref Device);
            ConnectedDAQDevice.DeviceID = ConnectedDevices.Count - 1;

            // AreOtherBoardsAttached reports which of the two serial ports have a board, and each
            // board found gets its own RS232_PASSTHROUGH entry.
            AreOtherBoardsAttached(ref BoardOnComm1, ref BoardOnComm2);

            OCTDevice RS232PassthroughDevice;
            if (BoardOnComm1 == true)
            {
                RS232PassthroughDevice = new OCTDevice();
                RS232PassthroughDevice.ConnectionType = CONNECTION_TYPE.RS232_PASSTHROUGH;
                RS232PassthroughDevice.PassThrough_HostDeviceType = CONNECTION_TYPE.NETWORK;
                // Destination selects the board behind the network unit: 1 when BoardOnComm1 is
                // set, 2 when BoardOnComm2 is set.
                RS232PassthroughDevice.Destination = DESTINATION_PORTS.RS232_1;
                ConnectedDevices.Add(RS232PassthroughDevice);
                // Each passthrough entry is passed to ConnectToOCTDevice by its new index before
                // FillInRS232PassthroughDeviceInfo queries it.
                ConnectToOCTDevice(ConnectedDevices.Count - 1);
                FillInRS232PassthroughDeviceInfo(ref RS232PassthroughDevice);
            }

            if (BoardOnComm2 == true)
            {
                RS232PassthroughDevice = new OCTDevice();
                RS232PassthroughDevice.ConnectionType = CONNECTION_TYPE.RS232_PASSTHROUGH;
                RS232PassthroughDevice.PassThrough_HostDeviceType = CONNECTION_TYPE.NETWORK;
                RS232PassthroughDevice.Destination = DESTINATION_PORTS.RS232_2;
                ConnectedDevices.Add(RS232PassthroughDevice);
                ConnectToOCTDevice(ConnectedDevices.Count - 1);
                FillInRS232PassthroughDeviceInfo(ref RS232PassthroughDevice);
            }
        }


        /// <summary>
        /// Removes the passthrough entries and the NETWORK entry and leaves USB entries in place.
        /// </summary>
        internal void RemoveDAQFromDeviceList()
        {
            EraseOneDeviceType(CONNECTION_TYPE.RS232_PASSTHROUGH);
            EraseOneDeviceType(CONNECTION_TYPE.NETWORK);
        }


        /// <summary>
        /// Counts every entry alike: USB, NETWORK and passthrough.
        /// </summary>
        public int GetNumberOfOCTDevicesPresent()
        {
            return ConnectedDevices.Count;
        }

        // Need the ref because filling in
        internal uint FillInDAQDeviceInfo(ref OCTDevice ThisOCTDevice)
        {
            // Device has already been found, fill in the rest
            return FillInDeviceInfo(ref ThisOCTDevice);
        }

        // Need the ref because filling in
        internal uint FillInUSBDeviceInfo(ref OCTDevice ThisOCTDevice)
        {
           // Returns 1 without querying when the entry is not of a USB type.
           if ((ThisOCTDevice.ConnectionType != CONNECTION_TYPE.USB) && (ThisOCTDevice.ConnectionType != CONNECTION_TYPE.USB_GEN_2))
            {
                return 1;
            }
            return FillInDeviceInfo(ref ThisOCTDevice);
        }

        // Need the ref because filling in
        private uint FillInRS232PassthroughDeviceInfo(ref OCTDevice ThisOCTDevice)
        {
            // Applies the same guard to passthrough entries: any other type returns 1.
            if (ThisOCTDevice.ConnectionType != CONNECTION_TYPE.RS232_PASSTHROUGH)
            {
                return 1;
            }
            return FillInDeviceInfo(ref ThisOCTDevice);
        }


        COMMUNICATION_SCHEME_VERSION GetCommScheme(ref OCTDevice ThisOCTDevice)
        {
            return COMMUNICATION_SCHEME_VERSION.SCHEME_1;
        }

        //convert string FW version to unsigned int to give to user.
        private void FillinNumericalFWVersion(ref OCTDevice ThisOCTDevice)
        {
            // The major part is the single character just before the first period, the minor part
            // lies between the periods, and the build part runs to the end of the string. For
            // 4.12.23 this gives 4, 12 and 23, so U32_FirmwareVersion = 4*10000 + 12*100 + 23 =
            // 41223. A part that does not parse stays 0.
            uint major = 0;
            uint minor = 0;
            uint build = 0;
            string majorString;
            string minorString;
            string buildString;
          
            //forms firmware string as #.##.##
            // for example 4.12.23 or 5.10.1
            int firstFWPeriod = ThisOCTDevice.DeviceFirmwareVersion.IndexOf(".");
            int secondFWPeriod = ThisOCTDevice.DeviceFirmwareVersion.IndexOf(".",firstFWPeriod + 1);

            // IndexOf returns -1 when no period exists and 0 when the string starts with one. Both
            // cases leave U32_FirmwareVersion unchanged, since a major digit needs a character
            // before the period.
            if (firstFWPeriod < 1 || secondFWPeriod < 1)
                return; //firmware is a string that doesn't follow formatting.  Can't determine integer version.

            majorString = ThisOCTDevice.DeviceFirmwareVersion.Substring(firstFWPeriod-1, 1);
            minorString = ThisOCTDevice.DeviceFirmwareVersion.Substring(firstFWPeriod + 1, secondFWPeriod - firstFWPeriod - 1);
            buildString = ThisOCTDevice.DeviceFirmwareVersion.Substring(secondFWPeriod + 1, ThisOCTDevice.DeviceFirmwareVersion.Length - secondFWPeriod - 1);

            //convert each part of the version
            if(IsInteger(majorString))
                major = Convert.ToUInt32(majorString);
            if(IsInteger(minorString))
                minor = Convert.ToUInt32(minorString);
            if(IsInteger(buildString))  //presumably this is the least likely to not convert because it's an int, or missing
                build = Convert.ToUInt32(buildString);


            // Packing by 10000 and 100 keeps the fields apart only while minor and build are below
            // 100.
            ThisOCTDevice.U32_FirmwareVersion = major * 10000 + minor * 100 + build;

        }

        //**** Uses try catch ****
        internal static bool IsInteger(string theValue)
        {
            // Any exception from Convert.ToInt32, such as a format error or an overflow, gives
            // false.
            try
            {
                Convert.ToInt32(theValue);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Queries the device that the firmware and system type calls address and records the
        /// firmware string, system type and heartbeat version in ThisOCTDevice. A failed firmware
        /// or system type query returns its code, with only the fields set before it filled in.
        /// </summary>
        internal uint FillInDeviceInfo(ref OCTDevice ThisOCTDevice)
        {
            uint op;

            string SystemTypeString = "";
            string BoardVersionString = "";
            string FullVersionString = "";
            UInt32 VersionMajor = 0;
            UInt32 VersionMinor = 0;
            UInt32 VersionBuild = 0;
            uint SystemType = 0;
            string MajorString = "";
            string MinorString = "";
            string BuildString = "";
            uint BoardVersion = 0;

            ThisOCTDevice.CommunicationScheme = COMMUNICATION_SCHEME_VERSION.SCHEME_1;
            //Get Version string from Device

            op = GetFirmwareVersion(ref FullVersionString);
            ThisOCTDevice.DeviceFirmwareVersion = FullVersionString;
            // DeviceFirmwareVersion is stored before the early return, so it is set even when the
            // query failed.
            if (op != SOFTWARE_ERROR.SUCCESS)
            {
                return op;
            }
            FillinNumericalFWVersion(ref ThisOCTDevice);

            op = GetSystemTypeAndBoardVersion(ref SystemType, ref BoardVersion, ref SystemTypeString, ref BoardVersionString);
            ThisOCTDevice.DeviceType = SystemType;
            if (op != SOFTWARE_ERROR.SUCCESS)
            {
                return op;
            }

            // Gen2 USB always uses heartbeat version 2. Otherwise the number parsed from the
            // string picks it: below 11100 none, below 11200 version 1, else version 2. For
            // example, 1.10.99 packs to 11099 and gets none, and 1.11.5 packs to 11105 and gets
            // version 1.
            if(ThisOCTDevice.ConnectionType == CONNECTION_TYPE.USB_GEN_2)
            {
                ThisOCTDevice.HeartbeatVersion = HEARTBEAT_VERSION.HEARTBEAT_VERSION_2;
            } 
            else if (ThisOCTDevice.U32_FirmwareVersion < 11100)
            {
                ThisOCTDevice.HeartbeatVersion = HEARTBEAT_VERSION.HEARTBEAT_NONE;
            }
            else if (ThisOCTDevice.U32_FirmwareVersion < 11200)
            {
                ThisOCTDevice.HeartbeatVersion = HEARTBEAT_VERSION.HEARTBEAT_VERSION_1;
            } 
            else
            {
                ThisOCTDevice.HeartbeatVersion = HEARTBEAT_VERSION.HEARTBEAT_VERSION_2;
            }

            // When the numeric query succeeds, it overrides U32_FirmwareVersion after the
            // heartbeat has already been chosen from the string value. Its status becomes this
            // method's result.
            op = GetNumericalFirmwareVersion(ref VersionMajor, ref VersionMinor, ref VersionBuild);
            // A major part of 0 forces the build part to 10 before packing, so minor 5 packs to
            // 0*10000 + 5*100 + 10 = 510.
            if (VersionMajor == 0)
            {
                VersionBuild = 10;
            }

            if (op == SOFTWARE_ERROR.SUCCESS)
            {
                ThisOCTDevice.U32_FirmwareVersion = (VersionMajor * 10000) + (VersionMinor * 100) + VersionBuild;
            }

            int VIndex = FullVersionString.IndexOf("V") + 1;
            int MajorIndex = FullVersionString.IndexOf(".") + 1;
            int MinorIndex = FullVersionString.IndexOf(".",MajorIndex) + 1;
            int BuildIndex = FullVersionString.IndexOf(" Processor",MinorIndex) + 1;

            if (VIndex > 0 && MajorIndex > 0 && MinorIndex > 0 && BuildIndex > 0)
            {
                MajorString = FullVersionString.Substring(VIndex, MajorIndex - VIndex - 1);
                MinorString = FullVersionString.Substring(MajorIndex, MinorIndex - MajorIndex - 1);
                BuildString = FullVersionString.Substring(MinorIndex, BuildIndex - MinorIndex - 1);
                VersionMajor = Convert.ToUInt32(MajorString);
                VersionMinor = Convert.ToUInt32(MinorString);
                VersionBuild = Convert.ToUInt32(BuildString);
            }
            return op;
        }

        /// <summary>
        /// Rebuilds only the USB part of ConnectedDevices. USB and Gen2 entries are erased, then
        /// every LibUsb device with the OCT VID and PID is appended, connected and asked for its
        /// system type. Entries whose query still fails are removed again.
        /// </summary>
        public int GetNumberOfUSBOCTDevicesPresent()
        {
            OCTDevice NewDevice;

            int NumOfUSBDevices = 0;
            uint SystemType = 0, BoardVersion = 0;

            string SystemTypeString = "";
            string BoardVersionString = "";
            int UsbIndex;
            int TryError = 0;
            DebugLog.WriteToDebugLog("Enter");

            EraseOneDeviceType(CONNECTION_TYPE.USB);  //Leaves NETWORK/Passthrough Connections, Delets USB Connections so can be removed
            EraseOneDeviceType(CONNECTION_TYPE.USB_GEN_2);


            // The returned count starts from the helper's device count and drops by one for each
            // entry removed below. It does not count the entries added here.
            if (CurrentlyConnectedOCTUSBDevice != null)
            {
                NumOfUSBDevices = CurrentlyConnectedOCTUSBDevice.GetNumUSBDevicesPresent();
            }
            DebugLog.WriteToDebugLog("NumOfUSBDevices " + NumOfUSBDevices);

            // for each device returned in enumeration...
            for (UsbIndex = 0; UsbIndex < UsbDevice.AllLibUsbDevices.Count; UsbIndex++)
            {
                if (UsbIndex >= UsbDevice.AllLibUsbDevices.Count)
                {
                    return 0;
                }

                if (UsbDevice.AllLibUsbDevices[UsbIndex].Device != null)
                {

                    try
                    {
                        // ...for any device that is our OCT device... 
                        if (UsbDevice.AllLibUsbDevices[UsbIndex].Vid == BELDEVIO_USB_ID.BELDEVIO_OCT_VID && UsbDevice.AllLibUsbDevices[UsbIndex].Pid == BELDEVIO_USB_ID.BELDEVIO_OCT_PID)
                        {
                            NewDevice = new OCTDevice();
                            // The device revision decides the protocol: GEN_2_REV gives USB_GEN_2,
                            // and any other revision gives plain USB.
                            if (UsbDevice.AllLibUsbDevices[UsbIndex].Rev == BELDEVIO_USB_ID.GEN_2_REV)
                            {
                                NewDevice.ConnectionType = CONNECTION_TYPE.USB_GEN_2;
                            }
                            else
                            {
                                NewDevice.ConnectionType = CONNECTION_TYPE.USB;
                            }
                            // DeviceNum keeps the index into AllLibUsbDevices, and SendCommand
                            // later passes it to OpenUSBDevice.
                            NewDevice.DeviceNum = UsbIndex;
                            ConnectedDevices.Add(NewDevice);
                            ConnectToOCTDevice(ConnectedDevices.Count - 1);

                            // LastUSBError is cleared so that a non-null value after the query
                            // marks a USB failure during it, which also leads to a retry.
                            CurrentlyConnectedOCTUSBDevice.LastUSBError = null;
                            uint Error = GetSystemTypeAndBoardVersion(ref SystemType, ref BoardVersion, ref SystemTypeString, ref BoardVersionString);
                            // Retries after 100 ms while the error is a write error, a hard error
                            // or in the Gen2 read error range, or while LastUSBError is set.
                            // TryError is declared once for the whole scan and tested before it is
                            // incremented, so at most three retries happen in total across all
                            // devices: values 0, 1 and 2 pass, and 3 stops.
                            while ((Error == Host_Error_Codes.ERROR_WRITING_1 ||
                                Error == Host_Error_Codes.ERROR_WRITING_2 ||
                                Error == Host_Error_Codes.ERROR_WRITING_3 ||
                                Error == Host_Error_Codes.ERROR_WRITING_4 ||
                                Error == Host_Error_Codes.ERROR_WRITING_5 ||
                                Error == Host_Error_Codes.HARD_ERROR ||
                                (Error >= Host_Error_Codes.GEN2_USB_READ_ERROR && Error <= Host_Error_Codes.GEN2_USB_READ_TIMEOUT) ||
                                CurrentlyConnectedOCTUSBDevice.LastUSBError != null ) &&
                                TryError++ <= 2)
                            {
                                Thread.Sleep(100);
                                Error = GetSystemTypeAndBoardVersion(ref SystemType, ref BoardVersion, ref SystemTypeString, ref BoardVersionString);
                            }
                            // A plain USB entry that failed or reported SystemType 0 has the
                            // command mutex taken and released once, and a timeout turns the
                            // result into MUTEX_TIMEOUT_C; Gen2 entries skip this. An entry with
                            // SystemType 0 and a success code is kept unless that wait times out.
                            if (Error != SOFTWARE_ERROR.SUCCESS || SystemType == 0)
                            {
                                if (ConnectedDevices[ConnectedDevices.Count - 1].ConnectionType == CONNECTION_TYPE.USB)
                                {
                                    if (WaitForCommandMutex() == false)
                                    {
                                        DebugLog.WriteToDebugLog("Mutex Timeout");
                                        Error = SOFTWARE_ERROR.MUTEX_TIMEOUT_C;
                                    }
                                    else
                                    {
                                        ReleaseCommandMutex();
                                    }
                                }
                            }

                            // Only a result other than success removes the entry. Removal is by
                            // reference, so only this device's entry goes.
                            if (Error != SOFTWARE_ERROR.SUCCESS)
                            {
                                if (ConnectedDevices.Count > 0)
                                    {
                                    NumOfUSBDevices--;
                                    ConnectedDevices.Remove(NewDevice);
                                }
                            }
                        }
                }
                    catch (Exception e)
                {
                    // Any exception stops the scan and returns 0. Entries added so far stay in
                    // ConnectedDevices.
                    DebugLog.WriteToDebugLog(e.Message);
                    return 0;
                }
}
            }

            DebugLog.WriteToDebugLog("Exit");
            return NumOfUSBDevices;
        }

        /// <summary>
        /// The index is returned as stored; it is not checked against ConnectedDevices.Count here.
        /// </summary>
        public int GetLastConnectedDeviceIndex()
        {
            return ConnectedDeviceIndex;
        }

    }
}
