namespace ValvoVan
{
    /// <summary>
    /// Status codes reported for the TEC
    /// </summary>
    public class TEC_STATUS_CODES
    {
        /// <summary>
        /// Values run 0 to 5 as a plain sequence, not bit flags, so a status holds exactly one code
        /// and must be compared with equality, never masked.
        /// </summary>
        public const uint TEC_UNINT = 0x0000;
        public const uint TEC_WARMING_UP = 0x0001;
        public const uint TEC_WAITING_IN_RANGE = 0x0002;
        public const uint TEC_READY = 0x0003;
        public const uint TEC_OFF_ERROR = 0x0004;
        public const uint TEC_NOT_INSTALLED = 0x0005;
    }

    /// <summary>
    /// This is the enumeration for the various states of the SYSTEM
    /// </summary>
    public enum SystemStateType
    {
        /// <summary>
        /// Members after this take consecutive implicit values, so inserting or reordering a member
        /// renumbers every later state and changes any stored or compared integer.
        /// </summary>
        NO_SYSTEM_STATE = 0,
        NOT_ENGAGED,
        ENGAGING,
        DISENGAGING,
        DARK,
        LIVE_READY_TO_RECORD,
        LIVE_NOT_READY_TO_RECORD,
        RECORD,
        CALIBRATING,
        POST1,
        POST2,
        CATH_READY_TO_BE_REMOVED,
        CATH_NOT_APPROVED,
        READY,
        ERROR,
        TEST
    }

    /// <summary>
    /// This is the enumeration for the catheter's engaging sequence
    /// </summary>
    public enum CatheterEngageStateType
    {
        /// <summary>
        /// Zero means no sequence is running; engage steps take 1 to 8 and disengage steps 9 to 14,
        /// so a step's number depends on its position here.
        /// </summary>
        NOT_ENGAGING = 0,
        ENGAGE_1,
        ENGAGE_2,
        ENGAGE_3,
        ENGAGE_4,
        ENGAGE_5,
        ENGAGE_6,
        ENGAGE_7,
        ENGAGE_8,
        DISENGAGE_1,
        DISENGAGE_2,
        DISENGAGE_3,
        DISENGAGE_4,
        DISENGAGE_5,
        DISENGAGE_6,
    }

    /// <summary>
    /// This is the enumeration for the catheter handle
    /// </summary>
    public enum CatheterHandleStateType
    {
        NO_HANDLE = 0,
        HALF_WAY_HANDLE,
        FULL_HANDLE,
        LOCKED,
    }

    /// <summary>
    /// This is the enumeration for whether we want to jog in the proximal direction or distal direction
    /// </summary>
    public enum JoggingStateType
    {
        NOT_JOGGING = 0,
        PROXIMAL_JOGGING,
        DISTAL_JOGGING,
    }

    /// <summary>
    /// This is the enumeration for whether we want to search in the proximal direction or distal direction
    /// </summary>
    public enum CatheterSearchType
    {
        /// <summary>
        /// Distal is the zero value, so an unset field of this type defaults to a distal search.
        /// </summary>
        SEARCH_DISTAL = 0,
        SEARCH_PROXIMAL,
    }

    /// <summary>
    /// This is the enumeration for performance triggers. 
    /// </summary>
    public enum PerformanceTriggerType
    {
        /// <summary>
        /// Implicit numbering from zero; adding a trigger anywhere but the end shifts the values of
        /// those after it.
        /// </summary>
        TRIGGER_SPIN_ON = 0,
        TRIGGER_SPIN_OFF,
        TRIGGER_PULLBACK_START,
        TRIGGER_PULLBACK_STOP,
        TRIGGER_IMAGE_ON,
        TRIGGER_IMAGE_OFF,
        TRIGGER_IMAGE_OFF_OR_PULLBACK_STOP,
        TRIGGER_STEPPER_MOVE_START,
        TRIGGER_STEPPER_MOVE_STOP,
        TRIGGER_COUNT_100,
        TRIGGER_COUNT_500,
        TRIGGER_COUNT_1000,
        TRIGGER_COUNT_MAX,
        TRIGGER_JOG_TO_0
    }
}
