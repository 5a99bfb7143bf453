/*
 * String helpers: uppercase hex encoding of bytes, a membership test and edit distance.
 */
using System;

namespace Tools
{
	public static class StringTools
	{
        public static string ByteToHex(byte[] bytes)
	    {
	        char[] chars = new char[bytes.Length * 2];

	        for (int i = 0; i < bytes.Length; i++)
	        {
	            int c;
                c = bytes[i] >> 4;
                // Branch-free digit: (c - 10) >> 31 is -1 when c < 10 and 0 otherwise. The & -7
                // then gives 48 + c, which is '0' to '9', or 55 + c, which is 'A' to 'F'. For
                // 0x3C, 3 gives '3' and 12 gives 'C'.
                chars[i * 2] = (char)(55 + c + (((c - 10) >> 31) & -7));
	            c = bytes[i] & 0xf;
                chars[i * 2 + 1] = (char)(55 + c + (((c - 10) >> 31) & -7));
            }
	        return new string(chars);
	    }

        public static bool IsOneOf(this string operand, params string[] possibleValues)
        {
            foreach (string value in possibleValues)
                if (value == operand) return true;

            return false;
        }

        public static int LevensteinDistance(string s, string t)
        {
            if (s == null) s = string.Empty;
            if (t == null) t = string.Empty;

            int n = s.Length;
            int m = t.Length;
            int[,] d = new int[n + 1, m + 1];

            if (n == 0)
            {
                return m;
            }
            if (m == 0)
            {
                return n;
            }
            int i = 0;
            while (i <= n)
            {
                d[i, 0] = i++;
            }
            int j = 0;
            while (j <= m)
            {
                d[0, j] = j++;
            }
            // Each cell takes the cheapest of deletion, insertion or substitution, each costing 1,
            // over the full table; cat and cut give 1.
            for (int k = 1; k <= n; k++)
            {
                for (int h = 1; h <= m; h++)
                {
                    int cost = (t[h - 1] == s[k - 1]) ? 0 : 1;
                    d[k, h] = Math.Min(Math.Min(d[k - 1, h] + 1, d[k, h - 1] + 1), d[k - 1, h - 1] + cost);
                }
            }
            return d[n, m];
        }
    }
}
