/*
 * Exercises SQLQueryProcessor's database jobs on the fixture's database: schema reads, opening
 * connections, creating and altering tables, text replacement, batch updates, dynamic SQL, stored
 * procedures and the table cache. Each test gets a processor from m_StandIn.NewProcessor or builds
 * one with the fixture's tenant. It runs a job, then checks both the returned OMError and the
 * statement text the server recorded. ReceivedSince compares only what was sent after a count
 * taken from ReceivedStatements, so a test must read that count just before the call it checks.
 * The Collection attribute keeps these tests from running in parallel with QueryProcessorTests,
 * which shares the same fixture.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Caching;
using System.Xml;
using Welbeza;
using Welbeza.DataAccessLayer;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The jobs that run on the database, against the SQL Server stand-in.</summary>
    [Collection("StandIn")]
    public class DatabaseJobTests
    {
        /// <summary>
        /// Shared fixture giving the connection string, ready processors, a Run helper for direct
        /// SQL and the server's log of received statements.
        /// </summary>
        private readonly StandInFixture m_StandIn;

        public DatabaseJobTests(StandInFixture StandIn)
        {
            m_StandIn = StandIn;
        }

        /// <summary>
        /// Builds the type XML that CreateTable and UpdateTable read; TABLENAME and TYPENAME both
        /// take TableName, and Fields is pasted into FIELDCOLLECTION as raw XML.
        /// </summary>
        private static string Type(string TableName, string Fields)
        {
            return "<TYPE><TABLENAME>" + TableName + "</TABLENAME><TYPENAME>" + TableName + "</TYPENAME><FIELDCOLLECTION>" + Fields + "</FIELDCOLLECTION></TYPE>";
        }

        /// <summary>
        /// Builds one FIELD with size 20 that is not mandatory; Extra goes inside the opening tag,
        /// so callers pass attribute text with a leading space, such as " OperationType='NEW'".
        /// </summary>
        private static string Field(string Name, string FieldType, string Extra = "")
        {
            return "<FIELD" + Extra + "><FIELDNAME>" + Name + "</FIELDNAME><FIELDTYPE>" + FieldType + "</FIELDTYPE><FIELDSIZE>20</FIELDSIZE><ISMANDATORY>FALSE</ISMANDATORY></FIELD>";
        }

        /// <summary>What reached the stand-in since Count statements.</summary>
        private string ReceivedSince(int Count)
        {
            // Skips the first Count logged statements, joins the rest with " | " and passes the
            // result through SqlText.Squeeze before it is compared.
            return SqlText.Squeeze(string.Join(" | ", m_StandIn.Server.ReceivedStatements.Skip(Count)));
        }

        [Fact]
        public void SchemaReadsFindRelationshipsAndFields()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            XmlNode relationship = null;

            // ReadByRelationShipNameEx returns null on success and fills relationship through the
            // ref argument; an unknown name gives RelationShipNameNotFound instead of throwing.
            Assert.Null(processor.ReadByRelationShipNameEx("HASNOTE", ref relationship));
            Assert.Equal("FACET", relationship.SelectSingleNode("CONTAINSTYPE").InnerText);
            Assert.Equal("20", relationship.SelectSingleNode("CONTAINSTYPEID").InnerText);
            Assert.Equal(OMErrorCodes.RelationShipNameNotFound, processor.ReadByRelationShipNameEx("NOPE", ref relationship).ErrorCode);

            // The SortedList is keyed by field name, so keys come back sorted, and each value is
            // the field type; a table with no schema rows gives null.
            SortedList fields = processor.GetListOfFieldsFromSchema("ALENT_PART");
            Assert.Equal(new[] { "PARTID", "PNAME" }, fields.Keys.Cast<string>());
            Assert.Equal("STRING", fields["PNAME"]);
            Assert.Null(processor.GetListOfFieldsFromSchema("NOPE"));
            // The search joins accept association rows with no relationship type.
            m_StandIn.Run("INSERT INTO ALOM_ASSOENTITYFACET VALUES (1, 1, 10, 1, 20, 0, NULL)");
        }

        [Fact]
        public void DatabaseOpensWithOrWithoutATransaction()
        {
            var processor = new SQLQueryProcessor { TenantName = StandInFixture.Tenant, OMDataManager = new DataManager(StandInFixture.Tenant) };
            // Without the second argument the connection is opened and no transaction is started.
            processor.InitializeDatabaseSetup(m_StandIn.ConnectionString);
            Assert.Equal(ConnectionState.Open, processor.ConnectionObj.State);
            Assert.Null(processor.TransactionObj);
            // Calling it again on the same processor with the trailing semicolon trimmed still
            // leaves an open connection.
            processor.InitializeDatabaseSetup(m_StandIn.ConnectionString.TrimEnd(';'));
            Assert.Equal(ConnectionState.Open, processor.ConnectionObj.State);

            // With true a transaction is started and CreateTable runs inside it, so rolling it
            // back removes the table and the later SELECT throws.
            processor.InitializeDatabaseSetup(m_StandIn.ConnectionString, true);
            Assert.Null(processor.CreateTable(Type("ROLLEDBACK", Field("ID", "BIGINT"))));
            processor.TransactionObj.Rollback();
            Assert.Throws<SqlException>(() => m_StandIn.Run("SELECT COUNT(*) FROM ROLLEDBACK"));

            // Port 0 lets the OS pick a free loopback port; once the listener stops, nothing
            // listens there, so the connect fails within the two-second timeout and the
            // SqlException reaches the caller rather than an OMError.
            var unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            Assert.Throws<SqlException>(() => processor.InitializeDatabaseSetup("Data Source=127.0.0.1," + port + ";Connect Timeout=2;"));
        }

        [Fact]
        public void CreateTableMakesTheTable()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            // The insert below names PRICE_C and PRICE_A, so the CURRENCY field becomes those two
            // columns.
            string gizmo = Type("GIZMO", Field("GIZMOID", "BIGINT") + Field("NAME", "STRING") + Field("PRICE", "CURRENCY") + Field("DOC", "XML"));

            Assert.Null(processor.CreateTable(gizmo));
            m_StandIn.Run("INSERT INTO GIZMO (GIZMOID, NAME, PRICE_C, PRICE_A) VALUES (1, 'g', 'EUR', 2.5)");
            Assert.Equal(1, m_StandIn.Run("SELECT COUNT(*) FROM GIZMO"));
            // A second CreateTable for a table that now exists comes back as QueryFailed rather
            // than an exception.
            Assert.Equal(OMErrorCodes.QueryFailed, processor.CreateTable(gizmo).ErrorCode);
        }

        [Fact]
        public void UpdateTableAddsAndDropsFieldsAndForgetsTheTable()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            // Creates GADGET directly with two rows and adds three schema rows under object type
            // 30: the BIGINT key and the XML fields DOC and MEMO that UpdateTable later deletes.
            m_StandIn.Run("CREATE TABLE GADGET (GADGETID BIGINT NOT NULL PRIMARY KEY, LABEL NVARCHAR(20) NULL); INSERT INTO GADGET VALUES (1, 'a'), (2, 'b');"
                + " INSERT INTO ALOM_SCHEMA (SCHEMAID, OBJECTTYPEID, TABLENAME, FIELDNAME, FIELDTYPE, ISPRIMARYKEY) VALUES (50, 30, 'GADGET', 'GADGETID', 'BIGINT', 'TRUE'),"
                + " (51, 30, 'GADGET', 'DOC', 'XML', 'FALSE'), (52, 30, 'GADGET', 'MEMO', 'XML', 'FALSE')");
            // Loads GADGET into MemoryCache under the tenant-prefixed key TESTS_GADGET, which
            // UpdateTable must evict.
            processor.InitializeCache(m_StandIn.ConnectionString, new[] { "GADGET" });
            Assert.NotNull(MemoryCache.Default["TESTS_GADGET"]);
            // Stores an XML document for row 2's DOC field as a file under the installation
            // directory, by tenant, table, field and key.
            Assert.Null(processor.OMDataManager.XMLRepository.Save("GADGET", 2, "DOC", "<DOC/>"));
            string storedXml = Path.Combine(ALCommon.GetInstallationDir(), "XMLREPOSITORY", "TESTS", "GADGET", "DOC", "2.xml");
            Assert.True(File.Exists(storedXml));

            // One call adds COLOR and drops LABEL, DOC and MEMO; afterwards the new column takes
            // values, LABEL is gone, DOC's stored file is deleted and the cached table is evicted.
            Assert.Null(processor.UpdateTable(Type("GADGET", Field("COLOR", "STRING", " OperationType='NEW'") + Field("LABEL", "STRING", " OperationType='DELETE'")
                + Field("DOC", "XML", " OperationType='DELETE'") + Field("MEMO", "XML", " OperationType='DELETE'"))));
            Assert.Equal("red", m_StandIn.Run("UPDATE GADGET SET COLOR = 'red'; SELECT COLOR FROM GADGET WHERE GADGETID = 2"));
            Assert.Throws<SqlException>(() => m_StandIn.Run("SELECT LABEL FROM GADGET"));
            Assert.False(File.Exists(storedXml));
            Assert.Null(MemoryCache.Default["TESTS_GADGET"]);

            int before = m_StandIn.Server.ReceivedStatements.Count;
            // With a database name as the second argument, UpdateTable sends use [name] before and
            // after the statement; MODIFY takes its NVARCHAR (20) size from FIELDSIZE, and the
            // failing ALTER comes back as QueryFailed.
            OMError error = processor.UpdateTable(Type("GADGET", Field("COLOR", "STRING", " OperationType='MODIFY'")), "WELBEZA");
            Assert.Equal(OMErrorCodes.QueryFailed, error.ErrorCode);
            Assert.Equal("use [WELBEZA] | ALTER TABLE GADGET ALTER COLUMN COLOR NVARCHAR (20) NULL | use [WELBEZA]", ReceivedSince(before).Trim());

            // A BOOLEAN field needs no size and ISMANDATORY may be left out, as CreateTable takes them.
            Assert.Null(processor.UpdateTable(Type("GADGET", "<FIELD OperationType='NEW'><FIELDNAME>ACTIVE</FIELDNAME><FIELDTYPE>BOOLEAN</FIELDTYPE></FIELD>")));
            Assert.Equal("y", m_StandIn.Run("UPDATE GADGET SET ACTIVE = 'y'; SELECT ACTIVE FROM GADGET WHERE GADGETID = 1"));
            before = m_StandIn.Server.ReceivedStatements.Count;
            // The MODIFY text shows that BOOLEAN maps to NVARCHAR (1), which is why ACTIVE could
            // hold 'y' above.
            Assert.Equal(OMErrorCodes.QueryFailed, processor.UpdateTable(Type("GADGET", "<FIELD OperationType='MODIFY'><FIELDNAME>ACTIVE</FIELDNAME><FIELDTYPE>BOOLEAN</FIELDTYPE></FIELD>")).ErrorCode);
            Assert.Equal("ALTER TABLE GADGET ALTER COLUMN ACTIVE NVARCHAR (1) NULL", ReceivedSince(before).Trim());
            // A currency field is added as NULL columns, as every other field is, so a table with rows takes it.
            before = m_StandIn.Server.ReceivedStatements.Count;
            // The result is not checked, only the text: PRICE_C is NVARCHAR (25) and PRICE_A is
            // MONEY, and ISMANDATORY TRUE does not make either NOT NULL.
            processor.UpdateTable(Type("GADGET", "<FIELD OperationType='NEW'><FIELDNAME>PRICE</FIELDNAME><FIELDTYPE>CURRENCY</FIELDTYPE><ISMANDATORY>TRUE</ISMANDATORY></FIELD>"));
            Assert.Equal("ALTER TABLE [GADGET] ADD [PRICE_C] NVARCHAR (25)NULL,[PRICE_A] MONEY NULL", ReceivedSince(before).Trim());
            // A table whose schema names no primary key has no stored XML to remove.
            Assert.Null(processor.UpdateTable(Type("GADGET2", Field("DOC", "XML", " OperationType='DELETE'"))));
        }

        [Fact]
        public void ReplaceSendsOneUpdatePerField()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            int before = m_StandIn.Server.ReceivedStatements.Count;

            // One update per FIELD of each TABLE: % in the search text is wrapped as [%] so
            // PATINDEX matches it literally, the quote in it's is doubled, and LEN('50%') sets
            // where the tail resumes. For 'x50%y' PATINDEX gives 2, so 'x' + 'it''s' + SUBSTRING
            // from 2+3, 'y', is kept.
            OMError error = processor.Replace("50%", "it's", "<ROOT><TABLE Name='ALENT_ITEM'><FIELD>NAME</FIELD></TABLE><TABLE Name='ALENT_PART'><FIELD>PNAME</FIELD></TABLE></ROOT>");
            // The run ends in QueryFailed carrying a message that mentions PATINDEX, but the
            // statements were already logged and can be checked.
            Assert.Equal(OMErrorCodes.QueryFailed, error.ErrorCode);
            Assert.Contains("PATINDEX", error.ErrorMessage);
            string sent = ReceivedSince(before);
            Assert.Contains("update [ALENT_ITEM] set [NAME] = SUBSTRING([NAME],1,PATINDEX('%50[%]%',[NAME]) - 1) + 'it''s' + SUBSTRING([NAME],PATINDEX('%50[%]%',[NAME]) + LEN('50%')) where PATINDEX('%50[%]%',[NAME]) > 0;", sent);
            Assert.Contains("update [ALENT_PART] set [PNAME] =", sent);
            // With no TABLE elements the call returns null.
            Assert.Null(processor.Replace("a", "b", "<ROOT/>"));
        }

        [Fact]
        public void BatchUpdateChecksAccessBeforeUpdating()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            // Filters ITEMID IN (1,2) and NAME STARTSWITH Wid; NOTES is an XML field, so only NAME
            // follows SET in the update.
            var input = new BatchUpdateInputParam
            {
                TableName = "ALENT_ITEM", PrimaryKeyName = "ITEMID", ObjectTypeName = "ITEM", UserID = "5", GroupIDs = "6,7", AccessCheckRequired = true,
                ObjectTypeInfoXML = Type("ALENT_ITEM", Field("ITEMID", "BIGINT") + Field("NAME", "STRING") + Field("NOTES", "XML")),
                InputXML = "<ITEM><NAME>Renamed</NAME><NOTES><N/></NOTES></ITEM>",
                FilterListXML = "<FILTERLIST><FILTER><EXPRESSION>ITEMID</EXPRESSION><OPERATOR>IN</OPERATOR><EXPRESSIONVALUE>(1,2)</EXPRESSIONVALUE></FILTER>"
                    + "<FILTER><EXPRESSION>NAME</EXPRESSION><OPERATOR>STARTSWITH</OPERATOR><EXPRESSIONVALUE>Wid</EXPRESSIONVALUE></FILTER></FILTERLIST>"
            };
            BatchUpdateOutputParam output;
            int before = m_StandIn.Server.ReceivedStatements.Count;

            // With the access check, @TEOBJECT gets the IN ids intersected with rows matching the
            // other filters, ids are kept where accessor 5, 6 or 7 holds a privilege of at least
            // 3, the update joins @TEAUTHEVERYONEUSER, and allowed and denied ids are read back.
            Assert.Equal(OMErrorCodes.QueryFailed, processor.UpdateRecords(input, out output).ErrorCode);
            string sent = ReceivedSince(before);
            Assert.Contains("INSERT INTO @TEOBJECT (FILTEREDOBJID) ( SELECT 1 UNION ALL SELECT 2) INTERSECT SELECT ALENT_ITEM.ITEMID FROM ALENT_ITEM WHERE ([NAME] LIKE @PARAM", sent);
            Assert.Contains("AND AUTH.ACCESSORID IN (5,6,7) GROUP BY TEO.FILTEREDOBJID HAVING MAX(AUTH.PRIVILEGEVALUE) >= 3", sent);
            Assert.Matches(@"UPDATE ALENT_ITEM SET \[NAME\] = @PARAM\d+ FROM ALENT_ITEM JOIN @TEAUTHEVERYONEUSER TEAUTH ON ALENT_ITEM.ITEMID = TEAUTH.FILTEREDOBJID WHERE 0 IN", sent);
            Assert.Contains("SELECT TE.ACCESSALLOWEDID,TE.ACCESSDENIEDID FROM @TEACCESSALLOWED_DENIED AS TE", sent);

            input.AccessCheckRequired = false;
            before = m_StandIn.Server.ReceivedStatements.Count;
            // Without the check the update joins @TEOBJECT directly and every filtered id is
            // returned as ACCESSALLOWEDID.
            Assert.Equal(OMErrorCodes.QueryFailed, processor.UpdateRecords(input, out output).ErrorCode);
            Assert.Matches(@"UPDATE ALENT_ITEM SET \[NAME\] = @PARAM\d+ FROM ALENT_ITEM JOIN @TEOBJECT TEAUTH ON ALENT_ITEM.ITEMID = TEAUTH.FILTEREDOBJID SELECT TE.FILTEREDOBJID AS ACCESSALLOWEDID", ReceivedSince(before));

            input.AccessCheckRequired = true;
            input.UserID = "5 OR 1=1";
            // A UserID that is not a plain number is refused with PREPAREDYNAMICSTRUCTUREQUERY.
            Assert.Equal(OMErrorCodes.PREPAREDYNAMICSTRUCTUREQUERY, processor.UpdateRecords(input, out output).ErrorCode);

            // 1001 ids go in chunks of 1000, cut after the 1000th id even where its text stands inside an earlier id.
            string ids = "15," + string.Join(",", Enumerable.Range(1000, 998)) + ",5,2000";
            input.AccessCheckRequired = false;
            input.FilterListXML = "<FILTERLIST><FILTER><EXPRESSION>ITEMID</EXPRESSION><OPERATOR>IN</OPERATOR><EXPRESSIONVALUE>(" + ids + ")</EXPRESSIONVALUE></FILTER></FILTERLIST>";
            before = m_StandIn.Server.ReceivedStatements.Count;
            processor.UpdateRecords(input, out output);
            sent = ReceivedSince(before);
            // Each chunk is one INSERT of UNION ALL selects, and the UPDATE follows the last
            // chunk.
            Assert.Contains("INSERT INTO @TEOBJECT (FILTEREDOBJID) SELECT 15 UNION ALL SELECT 1000 UNION ALL", sent);
            Assert.Contains("UNION ALL SELECT 1997 UNION ALL SELECT 5 INSERT INTO @TEOBJECT (FILTEREDOBJID) SELECT 2000 UPDATE", sent);
        }

        [Fact]
        public void DynamicSqlReturnsAValueOrADataSet()
        {
            var processor = new SQLQueryProcessor { TenantName = StandInFixture.Tenant };
            object count = null;
            DataSet rows = null;

            // A null connection string still reaches the database holding ALENT_ITEM's two rows.
            Assert.Null(processor.ExecuteDynamicSQLForScalar("SELECT COUNT(*) FROM ALENT_ITEM", null, ref count));
            Assert.Equal(2, count);
            // The DataSet gets one table per result set, so the two SELECTs give two tables.
            Assert.Null(processor.ExecuteDynamicSQL_Scalar("SELECT ITEMID, NAME FROM ALENT_ITEM ORDER BY ITEMID; SELECT 1 AS ONE", m_StandIn.ConnectionString, ref rows));
            Assert.Equal(2, rows.Tables.Count);
            Assert.Equal("Gadget", rows.Tables[0].Rows[1]["NAME"]);
            // A failing query comes back as EXCEPTION rather than being thrown.
            Assert.Equal(OMErrorCodes.EXCEPTION, processor.ExecuteDynamicSQLForScalar("SELECT COUNT(*) FROM NOPE", null, ref count).ErrorCode);
        }

        [Fact]
        public void DynamicSqlReturnsXml()
        {
            var processor = new SQLQueryProcessor { TenantName = StandInFixture.Tenant };
            string xml = null, fragments = null;
            string sql = "SELECT '<ITEM xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><NAME>' || NAME || '</NAME><CREATED xsi:nil=\"true\"/></ITEM>' FROM ALENT_ITEM ORDER BY ITEMID";

            // The quotes are written doubled for ExecuteDynamicSQL and single for
            // ExecuteDynamicSQLEx, yet both produce plain tag text.
            Assert.Null(processor.ExecuteDynamicSQL("SELECT ''<ITEMS>'' || GROUP_CONCAT(NAME) || ''</ITEMS>'' FROM ALENT_ITEM", null, null, ref xml));
            Assert.Equal("<ITEMS>Widget,Gadget</ITEMS>", xml);
            // Each row's XML is appended into one string of fragments; the xsi namespace
            // declaration and xsi:nil attribute are dropped, leaving an empty CREATED element.
            Assert.Null(processor.ExecuteDynamicSQLEx(ref sql, m_StandIn.ConnectionString, null, ref fragments));
            Assert.Equal("<ITEM><NAME>Widget</NAME><CREATED /></ITEM><ITEM><NAME>Gadget</NAME><CREATED /></ITEM>", fragments);
            sql = "SELECT NAME FROM ALENT_ITEM WHERE ITEMID < 0";
            // No rows gives an empty string, not null.
            Assert.Null(processor.ExecuteDynamicSQLEx(ref sql, m_StandIn.ConnectionString, null, ref fragments));
            Assert.Equal("", fragments);
            // An unusable connection string gives EXCEPTION.
            Assert.Equal(OMErrorCodes.EXCEPTION, processor.ExecuteDynamicSQL("SELECT 1", "Data Source=127.0.0.1,1;Nonsense=1;", null, ref xml).ErrorCode);
        }

        [Fact]
        public void PagedXmlCarriesTheTotalRecordCount()
        {
            var processor = new SQLQueryProcessor { TenantName = StandInFixture.Tenant };
            string page = null, pageEx = null;

            // The last row, a Paging element, is removed and its TotalRecordCount is moved onto
            // the root of the XML before it: with a count of 2, <ITEMS> becomes <ITEMS
            // TotalRecordCount="2">.
            Assert.Null(processor.ExecutePagingDynamicSQL("SELECT ''<ITEMS><ITEM>Widget</ITEM></ITEMS>'' UNION ALL SELECT ''<Paging TotalRecordCount=\"2\"/>''", null, null, ref page));
            Assert.Equal("<ITEMS TotalRecordCount=\"2\"><ITEM>Widget</ITEM></ITEMS>", page);
            // An empty root such as <ITEMS/> comes back with separate open and close tags.
            Assert.Null(processor.ExecutePagingDynamicSQLEx("SELECT '<ITEMS/>' UNION ALL SELECT '<Paging TotalRecordCount=\"0\"/>'", m_StandIn.ConnectionString, null, ref pageEx));
            Assert.Equal("<ITEMS TotalRecordCount=\"0\"></ITEMS>", pageEx);
        }

        [Fact]
        public void StoredProceduresRunWithTypedParameters()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            m_StandIn.Run("CREATE PROCEDURE [DBO].[DESCRIBE] AS SELECT '<R>' || @NAME || '|' || @WHEN || '|' || @AMOUNT || '|' || @COUNT || '</R>' UNION ALL SELECT '<END/>'");
            m_StandIn.Run("CREATE PROCEDURE [DBO].[ITEMSFROM] AS SELECT NAME FROM ALENT_ITEM WHERE ITEMID >= @FIRST ORDER BY ITEMID");
            string result = null;
            XmlNode relationship = null;
            // Its statements are logged before the count below, so only the EXEC is compared.
            Assert.Null(processor.ReadByRelationShipNameEx("HASNOTE", ref relationship));
            int before = m_StandIn.Server.ReceivedStatements.Count;

            // Each PARAMETER becomes a named parameter of its TYPE, in the listed order; the
            // DATETIME is given as YEAR, MONTH, DAY and HOUR parts, and the missing minutes and
            // seconds come out as 00.
            Assert.Null(processor.ExecuteStoredProcedure("DESCRIBE", "<PARAMETERS>"
                + "<PARAMETER><TYPE>STRING</TYPE><NAME>@NAME</NAME><VALUE>bolt</VALUE></PARAMETER>"
                + "<PARAMETER><TYPE>DATETIME</TYPE><NAME>@WHEN</NAME><VALUE><YEAR>2024</YEAR><MONTH>3</MONTH><DAY>10</DAY><HOUR>14</HOUR></VALUE></PARAMETER>"
                + "<PARAMETER><TYPE>FLOAT</TYPE><NAME>@AMOUNT</NAME><VALUE>1.5</VALUE></PARAMETER>"
                + "<PARAMETER><TYPE>INTEGER</TYPE><NAME>@COUNT</NAME><VALUE>7</VALUE></PARAMETER></PARAMETERS>", ref result));
            Assert.Equal("<R>bolt|2024-03-10 14:00:00|1.5|7</R><END/>", result);
            Assert.Equal("EXEC DESCRIBE @NAME, @WHEN, @AMOUNT, @COUNT", ReceivedSince(before));
            // An unknown procedure gives EXCEPTION.
            Assert.Equal(OMErrorCodes.EXCEPTION, processor.ExecuteStoredProcedure("NOPE", null, ref result).ErrorCode);

            processor.ParamDictionary["@FIRST"] = 2;
            // The parameters come from ParamDictionary, and the call leaves DataReaderObj open for
            // the caller to read and close.
            Assert.Null(processor.ExecuteStoredProcedureForRead("ITEMSFROM"));
            Assert.True(processor.DataReaderObj.Read());
            Assert.Equal("Gadget", processor.DataReaderObj[0]);
            Assert.False(processor.DataReaderObj.Read());
            processor.DataReaderObj.Close();

            // A procedure runs inside the transaction the database was opened with.
            var inTransaction = new SQLQueryProcessor { TenantName = StandInFixture.Tenant, OMDataManager = new DataManager(StandInFixture.Tenant) };
            inTransaction.InitializeDatabaseSetup(m_StandIn.ConnectionString, true);
            result = null;
            OMError error = inTransaction.ExecuteStoredProcedure("ITEMSFROM", "<PARAMETERS><PARAMETER><TYPE>INTEGER</TYPE><NAME>@FIRST</NAME><VALUE>2</VALUE></PARAMETER></PARAMETERS>", ref result);
            // Rollback comes before the asserts, so the transaction is ended even if an assert
            // fails.
            inTransaction.TransactionObj.Rollback();
            Assert.Null(error);
            Assert.Equal("Gadget", result);
        }

        [Fact]
        public void CacheHoldsTheTablesWithRows()
        {
            var processor = new SQLQueryProcessor { TenantName = StandInFixture.Tenant };
            // InitializeCache writes one marker file per cached table under OMCACHE; deleting it
            // first shows that this call creates it.
            string marker = Path.Combine(ALCommon.GetInstallationDir(), "OMCACHE", "TESTS_ALENT_ITEM.txt");
            if (File.Exists(marker))
            {
                File.Delete(marker);
            }
            // Only ALENT_ITEM ends up cached: ALOM_AUTHORIZATION is left out, and NOPE, which has
            // no table, does not stop the others from loading.
            processor.InitializeCache(m_StandIn.ConnectionString, new[] { "ALOM_AUTHORIZATION", "NOPE", "ALENT_ITEM" });

            var items = (DataTable)MemoryCache.Default["TESTS_ALENT_ITEM"];
            Assert.Equal(2, items.Rows.Count);
            Assert.True(File.Exists(marker));
            Assert.Null(MemoryCache.Default["TESTS_ALOM_AUTHORIZATION"]);

            // Changing the marker file evicts the cached table, and the eviction lands later, so
            // the loop polls every 100 ms for at most 50 tries, about five seconds.
            File.AppendAllText(marker, " ");
            for (int wait = 0; wait < 50 && MemoryCache.Default["TESTS_ALENT_ITEM"] != null; wait++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Null(MemoryCache.Default["TESTS_ALENT_ITEM"]);
        }
    }
}
