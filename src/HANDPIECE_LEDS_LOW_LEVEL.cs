/*
 * Describes sixteen separately addressed handpiece LEDs, giving most buttons two LEDs each and
 * adding six jog position LEDs, with LED_LOW_LEVEL_DEFINES giving indexes 0 to 15 in field order.
 */
namespace ValvoVan
{
    public class HANDPIECE_LEDS_LOW_LEVEL
    {
        /// <summary>
        /// 64 equals sixteen fields at four bytes each.
        /// </summary>
        public const int HANDPIECE_LEDS_LOW_LEVEL_SIZE_BYTES = 64;

        /// <summary>
        /// Unlike HANDPIECE_LEDS, every field here starts at LED_OFF rather than LED_UNCHANGED, so
        /// a fresh instance describes all LEDs as off.
        /// </summary>
        public LED_STATES JogDistal1 = LED_STATES.LED_OFF;
        public LED_STATES JogDistal2 = LED_STATES.LED_OFF;
        public LED_STATES JogProximal1 = LED_STATES.LED_OFF;
        public LED_STATES JogProximal2 = LED_STATES.LED_OFF;
        public LED_STATES ImageOnOff1 = LED_STATES.LED_OFF;
        public LED_STATES ImageOnOff2 = LED_STATES.LED_OFF;
        public LED_STATES Record1 = LED_STATES.LED_OFF;
        public LED_STATES Record2 = LED_STATES.LED_OFF;
        public LED_STATES Release = LED_STATES.LED_OFF;
        public LED_STATES Ready = LED_STATES.LED_OFF;
        public LED_STATES JogPosition1 = LED_STATES.LED_OFF;
        public LED_STATES JogPosition2 = LED_STATES.LED_OFF;
        public LED_STATES JogPosition3 = LED_STATES.LED_OFF;
        public LED_STATES JogPosition4 = LED_STATES.LED_OFF;
        public LED_STATES JogPosition5 = LED_STATES.LED_OFF;
        public LED_STATES JogPosition6 = LED_STATES.LED_OFF;
    }

    public enum LED_LOW_LEVEL_DEFINES
    {
        LED_LL_JOG_DISTAL_1 = 0,
        LED_LL_JOG_DISTAL_2 = 1,
        LED_LL_JOG_PROXIMAL_1 = 2,
        LED_LL_JOG_PROXIMAL_2 = 3,
        LED_LL_IMAGE_ON_OFF_1 = 4,
        LED_LL_IMAGE_ON_OFF_2 = 5,
        LED_LL_RECORD_1 = 6,
        LED_LL_RECORD_2 = 7,
        LED_LL_RELEASE = 8,
        LED_LL_READY = 9,
        /// <summary>
        /// The POSITION entries at 10 to 15 line up with the JogPosition1 to JogPosition6 fields
        /// despite the different names.
        /// </summary>
        LED_LL_POSITION_1 = 10,
        LED_LL_POSITION_2 = 11,
        LED_LL_POSITION_3 = 12,
        LED_LL_POSITION_4 = 13,
        LED_LL_POSITION_5 = 14,
        LED_LL_POSITION_6 = 15
    }
}
