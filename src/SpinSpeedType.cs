/*
 * Names three spin speed sources, numbered 10 to 12 rather than from zero.
 */
namespace ValvoVan
{
    public enum SpinSpeedType
    {
        USE_SPIN_SPEED_IMAGING = 10,
        USE_SPIN_SPEED_JOGGING = 11,
        USE_SPIN_SPEED_OVERRIDE = 12
    };		
}
