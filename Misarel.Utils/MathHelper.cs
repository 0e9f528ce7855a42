namespace Misarel.Utils
{
    using System;

    public static class MathHelper
    {
        /// <summary>
        /// поситать количество единиц в числе
        /// </summary>
        public static int GetOneCount(this int x)
        {
            // Parallel bit count: sums bits in 2-, 4-, 8-bit fields, then folds bytes together;
            // 0xF0 gives 4. Negative inputs are counted on their two's-complement bits.
            x -= (x >> 1) & 0x55555555;
            x = (x & 0x33333333) + ((x >> 2) & 0x33333333);
            x = (x + (x >> 4)) & 0x0f0f0f0f;
            x += (x >> 8);
            x += (x >> 16);
            // The most a 32-bit count can be is 32, which fits in six bits.
            x &= 0x3f;
            return x;
        }

        /// <summary>
        /// Наибольший общий делитель.
        /// </summary>
        /// <param name="a">Первое число.</param>
        /// <param name="b">Второе число.</param>
        /// <returns>НОД(a,b).</returns>
        public static int GetNOD(this int a, int b)
        {
            a = Math.Abs(a);
            b = Math.Abs(b);

            while (a != 0 && b != 0)
            {
                // Euclid by remainders; it ends when one side is zero, and the other then holds
                // the result: 12 and 18 give 6.
                if (a >= b) a %= b; else b %= a;
            }

            // One of a and b is zero here, so the sum is the other; 0 and 0 give 0.
            return a + b;
        }

        /// <summary>
        /// Наименьшее общее крастное.
        /// </summary>
        /// <param name="a">Первое число.</param>
        /// <param name="b">Второе число.</param>
        /// <returns>НОК(a,b).</returns>
        public static int GetNOK(this int a, int b)
        {
            // Divided before multiplying, so only a result past int overflows; 0 and 0 give 0.
            var nod = GetNOD(a, b);
            return
                nod == 0 ? 0 : Math.Abs(a / nod * b);
        }
    }
}
