/*
 * Carries one scan progress report, a percentage and a message, both set in the constructor and
 * stored unchanged.
 */
using System;

namespace ValvoVan
{
    public class RS232ScanProgressArgs : EventArgs
    {
        //Public fields:
        public int        PercentComplete;
        public string     MessageString;

        public RS232ScanProgressArgs( int NewPercentComplete, string NewMessageString)
        {
            PercentComplete     = NewPercentComplete;
            MessageString       = NewMessageString;
        }
    }

}
