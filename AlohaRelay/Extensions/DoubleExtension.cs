/*
 * Compares two doubles as equal when they differ by less than one ten-millionth.
 */
using System;

namespace AlohaRelay.Extensions
{
    public static class DoubleExtension
    {
        const double Tolerance = 0.0000001;
        public static bool EqualTo(this double value1, double value2)
        {
            return Math.Abs(value1 - value2) < Tolerance;
        }
    }
}
