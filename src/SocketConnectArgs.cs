/*
 * Carries the two flags that UpdateSocketConnectEvent derives, one per socket; false also covers a
 * missing client.
 */
using System;

namespace ValvoVan
{
    public class SocketConnectArgs : EventArgs
    {
        //Public fields:
        public bool CommandSocketConnected;
        public bool EventSocketConnected;

        public SocketConnectArgs(bool CommandSocketConnected, bool EventSocketConnected)
        {
            this.CommandSocketConnected = CommandSocketConnected;
            this.EventSocketConnected = EventSocketConnected;
        }
    }


}
