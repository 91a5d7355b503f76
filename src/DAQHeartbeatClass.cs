/*
 * Drives the DAQ connection from its own thread. Until the board is connected and initialized,
 * each pass opens the command link, waits 400 ms, opens the event link, waits 200 ms and sends an
 * unconnected heartbeat under the parent's command mutex; success marks the board connected. After
 * that, each pass sends a heartbeat and reports its state, or closes the links on any error other
 * than busy. Passes are 200 ms apart, and Shutdown is checked after each blocking step.
 */
using System.Threading;

namespace ValvoVan
{
	class DAQHeartbeatClass
	{
		internal ValvoVan ParentControl;
		internal BeldevioOCTDAQDevice DAQDevice;
		internal static int iCountHB;
		internal bool Shutdown;
		internal bool DAQIsConnected;
		internal bool DAQIsInitialized;
		/// <summary>
		/// Incremented once each time the task starts and once for each busy reply.
		/// </summary>
		private int times;

		public DAQHeartbeatClass()
		{
			iCountHB++;
		}

		public void HearbeatTask()
		{
			uint rc;
			DAQStateClass DAQState = new DAQStateClass();

			DAQIsConnected = false;
			times++;
			while (true)
			{
				if (Shutdown) { return; }

				// When the parent is shutting down, both clients are closed before the task
				// leaves, so the listener's reads end.
				if (ParentControl.ShuttingDown)
				{
					if (DAQDevice.DAQ_TCP_Client != null)
					{
						DAQDevice.DAQ_TCP_Client.Close();
					}
					if (DAQDevice.DAQ_TCP_Event_Client != null)
					{
						DAQDevice.DAQ_TCP_Event_Client.Close();
					}
					return;
				}

				if (DAQIsConnected && DAQIsInitialized)
				{
					rc = ParentControl.SendHeartbeat(ref DAQState);
					// A busy reply is neither success nor failure: the link stays up and the next
					// pass tries again.
					if (rc == (uint)OCT_ERROR_CODE.ERROR_DAQ_BUSY)
					{
						times++;
					}

					if (rc != (uint)OCT_ERROR_CODE.ERROR_DAQ_BUSY)
					{
						if (rc == (uint)OCT_ERROR_CODE.ERROR_NONE)
						{
							DAQHeartbeatArgs NewDAQHBArgs = new DAQHeartbeatArgs(DAQState);
							ParentControl.OnDAQHeartbeat(NewDAQHBArgs);
						}
						else
						{
							DAQIsConnected = false;
							DAQDevice.CloseTCPConnectionWithDAQ();
							DAQDevice.SetDAQAsDisconnected();
						}
					}
				}
				else	// Try to connect.
				{
					DAQDevice.OpenTCPConnectionWithDAQ();
					if (Shutdown) { return; }
					if (DAQDevice.DAQ_TCP_Client != null)
					{
						if (DAQDevice.DAQ_TCP_Client.Connected)
						{
							Thread.Sleep(400);
							DAQDevice.OpenTCPEventConnectionWithDAQ();
							if (Shutdown) { return; }
							if (DAQDevice.DAQ_TCP_Event_Client != null)
							{
								if (DAQDevice.DAQ_TCP_Event_Client.Client != null)
								{
									if (DAQDevice.DAQ_TCP_Event_Client.Connected)
									{
										Thread.Sleep(200);
										if (ParentControl.WaitForCommandMutex())
										{
											rc = ParentControl.SendHeartbeatUnconnected(CONNECTION_TYPE.NETWORK,
																						null,
																						ref DAQState,
																						false);
											ParentControl.ReleaseCommandMutex();

											if (rc == (uint)OCT_ERROR_CODE.ERROR_NONE)
											{
												if (Shutdown) { return; }
												// DAQIsInitialized stays false until the connect
												// event and the first heartbeat report have been
												// raised, so the regular heartbeat branch starts
												// only on a later pass.
												DAQIsInitialized = false;
												DAQIsConnected = true;
												DAQDevice.SetDAQAsConnected();
												DAQHeartbeatArgs NewHBArgs = new DAQHeartbeatArgs(DAQState);
												ParentControl.OnDAQHeartbeat(NewHBArgs);
												DAQIsInitialized = true;
											}
											else
											{
												if (Shutdown) { return; }
												DAQIsConnected = false;
												DAQDevice.CloseTCPConnectionWithDAQ();
											}
										}
									}
								}
							}
						}
					}
					else
					{
						if (Shutdown) { return; }
						// With no command client at all, the retry waits an extra second.
						Thread.Sleep(1000);
					}
				}
				if (Shutdown) { return; }
				Thread.Sleep(200);
			}
		}
	}
}
