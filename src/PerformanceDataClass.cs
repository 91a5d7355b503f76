/*
 * Stores up to 2000 samples of spin, motion and voltage data in eleven parallel arrays allocated
 * up front, with NumData as a separate count.
 */
namespace ValvoVan
{
	public class PerformanceDataClass
	{
        public float[] Time = new float[2000];
        public float[] SpinSpeed = new float[2000];
        public float[] Position = new float[2000];
        public float[] Velocity = new float[2000];
        public float[] Volts33 = new float[2000];
        public float[] Volts15 = new float[2000];
        public float[] Volts24 = new float[2000];
        public float[] VoltsSpin = new float[2000];
        /// <summary>
        /// LastSpinAD is the only integer series; the rest are floats.
        /// </summary>
        public uint[] LastSpinAD = new uint[2000];
        public float[] LastHZError = new float[2000];
        public float[] LastHz = new float[2000];
        public uint NumData = 0;
	}
}
