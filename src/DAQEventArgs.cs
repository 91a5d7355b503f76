/*
 * Event data passed to the parent's OnDAQEvent. The fields follow the board's event record as
 * ReadEvent parses it, minus its checksum. The device class also builds instances for its own
 * error and connect/disconnect reports.
 */
using System;

namespace ValvoVan
{
    public class DAQEventArgs : EventArgs
    {
        //Public fields:
        public uint EventType;
        public uint EventCode;
        public uint Error;
        public uint Data1;
        public uint Data2;
        public uint Data3;
        public uint Data4;
        public uint Data5;
        public uint Data6;
        /// <summary>
        /// The device class passes 0 here even when MessageString holds an exception message, so
        /// take the text length from MessageString itself.
        /// </summary>
        public uint MessageStringSize;
        public string MessageString;

        public DAQEventArgs(uint EventType,
                         uint EventCode,
                         uint Error,
                         uint Data1,
                         uint Data2,
                         uint Data3,
                         uint Data4,
                         uint Data5,
                         uint Data6,
                         uint MessageStringSize,
                         string MessageString)
        {
            this.EventType = EventType;
            this.EventCode = EventCode;
            this.Error = Error;
            this.Data1 = Data1;
            this.Data2 = Data2;
            this.Data3 = Data3;
            this.Data4 = Data4;
            this.Data5 = Data5;
            this.Data6 = Data6;
            this.MessageStringSize = MessageStringSize;
            this.MessageString = MessageString;
        }
    }

}
