// Stand-in for the host's Fensanix.Foundation library: exceptions, error messages, convertors, logging
// and SQL text helpers, with only the members that the extension calls.
using System;
using System.Globalization;
using System.Text;

namespace Fensanix.Foundation
{
    /// <summary>
    /// An error that the host reports to the user with its message.
    /// </summary>
    public class FensanixException : Exception
    {
        public FensanixException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Messages for common errors.
    /// </summary>
    public static class FensanixErrors
    {
        public static string FileNotFound(Diagnostics.ILog log, string path)
        {
            return String.Format("The file '{0}' was not found.", path);
        }
    }
}

namespace Fensanix.Foundation.Convertors
{
    /// <summary>
    /// Converts values to Int32 with the invariant culture.
    /// </summary>
    public static class SystemInt32Convertor
    {
        /// <summary>
        /// Gives null for null or a value that is not a whole number.
        /// </summary>
        public static int? ObjectToIntOrNull(object value)
        {
            int result;
            return Int32.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (int?)null;
        }
    }

    /// <summary>
    /// Converts values to Double with the invariant culture.
    /// </summary>
    public static class SystemDoubleConvertor
    {
        /// <summary>
        /// Gives null for null or a value that is not a number.
        /// </summary>
        public static double? ObjectToDoubleOrNull(object value)
        {
            double result;
            return Double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : (double?)null;
        }
    }
}

namespace Fensanix.Foundation.Diagnostics
{
    /// <summary>
    /// A logger for one type.
    /// </summary>
    public interface ILog
    {
        void Error(Exception exception);
    }

    /// <summary>
    /// Hands out loggers that write to standard error.
    /// </summary>
    public static class LogProvider
    {
        public static ILog GetLogger(Type type)
        {
            return new ConsoleErrorLog(type.FullName);
        }

        private class ConsoleErrorLog : ILog
        {
            private readonly string m_name;

            public ConsoleErrorLog(string name)
            {
                m_name = name;
            }

            public void Error(Exception exception)
            {
                Console.Error.WriteLine(String.Format("ERROR {0}: {1}", m_name, exception.Message));
            }
        }
    }
}

namespace Fensanix.Foundation.Data.SqlClient
{
    /// <summary>
    /// Builds escaped SQL text. Names are quoted with brackets.
    /// </summary>
    public static class SqlCommandHelper
    {
        public static void AddTableColumnName(StringBuilder statement, string tableName, string columnName)
        {
            statement.Append(EscapeTableName(tableName)).Append('.').Append(EscapeTableName(columnName));
        }

        public static string EscapeTableName(string tableName)
        {
            return String.Format("[{0}]", tableName);
        }

        /// <summary>
        /// Gives a string in quotes with its quotes doubled, or a number formatted in the culture.
        /// </summary>
        public static string FormatAndEscapeColumnValue(object value, CultureInfo cultureInfo)
        {
            string text = value as string;
            return text != null ? String.Format("'{0}'", text.Replace("'", "''")) : Convert.ToString(value, cultureInfo);
        }
    }
}
