using System;
using System.Globalization;

namespace PelbeTix.Classes
{
    /// <summary>
    /// Conversion helpers
    /// </summary>
    public static class SystemTools
    {
        /// <summary>
        /// Convert a value to an integer
        /// </summary>
        /// <param name="value">value or text to convert</param>
        /// <returns>the whole number, or 0 for anything that is not one</returns>
        public static int ConvertInt(object value)
        {
            int result;
            return int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// Convert a value to a float
        /// </summary>
        /// <param name="value">value or text to convert</param>
        /// <returns>the number, or 0 for anything that is not one</returns>
        public static float ConvertFloat(object value)
        {
            float result;
            return float.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0f;
        }
    }
}
