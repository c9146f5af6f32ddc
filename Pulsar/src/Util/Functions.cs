using System;

namespace Pulsar.Util
{
    /// <summary>
    /// Holds some general function not found elsewhere
    /// </summary>
    public static class Functions
    {
        /// <summary>
        /// Normalises angle to interval 0-360
        /// </summary>
        /// <param name="angle">angle to normalise</param>
        /// <returns>normalised angle 0-360</returns>
        public static double ScaleAngle_0_360(double angle)
        {
            // Mod already returns a value in [0, 360), so the branch below is never taken; -90
            // gives 270.
            double angle_corrected = Mod(angle,360);
            if(angle_corrected < 0)
            {
                angle_corrected = 360 + angle;
            }


            return angle_corrected;
        }

        /// <summary>
        /// Unlike the % operator, the result always has the sign of m, e.g. Mod(-30, 360) = 330
        /// where -30 % 360 = -30.
        /// </summary>
        public static double Mod(double x, double m)
        {
            double r = x % m;
            return r < 0 ? r + m : r;
        }        

        /// <summary>
        /// The sign of degrees, -0 included, is the sign of the angle, e.g. {-10, 30, 0} gives -10.5.
        /// </summary>
        public static double DMStoDD(double degrees,double minutes, double seconds)
        {
            double sign = 1 / degrees < 0 ? -1 : 1;
            return degrees + sign * (minutes / 60 + seconds / 3600);
        }

        /// <summary>
        /// Only degrees keep the sign, as -0 above -1; minutes and seconds come from |dd|, e.g.
        /// -10.5 gives {-10, 30, 0}.
        /// </summary>
        public static double[] DDtoDMS(double dd)
        {
            double degree = 0;
            double minute = 0;
            double second = 0;

            degree = Math.Truncate(dd);
            minute = (int)Functions.Mod((Math.Abs(dd) * 60),60);
            second = (Functions.Mod((Math.Abs(dd) * 3600), 60));
            return new double[] {degree, minute, second };
        }
    }
}
