namespace ValvoVan
{

    /// <summary>
    /// Enumeration that specifies the version of the communication scheme used with the OCT device.
    /// </summary>
    internal enum COMMUNICATION_SCHEME_VERSION
    {
        /// <summary>
        /// The values are set explicitly so each scheme keeps its number if the members are
        /// reordered. Zero is the default of any unassigned field of this type, and it means
        /// SCHEME_0.
        /// </summary>
        SCHEME_0 = 0,
        /// <summary>
        /// A further scheme needs a new, unused number. Reusing 0 or 1 would make two schemes
        /// compare equal.
        /// </summary>
        SCHEME_1 = 1
    }

    /// <summary>
    /// Enumeration that specifies how the computer is connected to the OCT device.
    /// </summary>
    public enum CONNECTION_TYPE
    {
        /// <summary>
        /// Not connected to a device.
        /// </summary>
        NONE = 0,
        /// <summary>
        /// Connected to an Beldevio OCT-LS8200 over USB
        /// </summary>
        USB = 1,
        /// <summary>
        /// Connected to Beldevio OCT-LS8200 over RS232 port with pass through mode - not currently implemented
        /// </summary>
        RS232_PASSTHROUGH = 2,
        /// <summary>
        /// Connected to an Beldevio OCT-LS8200 over RS232 
        /// </summary>
        RS232 = 3,
        /// <summary>
        /// Connected to an Beldevio OCT-LS8200 over Ethernet
        /// </summary>
        NETWORK = 4,
        /// <summary>
        /// Connected to an Beldevio OCT-LS8200 over USB Generation 2 interface including heartbeat functionality
        /// </summary>
        USB_GEN_2 = 5
    }

    /// <summary>
    /// Enumeration that specifies the state of the heartbeat monitoring between the computer and OCT device.
    /// </summary>
    public enum HEARTBEAT_VERSION
    {
        /// <summary>
        /// No heartbeat monitoring in the connected OCT device
        /// </summary>
        HEARTBEAT_NONE = 0,
        /// <summary>
        /// Initial version of the heartbeat mechanism - not currently used.
        /// </summary>
        HEARTBEAT_VERSION_1 = 1,
        // really important! if you create a version 2 heartbeat, add a new enum at the end of this list
        // it is used to line up the version numbers between software versions
        /// <summary>
        /// Most recent version of the heartbeat mechanism.
        /// </summary>
        HEARTBEAT_VERSION_2 = 2
    };

    /// <summary>
    /// Enumeration that indicates the type of data (e.g. int, bool) in the named data objects used in passing TECSettings
    /// </summary>
    public enum NamedDataTypeEnum
    {
        /// <summary>
        /// Uninitialized
        /// </summary>
        Uninitialized = 0,
        /// <summary>
        /// Data in the named data object is an integer.
        /// </summary>
        TypeInt = 1,
        /// <summary>
        /// Data in the named data object is a Boolean.
        /// </summary>
        TypeBool = 2,
        /// <summary>
        /// Data in the named data object is single precision floating point.
        /// </summary>
        TypeSingle = 3

    };

    /// <summary>
    /// Enumeration that determines if calls to TECSettingsGet() or TECSettingsSet() are reading or writing the values and for selecting what TEC settings to return or set - only LASER TECSettingsGet() currently returns anything, the logging settings are not implemented.
    /// </summary>
    public enum ReadWriteEnum
    {
        /// <summary>
        /// This operation writes data instead of reading - not currently implemented
        /// </summary>
        WRITE = 0,
        /// <summary>
        /// This operation reads data instead of writing - not currently implemented
        /// </summary>
        READ = 1
    };

    /// <summary>
    /// Enumeration that specifies which of two lasers to switch to active
    /// </summary>
    public enum TECChannelType
    {
        /// <summary>
        /// Selects the first laser as the one to switch on.
        /// </summary>
        TEC_CHANNEL_1 = 0,
        /// <summary>
        /// Selects the second laser as the one to switch on.
        /// </summary>
        TEC_CHANNEL_2 = 1,
    }

    /// <summary>
    /// Enumeration that specifies the state of an individual TEC (thermo-electrically controlled element)
    /// </summary>
    public enum TECState
    {
        /// <summary>
        /// Uninitialized - illegal value
        /// </summary>
        TEC_UNINT = 0,
        /// <summary>
        /// TEC is not yet within the proper range of temperature for full operation
        /// </summary>
        TEC_WARMING_UP = 1,
        /// <summary>
        /// TEC is just being turned on and warming to the proper range for full operation
        /// </summary>
        TEC_WAITING_IN_RANGE = 2,
        /// <summary>
        /// TEC is up to speed and within its temperature range, ready for operation.
        /// </summary>
        TEC_READY = 3,
        /// <summary>
        /// TEC has encountered an error condition requiring the software reporting the error to be reselected as the active TEC
        /// </summary>
        TEC_OFF_ERROR = 4,
        /// <summary>
        /// TEC is not installed - not currently used
        /// </summary>
        TEC_NOT_INSTALLED  = 5,
    }

}

namespace System
{
    /// <summary>
    /// This is declared in the System namespace, so it is visible in any file that imports System
    /// without another using directive. No values are given, so the members number from zero in
    /// declaration order.
    /// </summary>
    public enum DebugLogLocation
    {
        /// <summary>
        /// This first member is 0 and is therefore the default value of the enum. Inserting a
        /// member before it shifts every following number.
        /// </summary>
        P_DRIVE_ERIC,
        P_DRIVE_NOBLE,
        /// <summary>
        /// LOCAL is 2 and APP_DATA is 3 only because of their position. Any stored or compared
        /// numeric value changes if members are inserted above them.
        /// </summary>
        LOCAL,
        APP_DATA
    };
}
