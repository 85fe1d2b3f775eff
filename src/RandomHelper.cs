using System.Linq;
using UnityEngine;

public static class RandomHelper
{
    /// <summary>
    /// Picks a random index, each index being chosen in proportion to its weight.
    /// The weights are turned into cumulative values normalized to 1 and compared with <see cref="Random.value"/>.
    /// </summary>
    /// <param name="probabilitys">Weight of each case, e.g. [50, 30, 20] or [120, 60, 30].
    /// The array is overwritten with the cumulative normalized values.</param>
    /// <returns>The index of the chosen case.</returns>
    public  static int GetRandomIndex(float[] probabilitys)
    {
        // The caller's array is changed in place; pass a copy if the weights are needed again.
        probabilitys = NormalizeProbabilitys(probabilitys);

        int resultIndex = 0;
        // Random.value can be exactly 1, and the last slot is forced to 1, so no value is strictly
        // greater. The loop then never breaks and index 0 is returned.
        float chance = (Random.value);
        for (int i = 0; i < probabilitys.Length; i++)
        {
            if (probabilitys[i] > chance)
            {
                resultIndex = i;
                break;
            }
        }

        return resultIndex;
    }

    /// <summary>
    /// Turns weights into running totals. For example, [50, 30, 20] becomes [0.5, 0.8, 1.0]. A zero
    /// sum divides by zero, and an empty array throws.
    /// </summary>
    private static float[] NormalizeProbabilitys(float[] vers)
    {
        float s = vers.Sum();
        vers[0] /= s;

        for (int i = 1; i < vers.Length; i++)
        {
            vers[i] = vers[i] / s + vers[i - 1];
        }

        // Forces the last total to exactly 1 so float rounding cannot leave it just below 1.
        vers[vers.Length - 1] = 1f;
        return vers;
    }
}
