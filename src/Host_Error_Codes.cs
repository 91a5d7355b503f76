/*
 * Gives each host-side failure a fixed integer code, then re-exposes subsets of those codes under
 * other names: uint constants for the command path, and two enums for the network link and for USB
 * reads and writes. Every alias is built from a Host_Error_Codes member, so one failure compares
 * equal across all these types after a numeric cast. Zero means success, and the codes sit in
 * three blocks: 1000-1050, 1100-1111 and 1120-1131.
 */
namespace ValvoVan
{
  /// <summary>
  /// The values are public const, so the C# compiler copies them into each assembly that reads
  /// them; a changed number reaches those assemblies only when they are rebuilt. Each value must
  /// stay unique, because callers tell failures apart by number alone.
  /// </summary>
  public class Host_Error_Codes
  {
    public const int NO_ERROR = 0;
    public const int ERROR_READING = 1000;
    /// <summary>
    /// The write failures are not contiguous: ERROR_WRITING_1 is 1001, while ERROR_WRITING_2 to _5
    /// are 1043-1046, so a range test starting at 1001 and ending near it misses four of them.
    /// </summary>
    public const int ERROR_WRITING_1 = 1001;
    public const int NO_DEVICE_PRESENT = 1002; 
    public const int CHECKSUM_ERROR = 1003; 
    public const int TOO_MANY_PACKET_TRIES = 1004;
    public const int INTERNAL_DATA_ERROR = 1005; 
    public const int SCAN_SETTINGS_ARE_EMPTY = 1006;
    public const int ERROR_READING_SCAN_SETTINGS = 1007;
    public const int ERROR_WRITING_SCAN_SETTINGS = 1008;
    public const int ERROR_SAVING_DAC_FILE = 1009;
    public const int ERROR_READING_DAC_FILE = 1010;
    public const int ERROR_WRITING_FPGA_SETTINGS = 1011;
    public const int ERROR_READING_FPGA_SETTINGS = 1012;
    public const int ERROR_WRITING_DAQ_SETTINGS = 1013;
    public const int ERROR_READING_DAQ_SETTINGS = 1014;
    public const int ERROR_WRITING_HANDPIECE_SETTINGS = 1015;
    public const int ERROR_READING_HANDPIECE_SETTINGS = 1016;
    public const int FPGA_SETTINGS_ARE_EMPTY = 1017;
    public const int DAQ_SETTINGS_ARE_EMPTY = 1018;
    public const int HANDPIECE_SETTINGS_ARE_EMPTY = 1019;
    public const int TCP_READ_ERROR = 1020;
    public const int TCP_WRITE_ERROR = 1021;
    public const int TCP_CONNECT_ERROR = 1022;
    public const int TCP_EVENT_SOCKET_ERROR = 1023;
    public const int ERROR_CONNECTING_TO_DEVICE_FOR_HEARTBEAT = 1024;
    public const int ERROR_READING_RS232 = 1025;
    public const int BOARD_DOES_NOT_SUPPORT_THIS_COMMAND = 1026;
    public const int ERROR_READING_FPGA_DATA_FILE = 1027;
    public const int ERROR_STRUCTURE_SIZE_DOES_NOT_MATCH = 1028;
    public const int ERROR_DATA_SIZE_TOO_BIG = 1029;
    public const int ERROR_FIRMWARE_IS_EMPTY = 1030;
    public const int ERROR_USB_WRITE_INIT = 1031;
    public const int ERROR_USB_READ_INIT = 1032;
    public const int ERROR_USB_INIT = 1033;
    public const int USB_READ_LEVEL_1_TIMEOUT = 1034;
    public const int USB_READ_LEVEL_2_TIMEOUT = 1035;
    public const int USB_DEVICE_CLOSED = 1036;
    public const int USB_READ_READFILE_ERROR = 1037;
    public const int USB_COMM_ERROR = 1038;
    public const int MUTEX_TIMEOUT = 1039;
    public const int DEVICE_CONNECTING = 1040;
    public const int DEVICE_REBOOTING = 1041;
    public const int HARD_ERROR = 1042;
    public const int ERROR_WRITING_2 = 1043;
    public const int ERROR_WRITING_3 = 1044;
    public const int ERROR_WRITING_4 = 1045;
    public const int ERROR_WRITING_5 = 1046;
    public const int NETWORK_THREAD_ALREADY_RUNNING = 1047;
    public const int DAC_TABLE_NOT_LOADED = 1048;
    public const int INCORRECT_NAMED_DATA_TYPE = 1049;
    public const int NO_ANSWER_FROM_RS232_PORT = 1050;

    /// <summary>
    /// The GEN2 block starts at 1100, which leaves 1051-1099 unassigned; a new code must not reuse
    /// any value already taken in any block.
    /// </summary>
    public const int GEN2_COMM_PROTOCOL_ERROR_1 = 1100;
    public const int GEN2_USB_READ_ERROR = 1101;
    public const int GEN2_ERROR_WRITING_1 = 1102;
    public const int GEN2_ERROR_WRITING_2 = 1103;
    public const int GEN2_DEVICE_CONNECTING = 1104;
    public const int GEN2_DEVICE_REBOOTING = 1105;
    public const int GEN2_DEVICE_CONNECTING_2 = 1106;
    public const int GEN2_HARD_ERROR = 1107;
    public const int GEN2_ERROR_WRITING_3 = 1108;
    public const int GEN2_ERROR_READING = 1109;
    public const int GEN2_ERROR_WRITING_4 = 1110;
    public const int GEN2_USB_READ_TIMEOUT = 1111;

    /// <summary>
    /// Values 1112-1119 are unassigned, and this last block runs on to 1131.
    /// </summary>
    public const int ERROR_READING_DAC_REGISTERS = 1120;
    public const int TIMEOUT_WAITING_FOR_DAC_DOWNLOAD = 1121;
    public const int DAC_FILE_LINE_DID_NOT_CONTAIN_6_VALUES = 1122;

    public const int ERROR_READING_DAC_SETUP_FILE = 1123;

    public const int ERROR_READING_GEN2_FIRMWARE_FILE = 1124;
    public const int ERROR_CONNECTING_TO_GEN2_FIRMWARE_DEVICE= 1125;
    public const int ERROR_UPDATING_GEN2_FIRMWARE = 1126;

    public const int ERROR_SENDING_FPGA_FILE = 1127;

    public const int ERROR_READING_DAC_SETUP_TABLE = 1128;
    public const int USB_OPEN_MUTEX_TIMEOUT = 1129;
    public const int ZERO_PACKET_ERROR_1 = 1130;
    public const int ZERO_PACKET_ERROR_2 = 1131;
  }

  /// <summary>
  /// Names the command path uses for host codes that Host_Error_Codes already holds.
  /// </summary>
  public class SOFTWARE_ERROR
  {
    /// <summary>
    /// Each source is a non-negative int constant, so it converts to uint at compile time without a
    /// cast; a negative source value would not compile here.
    /// </summary>
    public const uint SUCCESS = Host_Error_Codes.NO_ERROR;
    public const uint NO_OCT_DEVICE_CONNECTED = Host_Error_Codes.NO_DEVICE_PRESENT;
    public const uint COMMAND_BLOCKED = Host_Error_Codes.BOARD_DOES_NOT_SUPPORT_THIS_COMMAND;
    public const uint MUTEX_TIMEOUT_C = Host_Error_Codes.MUTEX_TIMEOUT;
    /// <summary>
    /// Two different timeouts are kept apart: the _C name carries MUTEX_TIMEOUT (1039) and the _U
    /// name carries USB_OPEN_MUTEX_TIMEOUT (1129).
    /// </summary>
    public const uint MUTEX_TIMEOUT_U = Host_Error_Codes.USB_OPEN_MUTEX_TIMEOUT;
    public const uint HOST_ZERO_CMD_PACKET_ERR = Host_Error_Codes.ZERO_PACKET_ERROR_1;
    public const uint HOST_ZERO_DATA_PACKET_ERR = Host_Error_Codes.ZERO_PACKET_ERROR_2;
  }

  public class Err
  {
    /// <summary>
    /// Another name for success, equal to 0 like SOFTWARE_ERROR.SUCCESS and
    /// OCT_ERROR_CODE.ERROR_NONE.
    /// </summary>
    public const uint AXOCT2_NO_ERROR = Host_Error_Codes.NO_ERROR;
  }

  /// <summary>
  /// Results of the network link (DAQ device, heartbeat and event listener).
  /// </summary>
  public enum OCT_ERROR_CODE : uint
  {
    /// <summary>
    /// The uint base type accepts these int constants because each is non-negative. ERROR_DAQ_BUSY
    /// has the value 1039, the same as SOFTWARE_ERROR.MUTEX_TIMEOUT_C, so the two agree once cast
    /// to uint.
    /// </summary>
    ERROR_NONE = Host_Error_Codes.NO_ERROR,
    ERROR_DEVICE_NOT_CONNECTED = Host_Error_Codes.NO_DEVICE_PRESENT,
    ERROR_DAQ_NOT_CONNECTED = Host_Error_Codes.TCP_READ_ERROR,
    ERROR_NETWORK_NOT_CONNECTED = Host_Error_Codes.TCP_CONNECT_ERROR,
    ERROR_DAQ_TIMEOUT = Host_Error_Codes.TCP_EVENT_SOCKET_ERROR,
    ERROR_DAQ_BUSY = Host_Error_Codes.MUTEX_TIMEOUT,
    ERROR_MUTEX_CANNOT_BE_OPENED = Host_Error_Codes.NETWORK_THREAD_ALREADY_RUNNING
  }

  /// <summary>
  /// Results of BeldevioOCTUSBDevice.Read and Write.
  /// </summary>
  public enum UsbReturnEnums
  {
    /// <summary>
    /// Some members share a value: both REBOOTING names are 1105, and both READ_DEVICE_CONNECTING
    /// names are 1106. Members that share a value cannot be told apart by value, and Enum.ToString
    /// may print either name. A switch statement with case labels for both members of such a pair
    /// does not compile.
    /// </summary>
    NO_USB_ERROR = Host_Error_Codes.NO_ERROR,
    USB_READ_CONTROL_TRANSFER_ERROR = Host_Error_Codes.GEN2_USB_READ_ERROR,
    USB_WRITE_NO_ENDPOINT = Host_Error_Codes.GEN2_ERROR_WRITING_1,
    USB_WRITE_INVALID_ENDPOINT = Host_Error_Codes.GEN2_ERROR_WRITING_2,
    USB_WRITE_DEVICE_CONNECTING = Host_Error_Codes.GEN2_DEVICE_CONNECTING,
    USB_WRITE_DEVICE_REBOOTING = Host_Error_Codes.GEN2_DEVICE_REBOOTING,
    USB_READ_DEVICE_REBOOTING = Host_Error_Codes.GEN2_DEVICE_REBOOTING,
    USB_READ_DEVICE_CONNECTING = Host_Error_Codes.GEN2_DEVICE_CONNECTING_2,
    USB_READ_DEVICE_CONNECTING_AFTER_READ = Host_Error_Codes.GEN2_DEVICE_CONNECTING_2,
    USB_WRITE_CONTROL_TRANSFER_ERROR = Host_Error_Codes.GEN2_ERROR_WRITING_3,
    USB_READ_INVALID_ENDPOINT = Host_Error_Codes.GEN2_ERROR_READING,
    USB_WRITE_UNKNOWN_ERROR = Host_Error_Codes.GEN2_ERROR_WRITING_4,
    USB_READ_UNKNOWN_ERROR = Host_Error_Codes.GEN2_USB_READ_TIMEOUT
  }

}
