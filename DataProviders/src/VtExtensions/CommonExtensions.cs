using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Text;

namespace VtExtensions
{
    /// <summary>
    /// Extension methods shared by the data layer, the view models and the program.
    /// </summary>
    public static class CommonExtensions
    {
        private const char PartSeparator = ';';

        /// <summary>
        /// Doubles every single quote, so the text can stand inside an SQL literal. UnEscape
        /// reverses it exactly. Null stays null.
        /// </summary>
        public static string Escape(this string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static string UnEscape(this string value)
        {
            return value == null ? null : value.Replace("''", "'");
        }

        /// <summary>
        /// The command text followed by its parameters, for the log.
        /// </summary>
        public static string CommandToString(this SQLiteCommand command)
        {
            var sb = new StringBuilder(command.CommandText);
            foreach (SQLiteParameter parameter in command.Parameters)
            {
                sb.AppendFormat("; {0} = {1}", parameter.ParameterName, parameter.Value ?? "NULL");
            }
            return sb.ToString();
        }

        /// <summary>
        /// "1;5;7" for [1, 5, 7]; an empty or null list gives "".
        /// </summary>
        public static string ToPartedString(this List<int> values)
        {
            return values == null ? "" : string.Join(PartSeparator.ToString(), values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        public static void AddRangeFromPartedString(this List<int> values, string partedString)
        {
            if (string.IsNullOrEmpty(partedString))
            {
                return;
            }
            values.AddRange(partedString.Split(new[] { PartSeparator }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => int.Parse(part, CultureInfo.InvariantCulture)));
        }

        public static DateTime BeginDay(this DateTime date)
        {
            return date.Date;
        }

        /// <summary>
        /// The last instant of the day.
        /// </summary>
        public static DateTime EndDay(this DateTime date)
        {
            return date.Date.AddDays(1).AddTicks(-1);
        }

        /// <summary>
        /// Weeks start on Monday.
        /// </summary>
        public static DateTime BeginWeek(this DateTime date)
        {
            return date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
        }

        public static DateTime EndWeek(this DateTime date)
        {
            return date.BeginWeek().AddDays(7).AddTicks(-1);
        }

        /// <summary>
        /// Rounds to the nearest ten (the completeness slider's step): 44 gives 40, 45 gives 50.
        /// </summary>
        public static int RoundOff(this int value)
        {
            return (int)Math.Round(value / 10.0, MidpointRounding.AwayFromZero) * 10;
        }
    }
}
