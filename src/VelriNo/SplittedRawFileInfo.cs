/*
 * One segment cut from a log: its numbered temp file and, for segments that end at a stop tag, the
 * start and stop tag data.
 */
namespace VelriNo
{
	public class SplittedRawFileInfo
	{
		public int id { get; set; }
		public int recordType { get; set; } // 1 - PPK, 2-static
		public string rawFileName { get; set; }
		public string convertedFileName { get; set; }
		public RayStrInfo rayStrInfo { get; set; }
		public RayStpInfo rayStpInfo { get; set; }
	}
}
