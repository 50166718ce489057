// Stand-in for the WPM globe's Conversion (namespace WPM): latitude/longitude <-> points on the
// globe's sphere of radius 0.5 (globe-local space), and sizes on that sphere in degrees.
// Latitude/longitude pairs are Vector2(lat, lon) in degrees. Lat 0, lon 0 is (0, 0, -0.5), north is
// +y and east is +x seen from there, so a camera looking at the globe sees east on its right.
using System;
using UnityEngine;

namespace WPM
{
    public static class Conversion
    {
        const double Radius = 0.5;
        const double Deg2Rad = Math.PI / 180.0;

        /// `altitude` is added to the sphere's radius.
        public static Vector3 GetSpherePointFromLatLon(double lat, double lon, double altitude)
        {
            double r = Radius + altitude;
            double latRad = lat * Deg2Rad, lonRad = lon * Deg2Rad;
            return new Vector3((float)(r * Math.Cos(latRad) * Math.Sin(lonRad)),
                               (float)(r * Math.Sin(latRad)),
                               (float)(-r * Math.Cos(latRad) * Math.Cos(lonRad)));
        }

        public static Vector3 GetSpherePointFromLatLon(Vector2 latLon)
        {
            return GetSpherePointFromLatLon(latLon.x, latLon.y, 0);
        }

        /// The point's direction from the globe's centre gives its latitude and longitude.
        public static Vector2 GetLatLonFromSpherePoint(Vector3 p)
        {
            double length = Math.Sqrt((double)p.x * p.x + (double)p.y * p.y + (double)p.z * p.z);
            if (length == 0) return new Vector2(0, 0);
            double lat = Math.Asin(Math.Max(-1.0, Math.Min(1.0, p.y / length))) / Deg2Rad;
            double lon = Math.Atan2(p.x, -p.z) / Deg2Rad;
            return new Vector2((float)lat, (float)lon);
        }

        /// Degrees of latitude spanned by `distance` along a meridian of the sphere.
        public static double GetDistanceInLatitudes(double distance)
        {
            return distance / Radius / Deg2Rad;
        }

        /// Degrees of longitude spanned by `distance` along the parallel at latitude `lat`.
        public static double GetDistanceInLongitudes(double distance, float lat)
        {
            return distance / (Radius * Math.Cos(lat * Deg2Rad)) / Deg2Rad;
        }

        /// Length on the sphere of the meridian arc between two latitudes.
        public static float GetDistanceFromLatitudes(float latA, float latB)
        {
            return (float)(Math.Abs(latB - latA) * Deg2Rad * Radius);
        }

        /// Length on the sphere of the arc between two longitudes along the parallel at `lat`.
        public static float GetDistanceFromLongitudes(float lonA, float lonB, float lat)
        {
            return (float)(Math.Abs(lonB - lonA) * Deg2Rad * Radius * Math.Cos(lat * Deg2Rad));
        }
    }
}
