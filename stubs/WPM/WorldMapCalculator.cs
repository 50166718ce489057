// Stand-in for the WPM globe's WorldMapCalculator (namespace WPM): great-circle distances in metres
// on the Earth, and decimal degrees written as degrees, minutes and seconds.
using System;
using UnityEngine;

namespace WPM
{
    public enum UNIT_TYPE { DecimalDegrees }

    public class WorldMapCalculator
    {
        const double EarthRadiusMetres = 6371000.0;
        const double Deg2Rad = Math.PI / 180.0;

        public UNIT_TYPE fromUnit;
        public float fromLatDec, fromLonDec;

        public int toLatDegree, toLatMinute;
        public float toLatSeconds;
        public string toLatCardinal;
        public int toLonDegree, toLonMinute;
        public float toLonSecond;
        public string toLonCardinal;

        /// Distance in metres along the Earth's surface between two Vector2(lat, lon) in degrees.
        public float Distance(Vector2 latLon1, Vector2 latLon2)
        {
            double lat1 = latLon1.x * Deg2Rad, lat2 = latLon2.x * Deg2Rad;
            double dLat = lat2 - lat1, dLon = (latLon2.y - latLon1.y) * Deg2Rad;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return (float)(2 * EarthRadiusMetres * Math.Asin(Math.Min(1.0, Math.Sqrt(a))));
        }

        /// Converts fromLatDec/fromLonDec into the to… fields; the degrees keep the sign.
        public void Convert()
        {
            ToDms(fromLatDec, out toLatDegree, out toLatMinute, out toLatSeconds);
            toLatCardinal = fromLatDec < 0 ? "S" : "N";
            ToDms(fromLonDec, out toLonDegree, out toLonMinute, out toLonSecond);
            toLonCardinal = fromLonDec < 0 ? "W" : "E";
        }

        static void ToDms(double dec, out int degrees, out int minutes, out float seconds)
        {
            degrees = (int)dec;
            double rest = Math.Abs(dec - degrees) * 60.0;
            minutes = (int)rest;
            seconds = (float)((rest - minutes) * 60.0);
        }
    }
}
