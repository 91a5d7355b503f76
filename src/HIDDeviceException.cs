/*
 * Exception for HID device failures. GenerateWithWinError appends the last Win32 error as eight
 * hex digits; for example, 5 becomes 00000005.
 */
using System;
using System.Runtime.InteropServices;

namespace ValvoVan
{
    public class HIDDeviceException : System.ApplicationException
    {
        public HIDDeviceException(string strMessage) : base(strMessage)
        {
        }

        public static HIDDeviceException GenerateWithWinError(string strMessage)
        {
            return new HIDDeviceException(String.Format("Msg:{0} WinEr:{1:X8}", strMessage, Marshal.GetLastWin32Error()));
        }
    }
}
