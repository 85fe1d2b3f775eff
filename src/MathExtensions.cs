/*
 * Treats any double strictly within one millionth of zero as zero.
 */
using System;

public static class MathExtensions
{
    private const double Epsilon = 1e-6;

    public static bool IsApproximatelyZero(this double value)
    {
        return Math.Abs(value) < Epsilon;
    }
}
