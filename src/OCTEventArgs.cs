/*
 * Defines data carriers for progress and status reports: three EventArgs subclasses for transfer,
 * FPGA-section and firmware-download progress, one for DAQ heartbeats, and two plain holders for
 * board error flags and a list of system errors. Each type holds only what its constructor or
 * field initializers set. Every field is public and writable.
 */
using System;

namespace ValvoVan
{
    public class PacketsSentArgs : EventArgs
    {
        public int BytesTotal;
        public int BytesSent;
        public int Errors;
        public bool Done;

        /// <summary>
        /// The parameters share the field names, so each assignment needs this. to reach the field;
        /// without it, each parameter would be assigned to itself.
        /// </summary>
        public PacketsSentArgs(int BytesTotal,int BytesSent,int Errors,bool Done)
        {
            this.BytesTotal = BytesTotal;
            this.BytesSent = BytesSent;
            this.Errors = Errors;
            this.Done = Done;
        }

    }

    public class FPGASectionsSentArgs : EventArgs
    {
        public int FPGASectionsSent;
        public int FPGASectionsTotal;
        public bool Done;

        public FPGASectionsSentArgs(int FPGASectionsSent, int FPGASectionsTotal, bool Done)
        {
            this.FPGASectionsSent = FPGASectionsSent;
            this.FPGASectionsTotal = FPGASectionsTotal;
            this.Done = Done;
        }

    }

    public class FirmwareDownloadMessageArgs: EventArgs
    {
        public string Message;
        public bool ReplaceLast;
        public bool Done;

        public FirmwareDownloadMessageArgs(string Message,bool ReplaceLast, bool Done)
        {
            this.Message = Message;
            this.ReplaceLast = ReplaceLast;
            this.Done = Done;
        }

    }

    /// <summary>
    /// The 17 flags from SystemIsInError to ClockBoardInError follow the order of the
    /// ERROR_STATE_MASKS indexes 0 to 16. All flags, including the Reserved ones, start false.
    /// </summary>
    public class SystemErrorStateType
    {
        public bool SystemIsInError;

        public bool BPowerMonitorInError;
        public bool B33RefInError;
        public bool BMinus5VInError;
        public bool B5VInError;
        public bool B15VInError;
        public bool BHighVoltageInError;
        public bool TEC0Error;
        public bool TEC1Error;
        public bool BoardTempError;
        public bool B12VInError;
        public bool B6VInError;
        public bool B2P5VInError;
        public bool B1P8VInError;
        public bool BM15VInError;
        public bool CPUTemperatureInError;
        public bool ClockBoardInError;

        public bool Reserved1;
        public bool Reserved2;
        public bool Reserved3;
        public bool Reserved4;
        public bool Reserved5;
        public bool Reserved6;
};

    public class ErrorListClass {
        public  uint NumSystemErrors = 0;
        /// <summary>
        /// C# accepts a uint array size, so the uint MAX_ERRORS (50) sizes each of the five arrays
        /// directly. NumSystemErrors starts at 0, and nothing in this class holds it to 50 or
        /// below.
        /// </summary>
        public  uint[] ErrorList = new uint[OCT_DATA_SIZES.MAX_ERRORS];
        public  uint[] ErrorBoardType = new uint[OCT_DATA_SIZES.MAX_ERRORS];
        public  uint[] ErrorSouceTime = new uint[OCT_DATA_SIZES.MAX_ERRORS];
        public  uint[] ErrorDAQTime = new uint[OCT_DATA_SIZES.MAX_ERRORS];
        public  uint[] ErrorData = new uint[OCT_DATA_SIZES.MAX_ERRORS];
    };

    public class DAQHeartbeatArgs : EventArgs
    {
        public DAQStateClass DAQState;
        public DAQHeartbeatArgs(DAQStateClass DAQState)
        {
            this.DAQState = DAQState;
        }
    }

}
