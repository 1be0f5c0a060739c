/*
 * Formats outline numbers as letters or Roman numerals. The letter form maps a zero-based index to
 * one or two lowercase letters and returns null outside 0 to 676. The Roman form works by greedy
 * subtraction over a fixed table of values and throws for anything outside 1 to 3999999.
 */
using System;
using System.Text;

namespace MineTro.Data
{
    /// <summary>
    /// Contains various utility functions for formatting outline numbers
    /// </summary>
    static class OutlineNumberHelper
    {
        /// <summary>
        /// Converts to a basic Alphabetic presentation 0 is a, 1 is b etc. 
        /// Works up to a maximum of 676, anything outside that range returns null. 
        /// </summary>
        /// <param name="number">The number.</param>
        public static string ConvertNumberToLetters(int number)
        {
            StringBuilder builder = new StringBuilder();
            if (number < 0 || number > 676)
            {
                return null;
            }

            // Past 25, a leading letter counts whole blocks of 26: 26 gives "aa", 51 gives "az",
            // 52 gives "ba" and 676 gives "za".
            if (number >= 26)
            {
                builder.Append(Convert.ToChar(97 + (number / 26 - 1)));
            }
            // The last letter is the remainder modulo 26, so 0 gives "a", 25 gives "z" and 27
            // gives "ab".
            builder.Append(Convert.ToChar(97 + (number % 26)));
            return builder.ToString();
            
        }

        /// <summary>
        /// Converts to roman numerals.
        /// </summary>
        /// <param name="value">the number to Convert.</param>
        public static string ConvertToRomanNumerals(long value)
        {
            if (value < 1 || value > 3999999)
            {
                throw new ArgumentOutOfRangeException("value", value, "should be between 1 and 3999999");

            }

            // The capacity is only a starting size; the builder grows if the numeral comes out
            // longer.
            StringBuilder buffer = new StringBuilder(19 + 8); // 8 for the vincula

            // Each loop appends its symbol while the rest is at least its value, largest first, so
            // 1994 becomes M, CM, XC, IV, giving "MCMXCIV". From 4000 up, lowercase symbols stand
            // for thousandfold amounts (v 5000, x 10000, l 50000, c 100000, d 500000, m 1000000),
            // with "Mv" for 4000 and "Mx" for 9000, so 3999999 gives "mmmcmxcMxCMXCIX".
            while (value - 1000000 >= 0) { buffer.Append("m"); value -= 1000000; }
            while (value - 900000 >= 0) { buffer.Append("cm"); value -= 900000; }
            while (value - 500000 >= 0) { buffer.Append("d"); value -= 500000; }
            while (value - 400000 >= 0) { buffer.Append("cd"); value -= 400000; }
            while (value - 100000 >= 0) { buffer.Append("c"); value -= 100000; }
            while (value - 90000 >= 0) { buffer.Append("xc"); value -= 90000; }
            while (value - 50000 >= 0) { buffer.Append("l"); value -= 50000; }
            while (value - 40000 >= 0) { buffer.Append("xl"); value -= 40000; }
            while (value - 10000 >= 0) { buffer.Append("x"); value -= 10000; }
            while (value - 9000 >= 0) { buffer.Append("Mx"); value -= 9000; }
            while (value - 5000 >= 0) { buffer.Append("v"); value -= 5000; }
            while (value - 4000 >= 0) { buffer.Append("Mv"); value -= 4000; }
            while (value - 1000 >= 0) { buffer.Append("M"); value -= 1000; }
            while (value - 900 >= 0) { buffer.Append("CM"); value -= 900; }
            while (value - 500 >= 0) { buffer.Append("D"); value -= 500; }
            while (value - 400 >= 0) { buffer.Append("CD"); value -= 400; }
            while (value - 100 >= 0) { buffer.Append("C"); value -= 100; }
            while (value - 90 >= 0) { buffer.Append("XC"); value -= 90; }
            while (value - 50 >= 0) { buffer.Append("L"); value -= 50; }
            while (value - 40 >= 0) { buffer.Append("XL"); value -= 40; }
            while (value - 10 >= 0) { buffer.Append("X"); value -= 10; }
            while (value - 9 >= 0) { buffer.Append("IX"); value -= 9; }
            while (value - 5 >= 0) { buffer.Append("V"); value -= 5; }
            while (value - 4 >= 0) { buffer.Append("IV"); value -= 4; }
            while (value - 1 >= 0) { buffer.Append("I"); value -= 1; }

            return buffer.ToString();
        }
        
    }
}
