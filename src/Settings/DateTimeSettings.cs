/*
 * Holds process-wide date and date-time format strings, set by the static constructor to
 * month/day/year patterns with a 12-hour clock and AM/PM marker; any code may replace them at run
 * time.
 */
namespace Evrano.Common.Settings
{
    public static class DateTimeSettings
    {
        static DateTimeSettings()
        {
            DefaultDateFormat = "MM/dd/yyyy";
            DefaultDateTimeFormat = "MM/dd/yyyy hh:mm:ss tt";
            DataStorageInputDateFormat = "MM/dd/yyyy";
            DataStorageInputDateTimeFormat = "MM/dd/yyyy hh:mm:ss tt";
        }

        public static string DefaultDateFormat { get; set; }

        public static string DefaultDateTimeFormat { get; set; }

        public static string DataStorageInputDateFormat { get; set; }

        public static string DataStorageInputDateTimeFormat { get; set; }
    }
}
