/*
 * Holds constants for the device: an interface GUID string, the vendor and product IDs that the
 * device code matches on, the revision that marks second-generation hardware, and a pair of
 * timeout values.
 */
namespace ValvoVan
{
    using System;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.Net.Sockets;

    using USBClassLibrary;
    using LibUsbDotNet;
    using LibUsbDotNet.Main;
    using LibUsbDotNet.DeviceNotify;

    using System.Security.Permissions;

    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    class OCT_DEVICE_GUID
    {
        // must match in both host and device applications
        public const string GUID_STRING = "045ABBCD-EA1F-4108-94ED-81D46BE9C2DB";
        /// <summary>
        /// Built from GUID_STRING each time an instance is created.
        /// </summary>
        public Guid gHid = new Guid(GUID_STRING);
    }

    class BELDEVIO_USB_ID
    {
        /// <summary>
        /// TestOpenDevices, GetNumUSBDevicesPresent and OnDeviceNotifyEvent match on these two IDs.
        /// </summary>
        public const int BELDEVIO_OCT_VID = 0x1343;
        public const int BELDEVIO_OCT_PID = 0x0010;
        /// <summary>
        /// OpenUSBDevice compares UsbRegistryInfo.Rev with this value to choose the endpoint pair.
        /// </summary>
        public const int GEN_2_REV = 300;
    }
    class USB_READ_WRITE_TIMEOUTS
    {
		/// <summary>
		/// Write uses its own timeouts of 200 and 50000 rather than these values.
		/// </summary>
		public const int USB_READ_TIMEOUT = 1000;
		public const int USB_WRITE_TIMEOUT = 1000;
    }
}
