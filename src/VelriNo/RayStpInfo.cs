/*
 * Data from a stop tag: latitude, longitude and height, as text.
 */
namespace VelriNo
{
	public class RayStpInfo
	{
		public string lat { get; set; }
		public string lon { get; set; }
		public string height { get; set; }
	}
}
