/*
 * Tests whether a string holds a number. IsLong and IsDouble need the text to match a digit
 * pattern and also parse into the target type, return false for null or empty input, and catch any
 * exception.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions; 
using System.Text.Json;
using System.Text.Json.Serialization; 
using CaldaVel.Entity;

namespace CaldaVel.Utils
{
    public class NumberUtil
    {
        public static bool IsInt(string value)
        {
            // Passes only if every character is a digit, so a leading minus such as "-5" fails and
            // no range check is made.
            if (value.All(char.IsDigit))
            {
                return true;
            }
            return false;
        }

        public static bool IsLong(string value)
        {
            var isLong = true;
            try
            {
                if (value == null || value.Length == 0)
                    return false;

                //判断是否为整数
                Regex rx = new Regex("^-?\\d+$");
                isLong = rx.IsMatch(value);

                // The pattern has no length limit, so "99999999999999999999" matches but fails to
                // parse, which makes the result false.
                if (!long.TryParse(value, out _))
                {
                    isLong = false;
                }
            }
            catch (Exception)
            {

            }
            return isLong;
        }

        public static bool IsDouble(string value)
        {
            var isDouble = true;
            try
            {
                if (value == null || value.Length == 0)
                    return false;

                //判断是否为小数
                Regex rx = new Regex("^-?\\d+[.]?\\d*$");
                // Allows an optional minus, digits, then an optional dot and more digits, so "3."
                // passes while ".5" and "1e5" fail.
                isDouble = rx.IsMatch(value);

                if (!double.TryParse(value, out _))
                {
                    isDouble = false;
                }
            }
            catch (Exception)
            {

            }
            return isDouble;
        }
    }
}
