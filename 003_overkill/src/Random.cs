/*
 * Float helpers for wrapping and range tests, and a System.Random subclass that adds bool and
 * ranged floating-point draws.
 */
using System;


namespace Ixrero
{
    public class MathUtil
    {
        public static float Wrap(float value, float minValue, float maxValue)
        {
            // Brings an out-of-range value back in by its overshoot modulo the range width. With
            // 0..360, 370 gives 10 and -30 gives 330.
            if (value > maxValue)
                return minValue + (value - maxValue) % (maxValue - minValue);
            else if (value < minValue)
                return maxValue - (minValue - value) % (maxValue - minValue);
            else
                return value;
        }

        /// <summary>
        /// Inclusive at both ends.
        /// </summary>
        public static bool Between(float value, float minValue, float maxValue)
        {
            return (value >= minValue && value <= maxValue);
        }
    }

    public class Random : System.Random
    {
        public bool NextBool() 
        {
            // Next(0, 2) yields 0 or 1, giving even odds.
            if (this.Next(0, 2) == 1)
                return true;
            else
                return false;
        }

        public double NextDouble(double minValue, double maxValue)
        {
            // Scales NextDouble's [0, 1) onto the range. For example, 0.25 with 10..20 gives 12.5.
            return this.NextDouble() * (maxValue - minValue) + minValue;
        }


        public float NextFloat()
        {
            return (float)this.NextDouble();
        }


        public float NextFloat(float minValue, float maxValue)
        {
            return this.NextFloat() * (maxValue - minValue) + minValue;
        }
    }
}
