/*
 * Formats a byte count as a per-second rate for the "s" format. Any other format, or a value that
 * is not IConvertible, is formatted the ordinary way.
 */
namespace DogaRec.Class
{
    using System;

    /// <summary>
    /// "{0:s}" でバイト数を読みやすい速度 (例: "1.50 MB/s") にする
    /// </summary>
    public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (format != "s" || !(arg is IConvertible))
            {
                return arg is IFormattable f ? f.ToString(format, null) : arg?.ToString() ?? "";
            }
            var size = Convert.ToDouble(arg);
            var unit = 0;
            // Divides by 1024 until the value is under 1024 or the unit is TB. For example,
            // 1,572,864 becomes 1.5 and prints "1.50 MB/s".
            while (size >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString("0.00") + " " + Units[unit] + "/s";
        }
    }
}
