/*
 * Computes the distance in metres along the earth's surface between two latitude/longitude points
 * given in degrees. The earth is treated as a sphere of radius EARTH_RADIUS, and Rad converts each
 * degree value to radians before GetDistance uses it.
 */
using System;
using System.Web;

namespace ALVENEX.handle
{
    public class GeoBaiduPhone
    {
        const double EARTH_RADIUS = 6378137.0;
        /// <summary>
        /// 计算两点位置的距离，返回两点的距离，单位 米 沿地球表面真实距离
        /// </summary>
        /// <param name="lat1">第一点纬度</param>
        /// <param name="lng1">第一点经度</param>
        /// <param name="lat2">第二点纬度</param>
        /// <param name="lng2">第二点经度</param>
        /// <returns></returns>
        public static double GetDistance(double lat1, double lng1, double lat2, double lng2)
        {
            double radLat1 = Rad(lat1);
            double radLng1 = Rad(lng1);
            double radLat2 = Rad(lat2);
            double radLng2 = Rad(lng2);
            double a = radLat1 - radLat2;
            double b = radLng1 - radLng2;
            // Haversine form: a and b are the latitude and longitude differences in radians, and
            // the asin term gives the central angle, which is then scaled by the radius. Example:
            // (0,0) to (0,1) gives b ≈ 0.017453 and a distance of about 111319 m.
            double result = 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(a / 2), 2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Pow(Math.Sin(b / 2), 2))) * EARTH_RADIUS;
            return result;
        }

        private static double Rad(double d)
        {
            return d * Math.PI / 180;
        }
    }
}
