/*
 * Data from a start tag: index, point name and antenna height, as text.
 */
namespace VelriNo
{
	public class RayStrInfo
	{
		public string index { get; set; }
		public string name { get; set; }
		public string antH { get; set; }
	}
}
