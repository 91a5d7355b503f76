// Stand-in for the OCT device: the network DAQ board on 127.0.0.1 (command port 2376, event
// port 2375), with the boards that can sit behind it as RS232 passthrough entries, and a board on
// a serial line, carried over TCP (port 2378) to a pseudo-terminal that socat links.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OctDeviceStandIn
{
    public partial class StandIn : IDisposable
    {
        public readonly Board Network = new Board(42, 1);
        /// <summary>The boards answering Destination 1 and 2.</summary>
        public readonly Board[] Passthrough = { null, new Board(40, 5), new Board(40, 5) };

        /// <summary>The board at the far end of the serial line.</summary>
        public readonly Board Serial = new Board(40, 5);

        private TcpListener commandListener, eventListener, serialListener;
        private TcpClient commandClient, eventClient;
        private volatile bool stopped;

        public int CommandPort => ((IPEndPoint)commandListener.LocalEndpoint).Port;
        public int EventPort => ((IPEndPoint)eventListener.LocalEndpoint).Port;

        /// <summary>Listens for the network link; port 0 takes a free port.</summary>
        public StandIn StartNetwork(int commandPort = 2376, int eventPort = 2375)
        {
            commandListener = Listen(commandPort, client =>
            {
                Replace(ref commandClient, client);
                new Exchange(new StreamLink(client.GetStream()), BoardAt).Run();
                client.Close();
            });
            eventListener = Listen(eventPort, client => Replace(ref eventClient, client));
            return this;
        }

        /// <summary>Serves the serial board to each connection (a socat-linked pseudo-terminal); port 0 takes a free port.</summary>
        public StandIn StartSerial(int port = 2378)
        {
            serialListener = Listen(port, client => new Exchange(new StreamLink(client.GetStream()), d => Serial).Run());
            return this;
        }

        public int SerialPort => ((IPEndPoint)serialListener.LocalEndpoint).Port;

        private Board BoardAt(uint destination) => destination == 1 || destination == 2 ? Passthrough[destination] : Network;

        private void Replace(ref TcpClient slot, TcpClient client)
        {
            TcpClient old = Interlocked.Exchange(ref slot, client);
            old?.Close();
        }

        /// <summary>Accepts connections on 127.0.0.1:port and serves each on a thread of its own.</summary>
        internal TcpListener Listen(int port, Action<TcpClient> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(() =>
            {
                while (!stopped)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    client.NoDelay = true;
                    new Thread(() => { try { serve(client); } catch (Exception) { client.Close(); } }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = "Stand-in listener " + port }.Start();
            return listener;
        }

        /// <summary>Sends one 244-byte event record on the event socket, the first splitAt bytes and then,
        /// a moment later, the rest; false when nobody is connected.</summary>
        public bool PushEvent(uint type, uint code, uint error, uint[] data, string text, int splitAt = 244)
        {
            byte[] record = new byte[244];
            Wire.Words(0, type, code, error, data[0], data[1], data[2], data[3], data[4], data[5], (uint)text.Length).CopyTo(record, 0);
            Encoding.ASCII.GetBytes(text).CopyTo(record, 44);
            try
            {
                NetworkStream stream = eventClient.GetStream();
                stream.Write(record, 0, splitAt);
                if (splitAt < record.Length) Thread.Sleep(200);
                stream.Write(record, splitAt, record.Length - splitAt);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Drops the network link as a board that lost power would.</summary>
        public void DropNetworkLink()
        {
            commandClient?.Close();
            eventClient?.Close();
        }

        public virtual void Dispose()
        {
            stopped = true;
            commandListener?.Stop();
            eventListener?.Stop();
            serialListener?.Stop();
            DropNetworkLink();
            StopMore();
        }

        partial void StopMore();
    }
}
