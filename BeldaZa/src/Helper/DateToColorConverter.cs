/*
 * Picks a brush from user-setting colors by the weekday of an item's date, one setting per day.
 * Values that do not implement IHasDate get DependencyProperty.UnsetValue, so the binding falls
 * back to its own default. Each call builds a new SolidColorBrush from the stored color, so
 * changed settings show at the next conversion.
 */
using AlviMex;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BeldaZa.Helper
{
    public class DateToColorConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            DateTime dt;
            if (value is IHasDate ihd)
                dt = ihd.Date;
            else
                return System.Windows.DependencyProperty.UnsetValue;

            switch (dt.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return new SolidColorBrush(Properties.Settings.Default.ListGridColorsMonday);
                case DayOfWeek.Tuesday:
                    return new SolidColorBrush(Properties.Settings.Default.ListGridColorsTuesday);
                case DayOfWeek.Wednesday:
                    return new SolidColorBrush(Properties.Settings.Default.ListGridColorsWednesday);
                case DayOfWeek.Thursday:
                    return new SolidColorBrush(Properties.Settings.Default.ListGridColorsThursday);
                case DayOfWeek.Friday:
                    return new SolidColorBrush(Properties.Settings.Default.ListGridColorsFriday);
                case DayOfWeek.Saturday:
                    return new SolidColorBrush(Properties.Settings.Default.ListGridColorsSaturday);
                case DayOfWeek.Sunday:
                // Sunday shares the default branch, which only catches DayOfWeek values outside
                // the seven named days.
                default:
                    return new SolidColorBrush(Properties.Settings.Default.ListGridColorsSunday);
            }
        }

        /// <summary>
        /// Converting back throws, so bindings that use this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
