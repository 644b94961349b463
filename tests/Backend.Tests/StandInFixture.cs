using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using SqlServerStandIn;
using Welbeza;
using Welbeza.DataAccessLayer;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The SQL Server stand-in started in-process on a free port, with the shipped ALOM schema and
    /// the test types loaded, and a tenant file TESTS pointing at it.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public const string Tenant = "TESTS";

        /// <summary>
        /// ITEM (10) and PART (11) entities, the NOTE (20) facet, ITEM OWNS PART (7), ITEM HASNOTE
        /// NOTE (8), PART SUBPART PART (9); ALENT_ITEM has two rows.
        /// </summary>
        private const string TestTypes = @"
INSERT INTO ALOM_ENTITYTYPE VALUES (10, 'ITEM', 'ALENT_ITEM', 'ITEMID'), (11, 'PART', 'ALENT_PART', 'PARTID');
INSERT INTO ALOM_FACETTYPE VALUES (20, 'NOTE', 'ALFCT_NOTE', 'NOTEID');
INSERT INTO ALOM_SCHEMA (SCHEMAID, OBJECTTYPEID, TABLENAME, FIELDNAME, FIELDTYPE, FIELDSIZE, ISPRIMARYKEY, ISMANDATORY, ISNAMEDHIERARCHY, FIELDUITYPE, ISSEARCHFIELD) VALUES
 (1, 10, 'ALENT_ITEM', 'ITEMID', 'BIGINT', '8', 'TRUE', 'TRUE', 'FALSE', 'TEXTBOX', 'FALSE'),
 (2, 10, 'ALENT_ITEM', 'NAME', 'STRING', '50', 'FALSE', 'FALSE', 'FALSE', 'TEXTBOX', 'TRUE'),
 (3, 10, 'ALENT_ITEM', 'CREATED', 'DATETIME', '8', 'FALSE', 'FALSE', 'FALSE', 'DATE', 'FALSE'),
 (4, 10, 'ALENT_ITEM', 'NOTES', 'XML', '0', 'FALSE', 'FALSE', 'FALSE', 'TEXTBOX', 'FALSE'),
 (5, 11, 'ALENT_PART', 'PARTID', 'BIGINT', '8', 'TRUE', 'TRUE', 'FALSE', 'TEXTBOX', 'FALSE'),
 (6, 11, 'ALENT_PART', 'PNAME', 'STRING', '50', 'FALSE', 'FALSE', 'FALSE', 'TEXTBOX', 'TRUE'),
 (7, 20, 'ALFCT_NOTE', 'NOTEID', 'BIGINT', '8', 'TRUE', 'TRUE', 'FALSE', 'TEXTBOX', 'FALSE'),
 (8, 20, 'ALFCT_NOTE', 'BODY', 'TEXT', '0', 'FALSE', 'FALSE', 'FALSE', 'TEXTBOX', 'TRUE');
INSERT INTO ALOM_RELATIONSHIPTYPES VALUES (7, 'OWNS', 'ASSEMBLY', 'ENTITY', 10, 'ENTITY', 11), (8, 'HASNOTE', 'ASSOCIATION', 'ENTITY', 10, 'FACET', 20),
 (9, 'SUBPART', 'ASSEMBLY', 'ENTITY', 11, 'ENTITY', 11);
CREATE TABLE ALENT_ITEM (ITEMID BIGINT NOT NULL PRIMARY KEY, NAME NVARCHAR(50) NULL, CREATED DATETIME NULL);
INSERT INTO ALENT_ITEM VALUES (1, 'Widget', '2024-03-10 12:00:00'), (2, 'Gadget', NULL);";

        public readonly TdsListener Server;

        public readonly string ConnectionString;

        private readonly string m_DatabaseFile;

        public StandInFixture()
        {
            m_DatabaseFile = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N") + ".db");
            Server = new TdsListener(0, m_DatabaseFile);
            Server.Start();
            ConnectionString = "Data Source=127.0.0.1," + Server.Port + ";Initial Catalog=WELBEZA;User ID=tests;Password=tests;Encrypt=false;";
            Run(File.ReadAllText(Path.Combine(ALCommon.GetInstallationDir(), "Database", "ALOM.sql")) + TestTypes);
            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(ConnectionString));
            File.WriteAllText(ALCommon.GetTenantXMLPath(Tenant), "<CONFIGURATION><DATABASE><CONNECTIONSTRING>" + encoded
                + "</CONNECTIONSTRING><CONNECTIONSTRINGFORSP>" + encoded + "</CONNECTIONSTRINGFORSP></DATABASE></CONFIGURATION>");
        }

        /// <summary>Runs SQL on the stand-in outside the code under test.</summary>
        public object Run(string Sql)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(Sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>A processor as a caller sets one up: tenant, data manager, database opened.</summary>
        public SQLQueryProcessor NewProcessor()
        {
            var processor = new SQLQueryProcessor { TenantName = Tenant, OMDataManager = new DataManager(Tenant) };
            processor.InitializeDatabaseSetup(ConnectionString);
            return processor;
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            Server.Dispose();
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}

namespace Backend.Tests
{
    internal static class SqlText
    {
        /// <summary>The SQL with every run of white space made one space, for comparing.</summary>
        public static string Squeeze(object Sql)
        {
            return System.Text.RegularExpressions.Regex.Replace(Sql.ToString(), @"\s+", " ");
        }
    }
}
