// Stand-in for the host's Fensanix.Sbo.Logex.Data library: document data, business objects, providers
// on the company database and the interfaces of the interfacing service, with only the members that
// the extension calls.
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Sbo.Logex.Data.DataObjects;
using Fensanix.Sbo.Logex.Data.Providers;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Fensanix.Sbo.Logex.Data.DataObjects
{
    /// <summary>
    /// The data of one document line, before it is added to a business object.
    /// </summary>
    public class DocumentLineInfo
    {
        public string ItemCode { get; set; }
        public double Quantity { get; set; }
        public double QuantityPerUom { get; set; }
        public string BatchNumber1 { get; set; }
        public DateTime? BestBeforeDate { get; set; }
        public string QualityStatusCode { get; set; }
        public string StorageLocationCode { get; set; }
        public int? LogisticUnitIdentKey { get; set; }
        public string SSCC { get; set; }
        public string WarehouseCode { get; set; }
        public SboLinkDocumentType BaseType { get; set; }
        public int BaseEntry { get; set; }
        public int BaseLine { get; set; }
    }
}

namespace Fensanix.Sbo.Logex.Data.BusinessObjects
{
    /// <summary>
    /// A production issue: stock issued to a production order.
    /// </summary>
    public class PmxProductionIssue : IDisposable
    {
        private readonly List<PmxProductionIssueLine> m_lines = new List<PmxProductionIssueLine>();

        public List<PmxProductionIssueLine> Lines { get { return m_lines; } }

        /// <summary>
        /// Holds no resources in the stand-in.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class PmxProductionIssueLine : DocumentLineInfo
    {
    }

    public class PmxItemInfo
    {
        public string ItemCode { get; set; }
    }

    public class PmxOseWarehouseInfo
    {
        public string SboWarehouseCode { get; set; }
    }
}

namespace Fensanix.Sbo.Logex.Data.Providers
{
    /// <summary>
    /// Reads and writes business objects on the company database.
    /// </summary>
    public abstract class PmxProviderBase
    {
        protected PmxProviderBase(SboConnection conn)
        {
            Connection = conn;
        }

        protected SboConnection Connection { get; private set; }

        /// <summary>
        /// The first column of the first row, or null when there is none.
        /// </summary>
        protected object QueryValue(string commandText, params object[] values)
        {
            object value = Connection.CreateCommand(commandText, values).ExecuteScalar();
            return value is DBNull ? null : value;
        }
    }

    public class PmxItemAllConnectionsProvider : PmxProviderBase
    {
        public PmxItemAllConnectionsProvider(SboConnection conn)
            : base(conn)
        {
        }

        /// <summary>
        /// The item from the item master by its item code or bar code, or null when it is not there.
        /// </summary>
        public PmxItemInfo GetItemInfo(string itemCode)
        {
            object value = QueryValue("SELECT ItemCode FROM OITM WHERE ItemCode = $p0 OR CodeBars = $p0", itemCode);
            return value == null ? null : new PmxItemInfo { ItemCode = (string)value };
        }
    }

    public class PmxLogisticUnitIDProvider : PmxProviderBase
    {
        public PmxLogisticUnitIDProvider(SboConnection conn)
            : base(conn)
        {
        }

        /// <summary>
        /// The key of the logistic unit with this SSCC, or null when there is none.
        /// </summary>
        public int? GetLUIDBySSCC(string sscc)
        {
            object value = QueryValue("SELECT InternalKey FROM PMX_LUID WHERE SSCC = $p0", sscc);
            return value == null ? (int?)null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }

    public class PmxOseProvider : PmxProviderBase
    {
        public PmxOseProvider(SboConnection conn)
            : base(conn)
        {
        }

        /// <summary>
        /// The warehouse that the storage location lies in, or null when the location is not known.
        /// </summary>
        public PmxOseWarehouseInfo GetPmxWarehouseInfo(string storLocCode)
        {
            object value = QueryValue("SELECT WhsCode FROM PMX_STLC WHERE Code = $p0", storLocCode);
            return value == null ? null : new PmxOseWarehouseInfo { SboWarehouseCode = (string)value };
        }
    }

    public class PmxInventoryLockingDetailProvider : PmxProviderBase
    {
        public PmxInventoryLockingDetailProvider(SboConnection conn)
            : base(conn)
        {
        }

        /// <summary>
        /// Removes the inventory locks that the given base documents hold.
        /// </summary>
        public void RemoveInventoryLockingByBase(string baseType, int[] baseEntries)
        {
            foreach (int baseEntry in baseEntries)
            {
                Connection.CreateCommand("DELETE FROM PMX_INLD WHERE BaseType = $p0 AND BaseEntry = $p1", baseType, baseEntry).ExecuteNonQuery();
            }
        }
    }

    public class PmxProductionIssueProvider : PmxProviderBase
    {
        public PmxProductionIssueProvider(SboConnection conn)
            : base(conn)
        {
        }

        public PmxProductionIssue GetNewBO()
        {
            return new PmxProductionIssue();
        }

        /// <summary>
        /// Writes the issue and its lines in one transaction.
        /// </summary>
        public void AddBO(PmxProductionIssue issue)
        {
            using (SqliteTransaction transaction = Connection.BeginTransaction())
            {
                object docEntry = QueryValue("INSERT INTO PMX_PRIS DEFAULT VALUES RETURNING DocEntry");
                for (int i = 0; i < issue.Lines.Count; i++)
                {
                    PmxProductionIssueLine line = issue.Lines[i];
                    Connection.CreateCommand("INSERT INTO PMX_PRIL VALUES ($p0, $p1, $p2, $p3, $p4, $p5, $p6, $p7, $p8, $p9, $p10, $p11, $p12, $p13, $p14)",
                        docEntry, i, line.ItemCode, line.Quantity, line.QuantityPerUom, line.BatchNumber1,
                        line.BestBeforeDate.HasValue ? line.BestBeforeDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null,
                        line.QualityStatusCode, line.StorageLocationCode, line.LogisticUnitIdentKey, line.SSCC, line.WarehouseCode,
                        (int)line.BaseType, line.BaseEntry, line.BaseLine).ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }
    }
}

namespace Fensanix.Sbo.Logex.Data.Utilities
{
    /// <summary>
    /// Turns document data into business object lines.
    /// </summary>
    public static class DocumentInfoHelper
    {
        /// <summary>
        /// Adds a new line with the values of the info to the document's lines.
        /// </summary>
        public static void AddDocumentLineInfoToBO<TBO, TLine>(DocumentLineInfo info, TBO bo, PmxProductionIssueProvider provider)
            where TBO : PmxProductionIssue
            where TLine : PmxProductionIssueLine, new()
        {
            TLine line = new TLine();
            foreach (PropertyInfo property in typeof(DocumentLineInfo).GetProperties())
            {
                property.SetValue(line, property.GetValue(info));
            }
            bo.Lines.Add(line);
        }
    }
}

namespace Fensanix.Sbo.Logex.Data.Extensions.Interfacing
{
    /// <summary>
    /// The state of the interfacing service during an import; the host hands it in.
    /// </summary>
    public interface ISboProductionIssueInterfaceImportState
    {
    }

    /// <summary>
    /// An extension that imports production issues from files for the interfacing service.
    /// </summary>
    public interface ISboProductionIssueInterface
    {
        /// <summary>
        /// False leaves the discovery of the files to GetFiles.
        /// </summary>
        bool CustomFileProcessing { get; }

        string[] GetFiles(string inputPath);

        int ImportProductionIssue(string filePath, SboConnection conn, ISboProductionIssueInterfaceImportState callback);
    }
}
