/*
 * Computes a level-scaled card stat as a*lv^b + c, truncated toward zero to an int. The
 * coefficients can be passed directly, as a list, or as comma-separated text, and the list and
 * text forms return -1 when no formula is given.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardPropCalculator {

    public static int Calculate(int lv, double a, double b, double c)
    {
        // Example: lv 10, a 2, b 2, c 5 gives 2*100+5 = 205. b is narrowed to float for Mathf.Pow.
        return (int)(a * Mathf.Pow(lv, (float)b) + c);
    }

    public static int Calculate(int lv, List<double> formula)
    {
        if (formula != null)
        {
            // The list needs at least three entries, read in the order a, b, c.
            return Calculate(lv, formula[0], formula[1], formula[2]);
        }
        else
        {
            return -1;
        }
    }

    public static int Calculate(int lv, string formula)
    {
        if (formula != string.Empty)
        {
            string[] tmp = formula.Split(',');
            // Fewer than three parts returns -1, and parts after the third are ignored.
            if (tmp.Length < 3)
            {
                return -1;
            }
            return Calculate(lv, double.Parse(tmp[0]), double.Parse(tmp[1]), double.Parse(tmp[2]));
        }
        else
        {
            return -1;
        }

    }
}
