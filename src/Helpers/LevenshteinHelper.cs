/*
 * Computes an edit distance counting insertions, deletions and substitutions, plus swaps of two
 * adjacent characters.
 */
using System;
using System.Linq;

namespace Valmedex.Corelib.Helpers
{
    public class LevenshteinHelper
    {
        public static int EditDistance(string original, string modified)
        {
            // Equal strings, including two nulls, return 0. If only one string is null, the Length
            // read below throws.
            if (original == modified)
            {
                return 0;
            }

            int lengthA = original.Length;
            int lengthB = modified.Length;
            if (lengthA == 0 || lengthB == 0)
            {
                return lengthA == 0 ? lengthB : lengthA;
            }

            int[,] matrix = new int[lengthA + 1, lengthB + 1];
            // Row 0 is filled during the first pass of the outer loop (i == 1), and matrix[0,0]
            // keeps its default 0.
            for (int i = 1; i <= lengthA; i++)
            {
                matrix[i, 0] = i;
                for (int j = 1; j <= lengthB; j++)
                {
                    int cost = modified[j - 1] == original[i - 1] ? 0 : 1;
                    if (i == 1)
                    {
                        matrix[0, j] = j;
                    }

                    matrix[i, j] = new[]
                    {
                        matrix[i - 1, j] + 1,
                        matrix[i, j - 1] + 1,
                        matrix[i - 1, j - 1] + cost
                    }.Min();
                    // This checks for a swap of two adjacent characters. For "ab" against "ba" at
                    // i = j = 2, cost is 1 and matrix[0,0] is 0, so the result is 1 instead of the
                    // plain substitution distance of 2.
                    if (i > 1 && j > 1 && original[i - 1] == modified[j - 2] && original[i - 2] == modified[j - 1])
                    {
                        matrix[i, j] = Math.Min(matrix[i, j], matrix[i - 2, j - 2] + cost);
                    }
                }
            }

            return matrix[lengthA, lengthB];
        }
    }
}
