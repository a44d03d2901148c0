/*
 * WPF one-way converter that picks a localized header: the plain resource for a null, non-string
 * or empty value, otherwise a filter-specific template with its %filter% placeholder replaced by
 * the value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using App.Properties;
using ExtractCore.Utility;
using App.WebService;

namespace App
{
    [ValueConversion(typeof(string), typeof(string))]
    public sealed class FilterTypeToGroupHeaderConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return ResourceManager.GetResourceString("inbox_list_no_reports_header");
            }
            var filterType = value as string;
            if (string.IsNullOrEmpty(filterType))
            {
                return ResourceManager.GetResourceString("inbox_list_no_reports_header");
            }
            // E.g. the value "Urgent" replaces every %filter% in the template with Urgent.
            return ResourceManager.GetResourceString("inbox_list_no_reports_header_filter").Replace("%filter%", filterType);
        }

        /// <summary>
        /// Only one-way binding is supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
