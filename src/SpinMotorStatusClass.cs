/*
 * Snapshots spin motor state: PID mode, enable flag, measured and target speed in Hz, last error,
 * output and deviation.
 */
namespace ValvoVan
{
    public class SpinMotorStatusClass
    {
        public PIDModeType PIDMode = PIDModeType.PID_OFF;
        public bool SpinMotorEnabled = false;
        public float SpinSpeedHz = 0;
        public float LastHzError = 0;
        public float SpinTargetHz = 0;
        public uint LastADOutput = 0;
        public float SpinMotorStDev = 0;
    }
}
