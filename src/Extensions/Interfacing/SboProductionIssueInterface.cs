/*
 * Imports a placement report XML file as a production issue on a released production order.
 * GetFiles picks the candidate files and ImportProductionIssue handles one of them. The import
 * reads the order number from the header, then checks the order through a database query. For each
 * material handler summary it resolves the first component's pallet in the order's stock and
 * builds an issue line. All lines are collected and checked before any document is created, so a
 * failing line means no issue is added. Any exception is logged and rethrown to the caller.
 */
using Fensanix.Foundation;
using Fensanix.Foundation.Convertors;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Convertors;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Sbo.Logex.Data;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Sbo.Logex.Data.DataObjects;
using Fensanix.Sbo.Logex.Data.Extensions.Interfacing;
using Fensanix.Sbo.Logex.Data.Providers;
using Fensanix.Sbo.Logex.Data.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Fensanix.Sbo.Logex.Zenlator.Extensions.Interfacing
{
    public class SboProductionIssueInterface : ISboProductionIssueInterface
    {
        private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool CustomFileProcessing { get { return false; } }

        public string[] GetFiles(string inputPath)
        {
            // Searches only the top level of inputPath, so report files in subfolders are not
            // returned; for example "TR0012.xml" matches and "XTR0012.xml" does not.
            return Directory.GetFiles(inputPath, "TR*.xml");
        }

        /// <summary>
        /// Loads the file at filePath, checks it, and adds one production issue to the company
        /// behind conn; the callback is not used here.
        /// </summary>
        public int ImportProductionIssue(string filePath, SboConnection conn, ISboProductionIssueInterfaceImportState callback)
        {
            // Never reassigned, so the method returns -1 when it succeeds.
            int currentCounter = -1;

            FileInfo primaryFile = new FileInfo(filePath);

            try
            {
                // Checking first raises a FileNotFound error rather than the load failure
                // XmlDocument would give for a missing path.
                if (!primaryFile.Exists)
                {
                    throw new FensanixException(FensanixErrors.FileNotFound(s_log, filePath));
                }

                XmlDocument placementReportDoc = new XmlDocument();
                placementReportDoc.Load(primaryFile.FullName);

                // Takes the first itemInfo element anywhere in the document; the XmlNodeList
                // indexer gives null when there is none, which the header check below turns into
                // an error.
                XmlNode productionHeader = placementReportDoc.GetElementsByTagName(Definitions.PRODUCTION_ISSUE_HEADER)[0];
                int productionOrderEntry;

                int? productionOrderDocNum = null;

                // Both providers are created once and reused for every line of the file.
                PmxItemAllConnectionsProvider itemProvider = new PmxItemAllConnectionsProvider(conn);
                PmxLogisticUnitIDProvider logisticUnitProvider = new PmxLogisticUnitIDProvider(conn);

                if (productionHeader != null)
                {
                    // If the header has no orderId attribute, this is null and the order number
                    // stays null, which the "not present" check below reports.
                    XmlNode productionOrderDocNumNode = productionHeader.Attributes[Definitions.PRODUCTION_ORDER_DOC_NUM];

                    // The attribute was looked up by this same name, so the case matches whenever
                    // the attribute exists; a missing attribute gives a null name and matches no
                    // case.
                    switch (productionOrderDocNumNode?.Name)
                    {
                        case Definitions.PRODUCTION_ORDER_DOC_NUM:
                            productionOrderDocNum = SystemInt32Convertor.ObjectToIntOrNull(productionOrderDocNumNode.InnerText);
                            break;
                    }
                }
                else
                {
                    throw new FensanixException("The header was not present in the file.");
                }

                if (!productionOrderDocNum.HasValue)
                {
                    throw new FensanixException("The production order number was not present in the file.");
                }

                // The file carries the document number (DocNum), and the query returns the
                // internal key (DocEntry) that the later steps need.
                string productionOrderInfoCommand = SboCommands.GetProductionOrderInfo(productionOrderDocNum.Value, conn.DbCultureInfo);

                using (var productionOrderInfoRecordset = SboRecordsetHelper.RunQuery(s_log, productionOrderInfoCommand, conn))
                {
                    // EoF straight after the query means no order has that document number.
                    if (productionOrderInfoRecordset.EoF)
                    {
                        throw new FensanixException(string.Format("The production order number '{0}' is not known.", productionOrderDocNum));
                    }
                    else
                    {
                        string productionOrderStatusCode = productionOrderInfoRecordset.GetTypedValue<string>("Status");

                        // Only a released order is accepted; the raw status column is mapped to
                        // the enum through the converter before it is compared.
                        if ((SboProductionOrderStatus)(new SboProductionOrderStatusConverter().ConvertColumnToBOProperty(productionOrderStatusCode)) != SboProductionOrderStatus.Released)
                        {
                            throw new FensanixException(string.Format("Production order {0} is not released.", productionOrderDocNum.Value));
                        }

                        // DocEntry is used for the stock query, for the base entry of every issue
                        // line and for the lock removal.
                        productionOrderEntry = productionOrderInfoRecordset.GetTypedValue<int>("DocEntry");
                    }
                }

                // Lines are gathered in memory so that every line is checked before the issue
                // document is built.
                List<DocumentLineInfo> convertedProductionLines = new List<DocumentLineInfo>();

                // One-based position of the summary being processed, used in error messages; any
                // failure throws, so it matches the summary's position in the file.
                int rowCounter = 1;

                XmlNode productionLines = placementReportDoc.GetElementsByTagName(Definitions.PRODUCTION_ISSUE_LINES)[0];

                if (productionLines != null)
                {
                    // The relative path selects only direct children of PlacementSummary; with
                    // none, the loop is skipped and no issue line is built.
                    var productionLineSummaries = productionLines.SelectNodes(Definitions.PRODUCTION_ISSUE_LINE_SUMMARY);

                    foreach (XmlNode lineNode in productionLineSummaries)
                    {
                        double? quantity = null;

                        // totalPlaced is required on every MaterialHandlerSummary. A missing
                        // attribute leaves the quantity null, which the quantity check further
                        // down reports.
                        quantity = SystemDoubleConvertor.ObjectToDoubleOrNull(lineNode.Attributes[Definitions.QUANTITY]?.InnerText);

                        var productionLineComponents = lineNode.SelectNodes(Definitions.PRODUCTION_ISSUE_LINE_COMPONENT);

                        // Only the first Component of each summary is used; any further components
                        // are ignored.
                        XmlNode productionLineComponentNode = productionLineComponents[0];

                        if (productionLineComponentNode != null)
                        {
                            DateTime? BBD = null;

                            string batchNumber = null;
                            string itemCode = null;
                            int? lineNum = null;
                            string locationCode = null;
                            string qualityCode = null;
                            string sscc = null;

                            // Only partId and lotId are read from the component; other attributes
                            // are skipped.
                            foreach (XmlAttribute attribute in productionLineComponentNode.Attributes)
                            {
                                switch (attribute.Name)
                                {
                                    case Definitions.ITEMCODE:
                                        itemCode = attribute.InnerText;
                                        break;
                                    case Definitions.SSCC:
                                        sscc = attribute.InnerText;
                                        break;
                                }
                            }

                            if (!quantity.HasValue)
                            {
                                throw new FensanixException(String.Format("The quantity was not present in the file. The line nember is {0}", rowCounter));
                            }

                            if (String.IsNullOrEmpty(itemCode))
                            {
                                throw new FensanixException(String.Format("The item code was not present in the file. The line nember is {0}", rowCounter));
                            }

                            // An empty lotId passes this check. It is then used in the stock query
                            // as an empty string, and the logistic unit lookup below is skipped
                            // for it.
                            if (sscc == null)
                            {
                                throw new FensanixException(String.Format("The sscc was not present in the file. The line nember is {0}", rowCounter));
                            }

                            // The item code is validated against the item master, and the master's
                            // ItemCode is used in the stock query and on the issue line.
                            PmxItemInfo itemInfo = itemProvider.GetItemInfo(itemCode);

                            if (itemInfo == null)
                            {
                                throw new FensanixException(String.Format("The item code '{0}' is not known in line {1}.", itemCode, rowCounter));
                            }

                            // Looks for stock on this pallet for the master item code, limited to
                            // items on the lines of this production order.
                            string ssccInfoCommand = SboCommands.GetSSCCInfo(productionOrderEntry, sscc, itemInfo.ItemCode, conn.DbCultureInfo);

                            using (var ssccInfoRecordset = SboRecordsetHelper.RunQuery(s_log, ssccInfoCommand, conn))
                            {
                                if (ssccInfoRecordset.EoF)
                                {
                                    // The pallet, or its item on the order, is not found in stock.
                                    throw new FensanixException(String.Format("The sscc '{0}' of item '{1}' is not in stock on the production order in line {2}.", sscc, itemCode, rowCounter));
                                }
                                else
                                {
                                    // If the item sits on more than one order line, the query can
                                    // return several rows, one per line number. The values are
                                    // read from the row the recordset is positioned on.
                                    batchNumber = ssccInfoRecordset.GetTypedValue<string>("BatchNumber");
                                    // The inner join on WOR1 supplies LineNum for every row found,
                                    // so the Value read below has a value after the EoF check.
                                    lineNum = ssccInfoRecordset.GetTypedValue<int?>("LineNum");
                                    // A null BestBeforeDate from the LEFT JOIN leaves BBD empty.
                                    BBD = ssccInfoRecordset.GetTypedValue<DateTime?>("BestBeforeDate");
                                    qualityCode = ssccInfoRecordset.GetTypedValue<string>("QualityStatusCode");
                                    locationCode = ssccInfoRecordset.GetTypedValue<string>("StorLocCode");
                                }
                            }

                            DocumentLineInfo documentLineInfo = new DocumentLineInfo();

                            // A blank batch number leaves BatchNumber1 unset on the line.
                            if (!String.IsNullOrEmpty(batchNumber))
                            {
                                documentLineInfo.BatchNumber1 = batchNumber;
                            }
                            if (BBD.HasValue)
                            {
                                documentLineInfo.BestBeforeDate = BBD;
                            }
                            documentLineInfo.ItemCode = itemInfo.ItemCode;
                            documentLineInfo.SSCC = sscc;

                            if (!String.IsNullOrEmpty(sscc))
                            {
                                // The logistic unit key is resolved separately from the stock row,
                                // through the provider built before the loop.
                                documentLineInfo.LogisticUnitIdentKey = logisticUnitProvider.GetLUIDBySSCC(sscc);
                            }

                            documentLineInfo.QualityStatusCode = qualityCode;
                            // The quantity from totalPlaced is used as is, with one unit per unit
                            // of measure, so 12 placed gives a line of 12.
                            documentLineInfo.Quantity = quantity.Value;
                            documentLineInfo.QuantityPerUom = 1;
                            documentLineInfo.StorageLocationCode = locationCode;
                            documentLineInfo.BaseEntry = productionOrderEntry;
                            // Links the issue line to the production order line found in the stock
                            // query.
                            documentLineInfo.BaseLine = lineNum.Value;
                            documentLineInfo.BaseType = SboLinkDocumentType.ProductionOrder;

                            // The warehouse is derived from the storage location of the stock row,
                            // through a provider created for each line.
                            PmxOseWarehouseInfo warehouseInfo = new PmxOseProvider(conn).GetPmxWarehouseInfo(documentLineInfo.StorageLocationCode);
                            documentLineInfo.WarehouseCode = warehouseInfo.SboWarehouseCode;

                            convertedProductionLines.Add(documentLineInfo);

                            rowCounter++;
                        }
                        else
                        {
                            throw new FensanixException("There is no line in the line list.");
                        }
                    }
                }
                else
                {
                    throw new FensanixException("The are no lines list in the file.");
                }

                PmxProductionIssueProvider productionIssueProvider = new PmxProductionIssueProvider(conn);

                using (PmxProductionIssue productionIssue = productionIssueProvider.GetNewBO())
                {
                    foreach (var documentLine in convertedProductionLines)
                    {
                        // Lines are added in file order, so the first line of the document comes
                        // from the first summary.
                        DocumentInfoHelper.AddDocumentLineInfoToBO<PmxProductionIssue, PmxProductionIssueLine>(documentLine, productionIssue, productionIssueProvider);
                    }

                    // Clears inventory locks based on this production order. This runs before the
                    // add and also when the document ends up not being added.
                    new PmxInventoryLockingDetailProvider(conn).RemoveInventoryLockingByBase(((int)SboLinkDocumentType.ProductionOrder).ToString(), new int[] { productionOrderEntry });

                    if (productionIssue.Lines.Count > 0)
                    {
                        if (productionIssue.Lines[0].Quantity > 0)
                        {
                            productionIssueProvider.AddBO(productionIssue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the same exception with its stack, after logging it.
                s_log.Error(ex);

                throw;
            }

            return currentCounter;
        }

        /// <summary>
        /// Names in the placement report: the itemInfo header with orderId, then PlacementSummary,
        /// whose MaterialHandlerSummary children carry totalPlaced and a Component with partId and
        /// lotId.
        /// </summary>
        private static class Definitions
        {
            public const string DATE_FORMAT = "yyyyMMdd";

            public const string PRODUCTION_ISSUE_HEADER = "itemInfo";
            public const string PRODUCTION_ORDER_DOC_NUM = "orderId";

            public const string PRODUCTION_ISSUE_LINES = "PlacementSummary";
            public const string PRODUCTION_ISSUE_LINE_SUMMARY = "MaterialHandlerSummary";
            public const string PRODUCTION_ISSUE_LINE_COMPONENT = "Component";
            public const string ITEMCODE = "partId";
            public const string LOCATIONCODE = "LocationCode";
            public const string PRODUCTION_ORDER_LINE = "ProductionOrderLine";
            public const string QUANTITY = "totalPlaced";
            public const string BATCH_NUMBER = "BatchNumber";
            public const string BBD = "BestBeforeDate";
            public const string SSCC = "lotId";

            public const string QUALITY_STATUS = "QualityStatus";
        }
    }
}
