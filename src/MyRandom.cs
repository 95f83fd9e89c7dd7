/*
 * Draws random integers: two methods return distinct values from a range, two build strings by
 * joining drawn numbers that may repeat.
 */
using System;
public sealed class MyRandom
{
    public MyRandom()
    {
    }
    public static int[] GetRandom1(int minValue, int maxValue, int count)
    {
        Random rdm = new Random();
        int seedTotalLength = maxValue - minValue + 1;
        byte[] bcount = new byte[seedTotalLength];
        rdm.NextBytes(bcount);
        int[] seeds = new int[seedTotalLength];
        for (int i = 0; i < seedTotalLength; i++) seeds[i] = i + minValue;
        // Sorting the seeds by random byte keys shuffles them; with 1, 5, 3 the values 1 to 5 are
        // reordered and the first three kept, all distinct.
        Array.Sort(bcount, seeds);
        int[] result = new int[count];
        Array.Copy(seeds, result, count);
        return result;
    }
    public static int[] GetRandom2(int minValue, int maxValue, int count)
    {
        int[] All = new int[maxValue];
        for (int i = 0; i < maxValue; i++)
        {
            All[i] = i + minValue;
        }
        int[] result = new int[count];
        int k = maxValue;
        Random rd = new Random();
        for (int i = 0; i < count; i++)
        {
            // The picked slot is refilled from the last live one and k shrinks, so no value is
            // taken twice.
            int j = rd.Next(0, k);
            result[i] = All[j];
            All[j] = All[--k];
        }
        return result;
    }
    public static string GetRandom3(int minValue, int maxValue, int count)
    {
        string o = "";
        int[] All = new int[maxValue];
        for (int i = 0; i < maxValue; i++)
        {
            All[i] = i + minValue;
        }
        int[] result = new int[count];
        int k = maxValue;
        Random rd = new Random();

        for (int i = 0; i < count; i++)
        {

            // The picked slot is not removed, so values can repeat.
            int j = rd.Next(0, k);
            result[i] = All[j];
            o = o + result[i].ToString();
        }
        return o;
    }
    public static string GetRandom4(int minValue, int maxValue, int count)
    {
        string o = "";
        int[] All = new int[10];
        for (int i = 0; i < 10; i++)
        {
            All[i] = i;
        }
        int[] result = new int[count];

        Random rd = new Random();

        for (int i = 0; i < count; i++)
        {
            // All[j] is j, so each draw is one digit; the first draw starts at 1, so with maxValue
            // 10 the string never begins with 0.
            int j = rd.Next(minValue, maxValue);
            if (i == 0)
            {
                j = rd.Next(1, maxValue);
                result[i] = All[j];
            }
            else
            {
                result[i] = All[j];
            }

            o = o + result[i].ToString();
        }
        return o;
    }
}
