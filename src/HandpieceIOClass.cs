/*
 * Holds the handpiece's input and status flags as plain booleans, covering catheter state, motor
 * readiness, five buttons, motion error and interlock, all starting false.
 */
namespace ValvoVan
{
    public class HandpieceIOClass
    {
        public bool CatheterLocked = false;
        public bool CatheterPresent = false;
        public bool SpinMotorReady = false;
        public bool ButtonReleaseCatheter = false;
        public bool ButtonRecord = false;
        public bool ButtonImageOn = false;
        public bool ButtonJogDistal = false;
        public bool ButtonJogProximal = false;
        public bool MotionError = false;
        public bool InterlockStatus = false;
    }
}
