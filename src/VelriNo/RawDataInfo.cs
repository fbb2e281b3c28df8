/*
 * Fields decoded from a log's header line, all kept as strings; the form reads only dataType,
 * which selects the conversion path and defaults to 17 when absent.
 */
namespace VelriNo
{
	public class RawDataInfo
	{
		public string firmware { get; set; }
		public string Hardware { get; set; }
		public string Core { get; set; }
		public string AntS { get; set; }
		public string AntT { get; set; }
		public string AntH { get; set; }
		public string AntE { get; set; }
		public string AntN { get; set; }
		public string dataType { get; set; }
		public string Serial { get; set; }
		public string Base { get; set; }
		public string BasLat { get; set; }
		public string BasLon { get; set; }
		public string BasH { get; set; }
	}
}
