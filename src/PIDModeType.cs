/*
 * Names three PID modes, numbered 30 to 32 rather than from zero.
 */
namespace ValvoVan
{
    public enum PIDModeType
    {
        PID_OFF = 30,
        PID_MODE_RAMPING = 31,
        PID_MODE_STABLE = 32
    };	
}
