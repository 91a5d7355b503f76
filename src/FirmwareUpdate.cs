namespace ValvoVan
{
    using System;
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
}
