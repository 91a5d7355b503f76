/*
 * Opens a matching libusb device, picks its endpoint pair from the reported revision, and moves
 * data in both directions. Writes go straight to the endpoint writer, while incoming data arrives
 * through the reader's DataReceived event, is copied into pooled buffer objects and queued; Read
 * only drains that queue. DeviceIsConnecting and USBDeviceRebooting, set by the notification code,
 * make opening, reading and writing return early. A global USB error handler records the last
 * error, which OpenUSBDevice checks after flushing and resetting the write pipe. LastDeviceOpened
 * remembers the list index that is open, so asking again for the same index returns at once.
 */
namespace ValvoVan
{
    using System;
    using System.Windows.Forms;
    using USBClassLibrary;
    using LibUsbDotNet;
    using LibUsbDotNet.Main;
    using LibUsbDotNet.DeviceNotify;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;

    partial class BeldevioOCTUSBDevice
    {
        internal event ValvoVan.USBDeviceConnectHandler USBDeviceConnectEvent;
        internal event ValvoVan.USBDeviceDisconnectHandler USBDeviceDisconnectEvent;

        internal event ValvoVan.USBDeviceStartConnectDisconnectHandler USBDeviceStartConnectDisconnectEvent;

        /// <summary>
        /// Created when the object is built, before the constructor body runs; InitUSB attaches the
        /// handler and enables it.
        /// </summary>
        internal IDeviceNotifier UsbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();
        /// <summary>
        /// -1 means no index is open; closeUSBDevice and the start of each OpenUSBDevice reset it
        /// to this value.
        /// </summary>
        private int LastDeviceOpened = -1;
        /// <summary>
        /// Filled by mEp_DataReceived and drained by Read, which waits on it with its own timeout.
        /// </summary>
        private BlockingQueue Gen2USBDataInQueue = new BlockingQueue();
        /// <summary>
        /// Pool of free buffer objects: mEp_DataReceived takes one or creates a new one, and Read
        /// puts each back after copying it out.
        /// </summary>
        private ConcurrentBag<Gen2USBReceiveDataClass> Gen2USBReceiveDataObjects = new ConcurrentBag<Gen2USBReceiveDataClass>();
        internal Gen2USBReceiveDataClass Gen2USBReceiveData = new Gen2USBReceiveDataClass();
        public DebugLog_Class DebugLog;
        private UsbDevice mUsbDevice; // the usb device class.
        internal UsbEndpointReader mEpReader;
        internal UsbEndpointWriter mEpWriter;
        internal LibUsbDotNet.UsbError LastError;
        internal LibUsbDotNet.Main.UsbRegDeviceList mRegDevices; // the list of devices found

        /// <summary>
        /// Set by UsbGlobalErrorEvent and cleared at the start of OpenUSBDevice, so a non-null
        /// value there means a library error was reported during that open.
        /// </summary>
        internal UsbError LastUSBError;
        internal bool USBDeviceRebooting;
        internal bool NeedToResetPipe;
        internal bool DeviceIsConnecting;
        internal bool NeedToReEnumerate;

        private long lastms;

        /// <summary>
        /// Each buffer is fixed at 500 bytes; larger incoming packets are dropped rather than
        /// split.
        /// </summary>
        internal class Gen2USBReceiveDataClass
        {
            public byte[] ReadBuffer;
            public int DataCount;
            public Gen2USBReceiveDataClass()
            {
                ReadBuffer = new byte[500];
            }
        }

        private System.IO.BinaryWriter bw;

        private delegate void OnDataReceivedDelegate(object sender, EndpointDataEventArgs e);
        private delegate void UsbErrorEventDelegate(object sender, UsbError e);

        public event EventHandler OnDeviceRemoved;

        /// <summary>
        /// The handler is attached before the notifier is enabled, so no notification can arrive
        /// while nothing is listening.
        /// </summary>
        private void InitUSB()
        {
            DebugLog.WriteToDebugLog("InitUSB");

            try
            {


                UsbDeviceNotifier.OnDeviceNotify += OnDeviceNotifyEvent;
                UsbDeviceNotifier.Enabled = true;
                // UsbErrorEvent is a static library event, so this handler sees errors reported
                // for every libusb device, not only this one.
                UsbDevice.UsbErrorEvent += UsbGlobalErrorEvent;


            }
            catch (Exception e)
            {
                DebugLog.WriteToDebugLog("InitUSB");
                DebugLog.WriteToDebugLog(e.Message);
            }
        }

        private void UsbGlobalErrorEvent(object sender, UsbError e)
        {


            try
            {
                // Storing the error lets OpenUSBDevice detect failed flush and reset calls by
                // testing LastUSBError after each one. The surrounding catch keeps logging
                // failures from escaping into the library's error path.
                LastUSBError = e;
                DebugLog.WriteToDebugLog("USB Error " + e.ErrorCode.ToString() + "  " + e.ToString());
                if (e.Win32ErrorNumber == 0x2)
                {
                    NeedToReEnumerate = true;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// DeviceIsConnecting is only logged here; the close goes ahead in both cases. mUsbDevice
        /// is closed but left assigned, so IsUSBDeviceOpen relies on its IsOpen property.
        /// </summary>
        internal void closeUSBDevice()
        {
            try
            {
                DebugLog.WriteToDebugLog("Close USB  Connecting: " + DeviceIsConnecting.ToString());
                if (DeviceIsConnecting)
                {
                    DebugLog.WriteToDebugLog("Connecting Exiting");
                }

                if (mUsbDevice != null)
                {
                    mUsbDevice.Close();
                }
                DebugLog.WriteToDebugLog("Close Complete");
            }
            catch (Exception e)
            {
                DebugLog.WriteToDebugLog("Exception closeUSBDevice");
                DebugLog.WriteToDebugLog(e.Message);
            }
            // Reset even when Close throws, so the next OpenUSBDevice call never takes the
            // already-open shortcut for a handle that may be broken.
            LastDeviceOpened = -1;

        }


        /// <summary>
        /// Opens each matching device, resets its write endpoint and closes it again; closes the
        /// device and returns false on the first one whose configuration or reset fails, or that
        /// throws.
        /// </summary>
        private bool TestOpenDevices()
        {

            // The list is re-read here, and every matching entry overwrites mUsbDevice and
            // mEpWriter in turn. If no entry matches, the loop does nothing and the method returns
            // true.
            closeUSBDevice();
            mRegDevices = UsbDevice.AllLibUsbDevices;
            DebugLog.WriteToDebugLog(mRegDevices.Count.ToString() + " Devices");
            try
            {

                for (int index = 0; index < mRegDevices.Count; ++index)
                {
                    if ((mRegDevices[index].Vid == BELDEVIO_USB_ID.BELDEVIO_OCT_VID) && (mRegDevices[index].Pid == BELDEVIO_USB_ID.BELDEVIO_OCT_PID))
                    {
                        if (mRegDevices[index].Open(out mUsbDevice))
                        {

                            // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
                            // it exposes an IUsbDevice interface. If not (WinUSB) the 
                            // 'wholeUsbDevice' variable will be null indicating this is 
                            // an interface of a device; it does not require or support 
                            // configuration and interface selection.
                            IUsbDevice wholeUsbDevice = mUsbDevice as IUsbDevice;
                            if (!ReferenceEquals(wholeUsbDevice, null))
                            {
                                // This is a "whole" USB device. Before it can be used, 
                                // the desired configuration and interface must be selected.

                                // Select config #1
                                if (!wholeUsbDevice.SetConfiguration(1))
                                {
                                    closeUSBDevice();
                                    return false;
                                }
                                // Claim interface #0.
                                wholeUsbDevice.ClaimInterface(0);
                            }
                            // This is the write endpoint that OpenUSBDevice uses for revisions
                            // other than GEN_2_REV; here it is used for every matching device,
                            // whatever its revision.
                            const byte OCT_WRITE_PIPE = 0x06;
                            //open the correct writer
                            mEpWriter = mUsbDevice.OpenEndpointWriter((WriteEndpointID)OCT_WRITE_PIPE);
                            //if we have unsent data the send it here.abort and reset the endpoint
                            if (!mEpWriter.Reset())
                            {
                                closeUSBDevice();
                                return false;

                            }
                            // The device is closed after a successful reset, so a true result
                            // leaves nothing open.
                            closeUSBDevice();
                        }
                    }
                }

            }
            catch (Exception)
            {
                closeUSBDevice();
                return false;
            }
            return true;
        }

        internal bool IsUSBDeviceOpen()
        {
            if ((mUsbDevice != null) && (mUsbDevice.IsOpen == true))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns false when the device cannot be opened or set up; a caught exception also
        /// closes it.
        /// </summary>
        internal bool OpenUSBDevice(int DeviceIndex, bool ResetPipe, ref bool IsGen2)
        {
            bool Success = true;
            // Zero-filled and 48 bytes long, the same as
            // CommandHeaderType.COMMAND_HEADER_SIZE_BYTES; only the failed-flush recovery below
            // writes it out and reads into it.
            Byte[] WriteBuffer = new byte[48];
            IsGen2 = false;
            LastUSBError = null;

            DebugLog.WriteToDebugLog("Connecting:  " + DeviceIsConnecting.ToString() + "  Device " + DeviceIndex.ToString() + "   Reset: " + ResetPipe.ToString());
            // A device that is arriving, being removed or rebooting is not touched at all.
            if (DeviceIsConnecting || USBDeviceRebooting)
            {
                return false;
            }

            if (mUsbDevice != null)
            {
                if (mUsbDevice.IsOpen)
                {
                    // The same index is already open, so true comes back without touching the
                    // endpoints; ResetPipe has no effect in this case.
                    if (DeviceIndex == LastDeviceOpened)
                    {
                        return true;
                    }
                    // Another device is open: it is closed before its handle is replaced.
                    mUsbDevice.Close();
                }
                else
                {
                    // A closed handle for the same index is left alone, because it is replaced by
                    // a fresh open below.
                    if (DeviceIndex != LastDeviceOpened)
                    {
                        mUsbDevice.Close();
                    }
                }
            }

            // Until this open succeeds, no index takes the already-open shortcut above.
            LastDeviceOpened = -1;
            DebugLog.WriteToDebugLog("Open Device " + DeviceIndex.ToString());
            DebugLog.WriteToDebugLog("AllLibUsbDevices:  " + UsbDevice.AllLibUsbDevices.Count.ToString());

            try
            {
                // DeviceIndex counts over every libusb device in this list, not only those with
                // the matching IDs, and no vendor or product check is made before opening.
                mRegDevices = UsbDevice.AllLibUsbDevices;
                if (DeviceIndex >= mRegDevices.Count)
                {
                    return false;
                }
                // If the entry has no device object and there is a next entry, that one is opened
                // instead. For example, index 0 in a two-entry list opens entry 1, and
                // LastDeviceOpened becomes 1, so a later call with index 0 does a full open again.
                if ((mRegDevices[DeviceIndex].Device == null) && (DeviceIndex + 1 < mRegDevices.Count))
                {
                    DeviceIndex = DeviceIndex + 1;
                }
                if (mRegDevices[DeviceIndex].Open(out mUsbDevice))
                {
                    // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
                    // it exposes an IUsbDevice interface. If not (WinUSB) the 
                    // 'wholeUsbDevice' variable will be null indicating this is 
                    // an interface of a device; it does not require or support 
                    // configuration and interface selection.
                    IUsbDevice wholeUsbDevice = mUsbDevice as IUsbDevice;
                    if (!ReferenceEquals(wholeUsbDevice, null))
                    {
                        // This is a "whole" USB device. Before it can be used, 
                        // the desired configuration and interface must be selected.

                        // Select config #1
                        if (!wholeUsbDevice.SetConfiguration(1))
                        {
                            // Early false returns like this leave the new handle as it is with
                            // LastDeviceOpened at -1; the next call finds it open under a
                            // different index and closes it first.
                            return false;
                        }
                        // Claim interface #0.
                        wholeUsbDevice.ClaimInterface(0);
                    }

                    byte OCT_WRITE_PIPE;
                    byte OCT_READ_PIPE;
                    // A revision equal to GEN_2_REV (300) selects endpoints 0x01 and 0x81, and any
                    // other revision selects 0x06 and 0x85. In USB addressing, the set high bit
                    // marks 0x81 and 0x85 as IN endpoints.
                    if (mUsbDevice.UsbRegistryInfo.Rev == BELDEVIO_USB_ID.GEN_2_REV)
                    {
                        IsGen2 = true;
                    }

                    if (IsGen2)
                    {
                        OCT_WRITE_PIPE = 0x01;
                        OCT_READ_PIPE = 0x81;
                    }
                    else
                    {
                        OCT_WRITE_PIPE = 0x06;
                        OCT_READ_PIPE = 0x85;
                    }
                    if(mUsbDevice == null)
                    {
                        return false;
                    }
                    mEpWriter = mUsbDevice.OpenEndpointWriter((WriteEndpointID)OCT_WRITE_PIPE);
                    // Pending writes are aborted and flushed. Because failures surface through the
                    // global error handler, LastUSBError is tested after each step.
                    // NeedToResetPipe is cleared only when both steps report no error. A false
                    // Flush result with no recorded error falls through to the recovery block.
                    if (ResetPipe)
                    {
                        mEpWriter.Abort();
                        Success = mEpWriter.Flush();
                        if (LastUSBError != null)
                        {
                            return false;
                        }
                        //if we have unsent data the send it here.abort and reset the endpoint
                        mEpWriter.Reset();
                        if (LastUSBError != null)
                        {
                            return false;
                        }
                        NeedToResetPipe = false;

                    }

                    // Failed flush recovery: reopen the same list entry, drain both pipes with one
                    // 48-byte write and a read, then reopen again to start from a fresh handle.
                    if (Success == false)
                    {
                        mUsbDevice.Close();
                        if (!mRegDevices[DeviceIndex].Open(out mUsbDevice))
                        {
                            return false;
                        }
                        wholeUsbDevice = mUsbDevice as IUsbDevice;
                        if (!ReferenceEquals(wholeUsbDevice, null))
                        {
                            // This is a "whole" USB device. Before it can be used, 
                            // the desired configuration and interface must be selected.

                            // Select config #1
                            if (!wholeUsbDevice.SetConfiguration(1))
                            {
                                return false;
                            }
                            // Claim interface #0.
                            if (!wholeUsbDevice.ClaimInterface(0))
                            {
                                return false;
                            }
                        }
                        mEpWriter = mUsbDevice.OpenEndpointWriter((WriteEndpointID)OCT_WRITE_PIPE);
                        mEpReader = mUsbDevice.OpenEndpointReader((ReadEndpointID)OCT_READ_PIPE); // endpoint comes from manufacturer
                        

                        mEpReader.Abort();
                        Success = mEpReader.Reset(); // resets the read buffer
                        // The result of this write does not change the flow; the handle is closed
                        // straight after.
                        mEpWriter.Write(WriteBuffer, 0, 48, 400, out int WriteTransferlength);

                        mUsbDevice.Close();
                        if (!mRegDevices[DeviceIndex].Open(out mUsbDevice))
                        {
                            return false;
                        }

                        // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
                        // it exposes an IUsbDevice interface. If not (WinUSB) the 
                        // 'wholeUsbDevice' variable will be null indicating this is 
                        // an interface of a device; it does not require or support 
                        // configuration and interface selection.
                        wholeUsbDevice = mUsbDevice as IUsbDevice;
                        if (!ReferenceEquals(wholeUsbDevice, null))
                        {
                            // This is a "whole" USB device. Before it can be used, 
                            // the desired configuration and interface must be selected.

                            // Select config #1
                            if (!wholeUsbDevice.SetConfiguration(1))
                            {
                                return false;
                            }
                            // Claim interface #0.
                            if (!wholeUsbDevice.ClaimInterface(0))
                            {
                                return false;
                            }
                        }
                        DebugLog.WriteToDebugLog("Handling Pipe");
                        mEpWriter = mUsbDevice.OpenEndpointWriter((WriteEndpointID)OCT_WRITE_PIPE);
                        mEpReader = mUsbDevice.OpenEndpointReader((ReadEndpointID)OCT_READ_PIPE); // endpoint comes from manufacturer
                        mEpReader.Abort();

                        // Any leftover data is cleared twice, by ReadFlush and by Reset, and then
                        // a single 48-byte read with a 100 timeout drains what remains. The bytes
                        // read are overwritten or discarded.
                        mEpReader.ReadFlush();

                        Success = mEpReader.Reset(); // resets the read buffer

                        mEpReader.Read(WriteBuffer, 0, 48, 100, out int ReadTransferlength);

                    }
                    else
                    {
                        // On the normal path the reader is opened only here, after any pipe reset
                        // of the writer.
                        mEpReader = mUsbDevice.OpenEndpointReader((ReadEndpointID)OCT_READ_PIPE); // endpoint comes from manufacturer
                    }
                    DebugLog.WriteToDebugLog("Open Complete");

                    // Attached only after every reopen, so the handler sits on the reader that
                    // stays in use; enabling it starts delivery to mEp_DataReceived.
                    mEpReader.DataReceived += mEp_DataReceived;
                    mEpReader.DataReceivedEnabled = true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception E)
            {
                DebugLog.WriteToDebugLog("OpenUSBDevice " + DeviceIndex.ToString() + "   " + ResetPipe.ToString());
                DebugLog.WriteToDebugLog(E.Message);
                // Closing here also resets LastDeviceOpened, so an exception always leaves nothing
                // marked as open.
                closeUSBDevice();
                return false;
            }
            DebugLog.WriteToDebugLog("Open Device Complete");
            // This records the index actually opened, which may be one past the requested index
            // after the null-device step above.
            LastDeviceOpened = DeviceIndex;
            return true;
        }


        internal void SetParent(ValvoVan ThisParentControl)
        {
            ParentControl = ThisParentControl;
        }

        /// <summary>
        /// Flash writes get a timeout of 50000 and all other writes 200. The checks run in a fixed
        /// order (no endpoint, disposed endpoint, connecting, rebooting), and the first match
        /// decides the code returned. StartIndex and BytesToWrite are narrowed to int, so they must
        /// fit that range.
        /// </summary>
        internal UInt32 Write(ref Byte[] ByteBuffer, Int64 BytesToWrite, Int64 StartIndex, Boolean WritesToFlash)
        {
            ErrorCode ec = ErrorCode.None;
            int transferLength;
            int Timeout;

            if (WritesToFlash)
                Timeout = 50000;
            else
                Timeout = 200;

            if (mEpWriter == null)
                return (int)UsbReturnEnums.USB_WRITE_NO_ENDPOINT;

            try
            {
                if (mEpWriter.IsDisposed == true)
                {
                    DebugLog.WriteToDebugLog("Is disposed");
                    return (int)UsbReturnEnums.USB_WRITE_INVALID_ENDPOINT;
                }

                if(DeviceIsConnecting)
                {
                    DebugLog.WriteToDebugLog("Device Connecting 1");
                    return (int)UsbReturnEnums.USB_WRITE_DEVICE_CONNECTING;
                }

                if (USBDeviceRebooting)
                {
                    DebugLog.WriteToDebugLog("Device Rebooting 1");
                    
                    return (int)UsbReturnEnums.USB_WRITE_DEVICE_REBOOTING;
                }

                ec = mEpWriter.Write(ByteBuffer, (int)StartIndex, (int)BytesToWrite, Timeout, out transferLength);

                // Checked again after the write, because a notification can arrive during a long
                // flash write. Connecting is then reported even if the write itself succeeded.
                if (DeviceIsConnecting)
                {
                    DebugLog.WriteToDebugLog("Device Connecting 2");
                    return (int)UsbReturnEnums.USB_WRITE_DEVICE_CONNECTING;

                }

                if (ec != ErrorCode.None)
                {
                    DebugLog.WriteToDebugLog("********************** Error writing");
                    DebugLog.WriteToDebugLog("StartIndex       " + StartIndex.ToString());
                    DebugLog.WriteToDebugLog("BytesToWrite     " + BytesToWrite.ToString());
                    DebugLog.WriteToDebugLog("transferlength   " + transferLength.ToString());
                    DebugLog.WriteToDebugLog("Buffer length    " + ByteBuffer.Length.ToString());
                    DebugLog.WriteToDebugLog("Error Writing 1  " + ec.ToString());
                    if ((mEpWriter != null) && (mEpWriter.EndpointInfo != null))
                    {
                        DebugLog.WriteToDebugLog("Endpoint:    \r\n" + mEpWriter.EndpointInfo.ToString());
                    }
                    

                    return (int)UsbReturnEnums.USB_WRITE_CONTROL_TRANSFER_ERROR;

                }
                return (int)UsbReturnEnums.NO_USB_ERROR;
            }
            catch (Exception E)
            {
                DebugLog.WriteToDebugLog("Exception closeUSBDevice");
                DebugLog.WriteToDebugLog(E.Message);
                return (int)UsbReturnEnums.USB_WRITE_UNKNOWN_ERROR;
            }
        }

        /// <summary>
        /// The endpoint is never read here; whole packets are taken from the queue that
        /// mEp_DataReceived fills, each wait limited by Timeout. Because packets are copied whole,
        /// more than BytesToRead can land in ByteBuffer: asking for 100 with 64-byte packets copies
        /// 128 bytes, so the buffer needs room from StartIndex onward. On success, BytesToRead is
        /// left unchanged rather than set to the count copied. A value of zero or less returns
        /// success without waiting.
        /// </summary>
        internal UInt32 Read(ref Byte[] ByteBuffer, ref int BytesToRead, int StartIndex, int Timeout, ref string ExceptionString, bool Test)
        {
            int TotalBytesRead = 0;
            Gen2USBReceiveDataClass Gen2USBReceiveDataObject;
      
            if (mEpReader == null)
            {
                return (int)UsbReturnEnums.USB_READ_CONTROL_TRANSFER_ERROR;
            }
            try
            {
              

                if (mEpReader.IsDisposed == true)
                {
                    BytesToRead = 0;
                    return (int)UsbReturnEnums.USB_READ_INVALID_ENDPOINT;
                }

                if (DeviceIsConnecting)
                {

                    DebugLog.WriteToDebugLog("Device Connecting 1");
                    BytesToRead = 0;
                    return (int)UsbReturnEnums.USB_READ_DEVICE_CONNECTING;
                }

                if (USBDeviceRebooting)
                {
                    DebugLog.WriteToDebugLog("Device Rebooting 1");
                    BytesToRead = 0;
                    return (int)UsbReturnEnums.USB_READ_DEVICE_REBOOTING;
                }

                while (TotalBytesRead < BytesToRead)
                {
                    try
                    {
                        // Any exception while waiting, including a timeout reported this way, ends
                        // the read with BytesToRead set to 0.
                        Gen2USBReceiveDataObject = (Gen2USBReceiveDataClass)Gen2USBDataInQueue.Dequeue(Timeout);
                    }
                    catch (Exception E)
                    {
                        DebugLog.WriteToDebugLog(E.Message);
                        BytesToRead = 0;
                        return (int)UsbReturnEnums.USB_READ_UNKNOWN_ERROR;
                    }

                    Array.Copy(Gen2USBReceiveDataObject.ReadBuffer, 0, ByteBuffer, StartIndex + TotalBytesRead, Gen2USBReceiveDataObject.DataCount);
                    TotalBytesRead = TotalBytesRead + Gen2USBReceiveDataObject.DataCount;
                    // Returned to the pool only once its contents are copied, so mEp_DataReceived
                    // cannot refill it first.
                    Gen2USBReceiveDataObjects.Add(Gen2USBReceiveDataObject);
                }

                if(Test)
                {
                    // Touches the first byte, so an empty ByteBuffer throws and is reported as a
                    // control transfer error with its message in ExceptionString.
                    Byte Test1 = ByteBuffer[0];
                }   

                // A transition that starts during the wait gets its own code, even though the data
                // has already been copied into ByteBuffer.
                if (DeviceIsConnecting)
                {
                    DebugLog.WriteToDebugLog("Device Connecting 2");
                    return (int)UsbReturnEnums.USB_READ_DEVICE_CONNECTING_AFTER_READ;

                }
            }
            catch (Exception E)
            {
                DebugLog.WriteToDebugLog("Exception closeUSBDevice");
                DebugLog.WriteToDebugLog(E.Message);
                ExceptionString = E.Message;
                return (int)UsbReturnEnums.USB_READ_CONTROL_TRANSFER_ERROR;
            }

            return (int)UsbReturnEnums.NO_USB_ERROR;
        }

        /// <summary>
        /// Runs on the library's read path for every packet and only hands data over to Read
        /// through the queue. Packets longer than 500 bytes are dropped without being queued, so
        /// Read never receives them.
        /// </summary>
        private void mEp_DataReceived(object sender, EndpointDataEventArgs e)
        {
            Gen2USBReceiveDataClass Gen2USBReceiveDataObject;

            if (!Gen2USBReceiveDataObjects.TryTake(out Gen2USBReceiveDataObject))
            {
                Gen2USBReceiveDataObject = new Gen2USBReceiveDataClass();
            }

            if (e.Count > Gen2USBReceiveDataObject.ReadBuffer.Length)
            {
                return;
            }

            // The bytes are copied out of e.Buffer, so what sits in the queue does not depend on
            // that buffer afterwards.
            Array.Copy(e.Buffer, 0, Gen2USBReceiveDataObject.ReadBuffer, 0, e.Count);

            Gen2USBReceiveDataObject.DataCount = e.Count;

            Gen2USBDataInQueue.Enqueue(Gen2USBReceiveDataObject);
        }

        /// <summary>
        /// Counts the list entries with the matching IDs. It returns 0 while a device is connecting
        /// and on any exception, so a result of 0 does not always mean nothing is attached.
        /// </summary>
        public int GetNumUSBDevicesPresent()
        {
            int i;
            int ReturnNumDevices = 0;
            try
            {
                if (DeviceIsConnecting)
                {
                    return 0;
                }
                for (i = 0; i < (UsbDevice.AllLibUsbDevices.Count); i++)
                {

                    if ((UsbDevice.AllLibUsbDevices[i].Vid == BELDEVIO_USB_ID.BELDEVIO_OCT_VID) && (UsbDevice.AllLibUsbDevices[i].Pid == BELDEVIO_USB_ID.BELDEVIO_OCT_PID))
                    {
                        ReturnNumDevices++;
                    }
                }
                return ReturnNumDevices;
            }
            catch (Exception E)
            {
                DebugLog.WriteToDebugLog("Exception GetNumUSBDevicesPresent");
                DebugLog.WriteToDebugLog(E.Message);
                return 0;
            }
        }


    }
}
