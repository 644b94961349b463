// The library's example: a caller of the data access layer, run against the SQL Server stand-in
// (started by hand, see README.md) through the shipped tenant DEMO. The stand-in runs statements
// as SQLite understands them, so the plain SQL below is written in the dialect both accept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Welbeza;
using Welbeza.DataAccessLayer;

namespace Example
{
    /// <summary>
    /// Main runs in a fixed order: open the DEMO tenant's database, load the ALOM schema if it is
    /// missing, reset and register the BOOK type, create and fill its table, query it, and build a
    /// search statement from a hierarchy.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The type definition passed to CreateTable. Its two fields match the ALOM_SCHEMA rows
        /// inserted below: BOOKID is a BIGINT primary key and TITLE is a STRING of size 100.
        /// </summary>
        private const string BookType = "<TYPE><TYPENAME>BOOK</TYPENAME><TABLENAME>ALENT_BOOK</TABLENAME><FIELDCOLLECTION>"
            + "<FIELD><FIELDNAME>BOOKID</FIELDNAME><FIELDTYPE>BIGINT</FIELDTYPE><ISPRIMARYKEY>TRUE</ISPRIMARYKEY></FIELD>"
            + "<FIELD><FIELDNAME>TITLE</FIELDNAME><FIELDTYPE>STRING</FIELDTYPE><FIELDSIZE>100</FIELDSIZE></FIELD>"
            + "</FIELDCOLLECTION></TYPE>";

        public static void Main()
        {
            var processor = new SQLQueryProcessor { TenantName = "DEMO", OMDataManager = new DataManager("DEMO") };
            var tenant = new XmlDocument();
            tenant.Load(ALCommon.GetTenantXMLPath("DEMO"));
            // The connection string is kept encrypted in the tenant XML and is decrypted here.
            // Setup runs before any statement, so ConnectionObj is ready to be printed next.
            processor.InitializeDatabaseSetup(ALCommon.Decrypt(tenant.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRING").InnerText));
            Console.WriteLine("Opened " + processor.ConnectionObj.Database);

            // A non-null OMError from the count is taken to mean that the ALOM tables do not exist
            // yet, so the schema script is run once.
            if (processor.Execute("SELECT COUNT(*) FROM ALOM_ENTITYTYPE") != null)
            {
                Show("ALOM schema loaded", processor.Execute(File.ReadAllText(Path.Combine(ALCommon.GetInstallationDir(), "Database", "ALOM.sql"))), "Database/ALOM.sql");
            }
            // Removes what an earlier run left behind so that the example can be repeated; errors
            // from these statements are ignored.
            processor.Execute("DROP TABLE IF EXISTS ALENT_BOOK; DELETE FROM ALOM_ENTITYTYPE WHERE ENTITYTYPEID = 100; DELETE FROM ALOM_SCHEMA WHERE TABLENAME = 'ALENT_BOOK'");
            // Registers type 100 in the catalog. The same ID is set as m_ObjectTypeID on the
            // hierarchy object below.
            processor.Execute("INSERT INTO ALOM_ENTITYTYPE VALUES (100, 'BOOK', 'ALENT_BOOK', 'BOOKID');"
                + " INSERT INTO ALOM_SCHEMA (SCHEMAID, OBJECTTYPEID, TABLENAME, FIELDNAME, FIELDTYPE, FIELDSIZE, ISPRIMARYKEY) VALUES"
                + " (1001, 100, 'ALENT_BOOK', 'BOOKID', 'BIGINT', '8', 'TRUE'), (1002, 100, 'ALENT_BOOK', 'TITLE', 'STRING', '100', 'FALSE')");

            Show("Table created", processor.CreateTable(BookType), "ALENT_BOOK");
            Show("Rows added", processor.Execute("INSERT INTO ALENT_BOOK (BOOKID, TITLE) VALUES (1, 'Dune'), (2, 'Emma')"), "2");

            // Filled through the ref argument with the scalar that the query returns.
            object count = null;
            Show("Books counted", processor.ExecuteDynamicSQLForScalar("SELECT COUNT(*) FROM ALENT_BOOK", null, ref count), count);
            string sql = "SELECT '<BOOK><TITLE>' || TITLE || '</TITLE></BOOK>' FROM ALENT_BOOK ORDER BY BOOKID";
            string xml = null;
            Show("Books as XML", processor.ExecuteDynamicSQLEx(ref sql, null, null, ref xml), xml);

            var search = new NSearchCommon();
            // m_ParentID stays 0, so this is the top object of the search.
            var book = new HierarchyObject
            {
                m_TagID = 1, m_CollectionName = "BOOKS", m_ObjectTypeName = "BOOK", m_ObjectType = "ENTITY", m_ObjectTypeID = 100,
                m_TableName = "ALENT_BOOK", m_PrimaryKeyName = "BOOKID", m_ObjectAliasName = "BOOK"
            };
            book.FieldCollectionList.Add(new FieldCollection { m_FieldName = "BOOKID", m_Alias = "BOOKID", m_FieldDataType = "BIGINT", m_IsPrimaryKey = true, m_IsSortRequested = true, m_SortType = "ASC" });
            book.FieldCollectionList.Add(new FieldCollection { m_FieldName = "TITLE", m_Alias = "TITLE", m_FieldDataType = "STRING" });
            // STARTSWITH with "Du" should match "Dune" but not "Emma".
            book.FilterCollectionList.Add(new FilterCollection { m_FilterID = 1, m_FieldName = "TITLE", m_Operator = "STARTSWITH", m_FieldValue = "Du" });
            search.HierarchyObjectList.Add(book);
            var searchSQL = new StringBuilder();
            var before = new List<string>();
            var after = new List<string>();
            // The statement is only built and printed here, not run. The before and after lists
            // receive any statements the builder places around it.
            Show("Search SQL for SQL Server", processor.PrepareDynamicSQL(ref search, ref searchSQL, ref before, ref after), Environment.NewLine + searchSQL);

            processor.ConnectionObj.Close();
        }

        /// <summary>
        /// Prints the result on success; otherwise prints the error code and message, plus the
        /// exception message when one is attached.
        /// </summary>
        private static void Show(string What, OMError Error, object Result)
        {
            if (Error == null)
            {
                Console.WriteLine(What + ": " + Result);
            }
            else
            {
                Console.WriteLine(What + " failed: " + Error.ErrorCode + " " + Error.ErrorMessage + (Error.ExceptionObject != null ? " (" + Error.ExceptionObject.Message + ")" : ""));
            }
        }
    }
}
