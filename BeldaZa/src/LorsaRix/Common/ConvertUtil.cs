using System;
using System.Globalization;

namespace LorsaRix.Common
{
    /// <summary>
    /// Lenient conversions: null or invalid input gives the type's empty value.
    /// </summary>
    static class ConvertUtil
    {
        public static DateTime cDate(object value)
        {
            if (value is DateTime d)
                return d;
            return DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : DateTime.MinValue;
        }

        public static int cInt(object value)
        {
            try
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
