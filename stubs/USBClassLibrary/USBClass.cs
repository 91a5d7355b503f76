// Stand-in for USBClassLibrary (no package registry serves it): finds devices by VID and PID among
// those the LibUsbDotNet stand-in lists.
using System.Collections.Generic;
using LibUsbDotNet;

namespace USBClassLibrary
{
    public class USBClass
    {
        public struct DeviceProperties
        {
            public int DeviceVID;
            public int DevicePID;
            public int DeviceRev;
        }

        /// <summary>True when at least one device with this VID and PID is present; the list is refilled with them.</summary>
        public static bool GetUSBDevice(uint VID, uint PID, ref List<DeviceProperties> ListOfDP, bool GetCOMPort)
        {
            ListOfDP.Clear();
            var all = UsbDevice.AllLibUsbDevices;
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].Vid == VID && all[i].Pid == PID)
                {
                    ListOfDP.Add(new DeviceProperties { DeviceVID = all[i].Vid, DevicePID = all[i].Pid, DeviceRev = all[i].Rev });
                }
            }
            return ListOfDP.Count > 0;
        }
    }
}
