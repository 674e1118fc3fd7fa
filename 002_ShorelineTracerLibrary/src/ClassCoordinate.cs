using System;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// 
    /// ClassCoordinate is wrapper, of sorts, for geographic 
    /// latitude and longitude values.It also adds a date-time 
    /// property, and a CompareTo routine for comparing coordinates when sorting.
    /// 
    /// CompareTo first compares Longitude values, the
    /// compares Latitude values and is fail-safe in the sense that horizontal and 
    /// vertical directions define the ordering.
    /// 
    /// This is especially useful in dealing with routes of 
    /// vessels, buoys, aircraft,
    /// or anything else that has
    /// successive position-reports.
    /// 
    /// Rounds to 6 digits of precision.
    /// </summary>
    public class ClassCoordinate : IComparable
    {
        /// <summary>
        /// Multiplying by fp rather than dividing by ip can leave a tiny remainder, which the
        /// string round trip below trims.
        /// </summary>
        const double fp = .000001;  // floating-point
        const double ip = 1000000;  // integer precision

        public int RncX;
        public int RncY;

        public string dateTime = "";
        public double lat = double.NaN;
        public double lon = double.NaN;
        public float DOG;
        public float COG;
        public string status = "";

        public string sog = "";
        public string cog = "";

        /** paramerless for easy sorting in collections  */
        public ClassCoordinate() { }

        public ClassCoordinate(double lat, double lon)
        {
            this.lat = SetPrecision(lat);
            this.lon = SetPrecision(lon);
        }

        public ClassCoordinate(string dateTime, double lat, double lon)
        {
            this.dateTime = dateTime;
            this.lat = SetPrecision(lat);
            this.lon = SetPrecision(lon);
        }

        public ClassCoordinate(string dateTime, double lat, double lon, string status)
        {
            this.status = status;
            this.dateTime = dateTime;
            this.lat = SetPrecision(lat);
            this.lon = SetPrecision(lon);
        }

        public ClassCoordinate(int x, int y, double lat, double lon)
        {
            this.lat = SetPrecision(lat);
            this.lon = SetPrecision(lon);
            RncX = x;
            RncY = y;
        }

        public int CompareTo(object o)
        {
            // The cast throws InvalidCastException for any non-coordinate argument; a null
            // argument passes the cast and gets -1, placing it after this coordinate.
            ClassCoordinate? loc2 = (ClassCoordinate)o;

            if (loc2 == null)
                return -1;

            // Reference equality only; two separate instances with equal values still fall through
            // to the field comparison.
            if (this == loc2)
                return 0;

            // Longitude decides first, so sorting runs west to east; latitude only breaks ties
            // between equal longitudes.
            if (lon < loc2.lon) return -1;
            if (lon > loc2.lon) return 1;
            {
                // Higher latitude sorts first, so ties on longitude run north to south.
                if (lat > loc2.lat) return -1;
                if (lat < loc2.lat) return 1;
                return 0;
            }
        }

        /** Checkers... */

        /** Check range against covention */
        public static bool IsValidLat(double lat)
        {
            return ((lat >= -90) && (lat <= 90));
        }

        public static bool IsValidLon(double lon)
        {
            // Upper bound is exclusive, so +180 is rejected while -180 is accepted; NaN, the
            // default, fails both checks.
            return ((lon >= -180) && (lon < 180));
        }

        /// <summary>
        /// Set's the given value to six decimal places, which is accurate to about 1 meter.
        /// </summary>
        public static double SetPrecision(double value)
        {
            // Scale to millionths and round, e.g. 12.3456789 becomes 12345679, then 12.345679
            // after scaling back.
            value = Math.Round(ip * value);  // integer round
            value *= fp;  // back to six decimals

            // for good measure, hide any floating-point remainder...
            string temp = value.ToString("F6");    // six decimal places
            try
            {
                value = Convert.ToDouble(temp);
            }
            // if there's an error hiding the remainer, just return the raw value, the best we can do...
            catch (Exception) { }

            return value;
        }
    }
}
