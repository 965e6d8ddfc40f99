using System;
using System.Globalization;

namespace SoldeVex.ZentaRa.Product.HR.WebComponent.Util
{
    /// <summary>
    /// Converts between dates and the eight-character "yyyyMMdd" strings stored in the database.
    /// </summary>
    public static class Converter
    {
        public static string DatetimeToDateStrDB8(DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static DateTime DateStrDB8ToDatetime(string date)
        {
            return DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
