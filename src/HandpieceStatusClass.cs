/*
 * Groups spin motor readings and settings with the handpiece I/O flags and remaining live-mode
 * time.
 */
namespace ValvoVan
{
	public class HandpieceStatusClass
	{
        public uint SpinMotorStatus = 0;
        public float SpinMotorSpeed = 0;
        public uint SpinMotorSpeedSetting = 0;
        public HandpieceIOClass IOStatus = new HandpieceIOClass();
        public float LiveModeTimeLeft = 0.0f;
    }
}
