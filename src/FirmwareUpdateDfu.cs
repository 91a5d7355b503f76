namespace ValvoVan
{
    using System;

    internal class FirmwareUpdateProgressEventArgs : EventArgs
    {
        public double Percentage;
        public string Message;
        public bool ReplaceLastMessage;
        public bool Failed;
    }

    internal class FirmwareUpdate : IFirmwareUpdate
    {
        public event FirmwareUpdateProgressEventHandler OnFirmwareUpdateProgress;
        public void UpdateFirmware(string DFU_FilePath, bool DoMassErase) { throw new NotImplementedException(); }
        public void RebootDevice() { throw new NotImplementedException(); }
        public uint LeaveDFU() { return 9; }
        public void MassErase() { throw new NotImplementedException(); }
        public bool ParseDFU_File(string Filepath, out UInt16 VID, out UInt16 PID, out UInt16 Version) { VID = PID = Version = 0; return false; }
    }

    internal class HEX2DFUClass
    {
        public bool ConvertHexToDFU(string hexFile, string dfuFile, ushort VID, ushort PID, ushort version) { return false; }
    }
}
