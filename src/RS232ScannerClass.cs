/*
 * Walks each serial port name once, reporting progress before each port. A port already in
 * ConnectedDevices is re-added only when a heartbeat on its existing SerialPort returns 0. Any
 * other port is opened at 115200 baud, 8N1, kept when the device type probe returns 0 and closed
 * otherwise. StartSearchForRS232Devices is called before any AddConnectedRS232Device, and setting
 * Shutdown ends the loop between ports.
 */
namespace ValvoVan
{
    using System;
    using System.IO.Ports;

    /// <summary>
    /// Runs on the "RS232 Scanner Thread": goes through the serial ports once, keeps the connected
    /// ones that still answer a heartbeat and hands on the new ones that answer the device type
    /// probe; CompletedSearchingForRS232Devices then brings ConnectedDevices up to date.
    /// </summary>
    internal class RS232ScannerClass
    {
        internal ValvoVan ParentControl;
        internal volatile bool Shutdown;

        internal void ScanForDeviceTask()
        {
            Shutdown = false;
            string[] Ports = SerialPort.GetPortNames();
            ParentControl.StartSearchForRS232Devices();

            for (int i = 0; i < Ports.Length && !Shutdown; i++)
            {
                // Integer percentage of ports already checked: with 4 ports, the second port (i =
                // 1) reports 25. An empty port list skips the loop, so there is no division by
                // zero.
                ParentControl.OnRS232ScanProgress(new RS232ScanProgressArgs(i * 100 / Ports.Length, "Checking " + Ports[i]));
                if (ParentControl.IsThisRS232DeviceConnected(Ports[i]))
                {
                    SerialPort ConnectedPort = ParentControl.ConnectedDevices.Find(x => x.ConnectionType == CONNECTION_TYPE.RS232 && x.SP.PortName == Ports[i]).SP;
                    DAQStateClass State = new DAQStateClass();
                    if (ParentControl.SendHeartbeatUnconnected(CONNECTION_TYPE.RS232, ConnectedPort, ref State, false) == 0)
                    {
                        ParentControl.AddConnectedRS232Device(ConnectedPort);
                    }
                    continue;
                }

                string ErrorString = "";
                SerialPort NewPort = new SerialPort(Ports[i], 115200, Parity.None, 8, StopBits.One);
                if (ParentControl.OpenSerialPort(Ports[i], NewPort, ref ErrorString) != 0)
                {
                    continue;
                }
                if (ParentControl.GetDeviceTypeUnconnected(CONNECTION_TYPE.RS232, NewPort) == 0)
                {
                    ParentControl.AddConnectedRS232Device(NewPort);
                }
                else
                {
                    NewPort.Close();
                }
            }

            // A shutdown skips the final report and CompletedSearchingForRS232Devices, so
            // ConnectedDevices is not brought up to date.
            if (!Shutdown)
            {
                ParentControl.OnRS232ScanProgress(new RS232ScanProgressArgs(100, "Scan complete"));
                ParentControl.CompletedSearchingForRS232Devices();
            }
        }
    }
}
