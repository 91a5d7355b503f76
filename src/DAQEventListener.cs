/*
 * Runs the reader for the event link. ListenForEvent polls DAQDevice every 300 ms until it finds a
 * connected event client, then reads event records in a loop, passing each to ProcessEvent, until
 * a read fails or the client drops; after that it goes back to polling. ReadEvent decodes each
 * record and raises it on ParentControl through OnDAQEvent. The loop never returns and ends only
 * when StopHeartbeat aborts the thread.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ValvoVan
{
    public class DAQEventListener
    {
        /// <summary>
        /// Both fields are set by StartListener before the thread starts.
        /// </summary>
        internal ValvoVan ParentControl;
        internal BeldevioOCTDAQDevice DAQDevice;
        public void ListenForEvent()
        {

			// One event object is reused for every record, so a field the parse fails to read
			// keeps its value from the previous record.
			DAQEventType Event = new DAQEventType();
            while (true)
            {
                Thread.Sleep(300);
                if (DAQDevice.DAQ_TCP_Event_Client != null)
                {
                    if (DAQDevice.DAQ_TCP_Event_Client.Client != null)
                    {
                        if (DAQDevice.DAQ_TCP_Event_Client.Connected)
                        {
                            while (true)
                            {
                                // Catches a client that another thread has closed, such as the
                                // heartbeat loop after a failed heartbeat.
                                if (!DAQDevice.DAQ_TCP_Event_Client.Connected)
                                {
                                    Console.WriteLine("Event server disconnected");
                                    break;
                                }
                                // A failed read has already closed the event client, so the outer
                                // loop waits until the heartbeat thread opens a new one.
                                uint retval = ReadEvent(ref Event);
                                if (retval != (uint)OCT_ERROR_CODE.ERROR_NONE)
                                {
                                    Console.WriteLine("Read Event Returned " + retval);
                                    break;
                                }
                                retval = ProcessEvent(ref Event);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns ERROR_NONE and leaves the event unchanged; events reach the parent in ReadEvent.
        /// </summary>
        public uint ProcessEvent(ref DAQEventType TheEvent)
        {
            uint retval = (uint)OCT_ERROR_CODE.ERROR_NONE;
            return retval;
        }

        /// <summary>
        /// Reads one whole record from the event link, parses it and raises it through
        /// ParentControl.OnDAQEvent. Every failure, including the peer closing the link, closes the
        /// event client and returns ERROR_DAQ_TIMEOUT, which ends the inner loop of ListenForEvent.
        /// </summary>
        public uint ReadEvent(ref DAQEventType EventIn)
        {
            try
            {
                byte[] TheBytes = new byte[DAQEventType.DAQ_EVENT_SIZE_BYTES];
                System.IO.MemoryStream MS = new System.IO.MemoryStream();
                BinaryReader br = new BinaryReader(MS);

                NetworkStream NetStream = DAQDevice.DAQ_TCP_Event_Client.GetStream();
                // No timeout: a quiet board holds this thread in Read until data arrives, the
                // socket closes or an error occurs.
                NetStream.ReadTimeout = Timeout.Infinite;

                // A record can arrive in pieces, so reading goes on until all 244 bytes are in.
                // Zero bytes means the peer closed the connection.
                for (int Received = 0, Count; Received < DAQEventType.DAQ_EVENT_SIZE_BYTES; Received += Count)
                {
                    if ((Count = NetStream.Read(TheBytes, Received, DAQEventType.DAQ_EVENT_SIZE_BYTES - Received)) == 0)
                    {
                        return (uint)OCT_ERROR_CODE.ERROR_DAQ_TIMEOUT;
                    }
                }
                // The whole record is copied into a memory stream so that BinaryReader can parse
                // it from offset 0.
                MS.Write(TheBytes, 0, DAQEventType.DAQ_EVENT_SIZE_BYTES);
                br.BaseStream.Seek(0, SeekOrigin.Begin);
                try
                {
                    // Layout: eleven 32-bit little-endian values (44 bytes) with the checksum
                    // first, then StringSize characters decoded with BinaryReader's default UTF-8.
                    // Example: StringSize 5 followed by the bytes of "Ready" gives "Ready".
                    EventIn.u32_Checksum = br.ReadUInt32();
                    EventIn.u32_EventType = br.ReadUInt32();
                    EventIn.u32_EventCode = br.ReadUInt32();
                    EventIn.u32_Error = br.ReadUInt32();
                    EventIn.u32_EventData1 = br.ReadUInt32();
                    EventIn.u32_EventData2 = br.ReadUInt32();
                    EventIn.u32_EventData3 = br.ReadUInt32();
                    EventIn.u32_EventData4 = br.ReadUInt32();
                    EventIn.u32_EventData5 = br.ReadUInt32();
                    EventIn.u32_EventData6 = br.ReadUInt32();
                    EventIn.u32_StringSize = br.ReadUInt32();
                    EventIn.str_EventString = new string(br.ReadChars((int)EventIn.u32_StringSize));
                }
                catch (Exception) { }

                //Call parentcontrol which will then do OnDAQEvent.
                DAQEventArgs NewDAQEventArgs = new DAQEventArgs(EventIn.u32_EventType,
                                                                EventIn.u32_EventCode,
                                                                EventIn.u32_Error,
                                                                EventIn.u32_EventData1,
                                                                EventIn.u32_EventData2,
                                                                EventIn.u32_EventData3,
                                                                EventIn.u32_EventData4,
                                                                EventIn.u32_EventData5,
                                                                EventIn.u32_EventData6,
                                                                EventIn.u32_StringSize,
                                                                EventIn.str_EventString);
                // The event is raised even when parsing stopped early, carrying whatever fields
                // were read before the error.
                ParentControl.OnDAQEvent(NewDAQEventArgs);
            }
            catch (ArgumentNullException)
            {
                DAQDevice.DAQ_TCP_Event_Client.Close();
                return (uint)OCT_ERROR_CODE.ERROR_DAQ_TIMEOUT;
            }
            catch (System.Net.Sockets.SocketException)
            {
                DAQDevice.DAQ_TCP_Event_Client.Close();
                return (uint)OCT_ERROR_CODE.ERROR_DAQ_TIMEOUT;
            }
            catch (System.IO.IOException)
            {
                DAQDevice.DAQ_TCP_Event_Client.Close();
                return (uint)OCT_ERROR_CODE.ERROR_DAQ_TIMEOUT;
            }
            catch (Exception)
            {
                DAQDevice.DAQ_TCP_Event_Client.Close();
                return (uint)OCT_ERROR_CODE.ERROR_DAQ_TIMEOUT;
            }
            return (uint)OCT_ERROR_CODE.ERROR_NONE;
        }
    }
}
