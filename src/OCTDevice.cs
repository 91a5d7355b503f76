/*
 * Holds one OCT device's description and the means of reaching it: identity, firmware, board type,
 * connection type, the USB, pass-through, network and RS232 settings, and protocol options. Each
 * property reads or writes its backing field directly, with no checks or side effects, so the
 * object is only as consistent as its callers make it. The constructor sets every field: USB
 * connection, empty strings, zeros, a null serial port, SCHEME_1, checksums off and
 * HEARTBEAT_NONE.
 */
using System;
using System.IO.Ports;
using System.Net;

namespace ValvoVan
{
    public class OCTDevice
    {
        //Private Members:
        //

        private string                  _DeviceSerialNum;
        private uint                    _DeviceType;
        private int                     _DeviceNum;
        private string                  _DeviceFirmwareVersion;
        private string                  _USB_DevicePath;
        private string                  _PassThrough_HostDevicePath;
        private uint                    _PassThrough_HostDeviceNum;
        private uint                    _PassThrough_BlackfinCommPort;
        /// <summary>
        /// The pass-through host type starts at NONE, while the device's own ConnectionType starts
        /// at USB.
        /// </summary>
        private CONNECTION_TYPE         _PassThrough_HostDeviceType;
        private uint                    _Destination;
        private IPAddress               _Network_DeviceAddress;
        private CONNECTION_TYPE         _ConnectionType;
        private uint                    _RS232_CommPort;
        /// <summary>
        /// A numeric value held apart from the DeviceFirmwareVersion string; this class does not
        /// keep the two in step.
        /// </summary>
        private uint                    _U32_FirmwareVersion;      
        private COMMUNICATION_SCHEME_VERSION _CommunicationScheme;
        /// <summary>
        /// Holds a SerialPort supplied through SP; this class never opens or closes it.
        /// </summary>
        private SerialPort _SP;
        /// <summary>
        /// Starts at 0 and changes only when set through LastCommandTime.
        /// </summary>
        private Int64 _LastCommandTime;
        private bool _UseCommandChecksum;
        private HEARTBEAT_VERSION _HeartbeatVersion;
        private uint        _BoardType;

        // Constructor:
        public OCTDevice()
        {
            _ConnectionType = CONNECTION_TYPE.USB;
            _DeviceSerialNum = "";
            _DeviceType = 0;
            _DeviceNum = 0;
            _DeviceFirmwareVersion = "";
            _USB_DevicePath = "";
            _PassThrough_HostDevicePath = "";
            _PassThrough_HostDeviceNum = 0;
            _PassThrough_BlackfinCommPort = 0;
            _PassThrough_HostDeviceType = CONNECTION_TYPE.NONE;
            _Destination = 0;
            // This literal is parsed on its own, so an OCT_DAQ_ADDRESS environment override
            // changes the device class's socket endpoints but not this default.
            _Network_DeviceAddress = IPAddress.Parse("192.168.10.2");
            _RS232_CommPort = 0;
            _U32_FirmwareVersion = 0;
            _CommunicationScheme = COMMUNICATION_SCHEME_VERSION.SCHEME_1;
            _SP = null;
            _LastCommandTime = 0;
            _UseCommandChecksum = false;
            _HeartbeatVersion = HEARTBEAT_VERSION.HEARTBEAT_NONE;
            _BoardType = 0;
        }
        
        // Device Class Public Characteristic Properties:
        public CONNECTION_TYPE ConnectionType
        {
            get { return _ConnectionType; }
            set { _ConnectionType = value; }
        }

        public string DeviceSerialNum
        {
            get { return _DeviceSerialNum; }
            set { _DeviceSerialNum = value; }
        }

        public uint DeviceType
        {
            get { return _DeviceType; }
            set { _DeviceType = value; }
        }

        public int DeviceNum
        {
            get { return _DeviceNum; }
            set { _DeviceNum = value; }
        }

        public string DeviceFirmwareVersion
        {
            get { return _DeviceFirmwareVersion; }
            set { _DeviceFirmwareVersion = value; }
        }

        public string USB_DevicePath
        {
            get { return _USB_DevicePath; }
            set { _USB_DevicePath = value; }
        }
        public string PassThrough_HostDevicePath
        {
            get { return _PassThrough_HostDevicePath; }
            set { _PassThrough_HostDevicePath = value; }
        }

        public uint PassThrough_HostDeviceNum
        {
            get { return _PassThrough_HostDeviceNum; }
            set { _PassThrough_HostDeviceNum = value; }
        }

        public uint PassThrough_BlackfinCommPort
        {
            get { return _PassThrough_BlackfinCommPort; }
            set { _PassThrough_BlackfinCommPort = value; }
        }

        public CONNECTION_TYPE PassThrough_HostDeviceType
        {
            get { return _PassThrough_HostDeviceType; }
            set { _PassThrough_HostDeviceType = value; }
        }

        public uint Destination
        {
            get { return _Destination; }
            set { _Destination = value; }
        }

        public IPAddress Network_DeviceAddress
        {
            get { return _Network_DeviceAddress; }
            set { _Network_DeviceAddress = value; }
        }

        public uint RS232_CommPort
        {
            get { return _RS232_CommPort; }
            set { _RS232_CommPort = value; }
        }

        public uint U32_FirmwareVersion
        {
            get { return _U32_FirmwareVersion; }
            set { _U32_FirmwareVersion = value; }
        }

        /// <summary>
        /// Internal, so only code in this assembly can read or change the communication scheme,
        /// unlike the other settings.
        /// </summary>
        internal COMMUNICATION_SCHEME_VERSION CommunicationScheme
        {
            get { return _CommunicationScheme; }
            set { _CommunicationScheme = value; }
        }

        public SerialPort SP
        {
            get { return _SP; }
            set { _SP = value; }
        }

        public Int64 LastCommandTime
        {
            get { return _LastCommandTime; }
            set { _LastCommandTime = value; }
        }

        public bool UseCommandChecksum
        {
            get { return _UseCommandChecksum;  }
            set { _UseCommandChecksum = value; }
        }

        public HEARTBEAT_VERSION HeartbeatVersion
        {
            get { return _HeartbeatVersion; }
            set { _HeartbeatVersion = value; }
        }

        public uint BoardType
        {
            get { return _BoardType; }
            set { _BoardType = value; }
        }
    }
}
