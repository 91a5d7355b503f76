/*
 * Names three spin control choices, numbered 20 to 22 rather than from zero.
 */
namespace ValvoVan
{
    public enum SpinControlType
    {
        USE_DEFAULT_SPIN_PID = 20,
        USE_SPIN_PID_CONTROL = 21,
        USE_SPIN_FIXED = 22
    };		
}
