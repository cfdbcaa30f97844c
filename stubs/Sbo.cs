// Stand-in for the host's Fensanix.Foundation.Data.Sbo library: the company database connection, now
// on a SQLite file, its recordsets and the ERP's document codes, with only the members that the
// extension calls.
using Fensanix.Foundation.Diagnostics;
using Microsoft.Data.Sqlite;
using System;
using System.Globalization;

namespace Fensanix.Foundation.Data.Sbo
{
    /// <summary>
    /// Document types as the ERP links documents to each other.
    /// </summary>
    public enum SboLinkDocumentType
    {
        ProductionOrder = 202,
    }

    /// <summary>
    /// An open connection to the company database.
    /// </summary>
    public class SboConnection : IDisposable
    {
        private readonly SqliteConnection m_connection;

        /// <summary>
        /// Opens the company database file, which must exist.
        /// </summary>
        public SboConnection(string databaseFile)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = databaseFile;
            builder.Mode = SqliteOpenMode.ReadWrite;
            m_connection = new SqliteConnection(builder.ToString());
            m_connection.Open();
        }

        /// <summary>
        /// The culture that the database formats numbers and dates in.
        /// </summary>
        public CultureInfo DbCultureInfo { get { return CultureInfo.InvariantCulture; } }

        /// <summary>
        /// A command whose values are bound to the parameters $p0, $p1, ... in order.
        /// </summary>
        internal SqliteCommand CreateCommand(string commandText, params object[] values)
        {
            SqliteCommand command = m_connection.CreateCommand();
            command.CommandText = commandText;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        internal SqliteTransaction BeginTransaction()
        {
            return m_connection.BeginTransaction();
        }

        public void Dispose()
        {
            m_connection.Dispose();
        }
    }
}

namespace Fensanix.Foundation.Data.Sbo.BusinessObjects
{
    public enum SboProductionOrderStatus
    {
        Planned,
        Released,
        Closed,
        Cancelled,
    }
}

namespace Fensanix.Foundation.Data.Sbo.BusinessObjects.Convertors
{
    /// <summary>
    /// Converts the Status column of a production order to its SboProductionOrderStatus.
    /// </summary>
    public class SboProductionOrderStatusConverter
    {
        public object ConvertColumnToBOProperty(object columnValue)
        {
            switch (columnValue as string)
            {
                case "P":
                    return SboProductionOrderStatus.Planned;
                case "R":
                    return SboProductionOrderStatus.Released;
                case "L":
                    return SboProductionOrderStatus.Closed;
                case "C":
                    return SboProductionOrderStatus.Cancelled;
                default:
                    throw new FensanixException(String.Format("The production order status '{0}' is not known.", columnValue));
            }
        }
    }
}

namespace Fensanix.Foundation.Data.Sbo.Utilities
{
    /// <summary>
    /// Runs queries on the company database.
    /// </summary>
    public static class SboRecordsetHelper
    {
        /// <summary>
        /// Runs the query and gives a recordset on its first row.
        /// </summary>
        public static SboRecordset RunQuery(ILog log, string query, SboConnection conn)
        {
            return new SboRecordset(conn.CreateCommand(query).ExecuteReader());
        }
    }

    /// <summary>
    /// The rows of a query, positioned on the first.
    /// </summary>
    public class SboRecordset : IDisposable
    {
        private readonly SqliteDataReader m_reader;

        internal SboRecordset(SqliteDataReader reader)
        {
            m_reader = reader;
            EoF = !reader.Read();
        }

        /// <summary>
        /// True when there is no current row.
        /// </summary>
        public bool EoF { get; private set; }

        /// <summary>
        /// The column of the current row as T; a null column gives default(T).
        /// </summary>
        public T GetTypedValue<T>(string columnName)
        {
            object value = m_reader[columnName];
            if (value is DBNull)
            {
                return default(T);
            }
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            m_reader.Dispose();
        }
    }
}
