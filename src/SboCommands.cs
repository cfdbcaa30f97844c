/*
 * Builds the SQL text for the two lookups the production issue import runs. Each statement is
 * assembled in a StringBuilder, with table and column names passed through the helper's escaping.
 * Filter values are formatted with the invariant culture and written into the text as literals,
 * not as parameters.
 */
using Fensanix.Foundation.Data.SqlClient;
using System.Globalization;
using System.Text;

namespace Fensanix.Sbo.Logex.Zenlator
{
    public static class SboCommands
    {
        /// <summary>
        /// Returns the production order header with the given document number, including DocEntry
        /// and Status, which the import reads.
        /// </summary>
        internal static string GetProductionOrderInfo(int docNum, CultureInfo dbCultureInfo)
        {
            StringBuilder statement = new StringBuilder();

            statement.Append("SELECT DISTINCT ");
            SqlCommandHelper.AddTableColumnName(statement, "OWOR", "DocEntry");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "OWOR", "DocNum");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "OWOR", "ItemCode");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "OWOR", "U_PMX_PLCD");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "OWOR", "Type");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_OSPL", "OutputLocationCode");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "OWOR", "Status");
            statement.Append("\r\n FROM ");
            statement.Append(SqlCommandHelper.EscapeTableName("OWOR"));
            // The LEFT JOIN keeps orders whose U_PMX_PLCD has no match in PMX_OSPL;
            // OutputLocationCode is null for them.
            statement.Append("\r\n LEFT JOIN ");
            statement.Append(SqlCommandHelper.EscapeTableName("PMX_OSPL"));
            statement.Append(" ON ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_OSPL", "Code");
            statement.Append(" = ");
            SqlCommandHelper.AddTableColumnName(statement, "OWOR", "U_PMX_PLCD");
            statement.Append("\r\n WHERE  ");
            SqlCommandHelper.AddTableColumnName(statement, "OWOR", "DocNum");
            statement.Append(" = ");
            // Invariant formatting keeps the number free of culture-specific digit grouping.
            statement.Append(SqlCommandHelper.FormatAndEscapeColumnValue(docNum, CultureInfo.InvariantCulture));

            return statement.ToString();
        }

        /// <summary>
        /// Returns stock rows for one SSCC and item, limited to items that appear on the lines of
        /// the order with the given DocEntry.
        /// </summary>
        internal static string GetSSCCInfo(int docEntry, string SSCC, string itemCode, CultureInfo dbCultureInfo)
        {
            StringBuilder statement = new StringBuilder();

            statement.Append("SELECT DISTINCT ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_INVT", "LogUnitIdentKey");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_INVT", "SSCC");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_INVT", "QualityStatusCode");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_INVT", "ItemCode");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_INVT", "StorLocCode");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_ITRI", "BatchNumber");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_ITRI", "BestBeforeDate");
            statement.Append(", ");
            SqlCommandHelper.AddTableColumnName(statement, "WOR1", "LineNum");
            statement.Append("\r\n FROM ");
            statement.Append(SqlCommandHelper.EscapeTableName("PMX_INVT"));
            // The inner join on item code drops stock whose item is on none of the order's lines,
            // so such an SSCC returns no row.
            statement.Append("\r\n JOIN ");
            statement.Append(SqlCommandHelper.EscapeTableName("WOR1"));
            statement.Append(" ON ");
            SqlCommandHelper.AddTableColumnName(statement, "WOR1", "ItemCode");
            statement.Append(" = ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_INVT", "ItemCode");
            // Stock without transactional info still returns a row, with BatchNumber and
            // BestBeforeDate null.
            statement.Append("\r\n LEFT JOIN ");
            statement.Append(SqlCommandHelper.EscapeTableName("PMX_ITRI"));
            statement.Append(" ON ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_ITRI", "InternalKey");
            statement.Append(" = ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_INVT", "ItemTransactionalInfoKey");
            statement.Append("\r\n WHERE  ");
            SqlCommandHelper.AddTableColumnName(statement, "WOR1", "DocEntry");
            statement.Append(" = ");
            statement.Append(SqlCommandHelper.FormatAndEscapeColumnValue(docEntry, CultureInfo.InvariantCulture));
            statement.Append("\r\n AND  ");
            SqlCommandHelper.AddTableColumnName(statement, "WOR1", "ItemCode");
            statement.Append(" = ");
            statement.Append(SqlCommandHelper.FormatAndEscapeColumnValue(itemCode, CultureInfo.InvariantCulture));
            statement.Append("\r\n AND  ");
            SqlCommandHelper.AddTableColumnName(statement, "PMX_INVT", "SSCC");
            statement.Append(" = ");
            // The SSCC is compared exactly; an empty string matches only stock whose SSCC is
            // empty.
            statement.Append(SqlCommandHelper.FormatAndEscapeColumnValue(SSCC, CultureInfo.InvariantCulture));

            return statement.ToString();
        }
    }
}
