/*
 * Tracks arrival and removal of one kind of USB device through a libusb device notifier and turns
 * them into the class's connect, disconnect and start events. The notifier callback ignores
 * devices whose vendor and product IDs do not match, sets DeviceIsConnecting while a transition is
 * under way, and raises the start event before the connect or disconnect event. DeviceIsConnecting
 * and USBDeviceRebooting are shared with the other part of the class, where they make open, read
 * and write calls refuse early. Disposal closes the device and unhooks the notifier handler.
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

    partial class BeldevioOCTUSBDevice : IDisposable
    {
        /// <summary>
        /// DebugLog must be assigned before InitUSB, because InitUSB and everything it hooks up
        /// write to the log.
        /// </summary>
        internal BeldevioOCTUSBDevice(DebugLog_Class NewDebugLog)
        {
            this.DebugLog = NewDebugLog;
            DebugLog.WriteToDebugLog("42");
            DebugLog.WriteToDebugLog("BeldevioOCTUSBDevice()");
            InitUSB();
        }


        /// <summary>
        /// Runs closeUSBDevice, which uses DebugLog; Dispose suppresses this, so it only runs for
        /// objects that were never disposed.
        /// </summary>
        ~BeldevioOCTUSBDevice()
        {
            closeUSBDevice();
        }

        internal void OnUSBDeviceConnect()
        {
            DebugLog.WriteToDebugLog("Connect");
            // Write, Read and OpenUSBDevice refuse while this flag is set, so a completed arrival
            // is what ends the rebooting state that SetUSBToRebooting started.
            USBDeviceRebooting = false;

            if (USBDeviceConnectEvent != null)
            {
                USBDeviceConnectEvent();
            }

        }

        internal void OnUSBDeviceDisconnect()
        {
            DebugLog.WriteToDebugLog("Disconnect");
            if (USBDeviceDisconnectEvent != null)
            {
                USBDeviceDisconnectEvent();
            }

        }

        private ValvoVan ParentControl;


        // 0x1343 Is the Vendor ID for Beldevio
        // 0x0010 Is the Product ID for our OCT devices.
        // This is stuff for Device Notifications
        private void OnDeviceNotifyEvent(object sender, DeviceNotifyEventArgs e)
        {
            // Notifications for any other device, or with no device info, are dropped without
            // logging.
            if (e != null && e.Device != null && e.Device.IdVendor == BELDEVIO_USB_ID.BELDEVIO_OCT_VID && e.Device.IdProduct == BELDEVIO_USB_ID.BELDEVIO_OCT_PID)
            {
                DebugLog.WriteToDebugLog(e.EventType.ToString());
                switch (e.EventType)
                {
                    // Query-remove and remove-pending fall through with arrival, so a removal that
                    // has only started already blocks open, read and write calls.
                    case EventType.DeviceQueryRemove:
                    case EventType.DeviceRemovePending:
                    case EventType.DeviceArrival:
                        DeviceIsConnecting = true;
                        if (USBDeviceStartConnectDisconnectEvent != null)
                        {
                            USBDeviceStartConnectDisconnectEvent();
                        }
                        break;

                    case EventType.DeviceRemoveComplete:
                        DeviceIsConnecting = false;
                        // Taking and releasing the parent's command mutex at once waits for any
                        // command that holds it to finish. ParentControl must have been set
                        // through SetParent before a removal completes.
                        ParentControl.WaitForCommandMutex();
                        ParentControl.ReleaseCommandMutex();
                        break;

                }


                // An arrival is over once the start event has run, so the flag is cleared before the
                // connect event; a removal that has started keeps it set until it completes.
                if (e.EventType == EventType.DeviceArrival) { DeviceIsConnecting = false; }
                // Runs after the flag handling above, so connect handlers see DeviceIsConnecting
                // already cleared.
                switch (e.EventType)
                {
                    case EventType.DeviceArrival: OnUSBDeviceConnect(); break;
                    case EventType.DeviceRemoveComplete: OnUSBDeviceDisconnect(); break;

                }
            }
        }
        internal void SetUSBToRebooting()
        {
            USBDeviceRebooting = true;
        }
        #region "IDisposable Support"

        public void Dispose()
        {
            DebugLog.WriteToDebugLog("Dispose");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Any exception during disposal is swallowed, so a failed close still lets Dispose return.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            try
            {
                DebugLog.WriteToDebugLog("Disposing");
                if (bDisposing)
                {
                    closeUSBDevice();
                    UsbDeviceNotifier.Enabled = false;
                    UsbDeviceNotifier.OnDeviceNotify -= OnDeviceNotifyEvent;
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
