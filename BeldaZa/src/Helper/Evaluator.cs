using System;
using System.Data;
using System.Globalization;

namespace BeldaZa.Helper
{
    /// <summary>
    /// Evaluates simple arithmetic (+ - * / %, parentheses) typed with '.' as the decimal point.
    /// </summary>
    public static class Evaluator
    {
        /// <summary>
        /// Null, blank or unparsable input returns false and sets value to 0. Example: "2*(3+1)"
        /// gives 8.
        /// </summary>
        public static bool TryEvaluate(string expression, out decimal value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(expression))
                return false;
            try
            {
                // DataTable.Compute returns various numeric types; the invariant culture keeps the
                // conversion independent of the user's locale.
                value = Convert.ToDecimal(new DataTable().Compute(expression, null), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
