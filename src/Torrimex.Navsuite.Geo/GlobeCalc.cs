/*
 * Geographic value types and spherical navigation formulas. GlobePoint holds a latitude/longitude
 * pair and prints it in degrees and decimal minutes, while Angle and Distance wrap degrees and
 * metres. GlobeCalc computes the initial course, the destination point and the great-circle
 * distance on a sphere sized so that one degree spans 60 × 1852 m.
 */
using System;

namespace Torrimex.Navsuite.Geo
{
    /// <summary>
    /// A position on the globe, latitude and longitude in degrees.
    /// </summary>
    public struct GlobePoint
    {
        double _Lat;
        double _Lon;

        public GlobePoint(double lat, double lon)
        {
            _Lat = lat;
            _Lon = lon;
        }

        public double Lat
        {
            get { return _Lat; }
        }

        public double Lon
        {
            get { return _Lon; }
        }

        public bool IsZero
        {
            get { return _Lat == 0 && _Lon == 0; }
        }

        public bool ExactlyEquals(GlobePoint p)
        {
            // Compares with == and no tolerance, so two points that differ only by rounding are
            // unequal.
            return _Lat == p._Lat && _Lon == p._Lon;
        }

        static string Format(double deg, char pos, char neg, string digits)
        {
            double a = Math.Abs(deg);
            // Splits into whole degrees and minutes rounded to three places. For example, 50.79
            // gives 50 and 47.400, printed "N 50°47.400'", and -1.12 with digits "000" prints "W
            // 001°07.200'".
            double m = Math.Round((a - Math.Floor(a)) * 60, 3);
            return string.Format("{0} {1}°{2:00.000}'", deg < 0 ? neg : pos, Math.Floor(a).ToString(digits), m);
        }

        public override string ToString()
        {
            return Format(_Lat, 'N', 'S', "00") + " " + Format(_Lon, 'E', 'W', "000");
        }
    }

    public struct Angle
    {
        double _Deg;

        public static Angle Deg(double deg)
        {
            Angle a;
            a._Deg = deg;
            return a;
        }

        public double Degrees
        {
            get { return _Deg; }
        }

        public static Angle operator +(Angle a, Angle b)
        {
            return Deg(a._Deg + b._Deg);
        }
    }

    public struct Distance
    {
        public static readonly Distance Zero = Meters(0);

        double _Meters;

        public static Distance Meters(double m)
        {
            Distance d;
            d._Meters = m;
            return d;
        }

        public double InMeters
        {
            get { return _Meters; }
        }

        public static Distance operator +(Distance a, Distance b)
        {
            return Meters(a._Meters + b._Meters);
        }
    }

    public enum Curve
    {
        GreatCircle
    }

    public interface IGlobeCalc
    {
        Angle Course(GlobePoint from, GlobePoint to);
        GlobePoint Travel(GlobePoint from, Angle course, Distance d);
        Distance Length(GlobePoint a, GlobePoint b);
    }

    /// <summary>
    /// Great circle calculations on a sphere where one minute of latitude is one nautical mile.
    /// </summary>
    public class GlobeCalc : IGlobeCalc
    {
        public const double MetersPerDegree = 1852.0 * 60;
        /// <summary>
        /// About 6 366 707 m: the radius at which one radian of arc spans 180/π degrees of 111 120
        /// m each.
        /// </summary>
        public const double EarthRadius = MetersPerDegree * 180 / Math.PI;
        const double Rad = Math.PI / 180;

        static GlobeCalc _Instance = new GlobeCalc();

        /// <summary>
        /// Returns the same shared instance whatever curve is asked for.
        /// </summary>
        public static IGlobeCalc Instance(Curve curve)
        {
            return _Instance;
        }

        public Angle Course(GlobePoint from, GlobePoint to)
        {
            double f1 = from.Lat * Rad, f2 = to.Lat * Rad, dl = (to.Lon - from.Lon) * Rad;
            double y = Math.Sin(dl) * Math.Cos(f2);
            double x = Math.Cos(f1) * Math.Sin(f2) - Math.Sin(f1) * Math.Cos(f2) * Math.Cos(dl);
            // Atan2 yields -180..180°; adding 360 and taking the remainder maps it to 0..360, so
            // due west comes out as 270.
            return Angle.Deg((Math.Atan2(y, x) / Rad + 360) % 360);
        }

        public GlobePoint Travel(GlobePoint from, Angle course, Distance d)
        {
            double f1 = from.Lat * Rad, l1 = from.Lon * Rad, t = course.Degrees * Rad;
            // The distance as an angle at the centre of the sphere, in radians.
            double s = d.InMeters / EarthRadius;
            double f2 = Math.Asin(Math.Sin(f1) * Math.Cos(s) + Math.Cos(f1) * Math.Sin(s) * Math.Cos(t));
            double l2 = l1 + Math.Atan2(Math.Sin(t) * Math.Sin(s) * Math.Cos(f1), Math.Cos(s) - Math.Sin(f1) * Math.Sin(f2));
            // Folds longitude into -180..180: 190° becomes (190 + 540) % 360 - 180 = -170.
            return new GlobePoint(f2 / Rad, ((l2 / Rad + 540) % 360) - 180);
        }

        public Distance Length(GlobePoint a, GlobePoint b)
        {
            double df = (b.Lat - a.Lat) * Rad, dl = (b.Lon - a.Lon) * Rad;
            double h = Math.Pow(Math.Sin(df / 2), 2) + Math.Cos(a.Lat * Rad) * Math.Cos(b.Lat * Rad) * Math.Pow(Math.Sin(dl / 2), 2);
            // Haversine formula; Math.Min stops rounding from handing Asin an argument above 1.
            return Distance.Meters(2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h))));
        }
    }
}
