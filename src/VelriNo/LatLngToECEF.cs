/*
 * Converts a geodetic latitude, longitude and height to earth-centred cartesian coordinates on the
 * WGS84 ellipsoid. LatLong_To_ECEF first sets the ellipsoid constants through WGS84 and EarthCon,
 * then asks radcur for the radius of curvature at the latitude. All inner arithmetic is in
 * kilometres; only the result is scaled to metres.
 */
using System;

namespace VelriNo
{
	class LatLngToECEF
	{
		private double EARTH_A;     /* semi-major axis */
		private double EARTH_B;     /* semi-minor axis */
		private double EARTH_F;     /* flattening */
		private double EARTH_Ecc;   /* Eccentricity */
		private double EARTH_Esq;
		private double x, y, z;

		internal double equatorial_radius;
		internal double inverse_flattening;
		private void WGS84()
		{
			/* Origin = Meters */
			equatorial_radius = GnssUtils.RE_WGS84;

			inverse_flattening = 298.257223563;


			// Axes are kept in kilometres to match the altitude argument: a = 6378.137 km and b =
			// a(1 - 1/298.257223563), about 6356.752 km.
			double earth_radius_semimajor_axis = equatorial_radius / 1000;
			double flattening = 1.0 / inverse_flattening;

			double earth_radius_semiminor_axis = earth_radius_semimajor_axis * (1.0 - flattening);

			EarthCon(earth_radius_semimajor_axis, earth_radius_semiminor_axis);
		}
		private void EarthCon(double a, double b)
		{
			/*  a = semi-major axis
				b = semi-minor axis                         */


			double f = 1.0 - b / a;
			// Squared first eccentricity, about 0.00669438 for these axes.
			double esq = 1.0 - ((b * b) / (a * a));
			double ecc = Math.Sqrt(esq);

			EARTH_A = a;
			EARTH_B = b;
			EARTH_F = f;
			EARTH_Ecc = ecc;
			EARTH_Esq = esq;
		}

		public double Equatorial_Radius
		{
			get {
				return equatorial_radius;
			}
		}

		public double Inverse_Flattening
		{
			get
			{
				return inverse_flattening;
			}
		}

		/// <summary>
		/// Returns {geocentric radius, prime-vertical radius rn = a / sqrt(1 - e² sin² lat),
		/// meridian radius} in the units of EARTH_A, for a latitude in degrees.
		/// </summary>
		private double  [] radcur( double lat)
		{
			double[] results = new double[3];
			double dtor = 0.017453292519943295;
			double a = EARTH_A;
			double b = EARTH_B;
			double a2 = a * a;
			double b2 = b * b;
			double es = 1.0 - (b2 / a2);
			double esr = Math.Sqrt(es);

			double sinlat = Math.Sin(dtor * lat);
			double coslat = Math.Cos(dtor * lat);
			double dem = 1.0 - es * sinlat * sinlat;
			double sdem = Math.Sqrt(dem);
			double rn = a / sdem;

			double rm = rn * (1.0 - es) / dem;
			double rho = rn * coslat;
			double z = (1.0 - es) * rn * sinlat;
			double rsphere = Math.Sqrt((rho * rho) + (z * z));


			results[0] = rsphere;
			results[1] = rn;
			results[2] = rm;


			return results;

		}

		public double[] LatLong_To_ECEF(double lat, double longi, double altkm)
		{
			/* Input:  lat=latitude in decimal degrees
				  longi=longitude in decimal degrees
				  altkm=altitude (kilometers) MSL			*/
			/* Output: point=(x,y,z) in meters		*/

			WGS84();

			double dtor = 0.017453292519943295;
			double coslat = Math.Cos(dtor * lat);
			double sinlat = Math.Sin(dtor * lat);
			double coslon = Math.Cos(dtor * longi);
			double sinlon = Math.Sin(dtor * longi);

			double[] r = radcur(lat);
			double rn = r[1];
			double asphere = r[0];

			double ecc2 = this.EARTH_Ecc * this.EARTH_Ecc;

			// Example: lat 0, lon 0, altkm 0 gives rn = a = 6378.137 km, so the result is
			// (6378137, 0, 0) metres.
			double x = (rn + altkm) * coslat * coslon;
			double y = (rn + altkm) * coslat * sinlon;
			double z = ((1.0 - ecc2) * rn + altkm) * sinlat;

			return new double[3] { x * 1000, y * 1000, z * 1000 };
		}
	}
}
