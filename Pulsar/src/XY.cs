/*
 * Plain pair of doubles with a conversion to a two-element array.
 */
namespace Pulsar
{
    public struct XY
    {
        public double X;
        public double Y;

        public double[] ToArray()
        {
            return new double[] { X, Y };
        }
    }
}
