/*
 * Checks the production issue import end to end on a SQLite company database. xUnit builds a new
 * instance for each test, so the constructor creates a fresh database in a private temporary
 * folder, and Dispose deletes that folder along with the database. Tests write report files into
 * the folder and run the import through Import or through the example host's Main. They read the
 * booked rows back with Query, which flattens them into '|'-separated text so each result is
 * checked with one string comparison.
 */
using Fensanix.Foundation;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Sbo.Logex.Zenlator.Example;
using Fensanix.Sbo.Logex.Zenlator.Extensions.Interfacing;
using Microsoft.Data.Sqlite;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Xunit;

namespace Fensanix.Sbo.Logex.Zenlator.Tests
{
    /// <summary>
    /// The jobs of the production issue import, each on a fresh company database made from
    /// stubs/schema.sql and the sample rows of example/company.sql.
    /// </summary>
    public class SboProductionIssueInterfaceTests : IDisposable
    {
        /// <summary>
        /// Opening of a report for order 1001, up to the placement summary; each case appends a
        /// summary and the closing tags.
        /// </summary>
        private const string ORDER_1001 = "<r><itemInfo orderId='1001' /><PlacementSummary>";

        private readonly string m_folder = Directory.CreateTempSubdirectory().FullName;

        public SboProductionIssueInterfaceTests()
        {
            // Query opens the file in SQLite's default read-write-create mode, so this call
            // creates company.db; SboConnection opens only existing files and would fail if it
            // came first. The returned rows are ignored.
            Query(File.ReadAllText(Sample("schema.sql")) + File.ReadAllText(Sample("company.sql")));
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void GetFilesGivesTheReportsOfTheFolder()
        {
            foreach (string name in new string[] { "TR1.xml", "TR2.xml", "XR3.xml", "TR4.txt" })
            {
                File.WriteAllText(Path.Combine(m_folder, name), "");
            }

            string[] files = new SboProductionIssueInterface().GetFiles(m_folder);

            // Files come back in directory order, so they are sorted before the comparison.
            Array.Sort(files);
            // Only the .xml files whose names start with TR are expected; XR3.xml and TR4.txt are
            // left out.
            Assert.Equal(new string[] { Path.Combine(m_folder, "TR1.xml"), Path.Combine(m_folder, "TR2.xml") }, files);
        }

        [Fact]
        public void ImportBooksOneIssueLinePerSummaryFromStock()
        {
            // The capacitor is given by its bar code; the line is booked with its item code.
            string file = Path.Combine(m_folder, "TR1001.xml");
            File.WriteAllText(file, File.ReadAllText(Sample("TR1001.xml")).Replace("\"CAP-100N\"", "\"4012345000108\""));

            Import(file);

            // Two lines sit under one header with DocEntry 1, and LineNum is 0 and 1 in file
            // order. BaseType 202 is SboLinkDocumentType.ProductionOrder, and the second line's
            // null batch and best-before date show as empty fields.
            Assert.Equal("1|0|RES-10K|250|B2026-117|2027-06-30|RELEASED|LOC-A1|1|WH01|202|1|0\n1|1|CAP-100N|120|||RELEASED|LOC-B4|2|WH02|202|1|1\n",
                Query("SELECT DocEntry, LineNum, ItemCode, Quantity, BatchNumber, BestBeforeDate, QualityStatusCode, StorLocCode, LogUnitIdentKey, WhsCode, BaseType, BaseEntry, BaseLine FROM PMX_PRIS JOIN PMX_PRIL USING (DocEntry)"));
            // A successful import also leaves no inventory locks behind.
            Assert.Equal("0\n", Query("SELECT COUNT(*) FROM PMX_INLD"));
        }

        [Fact]
        public void ImportWithAZeroFirstLineBooksNothingButRemovesTheLocks()
        {
            string file = Path.Combine(m_folder, "TR1.xml");
            File.WriteAllText(file, ORDER_1001 + "<MaterialHandlerSummary totalPlaced='0'><Component partId='RES-10K' lotId='003870001230000011' /></MaterialHandlerSummary></PlacementSummary></r>");

            Import(file);

            // 0|0 means no issue header was written and every lock row is gone, even though the
            // only summary placed nothing.
            Assert.Equal("0|0\n", Query("SELECT (SELECT COUNT(*) FROM PMX_PRIS), (SELECT COUNT(*) FROM PMX_INLD)"));
        }

        [Theory]
        [InlineData(null, "The file '{0}' was not found.")]
        [InlineData("<r><PlacementSummary /></r>", "The header was not present in the file.")]
        [InlineData("<r><itemInfo /></r>", "The production order number was not present in the file.")]
        [InlineData("<r><itemInfo orderId='999' /></r>", "The production order number '999' is not known.")]
        [InlineData("<r><itemInfo orderId='1002' /></r>", "Production order 1002 is not released.")]
        [InlineData("<r><itemInfo orderId='1001' /></r>", "The are no lines list in the file.")]
        [InlineData(ORDER_1001 + "<MaterialHandlerSummary totalPlaced='5' /></PlacementSummary></r>", "There is no line in the line list.")]
        [InlineData(ORDER_1001 + "<MaterialHandlerSummary totalPlaced='5'><Component partId='NOPE' lotId='003870001230000011' /></MaterialHandlerSummary></PlacementSummary></r>", "The item code 'NOPE' is not known in line 1.")]
        [InlineData(ORDER_1001 + "<MaterialHandlerSummary><Component partId='RES-10K' lotId='003870001230000011' /></MaterialHandlerSummary></PlacementSummary></r>", "The quantity was not present in the file. The line nember is 1")]
        [InlineData(ORDER_1001 + "<MaterialHandlerSummary totalPlaced='5'><Component partId='CAP-100N' lotId='003870001230000011' /></MaterialHandlerSummary></PlacementSummary></r>", "The sscc '003870001230000011' of item 'CAP-100N' is not in stock on the production order in line 1.")]
        public void ImportRejectsABadReportAndBooksNothing(string report, string message)
        {
            string file = Path.Combine(m_folder, "TR1.xml");
            // With a null report no file is written, which gives the file-not-found case.
            if (report != null)
            {
                File.WriteAllText(file, report);
            }

            FensanixException exception = Assert.Throws<FensanixException>(() => Import(file));

            // Only the file-not-found message holds {0}, which the path fills; the other messages
            // pass through String.Format unchanged.
            Assert.Equal(String.Format(message, file), exception.Message);
            // A rejected report must leave no issue header in the database.
            Assert.Equal("0\n", Query("SELECT COUNT(*) FROM PMX_PRIS"));
        }

        [Fact]
        public void ExampleHostImportsEachReportOfTheFolder()
        {
            File.Copy(Sample("TR1001.xml"), Path.Combine(m_folder, "TR1001.xml"));
            File.WriteAllText(Path.Combine(m_folder, "TR0000.xml"), "<r />");
            // Console.Out is swapped for a StringWriter to capture Main's line for each file, and
            // it is restored in finally so that a failed assertion doesn't leave later output
            // redirected.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Main returns 0 even though TR0000.xml fails, because it catches and prints each
                // file's error and goes on to the next file.
                Assert.Equal(0, Program.Main(new string[] { Database, m_folder }));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("TR1001.xml: imported", output.ToString());
            Assert.Contains("TR0000.xml: The header was not present in the file.", output.ToString());
            // Only the two lines of TR1001.xml are booked; the failed report adds none.
            Assert.Equal("2\n", Query("SELECT COUNT(*) FROM PMX_PRIL"));
        }

        private string Database { get { return Path.Combine(m_folder, "company.db"); } }

        private static string Sample(string name)
        {
            // The sample SQL and report files are looked up in the test output folder.
            return Path.Combine(AppContext.BaseDirectory, name);
        }

        private void Import(string file)
        {
            using (SboConnection conn = new SboConnection(Database))
            {
                new SboProductionIssueInterface().ImportProductionIssue(file, conn, null);
            }
        }

        /// <summary>
        /// Runs the SQL on the company database and gives its rows, one a line, columns split by '|'.
        /// </summary>
        private string Query(string sql)
        {
            StringBuilder rows = new StringBuilder();
            // Pooling=False closes the file when the connection is disposed, so no pooled
            // connection keeps company.db open when Dispose deletes the folder.
            using (SqliteConnection conn = new SqliteConnection(String.Format("Data Source={0};Pooling=False", Database)))
            {
                conn.Open();
                SqliteCommand command = conn.CreateCommand();
                command.CommandText = sql;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Null columns print as empty text, since Convert.ToString gives an
                            // empty string for DBNull.
                            rows.Append(i > 0 ? "|" : "").Append(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                        }
                        rows.Append('\n');
                    }
                }
            }
            return rows.ToString();
        }
    }
}
