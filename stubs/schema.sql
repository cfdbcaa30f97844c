-- Stand-in for the company database: the tables and columns that the extension's SQL
-- (src/SboCommands.cs) and the stand-in providers (stubs/Logex.cs) use. Dates are ISO text.
-- Items with their bar code, which a report may give in place of the item code.
CREATE TABLE OITM (ItemCode TEXT PRIMARY KEY, CodeBars TEXT);
CREATE TABLE OWOR (DocEntry INTEGER PRIMARY KEY, DocNum INTEGER NOT NULL UNIQUE, ItemCode TEXT, U_PMX_PLCD TEXT, Type TEXT, Status TEXT NOT NULL);
CREATE TABLE WOR1 (DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ItemCode TEXT NOT NULL, PRIMARY KEY (DocEntry, LineNum));
CREATE TABLE PMX_OSPL (Code TEXT PRIMARY KEY, OutputLocationCode TEXT);
CREATE TABLE PMX_ITRI (InternalKey INTEGER PRIMARY KEY, BatchNumber TEXT, BestBeforeDate TEXT);
CREATE TABLE PMX_INVT (LogUnitIdentKey INTEGER, SSCC TEXT, QualityStatusCode TEXT, ItemCode TEXT NOT NULL, StorLocCode TEXT NOT NULL, ItemTransactionalInfoKey INTEGER);
-- Logistic units by SSCC.
CREATE TABLE PMX_LUID (InternalKey INTEGER PRIMARY KEY, SSCC TEXT NOT NULL UNIQUE);
-- Storage locations and the warehouse that each lies in.
CREATE TABLE PMX_STLC (Code TEXT PRIMARY KEY, WhsCode TEXT NOT NULL);
-- Inventory locks by the base document that holds them.
CREATE TABLE PMX_INLD (BaseType TEXT NOT NULL, BaseEntry INTEGER NOT NULL);
-- Booked production issues and their lines.
CREATE TABLE PMX_PRIS (DocEntry INTEGER PRIMARY KEY AUTOINCREMENT);
CREATE TABLE PMX_PRIL (DocEntry INTEGER NOT NULL REFERENCES PMX_PRIS, LineNum INTEGER NOT NULL, ItemCode TEXT NOT NULL, Quantity REAL NOT NULL, QuantityPerUom REAL,
    BatchNumber TEXT, BestBeforeDate TEXT, QualityStatusCode TEXT, StorLocCode TEXT, LogUnitIdentKey INTEGER, SSCC TEXT, WhsCode TEXT,
    BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, PRIMARY KEY (DocEntry, LineNum));
