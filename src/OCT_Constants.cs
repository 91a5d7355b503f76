/*
 * Collects the numeric vocabulary shared across the device code: command IDs, indexes into status
 * and error-state data, device and board type numbers, size limits, delays and timeouts, and event
 * and connect codes. Nothing here runs; the values take effect only where other code compares or
 * sends them, so a changed or reused number changes that behaviour without any compile error.
 * Classes without an access modifier are internal to the assembly. IDs and most sizes are uint,
 * while delays, timeouts and the last few size limits are int.
 */
namespace ValvoVan
{
    /// <summary>
    /// The indexes 0-16 line up, in order, with the 17 flags of SystemErrorStateType. Despite the
    /// MASK names, they are sequential numbers, not single-bit values: ERROR_STATE_MASK_M5V is 3,
    /// which has two bits set.
    /// </summary>
    class ERROR_STATE_MASKS
    {
        public const int ERROR_STATE_MASK_SYSTEM = 0;
        public const int ERROR_STATE_MASK_POWER_MONITOR = 1;
        public const int ERROR_STATE_MASK_33_REF = 2;
        public const int ERROR_STATE_MASK_M5V = 3;
        public const int ERROR_STATE_MASK_5V = 4;
        public const int ERROR_STATE_MASK_15V = 5;
        public const int ERROR_STATE_MASK_HIGH_VOLTAGE = 6;
        public const int ERROR_STATE_MASK_TEC_0 = 7;
        public const int ERROR_STATE_MASK_TEC_1 = 8;
        public const int ERROR_STATE_MASK_BOARD_TEMP_ERROR = 9;
        public const int ERROR_STATE_MASK_12V = 10;
        public const int ERROR_STATE_MASK_6V = 11;
        public const int ERROR_STATE_MASK_2P5V = 12;
        public const int ERROR_STATE_MASK_1P8V = 13;
        public const int ERROR_STATE_MASK_M15V = 14;
        public const int ERROR_STATE_MASK_CPU_TEMP = 15;
        public const int ERROR_STATE_MASK_CLOCK_BOARD = 16;
    };

    /// <summary>
    /// The IDs fall into blocks: 100-198, 201-239, 300-376 and 400-461. Unassigned gaps include
    /// 148-152, 199-200 and 228-229. Each ID must stay unique, since two names with one value could
    /// not both be case labels in one switch.
    /// </summary>
    class COMMAND_IDs
    {
        public const uint GET_FW_VERSION      = 100;
        public const uint LOAD_DAC            = 101;
        public const uint RETURN_DAC          = 102;
        public const uint START_SWEEP         = 103;
        public const uint END_SWEEP           = 104;
        public const uint LOAD_FIRMWARE       = 105;
        public const uint GET_BUILD_DATE      = 106;
        public const uint LOAD_SCAN_SETTINGS  = 107;
        public const uint GET_SCAN_SETTINGS   = 108;
        public const uint GET_ERROR_STRING    = 109;
        public const uint GET_LOW_SPEED_AD    = 110;
        public const uint WRITE_TO_DIAGNOSTIC = 111;
        public const uint GET_DIAGNOSTIC      = 112;
        public const uint GET_USB_DATA        = 113;
        public const uint SET_TIMER_ENABLE    = 114;
        public const uint GET_TEC_STATE       = 115;
        public const uint RESET_TEC           = 116;
        public const uint SET_SERIAL_NUM      = 117;
        public const uint GET_SERIAL_NUM      = 118;
        public const uint PARK_FILTER         = 119;
        public const uint GET_BOOT_ERRORS     = 120;
        public const uint GET_SYSTEM_STATUS   = 121;
        public const uint SW_RESET            = 122;
        public const uint GET_SYSTEM_TYPE     = 123;
        public const uint SET_LOW_SPEED_AD_POLLING = 124;
        public const uint ARE_OTHER_BOARDS_ATTACHED = 125;
        public const uint GET_NUMERICAL_FV_VERSION = 126;
        public const uint GET_DEBUG_TEXT = 127;
        public const uint CLEAR_DEBUG_TEXT = 128;
        public const uint GET_HANDPIECE_SETTINGS = 129;
        public const uint SET_HANDPIECE_SETTINGS = 130;
        public const uint GET_DAQ_SETTINGS = 131;
        public const uint SET_DAQ_SETTINGS = 132;


        /// <summary>
        /// The stepper, spin, RFID and FPGA-register commands continue the first block in order
        /// from 133 without gaps up to 147.
        /// </summary>
        public const uint MOVE_ABS_STEPPER_MOTOR = 133;
        public const uint MOVE_REL_STEPPER_MOTOR = 134;
        public const uint HOME_STEPPER_MOTOR = 135;
        public const uint GET_STEPPER_STATUS = 136;
        public const uint STOP_STEPPER = 137;

        public const uint START_SPIN = 138;
        public const uint STOP_SPIN = 139;

        public const uint READ_RFID = 140;
        public const uint GET_HANDPIECE_STATUS = 141;

        public const uint GET_SPIN_MOTOR_HISTORY = 142;

        public const uint READ_FPGA_REGISTER = 143;
        public const uint READ_FPGA_REGISTER_RANGE = 144;
        public const uint RESET_PHY = 145;

        public const uint LIGHT_SOURCE_CURRENT_ON = 146;
        public const uint LIGHT_SOURCE_CURRENT_OFF = 147;

        public const uint ERASE_NVRAM = 153;
        public const uint GET_BOARD_TEMP = 154;
        public const uint GET_PERFORMANCE_DATA = 155;
        public const uint ERASE_FLASH = 156;
        public const uint SET_PERFORMANCE_TRIGGER = 157;
        public const uint GET_PERFORMANCE_TRIGGER = 158;
        public const uint GET_LAST_EVENT = 159;

        public const uint FIND_CATHETER_LOAD_POINT = 160;
        public const uint GET_CATHETER_LOAD_POINT = 161;
        public const uint SET_LEDS = 162;
        public const uint GET_LEDS = 163;
        public const uint SET_LOW_LEVEL_LEDS = 164;
        public const uint GET_LOW_LEVEL_LEDS = 165;
        public const uint WRITE_RFID = 166;
        public const uint SET_LAST_STALL_POINT_AS_CATH_LOAD = 167;
        public const uint GET_SERVICE_MODE = 168;
        public const uint SET_NEXT_ERROR = 169;
        public const uint GET_NEXT_ERROR = 170;
        public const uint GET_SPIN_MOTOR_STATUS = 171;
        public const uint TEST_SERVICE_MODE = 172;
        public const uint COMMAND_GO_TO_ERROR_STATE = 173;
        public const uint EXIT_FROM_ERROR_STATE = 174;
        public const uint SET_IGNORE_ERRORS = 175;
        public const uint GET_IGNORE_ERRORS = 176;
        public const uint STOP_CATHETER_LOAD_TEST = 177;
        public const uint GET_TEMPERATURE_HISTORY = 178;
        public const uint ENABLE_INTERBOARD_HEARTBEATS = 179;
        public const uint GET_BOARD_CONFIG = 180;
        public const uint SET_BOARD_CONFIG = 181;
        public const uint GET_BOARD_CONFIG_LIST = 182;
        public const uint SAVE_DAC_TO_FLASH = 183;
        public const uint GET_SAVE_DAC_STATUS = 184;

        public const uint SET_PART_NUM = 185;
        public const uint GET_PART_NUM = 186;
        public const uint SET_SWEEP_RATE = 187;
        public const uint GET_SWEEP_RATE = 188;
        public const uint GET_SWEEP_RATE_LIST = 189;

        public const uint GET_LASER_ON_TIME= 190;
        public const uint RESET_LASER_TIMER= 191;
        
        public const uint GET_WAVELENGTH_AT_SWEEP_TRIGGER = 192;

        public const uint SET_LASER_TIMER= 193;

        //debug commands for internal use only
        public const uint DEBUG_COMMAND = 194;

        public const uint WRITE_DAQ_REGISTER_BIT = 195;
        public const uint READ_DAQ_REGISTER_BIT  = 196;

        public const uint WRITE_DAQ_PHY_REGISTER = 197;
        public const uint READ_DAQ_PHY_REGISTER = 198;
        

        //OCT Engine (Gen2) FPGA commands
        public const uint LOAD_FPGA           = 201;
        public const uint RESET_FPGA          = 202;
        public const uint GET_FPGA_SETTINGS   = 203;
        public const uint SET_FPGA_SETTINGS   = 204;
        public const uint GET_FPGA_IMAGE      = 205;
        public const uint JUST_PROGRAM_FPGA   = 206;

        public const uint GET_FPGA_REGISTERS  = 207;
        public const uint SET_FPGA_REGISTER   = 208;
        public const uint FPGA_ADC_ENABLE     = 209;

        public const uint LOAD_FPGA_MULTISECTION = 210;

        public const uint GET_HOST_MAC_ADDR   = 211;
        public const uint SET_HOST_MAC_ADDR   = 212;

         public const uint SET_FPGA_DATA   = 213;

        //Gen 2 System Status commands
        public const uint ENGINE_HEARTBEAT    = 214;
        public const uint HANDPIECE_HEARTBEAT = 215;

        public const uint GET_CURRENT_ERRORS   = 216;
        public const uint CLEAR_CURRENT_ERRORS = 217;

        public const uint SET_JOG_ENABLE = 218;
        public const uint GET_JOG_ENABLE = 219;

        public const uint SET_FPGA_CONFIG_TABLE = 220;
        public const uint GET_FPGA_CONFIG_TABLE = 221;
        public const uint SWITCH_CONFIGURATION = 222;
        public const uint GET_CONFIGURATION    = 223;
        public const uint GET_LOADED_CONFIGURATIONS = 224;

        public const uint GET_SYSTEM_ON_TIME = 225;
        public const uint RESET_SYSTEM_ON_TIMER = 226;
        public const uint SET_SYSTEM_ON_TIMER = 227;

        public const uint GET_MANUFACTURER = 230;
        public const uint GET_WAVELENGTH_AT_END_TRIGGER = 231;

        public const uint GET_KCLOCK_FSR = 232;

        public const uint RESET_SYSTEM_ERROR_STATE = 233;
        public const uint GET_SYSTEM_ERROR_STATES = 234;

        public const uint GET_NAMED_DATA = 235;
        public const uint WRITE_NAMED_DATA = 236;
        public const uint CLEAR_ALL_NAMED_DATA = 237;
        public const uint CLEAR_NAMED_DATA_ENTRY = 238;
        public const uint GET_ALL_NAMED_DATA = 239;

        //Daq Commands
        public const uint DAQ_HEARTBEAT       = 300;
        /// <summary>
        /// The DAQ block has wide gaps inside its range (309-312, 316-349, 353 and 358-364), so the
        /// next free number is not always the last one plus one.
        /// </summary>
        public const uint HOME_VDL            = 301;
        public const uint MOVE_ABS_VDL        = 302;
        public const uint MOVE_REL_VDL        = 303;
        public const uint GET_VDL_STATUS      = 304;

        public const uint HOME_PULLBACK       = 305;
        public const uint MOVE_ABS_PULLBACK   = 306;
        public const uint MOVE_REL_PULLBACK   = 307;
        public const uint GET_PULLBACK_STATUS = 308;

        public const uint HANDPIECE_START_IMAGING   = 313;
        public const uint HANDPIECE_START_RECORDING = 314;
        public const uint HANDPIECE_STOP_IMAGING    = 315;

        public const uint START_DISTAL_JOG = 350;
        public const uint START_PROXIMAL_JOG = 351;
        public const uint STOP_JOG = 352;

        public const uint START_IMAGING = 354;
        public const uint STOP_IMAGING  = 355;
        public const uint START_RECORDING = 356;

        public const uint ABORT = 357;
        public const uint SET_RECORD_PARAMETERS = 365;

        public const uint UNLOAD_CATHETER = 366;
        public const uint GET_PIM_SETTINGS = 367;
        public const uint JOG_TO_POSITION = 368;
        public const uint RESET_LIVE_TIMER = 369;
        
        public const uint SET_SESSION_SETTINGS = 370;
        public const uint GET_SESSION_SETTINGS = 371;
        
        public const uint GET_POST_STATUS = 372;
        public const uint REBOOT_ALL = 373;
        public const uint REQUEST_SERVICE_MODE = 374;
        public const uint INITIATE_SERVICE_MODE = 375;

        public const uint STOP_VDL = 376;

        //DFU support commands
        public const uint ENTER_DFU = 400;
        public const uint INIT_FPGA_DOWNLOAD = 401;
        public const uint GET_INIT_FPGA_DOWNLOAD_STATUS = 402;
        public const uint SAVE_FPGA_PACKET_TO_FLASH = 403;
        public const uint READ_FPGA_PACKET_FROM_FLASH = 404;
        public const uint READ_FPGA_TABLE_OF_CONTENTS = 405;
        public const uint COMMAND_TEST = 406;
        public const uint SPI_TEST_WRITE = 407;
        public const uint QSPI_TEST_WRITE = 408;
        public const uint QSPI_TEST_READ = 409;
        public const uint READ_DEBUG_LOG = 410;

        /// <summary>
        /// The DAC register commands start at 420, which leaves 411-419 free; GET_SYSTEM_INFO at
        /// 430 and the sector commands at 440 leave further gaps.
        /// </summary>
        public const uint SET_DAC_REGISTER = 420;
        public const uint GET_DAC_REGISTERS = 421;
        public const uint SET_DAC_REGISTER_SETUP_TABLE = 422;
        public const uint GET_DAC_REGISTER_SETUP_TABLE = 423;
        public const uint GET_DAC_REGISTER = 424;
        public const uint GET_SYSTEM_INFO = 430;

        //fpga/dac file sector download commands
        public const uint INITIALIZE_DAC_DOWNLOAD = 440;
        /// <summary>
        /// INITIALIZE_DAC_DOWNLOAD, this status query and DOWNLOAD_DAC_TABLE_SECTOR take the
        /// consecutive values 440-442; the flash read-back commands follow at 443-444.
        /// </summary>
        public const uint GET_INIT_DAC_DOWNLOAD_STATUS = 441;
        public const uint DOWNLOAD_DAC_TABLE_SECTOR = 442;

        public const uint READ_DAC_PACKET_FROM_FLASH = 443;
        public const uint READ_DAC_HEADER_FROM_FLASH = 444;

        public const uint GET_MODULE_SETTINGS = 450;
        public const uint SET_MODULE_SETTINGS = 451;
        public const uint GET_ADC_STDDEV = 452;
        public const uint GET_SYSTEM_STATUS_GEN_2 = 453;

        public const uint SWITCH_FPGA_PROGRAM = 454;

        public const uint BYPASS_INTERLOCK = 455 ;

        public const uint GET_GEN_2_SYSTEM_ERROR_STATES = 456 ;
        public const uint RESET_INTERLOCK = 457;
        public const uint SET_HIGH_VOLTAGE_ON_DURING_DAC_DOWNLOAD = 458;
        public const uint GET_HIGH_VOLTAGE_ON_DURING_DAC_DOWNLOAD_STATUS = 459;

        public const uint GET_DEBUG_BUFFER = 460;

        public const uint GET_DEBUG_DATA = 461;
    };

    /// <summary>
    /// There are only two selectors. Since 0 selects the filter set, a uint left at its default of
    /// zero selects FILTER_DACS.
    /// </summary>
    public class WHICH_DAC {
        public const uint FILTER_DACS = 0;
        public const uint LASER_DACS  = 1;
    };

    /// <summary>
    /// The two index sets diverge after TEC_1_ERROR. This one has TEC_2_ERROR at 5, so PPI_ERRORS
    /// is 6 here but 5 in STATUS_COMMAND_INDEXES_V1, and SOURCE_TEC_STATE_1 is 11 here but 10
    /// there. Using one set's index on data laid out for the other picks a different entry.
    /// </summary>
    public class STATUS_COMMAND_INDEXES {
        public const uint UPTIME             = 0;
        public const uint SWEEPING           = 1;
        public const uint DMA_ERROR          = 2;
        public const uint PPI_ERROR          = 3;
        public const uint TEC_1_ERROR        = 4;
        public const uint TEC_2_ERROR        = 5;
        public const uint PPI_ERRORS         = 6;
        public const uint IMAGE_LASER_ON    = 7;
        public const uint POINTING_LASER_ON  = 8;
        public const uint BOOT_REGISTER_1    = 9;
        public const uint BOOT_REGISTER_2    = 10;
        public const uint SOURCE_TEC_STATE_1 = 11;
        public const uint SOURCE_TEC_STATE_2 = 12;
        public const uint ADC_MODE           = 13;
        public const uint POLL_LOW_SPEED_AD  = 14;
        public const uint SYSTEM_STATE       = 15;
        public const uint INTERLOCK_STATUS   = 16;
    };

    /// <summary>
    /// This set stops at 12 and has no TEC_2_ERROR, SOURCE_TEC_STATE_2, SYSTEM_STATE or
    /// INTERLOCK_STATUS; those names exist only in STATUS_COMMAND_INDEXES.
    /// </summary>
    public class STATUS_COMMAND_INDEXES_V1
    {
        public const uint UPTIME             = 0;
        public const uint SWEEPING           = 1;
        public const uint DMA_ERROR          = 2;
        public const uint PPI_ERROR          = 3;
        public const uint TEC_1_ERROR        = 4;
        public const uint PPI_ERRORS         = 5;
        public const uint IMAGE_LASER_ON    = 6;
        public const uint POINTING_LASER_ON  = 7;
        public const uint BOOT_REGISTER_1    = 8;
        public const uint BOOT_REGISTER_2    = 9;
        public const uint SOURCE_TEC_STATE_1 = 10;
        public const uint ADC_MODE           = 11;
        public const uint POLL_LOW_SPEED_AD  = 12;
    };

    /// <summary>
    /// 0 means no device is connected, and 40-44 name device kinds; DEVICE_TYPE reuses 40 and 41.
    /// The Gen 2 engine in its bootloader reports 44, a value separate from 43, so a check for 43
    /// alone does not match it.
    /// </summary>
    public class OCT_SYSTEM_TYPES
    {
        public const uint SYSTEM_TYPE_NOT_CONNECTED = 0;
        public const uint SYSTEM_TYPE_OCT_SOURCE = 40;
        public const uint SYSTEM_TYPE_OCT_CAMERALINK = 41;
        public const uint SYSTEM_TYPE_OCT_DAQ = 42;
        public const uint SYSTEM_TYPE_OCT_ENGINE_GEN_2 = 43;
        public const uint SYSTEM_TYPE_OCT_ENGINE_GEN_2_IN_BOOTLOADER = 44;
    }

    /// <summary>
    /// Values 0-6 repeat ENGINE_BOARD_TYPE exactly. This class adds GEN2_REV_A at 10 and leaves 7-9
    /// unused. A change to one of the two classes does not carry over to the other.
    /// </summary>
    public class OCT_BOARD_VERSIONS
    {
        //OCT engine board versions
        public const uint ENGINE_BOARD_REV_UNKNOWN = 0;
        public const uint ENGINE_BOARD_REV_B = 1;
        public const uint ENGINE_BOARD_REV_C = 2;
        public const uint ENGINE_BOARD_REV_D = 3;
        public const uint ENGINE_BOARD_REV_E = 4;
        public const uint ENGINE_BOARD_REV_F = 5;
        public const uint ENGINE_BOARD_SFF_REV_A = 6;
        public const uint ENGINE_BOARD_GEN2_REV_A = 10;
    }

    /// <summary>
    /// The limits are mixed: most are uint, and the DAC, FPGA-file and debug sizes at the end are
    /// int. A uint limit can size an array directly, as ErrorListClass does with MAX_ERRORS.
    /// Comparing a uint limit with an int count promotes both to long, and assigning a uint
    /// constant to an int needs an explicit cast.
    /// </summary>
    public class OCT_DATA_SIZES
    {
        public const uint SERIAL_NUMBER_SIZE = 200;
        public const uint FPGA_IMAGE_SIZE    = 1000000;
        public const uint BUILD_DATE_SIZE    = 100;
        public const uint MAX_BOOT_ERRORS    = 50;
        public const uint MAX_SYSTEM_STATUS_WORDS = 50;

        public const uint MAX_USB_DEBUG_DATA_WORDS = 20;

        public const uint MAX_TEC_DEBUG_BYTES = 2000;
        public const uint LOW_SPEED_AD_DATA_BYTES = 2000;

        public const uint FPGA_REGISTER_DATA_BYTES = 20000;
        public const uint CONSOLE_MESSAGE_CHARACTERS = 2000;
        public const uint FPGA_MULTIPART_PROGRAM_SIZE = 65500;

        public const uint SPIN_MOTOR_HISTORY_SIZE = 200;

        public const uint MAX_ERRORS = 50;
        public const uint ERROR_CLASS_DATA_BYTES = 2000;

        public const uint MAX_RETURNED_DATA_AMOUNT = 800000;

        public const uint PERFORMANCE_DATA_ARRAY_SIZE = 2000 ;
        public const uint MAX_PERFORMANCE_DATA_ARRAY_SIZE = 200000;

        public const uint TEMPERATURE_HISTORY_ARRAY_SIZE = 2000;
        public const uint MAX_TEMPERATURE_DATA_ARRAY_SIZE = 100000;

        public const uint BOARD_CONFIG_SIZE = 255;
        public const uint BOARD_CONFIG_LIST_SIZE = 10000;

        public const uint MAX_CLOCK_DELAY = 255;

        public const uint MAX_NAMED_DATA_STRING_SIZE = 60;
        public const uint MAX_NUM_NAMED_DATA = 50;

        /// <summary>
        /// With these values, a table of MAX_DAC_TABLE_SIZE entries spans 10000 / 400 = 25 sectors,
        /// provided both count the same unit.
        /// </summary>
        public const int DAC_TABLE_POINTS_PER_SECTOR = 400;
        public const int MAX_DAC_TABLE_SIZE = 10000;
        public const int MAX_DAC_SETUP_TABLE_ELEMENTS = 30;

        public const int MAX_FPGA_FILES = 3;

        public const int DEBUG_DATA_SIZE = 10;
    };

    class OCT_FPGA_WRITE_TO_FLASH_OPTIONS
    {
        /// <summary>
        /// Zero means write to flash, so a uint left at its default selects writing; skipping the
        /// write needs the explicit value 1.
        /// </summary>
        public const uint WRITE_FPGA_TO_FLASH_AFTER_PROGRAMMING    = 0;
        public const uint DONT_WRITE_FPGA_TO_FLASH_AFTER_PROGRAMMING = 1;
    }

    public class OCT_FPGA_AQUIRE_MODES
    {
        /// <summary>
        /// Neither mode is 0, so an unset uint value matches neither mode.
        /// </summary>
        public const uint FPGA_ADC_ENABLED = 10;
        public const uint FPGA_ADC_DISABLED = 11;
    }

    public class OCT_STEPPER_MOTOR_STATES
    {
        /// <summary>
        /// 0 is not a state. Homing has two values (3 and 4) that are separate from IS_HOME (5),
        /// and ERROR stands apart at 10.
        /// </summary>
        public const uint STEPPER_MOTOR_STATE_IDLE   = 1;
        public const uint STEPPER_MOTOR_STATE_MOVING = 2;

        public const uint STEPPER_MOTOR_STATE_HOMING_1 = 3;
        public const uint STEPPER_MOTOR_STATE_HOMING_2 = 4;
        public const uint STEPPER_MOTOR_STATE_IS_HOME = 5;

        public const uint STEPPER_MOTOR_STATE_ERROR = 10;
    }

    /// <summary>
    /// The delays are named by stage of a command exchange. SLEEP_BEFORE_EVERY_COMMAND,
    /// SLEEP_BEFORE_SYNC_PACKET_IF_READ_DATA, SLEEP_BEFORE_READ_DATA_BEFORE_SYNC and
    /// DATA_WRITE_DELAY_2 and _3 are 1500, SLEEP_BEFORE_WRITE_DATA is 5, and the rest are 0.
    /// </summary>
    class SLEEP_DEFINES
    {
        public const int SLEEP_BEFORE_EVERY_COMMAND = 1500;

        public const int SLEEP_BEFORE_WRITE_DATA = 5;

        public const int SLEEP_BEFORE_SYNC_PACKET_IF_READ_DATA = 1500;

        public const int SLEEP_BEFORE_READ_DATA_BEFORE_SYNC = 1500;
        public const int SLEEP_BEFORE_READ_DATA_AFTER_SYNC = 0;

        public const int SLEEP_BEFORE_READING_RESPONSE_HEADER = 0;
        public const int SLEEP_AFTER_READING_RESPONSE_HEADER = 0;

        public const int SLEEP_AFTER_EVERY_COMMAND = 0;

        public const int DATA_WRITE_DELAY_1 = 0;
        public const int DATA_WRITE_DELAY_2 = 1500;
        public const int DATA_WRITE_DELAY_3 = 1500;
        public const int DATA_WRITE_DELAY_4 = 0;
        public const int DATA_WRITE_DELAY_5 = 0;
    }

    public class BoardConfigClass {
        /// <summary>
        /// Every field starts at 0 or the empty string, so SerialNum is not null right after
        /// construction.
        /// </summary>
        public uint     BoardConfigVersion = 0;
        public uint     BoardType = 0;
        public uint     BoardVersion = 0;
        public string   SerialNum = "";
        public uint     Data1 = 0;
        public uint     Data2 = 0;
        public uint     Data3 = 0;
        public uint     Data4 = 0;
        public uint     Data5 = 0;
        public uint     Data6 = 0;
    }

    class BoardConfigListClass {
        /// <summary>
        /// The fields start at 0 and the empty string, so ConfigName is not null right after
        /// construction.
        /// </summary>
        public uint     BoardType = 0;
        public uint     BoardVersion = 0;
        public string   ConfigName = "";
    }

    public class ENGINE_BOARD_TYPE {
        /// <summary>
        /// These are the same numbers as OCT_BOARD_VERSIONS 0-6, without the GEN2 entry at 10.
        /// </summary>
        public const uint ENGINE_BOARD_REV_UNKNOWN = 0;
        public const uint ENGINE_BOARD_REV_B = 1;
        public const uint ENGINE_BOARD_REV_C = 2;
        public const uint ENGINE_BOARD_REV_D = 3;
        public const uint ENGINE_BOARD_REV_E = 4;
        public const uint ENGINE_BOARD_REV_F = 5;
        public const uint ENGINE_BOARD_SFF_REV_A = 6;
    }

    class DESTINATION_PORTS {
        /// <summary>
        /// 0 names a direct connection, and 1 and 2 name the two RS232 ports.
        /// </summary>
        public const uint DIRECT_CONNECT = 0;
        public const uint RS232_1 = 1;
        public const uint RS232_2 = 2;
    }

    public class DAQ_EVENT_TYPES
    {
        /// <summary>
        /// The event types form one sequence from 10 to 20, and the DAQ_EVENT_ names continue it
        /// from DEBUG_STRING at 13.
        /// </summary>
        public const uint CONNECT_DISCONNECT        = 10;
        public const uint HEARTBEAT                 = 11;
        public const uint ERROR                     = 12;
        public const uint DEBUG_STRING               = 13;

        public const uint DAQ_EVENT_IMAGE_PRESSED       = 14;
        public const uint DAQ_EVENT_REQUEST_RECORD      = 15;
        public const uint DAQ_EVENT_JOG_COMPLETE        = 16;
        public const uint DAQ_EVENT_RECORD_COMPLETE     = 17;
        public const uint DAQ_EVENT_STATE_CHANGE        = 18;
        public const uint DAQ_EVENT_JOGGING_STATE_CHANGE = 19;
        public const uint DAQ_EVENT_VDL_STATE_CHANGE    = 20;
    }


    public class DAQ_CONNECT_CODES
    {
        /// <summary>
        /// These connect codes overlap DAQ_EVENT_TYPES: DAQ_CONNECTED is 20, the same number as
        /// DAQ_EVENT_VDL_STATE_CHANGE, so a bare 20 can be read only by knowing which of the two
        /// sets it comes from.
        /// </summary>
        public const uint DAQ_CONNECTED = 20;
        public const uint DAQ_DISCONNECTED = 21;
    }

    public class OCT_DEVICE_DEFINES
    {

        public const int MAX_PACKET_SIZE               = 400;

        public const int RS232_READ_TIMEOUT = 500;
        /// <summary>
        /// A read that waits on a flash write gets 50000, 125 times the plain READ_TIMEOUT of 400.
        /// Both mutex timeouts are 2000, while NETWORK_THREAD_MUTEX_TIMEOUT is 1, far shorter than
        /// any other wait here.
        /// </summary>
        public const int READ_TIMEOUT = 400;

        public const int READ_TIMEOUT_WITH_FLASH_WRITE = 50000;
        public const int COMMAND_MUTEX_TIMEOUT = 2000;
        public const int USB_OPEN_MUTEX_TIMEOUT = 2000;

        public const int NETWORK_THREAD_MUTEX_TIMEOUT = 1;

        public const uint NAMED_DATA_KEY = 0xABCD;
    }

    /// <summary>
    /// The range of device types a serial device may report: the engine (light source) up to the
    /// handpiece.
    /// </summary>
    enum DEVICE_TYPE : uint
    {
        /// <summary>
        /// The members take their numbers from OCT_SYSTEM_TYPES, so a DEVICE_TYPE cast to uint
        /// equals the matching system type (40 or 41). No member is 0, so default(DEVICE_TYPE) is
        /// not a named value.
        /// </summary>
        ENGINE = OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_SOURCE,
        HAND_VHR = OCT_SYSTEM_TYPES.SYSTEM_TYPE_OCT_CAMERALINK
    }
}
