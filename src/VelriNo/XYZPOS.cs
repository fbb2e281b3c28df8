/*
 * A cartesian position given as three coordinates x, y and z.
 */
namespace VelriNo
{
	public class XYZPOS
	{
		public double x { get; set; }
		public double y { get; set; }
		public double z { get; set; }
	}
}
