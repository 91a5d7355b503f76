/*
 * Stores up to 2000 timed readings from four temperature sources in parallel arrays, with NumData
 * as a separate count.
 */
namespace ValvoVan
{
	public class TemperatureHistoryClass
	{
		public uint[] Time = new uint[2000];
		public ushort[] FPGATemp = new ushort[2000];
		public ushort[] FPGABoardTemp = new ushort[2000];
		public ushort[] EngineBoardTemp = new ushort[2000];
		public ushort[] HandpieceBoardTemp = new ushort[2000];
		public uint NumData = 0;
	}
}
