/*
 * Keeps two TCP links to the DAQ board at OCT_DAQ_ADDRESS: a command link, used by Write and Read,
 * and an event link that a listener thread reads. StartNetworkControlInterface takes the parent's
 * network-thread mutex and starts two threads: a heartbeat thread, which opens both links, checks
 * them and marks the board connected or disconnected, and the listener thread. These threads share
 * the public TcpClient and Socket fields, which the connect callbacks replace, so each reader
 * checks for null, for a null Client and for Connected. Initialize must set ParentControl first,
 * because every status report goes through it.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace ValvoVan
{
    class BeldevioOCTDAQDevice
    {
        /// <summary>
        /// Receives every status report; set by Initialize and handed on to the heartbeat and
        /// listener objects when their threads start.
        /// </summary>
        public ValvoVan ParentControl;
        private Thread HBThread;
        private Thread EventListenerThread;

        /// <summary>
        /// Raised by one for each instance constructed.
        /// </summary>
        public static int iCountDAQ = 0;
        public int DeviceID;
        /// <summary>
        /// Set by SetDAQAsConnected and cleared by SetDAQAsDisconnected; CheckIfDAQPresent returns
        /// it.
        /// </summary>
        public bool DAQIsConnected;
		public bool EventSocketConnected;
		/// <summary>
		/// Wraps the command socket once OnConnect sees it connect; Write, Read and the heartbeat
		/// loop test this client to decide whether the command link is up.
		/// </summary>
		public TcpClient DAQ_TCP_Client;
        /// <summary>
        /// Wraps the event socket once OnEventConnect sees it connect; the listener thread reads
        /// events through it.
        /// </summary>
        public TcpClient DAQ_TCP_Event_Client;

        public Socket DAQ_Command_Socket;
        public Socket DAQ_Event_Socket;
        public IPEndPoint DAQCommandEndPoint;
        public IPEndPoint DAQEventEndPoint;

        private DAQHeartbeatClass HeartbeatObject;

        public string HostMAC = "";
        public string DAQMAC = "";

        public uint[] MyMACAddr = new uint[6];
        /// <summary>
        /// Tells OpenTCPConnectionWithDAQ that a connect attempt has finished: the count starts at
        /// 0, OnConnect adds one for each completed attempt and the opener takes one. A release
        /// beyond the maximum of 20 throws, and OnConnect catches and logs that.
        /// </summary>
        public Semaphore CommandSocketConnectedSemaphore = new Semaphore(0, 20);

        public BeldevioOCTDAQDevice()
        {
            iCountDAQ++;
        }

        /// <summary>
        /// Stops the threads, closes the links and releases the mutex if Shutdown was never called.
        /// </summary>
        ~BeldevioOCTDAQDevice() { StopHeartbeat(); }

        /// <summary>
        /// Explicit teardown through StopHeartbeat: stops both threads, closes the links and
        /// releases the network-thread mutex.
        /// </summary>
        public void Shutdown()
        {
            StopHeartbeat();
            // The finalizer's work is done; at process exit it would run it again.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns at once if the event client is already connected. DAQ_TCP_Event_Client is
        /// assigned later, in OnEventConnect, so it may still be the old, now closed, client or null
        /// when this returns.
        /// </summary>
        public uint OpenTCPEventConnectionWithDAQ()
        {
            uint retval = (uint)OCT_ERROR_CODE.ERROR_NONE;
            if (DAQ_TCP_Event_Client != null)
            {
                if (DAQ_TCP_Event_Client.Client != null)
                {
                    if (DAQ_TCP_Event_Client.Connected)
                    {
                        return retval;
                    }
                }
            }

            try
            {
                // The old client and socket are closed first, as for the command socket.
                if (DAQ_TCP_Event_Client != null) { DAQ_TCP_Event_Client.Close(); }
                if (DAQ_Event_Socket != null) { DAQ_Event_Socket.Close(); }

                // IPAddress.Parse throws FormatException for a malformed address; neither catch
                // below handles that type, so it reaches the caller.
                IPAddress TempIP = IPAddress.Parse(OCTDAQConstants.OCT_DAQ_ADDRESS);
                // The event link goes to the client port (2375); the command link goes to the
                // server port (2376).
                DAQEventEndPoint = new IPEndPoint(TempIP, OCTDAQConstants.OCT_DAQ_CLIENT_PORT);
                DAQ_Event_Socket = new Socket(DAQEventEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                // Create a SocketAsyncEventArgs context object for the async operation
                SocketAsyncEventArgs async_E = new SocketAsyncEventArgs();
                async_E.UserToken = DAQ_Event_Socket;
                async_E.RemoteEndPoint = DAQEventEndPoint;
                // When the connect finishes later, OnEventConnect runs on a pool thread, so
                // DAQ_TCP_Event_Client can change while other threads are reading it.
                async_E.Completed += new EventHandler<SocketAsyncEventArgs>(OnEventConnect);
                // Start asynchronous socket connect; one that completes at once raises no Completed
                // event, so its callback is run here.
                if (!DAQ_Event_Socket.ConnectAsync(async_E)) { OnEventConnect(DAQ_Event_Socket, async_E); }

                // A connect that has already failed is turned into a SocketException, so both
                // failure kinds share the reporting path below.
                SocketError ConnectSocketError = async_E.SocketError;
                if (ConnectSocketError != SocketError.Success)
                {
                    throw new SocketException((Int32)ConnectSocketError); //New SocketException
                }
            }
            catch (ArgumentNullException ANE)
            {
                // EventCode 1 marks the event socket in this error report; reports about the
                // command socket use 0.
                DAQEventArgs NewDAQEventArgs = new DAQEventArgs(DAQ_EVENT_TYPES.ERROR, 1, (uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED, 0, 0, 0, 0, 0, 0, 0, ANE.Message);
                ParentControl.OnDAQEvent(NewDAQEventArgs);
                return (uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED;
            }
            catch (SocketException SE)
            {
                DAQEventArgs NewDAQEventArgs = new DAQEventArgs(DAQ_EVENT_TYPES.ERROR, 1, (uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED, 0, 0, 0, 0, 0, 0, 0, SE.Message);
                ParentControl.OnDAQEvent(NewDAQEventArgs);
                return (uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED;
            }
            return (uint)OCT_ERROR_CODE.ERROR_NONE;
        }

        /// <summary>
        /// Returns at once when already connected. Otherwise it closes the old command socket,
        /// connects anew and waits up to 1000 ms for OnConnect before checking async_E.SocketError;
        /// a connect still pending then is closed and reported as a failure.
        /// </summary>
        public uint OpenTCPConnectionWithDAQ()
        {
            uint retval = (uint)OCT_ERROR_CODE.ERROR_NONE;
            if (DAQ_TCP_Client != null)
            {
                if (DAQ_TCP_Client.Client != null)
                {
                    if (DAQ_TCP_Client.Connected)
                    {
                        return retval;
                    }
                }
            }

            try
            {
                // Close any existing connections
                if (DAQ_TCP_Client != null) { DAQ_TCP_Client.Close(); }
                if (DAQ_Command_Socket != null) { DAQ_Command_Socket.Close(); }

                IPAddress TempIP = IPAddress.Parse(OCTDAQConstants.OCT_DAQ_ADDRESS);
                // Commands go to the server port; the event link uses the client port.
                DAQCommandEndPoint = new IPEndPoint(TempIP, OCTDAQConstants.OCT_DAQ_SERVER_PORT);
                DAQ_Command_Socket = new Socket(DAQCommandEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                // Create a SocketAsyncEventArgs context object for the async operation
                SocketAsyncEventArgs async_E = new SocketAsyncEventArgs();
                async_E.UserToken = DAQ_Command_Socket;
                async_E.RemoteEndPoint = DAQCommandEndPoint;
                async_E.Completed += new EventHandler<SocketAsyncEventArgs>(OnConnect);

                // Start asynchronous socket connect; one that completes at once raises no Completed
                // event, so its callback is run here.
                if (!DAQ_Command_Socket.ConnectAsync(async_E)) { OnConnect(DAQ_Command_Socket, async_E); }
                // Blocks the caller for up to 1000 ms until OnConnect releases the semaphore.
                // OnConnect also releases on failure, so a refused connect returns early.
                bool success = CommandSocketConnectedSemaphore.WaitOne(1000);
                if (!success)
                {
                    // Closing the socket ends the pending connect; the release its callback then
                    // makes is taken here, so the next attempt does not find it.
                    DAQ_Command_Socket.Close();
                    CommandSocketConnectedSemaphore.WaitOne(1000);
                    // Counting the second wait, a timed-out attempt can block for about 2000 ms
                    // before this exception.
                    throw new SocketException((Int32)SocketError.TimedOut);
                }

                // SocketError is read only after the semaphore wait, when OnConnect is done with
                // the args, so it holds the final result.
                SocketError ConnectSocketError = async_E.SocketError;
                if (ConnectSocketError != SocketError.Success)
                {
                    throw new SocketException((Int32)ConnectSocketError); //New SocketException
                }
            }
            catch (ArgumentNullException ANE)
            {
                // UpdateSocketConnectEvent tells the parent that the command link is down; the
                // event-link catch blocks send no such update.
                DAQEventArgs NewDAQEventArgs = new DAQEventArgs(DAQ_EVENT_TYPES.ERROR, 0, (uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED, 0, 0, 0, 0, 0, 0, 0, ANE.Message);
                ParentControl.OnDAQEvent(NewDAQEventArgs);
                UpdateSocketConnectEvent();
                return ((uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED);
            }
            catch (SocketException SE)
            {
                DAQEventArgs NewDAQEventArgs = new DAQEventArgs(DAQ_EVENT_TYPES.ERROR, 0, (uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED, 0, 0, 0, 0, 0, 0, 0, SE.Message);
                ParentControl.OnDAQEvent(NewDAQEventArgs);
                UpdateSocketConnectEvent();
                return ((uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED);
            }
            return (uint)OCT_ERROR_CODE.ERROR_NONE;
        }
        /// <summary>
        /// Completion callback for the command connect, called from the thread pool or directly by
        /// OpenTCPConnectionWithDAQ. On success it wraps the socket in a new TcpClient and reports
        /// the socket state. In every case it releases the semaphore, so the waiting opener wakes
        /// and reads e.SocketError.
        /// </summary>
        private void OnConnect(Object sender, SocketAsyncEventArgs e)
        {
            SocketError socketError = e.SocketError;
            if (socketError == SocketError.Success)
            {
                // Create the TCP client
                DAQ_TCP_Client = new TcpClient();
                DAQ_TCP_Client.Client = DAQ_Command_Socket;
                Console.WriteLine("Command Socket Connected");
                UpdateSocketConnectEvent();
            }
            try
            {
                CommandSocketConnectedSemaphore.Release();
            }
            catch (Exception ex)
            {
                Console.WriteLine("2: " + ex.Message);
            }
        }
        /// <summary>
        /// Completion callback for the event connect. On success it publishes the new client. On
        /// failure it closes any earlier event client, so the listener's Connected test fails and
        /// the heartbeat loop, not seeing an event link, tries again on a later pass.
        /// </summary>
        private void OnEventConnect(Object sender, SocketAsyncEventArgs e)
        {
            SocketError socketError = e.SocketError;
            if (socketError == SocketError.Success)
            {
                // Create the TCP client
                DAQ_TCP_Event_Client = new TcpClient();
                DAQ_TCP_Event_Client.Client = DAQ_Event_Socket;
                Console.WriteLine("Event Socket Connected");
                UpdateSocketConnectEvent();
                return;
            }
            if (DAQ_TCP_Event_Client != null)
            {
                if (DAQ_TCP_Event_Client.Client != null)
                {
                    DAQ_TCP_Event_Client.Close();
                }
            }
            return;
        }
        /// <summary>
        /// Closes both links and clears the heartbeat flags, which sends the heartbeat loop back to
        /// its connect branch on its next pass. DAQ_TCP_Client and HeartbeatObject must be
        /// non-null, since both are used without a check.
        /// </summary>
        public uint CloseTCPConnectionWithDAQ()
        {
            DAQ_TCP_Client.Close();
            DAQCommandEndPoint = null;
            DAQ_Command_Socket = null;
            if (DAQ_TCP_Event_Client != null)
            {
                if (DAQ_TCP_Event_Client.Client != null)
                {
                    // The event endpoint and socket are cleared only when an event client with a
                    // socket exists.
                    DAQEventEndPoint = null;
                    DAQ_Event_Socket = null;
                    DAQ_TCP_Event_Client.Close();
                }
            }
            UpdateSocketConnectEvent();
            HeartbeatObject.DAQIsInitialized = false;
            HeartbeatObject.DAQIsConnected = false;
            return (uint)OCT_ERROR_CODE.ERROR_NONE;
        }

        /// <summary>
        /// Must run before any call that reports to the parent, as ParentControl starts out null.
        /// </summary>
        public void Initialize(ValvoVan TheParent)
        {
            ParentControl = TheParent;
        }

        /// <summary>
        /// Starts the heartbeat and listener threads while holding the parent's network-thread
        /// mutex, which stays held on success until StopHeartbeat releases it. Returns
        /// ERROR_MUTEX_CANNOT_BE_OPENED when the mutex cannot be taken or a heartbeat thread is
        /// still running.
        /// </summary>
        public uint StartNetworkControlInterface()
        {
            if (!ParentControl.WaitForNetworkThreadMutex())
            {
                return (uint)OCT_ERROR_CODE.ERROR_MUTEX_CANNOT_BE_OPENED;
            }

            if (HBThread != null)
            {
                if (HBThread.IsAlive)
                {
                    // The running interface's thread may take the mutex again; give that back.
                    ParentControl.ReleaseNetworkThreadMutex();
                    return ((uint)OCT_ERROR_CODE.ERROR_MUTEX_CANNOT_BE_OPENED);
                }
            }

            // Sends the socket state as it stands before the new threads begin changing it.
            UpdateSocketConnectEvent();
            StartHeartbeat();
            StartListener();
            return ((uint)OCT_ERROR_CODE.ERROR_NONE);
        }

        /// <summary>
        /// Stops the threads, closes the links and releases the mutex. It then reports the board as
        /// disconnected and removes it from the parent's device list.
        /// </summary>
        public uint StopNetworkControlInterface()
        {
            StopHeartbeat();
            SetDAQAsDisconnected();
            return ((uint)OCT_ERROR_CODE.ERROR_NONE);
        }

        /// <summary>
        /// A new heartbeat object is made for each start, so its Shutdown and connection flags
        /// begin cleared.
        /// </summary>
        private void StartHeartbeat()
        {
            // Create HeartBeat Thread and Initialize its variables.
            HeartbeatObject = new DAQHeartbeatClass();
            HeartbeatObject.DAQDevice = this;
            HeartbeatObject.ParentControl = ParentControl;
            HBThread = new Thread(new ThreadStart(HeartbeatObject.HearbeatTask));
            HBThread.Name = "Heartbeat Thread";
            HBThread.Start();
        }

        /// <summary>
        /// Used by Shutdown, the finalizer and StopNetworkControlInterface. It asks the heartbeat
        /// loop to end and waits up to 800 ms, closes both clients so blocked reads return, aborts
        /// the listener, then polls both threads every 100 ms. The two polls share the counter c,
        /// so together they wait at most about 40 s. The network-thread mutex is released at the
        /// end.
        /// </summary>
        private void StopHeartbeat()
        {
            int c = 0;
            if (HeartbeatObject != null)
            {
                // The heartbeat loop tests this flag between its steps and returns when it is set.
                HeartbeatObject.Shutdown = true;
                HBThread.Join(800);
            }
            if (DAQ_TCP_Client != null)
            {
                if (DAQ_TCP_Client.Client != null)
                {
                    DAQ_TCP_Client.Close();
                }
            }
            if (DAQ_TCP_Event_Client != null)
            {
                if (DAQ_TCP_Event_Client != null)
                {
                    DAQ_TCP_Event_Client.Close();
                }
            }

            if (EventListenerThread != null)
            {
                try
                {
                    // Abort raises ThreadAbortException in the listener, whose loop has no other
                    // exit. Any exception thrown by Abort itself is ignored.
                    EventListenerThread.Abort();
                }
                catch (Exception) { }
            }

            if (HBThread != null)
            {
                while (HBThread.IsAlive)
                {
                    if (c++ > 400) { break; }
                    Thread.Sleep(100);
                }
            }
            if (EventListenerThread != null)
            {
                while (EventListenerThread.IsAlive)
                {
                    if (c++ > 400) { break; }
                    Thread.Sleep(100);
                }
            }
            ParentControl.ReleaseNetworkThreadMutex();
        }

        /// <summary>
        /// Each start creates a new listener bound to this device. The listener reads
        /// DAQ_TCP_Event_Client from this object on every pass, so it follows reconnects.
        /// </summary>
        private void StartListener()
        {
            DAQEventListener Listener = new DAQEventListener();
            Listener.DAQDevice = this;
            Listener.ParentControl = ParentControl;
            EventListenerThread = new Thread(new ThreadStart(Listener.ListenForEvent));
            EventListenerThread.Name = "Event Listener Thread";
            EventListenerThread.Start();
        }

        public bool CheckIfDAQPresent()
        {
            return DAQIsConnected;
        }

        /// <summary>
        /// Order matters to the parent: set the flag, add the board to the device list, raise a
        /// CONNECT_DISCONNECT event with DAQ_CONNECTED, signal the device change, then report the
        /// socket state.
        /// </summary>
        public void SetDAQAsConnected()
        {
            DAQIsConnected = true;
            ParentControl.AddDAQToDeviceList();
            DAQEventArgs NewDAQEventArgs = new DAQEventArgs(DAQ_EVENT_TYPES.CONNECT_DISCONNECT, DAQ_CONNECT_CODES.DAQ_CONNECTED, 0, 0, 0, 0, 0, 0, 0, 0, "");
            ParentControl.OnDAQEvent(NewDAQEventArgs);
            ParentControl.OnOCTDeviceConnectOrDisconnect(); 
            UpdateSocketConnectEvent();
        }

        /// <summary>
        /// Counterpart of SetDAQAsConnected. Write and Read also call it when a stream operation
        /// fails, so it can run on whichever thread issued the command.
        /// </summary>
        public void SetDAQAsDisconnected()
        {
            DAQIsConnected = false;
            ParentControl.RemoveDAQFromDeviceList();
            DAQEventArgs NewDAQEventArgs = new DAQEventArgs(DAQ_EVENT_TYPES.CONNECT_DISCONNECT, DAQ_CONNECT_CODES.DAQ_DISCONNECTED, 0, 0, 0, 0, 0, 0, 0, 0, "");
            ParentControl.OnDAQEvent(NewDAQEventArgs);
            ParentControl.OnOCTDeviceConnectOrDisconnect(); 
            UpdateSocketConnectEvent();
        }

        /// <summary>
        /// Derives one flag per socket: a missing client, or a client with no socket, counts as not
        /// connected; otherwise TcpClient.Connected is used, which reflects the last I/O rather
        /// than a fresh probe. Example: a connected command client and a null event client give
        /// (true, false).
        /// </summary>
        public void UpdateSocketConnectEvent()
        {
            bool CommandConnected = false;
            bool EventConnected = false;
            if (DAQ_TCP_Client == null) { CommandConnected = false; }
            else if (DAQ_TCP_Client.Client == null) { CommandConnected = false; }
            else { CommandConnected = DAQ_TCP_Client.Connected; }
            if (DAQ_TCP_Event_Client == null) { EventConnected = false; }
            else if (DAQ_TCP_Event_Client.Client == null) { EventConnected = false; }
            else { EventConnected = DAQ_TCP_Event_Client.Connected; }

            SocketConnectArgs NewSCArgs = new SocketConnectArgs(CommandConnected, EventConnected);
            ParentControl.OnSocketConnect(NewSCArgs);
        }

        /// <summary>
        /// Sends BytesToWrite bytes from ByteBuffer, starting at StartIndex, on the command link;
        /// both values are narrowed to Int32, so they must fit in int range. Returns
        /// ERROR_NETWORK_NOT_CONNECTED when there is no connected client or the stream cannot
        /// write. Returns ERROR_DAQ_NOT_CONNECTED after a failed write, which also marks the board
        /// disconnected.
        /// </summary>
        public uint Write(ref byte[] ByteBuffer, long BytesToWrite, long StartIndex)
        {
            if (DAQ_TCP_Client == null) { return (uint)OCT_ERROR_CODE.ERROR_NETWORK_NOT_CONNECTED; }
            if (DAQ_TCP_Client.Client == null) { return (uint)OCT_ERROR_CODE.ERROR_NETWORK_NOT_CONNECTED; }
            if (DAQ_TCP_Client.Connected == false) { return (uint)OCT_ERROR_CODE.ERROR_NETWORK_NOT_CONNECTED; } 
            
            NetworkStream NetStream = DAQ_TCP_Client.GetStream();
            if (NetStream.CanWrite)
            {
                try
                {
                    NetStream.Write(ByteBuffer, (Int32)StartIndex, (Int32)BytesToWrite);
                }
                catch (Exception)
                {
                    NetStream.Close();
                    SetDAQAsDisconnected();
                    return ((uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED);
                }
            }
            else
            {
                NetStream.Close();
                return ((uint)OCT_ERROR_CODE.ERROR_NETWORK_NOT_CONNECTED);
            }
            return ((uint)OCT_ERROR_CODE.ERROR_NONE);
        }

        /// <summary>
        /// Reads up to BytesToRead bytes into ByteBuffer at StartIndex, waiting at most Timeout ms;
        /// only a status comes back, and a read of fewer bytes than asked still returns ERROR_NONE.
        /// NetworkStream.Read raises a timeout as an IOException, so it is handled like a lost
        /// link: the stream is closed, the board is marked disconnected and ERROR_DAQ_NOT_CONNECTED
        /// is returned. Zero bytes read means the peer closed the link and is handled the same way.
        /// </summary>
        public uint Read(ref byte[] ByteBuffer, Int32 BytesToRead, Int32 StartIndex, Int32 Timeout)
        {
            int retlength = 0;
			try
			{
				// No client at all gives ERROR_DEVICE_NOT_CONNECTED here, whereas Write returns
				// ERROR_NETWORK_NOT_CONNECTED in that case.
				if (DAQ_TCP_Client == null || DAQ_TCP_Client.Client == null) { return ((uint)OCT_ERROR_CODE.ERROR_DEVICE_NOT_CONNECTED); }
				if (DAQ_TCP_Client.Connected == false) { return ((uint)OCT_ERROR_CODE.ERROR_DEVICE_NOT_CONNECTED); }
				else
				{
					NetworkStream NetStream = DAQ_TCP_Client.GetStream();
					NetStream.ReadTimeout = Timeout;
					if (NetStream.CanRead)
					{
						try
						{
							retlength = NetStream.Read(ByteBuffer, StartIndex, BytesToRead);
						}
                        catch (System.IO.IOException)
                        {
                            NetStream.Close();
                            SetDAQAsDisconnected();
                            return ((uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED);
                        }
						catch (Exception)
						{
							NetStream.Close();
							SetDAQAsDisconnected();
							return ((uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED);
						}
						if (retlength == 0)
						{
							NetStream.Close();
							SetDAQAsDisconnected();
							return ((uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED);
						}
					}
					else
					{
						NetStream.Close();
                        SetDAQAsDisconnected();
						return ((uint)OCT_ERROR_CODE.ERROR_DAQ_NOT_CONNECTED);
					}
				}
			}
            catch (ArgumentNullException)
            {
                // ArgumentNullException and SocketException raised outside the inner read give
                // ERROR_NETWORK_NOT_CONNECTED and leave the connection state unchanged.
                return ((uint)OCT_ERROR_CODE.ERROR_NETWORK_NOT_CONNECTED);
            }
			catch (System.Net.Sockets.SocketException)
			{
				return ((uint)OCT_ERROR_CODE.ERROR_NETWORK_NOT_CONNECTED);
			}
			return ((uint)OCT_ERROR_CODE.ERROR_NONE);
        }
    }
}
