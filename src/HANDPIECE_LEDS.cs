/*
 * Describes the six handpiece LED states as one field each, with LED_DEFINES giving indexes 0 to 5
 * in the same order as the fields.
 */
namespace ValvoVan
{
    public class HANDPIECE_LEDS
    {
        /// <summary>
        /// 24 equals six fields at four bytes each, the width of an int-backed enum.
        /// </summary>
        public const int HANDPIECE_LEDS_SIZE_BYTES = 24;

        /// <summary>
        /// Every field starts at LED_UNCHANGED, value 4.
        /// </summary>
        public LED_STATES JogDistal = LED_STATES.LED_UNCHANGED;
        public LED_STATES JogProximal = LED_STATES.LED_UNCHANGED;
        public LED_STATES ImageOnOff = LED_STATES.LED_UNCHANGED;
        public LED_STATES Record = LED_STATES.LED_UNCHANGED;
        public LED_STATES Release = LED_STATES.LED_UNCHANGED;
        public LED_STATES Ready = LED_STATES.LED_UNCHANGED;
    }

    public enum LED_DEFINES
    {
        LED_JOG_DISTAL = 0,
        LED_JOG_PROXIMAL = 1,
        LED_IMAGE_ON_OFF = 2,
        LED_RECORD = 3,
        LED_RELEASE = 4,
        LED_READY = 5
    }

    public enum LED_STATES
    {
        LED_OFF = 0,
        LED_ON = 1,
        LED_BLINK_SLOW = 2,
        LED_BLINK_FAST = 3,
        LED_UNCHANGED = 4
    }
}
