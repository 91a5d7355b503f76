// Creates the control, reaches the device over the network link and reads a few of its values.
using System;
using System.Threading;
using ValvoVan;

static class Program
{
    static void Main()
    {
        var thread = new Thread(Run);
        // Run executes on its own thread in a single-threaded apartment; the state must be set
        // before Start, and Join keeps Main waiting until Run has disposed the control.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
    }

    static void Run()
    {
        var control = new ValvoVan.ValvoVan();
        Console.WriteLine("StartNetworkControlInterface: " + control.StartNetworkControlInterface());
        // At most 100 polls 100 ms apart, so the wait ends after about ten seconds; the check
        // after the loop picks the branch.
        for (int i = 0; i < 100 && !control.CheckIfDAQPresent(); i++) Thread.Sleep(100);
        if (!control.CheckIfDAQPresent())
        {
            Console.WriteLine("No device answered at " + OCTDAQConstants.OCT_DAQ_ADDRESS);
        }
        else
        {
            // FindIndex gives -1 when no listed device has a network connection type, and that -1
            // is passed on unchanged.
            control.ConnectToOCTDevice(control.ConnectedDevices.FindIndex(d => d.ConnectionType == CONNECTION_TYPE.NETWORK));
            // The ref arguments must be definitely assigned, so each starts empty or zero.
            string firmware = "", serial = "", typeName = "", boardName = "";
            uint systemType = 0, boardVersion = 0;
            float fpga = 0, fpgaBoard = 0, engine = 0, handpiece = 0;
            Console.WriteLine("GetFirmwareVersion: " + control.GetFirmwareVersion(ref firmware) + " " + firmware);
            Console.WriteLine("GetSerialNum: " + control.GetSerialNum(ref serial) + " " + serial);
            Console.WriteLine("GetSystemTypeAndBoardVersion: " + control.GetSystemTypeAndBoardVersion(ref systemType, ref boardVersion, ref typeName, ref boardName)
                + " " + systemType + " (" + typeName + ") board " + boardVersion + " (" + boardName + ")");
            Console.WriteLine("StartScan: " + control.StartScan());
            Console.WriteLine("StopScan: " + control.StopScan());
            Console.WriteLine("GetBoardTemp: " + control.GetBoardTemp(ref fpga, ref fpgaBoard, ref engine, ref handpiece)
                + " FPGA " + fpga + ", FPGA board " + fpgaBoard + ", engine " + engine + ", handpiece " + handpiece);
        }
        // The shutdown runs in both branches, in this order.
        control.StopNetworkControlInterface();
        control.ShutdownOCTControl();
        control.Dispose();
    }
}
