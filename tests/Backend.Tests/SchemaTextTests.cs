/*
 * Checks the SQL Server text that SQLQueryProcessor writes from XML schema descriptions: dialect
 * facts, a CREATE TABLE statement built from a TYPE/FIELDCOLLECTION document, and the CREATE and
 * DROP PROCEDURE text that copies MOM rows into ODS tables. Each processor call returns an OMError
 * that is null on success and hands its SQL back through ref strings. The ODS tests share one
 * ODSINFOXML configuration and one relationship collection, and each test builds its own
 * processor.
 */
using Welbeza;
using Welbeza.DataAccessLayer;
using Xunit;

namespace Backend.Tests
{
    /// <summary>SQL Server facts, CREATE TABLE text and the ODS procedures.</summary>
    public class SchemaTextTests
    {
        /// <summary>
        /// ODS configuration in which ODSNOTE is a facet whose ODS row also carries ITEMID from
        /// ALENT_ITEM, reached through the HASNOTE relationship and recorded as ODSHASNOTE. ODSITEM
        /// is a plain entity with no MOM key fields. The database names MOM and ODS and the
        /// procedure names POPULATE and RELATE come from here and reappear in the expected text.
        /// </summary>
        private const string ODSInfo = "<ODSINFOXML><MOMDATABASENAME>MOM</MOMDATABASENAME><ODSDATABASENAME>ODS</ODSDATABASENAME>"
            + "<DATAPOPULATIONSTOREDPROCEDURENAME>POPULATE</DATAPOPULATIONSTOREDPROCEDURENAME><MANAGERELATIONSSTOREDPROCEDURENAME>RELATE</MANAGERELATIONSSTOREDPROCEDURENAME>"
            + "<ODSOBJECTCONFIGURATION><RelatedMOMObjectsForODS>"
            + "<ODSObject ODSObjectTypeName='ODSNOTE' ODSObjectTypeTableName='ODS_NOTE' ObjectType='FACET' MOMObjectTypeName='NOTE' ODSPrimaryKey='ODSNOTEID'><MOMPrimaryKeyAsODSFields>"
            + "<Field MOMRelationshipName='HASNOTE' MOMObjectTypePrimaryKey='ITEMID' MOMObjectType='ENTITY' MOMObjectTypeTableName='ALENT_ITEM' ODSRelationshipName='ODSHASNOTE' MOMObjectTypeName='ITEM'>ITEMID</Field>"
            + "</MOMPrimaryKeyAsODSFields></ODSObject>"
            + "<ODSObject ODSObjectTypeName='ODSITEM' ODSObjectTypeTableName='ODS_ITEM' ObjectType='ENTITY' MOMObjectTypeName='ITEM' ODSPrimaryKey='ODSITEMID'><MOMPrimaryKeyAsODSFields/></ODSObject>"
            + "</RelatedMOMObjectsForODS></ODSOBJECTCONFIGURATION><MOMOBJECTCONFIGURATION><MOMObject MOMObjectTypeName='ITEM'><ODSObject ODSObjectTableName='ODS_ITEM'>"
            + "<ODSPrimaryKey>ODSITEMID</ODSPrimaryKey><MOMPrimaryKeyAsODSField>ITEMID</MOMPrimaryKeyAsODSField></ODSObject></MOMObject></MOMOBJECTCONFIGURATION></ODSINFOXML>";

        /// <summary>
        /// One HASNOTE association with type id 8 from an ENTITY (type id 10) to a FACET (type id
        /// 20); these numbers show up in the generated JOIN filter and in the RELATE VALUES list.
        /// </summary>
        private const string Relationships = "<RELATIONSHIPCOLLECTION><RELATIONSHIPTYPE><RELATIONSHIPNAME>HASNOTE</RELATIONSHIPNAME><RELATIONSHIPTYPEID>8</RELATIONSHIPTYPEID>"
            + "<RELATIONSHIPTYPE>ASSOCIATION</RELATIONSHIPTYPE><CONTAINERTYPE>ENTITY</CONTAINERTYPE><CONTAINERTYPEID>10</CONTAINERTYPEID><CONTAINSTYPE>FACET</CONTAINSTYPE>"
            + "<CONTAINSTYPEID>20</CONTAINSTYPEID></RELATIONSHIPTYPE></RELATIONSHIPCOLLECTION>";

        [Fact]
        public void DialectFactsAreSqlServers()
        {
            var processor = new SQLQueryProcessor();
            // Unicode literals take an N prefix, and ORDER comes back unchanged from the
            // reserved-word check; the size table is XML text that the two Contains checks probe
            // for the STRING and CURRENCY entries.
            Assert.Equal("N", processor.GetUnicodeCharacterSpecifier());
            Assert.True(processor.IsPagingSupported);
            Assert.Equal("ORDER", processor.ChangeFieldNameIncaseItIsReserved("ORDER"));
            Assert.Contains("<STRING>1024</STRING>", processor.GetDataTypesAndTheirSizes());
            Assert.Contains("<CURRENCY>0</CURRENCY>", processor.GetDataTypesAndTheirSizes());
        }

        [Fact]
        public void CreateTableTextFollowsTheFieldTypes()
        {
            // Unlike the other facts, this processor is given a DataManager before it builds the
            // statement.
            var processor = new SQLQueryProcessor { OMDataManager = new DataManager("TESTS") };
            string query = null;
            // Nine fields cover each FIELDTYPE so the expected statement can show how every type
            // is mapped, and which types yield no column at all.
            OMError error = processor.PrepareCreateTableQuery("<TYPE><TABLENAME>Gizmo</TABLENAME><TYPENAME>gizmo</TYPENAME><FIELDCOLLECTION>"
                + "<FIELD><FIELDNAME>gizmoid</FIELDNAME><FIELDTYPE>BIGINT</FIELDTYPE><ISPRIMARYKEY>TRUE</ISPRIMARYKEY></FIELD>"
                + "<FIELD><FIELDNAME>name</FIELDNAME><FIELDTYPE>STRING</FIELDTYPE><FIELDSIZE>50</FIELDSIZE></FIELD>"
                + "<FIELD><FIELDNAME>price</FIELDNAME><FIELDTYPE>CURRENCY</FIELDTYPE><ISMANDATORY>TRUE</ISMANDATORY></FIELD>"
                + "<FIELD><FIELDNAME>active</FIELDNAME><FIELDTYPE>BOOLEAN</FIELDTYPE></FIELD>"
                + "<FIELD><FIELDNAME>ratio</FIELDNAME><FIELDTYPE>DECIMAL</FIELDTYPE></FIELD>"
                + "<FIELD><FIELDNAME>made</FIELDNAME><FIELDTYPE>DATETIME</FIELDTYPE></FIELD>"
                + "<FIELD><FIELDNAME>notes</FIELDNAME><FIELDTYPE>TEXT</FIELDTYPE></FIELD>"
                + "<FIELD><FIELDNAME>body</FIELDNAME><FIELDTYPE>XMLTEXT</FIELDTYPE></FIELD>"
                + "<FIELD><FIELDNAME>doc</FIELDNAME><FIELDTYPE>XML</FIELDTYPE></FIELD></FIELDCOLLECTION></TYPE>", ref query);

            Assert.Null(error);
            // Names are upper-cased. STRING keeps its size as NVARCHAR (50), BOOLEAN becomes
            // NVARCHAR (1), DECIMAL becomes FLOAT and TEXT becomes NVARCHAR(MAX). The mandatory
            // CURRENCY field splits into PRICE_C NVARCHAR (25) and PRICE_A MONEY, both NOT NULL.
            // XMLTEXT and XML produce no column. The odd spacing, such as the missing space before
            // NOT NULL, is part of the expected text.
            Assert.Equal("CREATE TABLE GIZMO (GIZMOID BIGINT NOT NULL PRIMARY KEY,NAME NVARCHAR (50) NULL,PRICE_C NVARCHAR (25)NOT NULL,PRICE_A MONEY NOT NULL,"
                + "ACTIVE NVARCHAR (1) NULL,RATIO FLOAT NULL,MADE DATETIME NULL,NOTES NVARCHAR(MAX) NULL)", query);
            // A TYPE element with no table or fields gives CREATE_TABLE_FAILED rather than an
            // empty statement.
            Assert.Equal(OMErrorCodes.CREATE_TABLE_FAILED, processor.PrepareCreateTableQuery("<TYPE/>", ref query).ErrorCode);
        }

        [Fact]
        public void ODSProceduresCopyTheObjectsAndTheirRelations()
        {
            var processor = new SQLQueryProcessor();
            string populate = null, relate = null;
            // The MOM schema for the note has a CURRENCY and an XML field besides its key. The
            // fifth argument is the relationship list renamed to ODSHASNOTE with type id 108, so
            // the RELATE procedure can be told apart from the MOM relationship it mirrors.
            OMError error = processor.PrepareODSPopulationStoredProcedures("ODSNOTE", ODSInfo,
                "<TYPE><TABLENAME>ALFCT_NOTE</TABLENAME><PRIMARYKEY>NOTEID</PRIMARYKEY><TYPEID>20</TYPEID><FIELDCOLLECTION>"
                + "<FIELD><FIELDNAME>NOTEID</FIELDNAME><FIELDTYPE>BIGINT</FIELDTYPE></FIELD><FIELD><FIELDNAME>PRICE</FIELDNAME><FIELDTYPE>CURRENCY</FIELDTYPE></FIELD>"
                + "<FIELD><FIELDNAME>DOC</FIELDNAME><FIELDTYPE>XML</FIELDTYPE></FIELD></FIELDCOLLECTION></TYPE>",
                Relationships, Relationships.Replace(">HASNOTE<", ">ODSHASNOTE<").Replace(">8<", ">108<"), ref populate, ref relate);

            Assert.Null(error);
            // A facet with MOM key fields truncates its ODS table and then refills it. CURRENCY is
            // copied as its _C and _A halves, and the XML field DOC is left out. The related
            // ITEMID is found through ALOM_ASSOENTITYFACET on FACETID, with the relationship type
            // limited to id 8. Each join is a LEFT OUTER JOIN, so notes with no item are still
            // copied.
            Assert.Equal("CREATE PROCEDURE [DBO].[POPULATE] AS  TRUNCATE TABLE ODS.DBO.ODS_NOTE INSERT INTO ODS.DBO.ODS_NOTE(NOTEID, PRICE_C, PRICE_A, ITEMID) "
                + "( SELECT MOMObjectType.NOTEID, MOMObjectType.PRICE_C, MOMObjectType.PRICE_A, MOMRelatedType1.ITEMID FROM MOM.DBO.ALFCT_NOTE AS MOMObjectType "
                + "LEFT OUTER JOIN MOM.DBO.ALOM_ASSOENTITYFACET MOMAssociations ON MOMAssociations.FACETID = MOMObjectType.NOTEID "
                + "LEFT OUTER JOIN MOM.DBO.ALOM_RELATIONSHIPTYPES MOMRelationshipTypes ON  MOMAssociations.RELATIONSHIPTYPEID = MOMRelationshipTypes.RELATIONSHIPTYPEID AND MOMRelationshipTypes.RELATIONSHIPTYPEID IN (8) "
                + "LEFT OUTER JOIN MOM.DBO.ALENT_ITEM MOMRelatedType1 ON MOMRelatedType1.ITEMID = MOMAssociations.ENTITYID)", populate);
            // RELATE declares a counter plus one variable per end of the relationship, numbered 1
            // and 2 after the ODS key and the MOM key they hold.
            Assert.StartsWith("CREATE PROCEDURE [DBO].[RELATE] AS DECLARE @CNT BIGINT DECLARE @ODSITEMID1 BIGINT, @NOTEID2 BIGINT", relate);
            // The inserted row carries the container type id 10, the contains type id 20 and the
            // ODS relationship id 108 taken from the renamed list, not the MOM id 8.
            Assert.Contains("VALUES ( @CNT, @ODSITEMID1, 10, @NOTEID2, 20, 0, 108)", SqlText.Squeeze(relate));

            error = processor.PrepareODSPopulationStoredProcedures("ODSITEM", ODSInfo, "<TYPE><TABLENAME>ALENT_ITEM</TABLENAME><PRIMARYKEY>ITEMID</PRIMARYKEY><TYPEID>10</TYPEID>"
                + "<FIELDCOLLECTION><FIELD><FIELDNAME>ITEMID</FIELDNAME><FIELDTYPE>BIGINT</FIELDTYPE></FIELD><FIELD><FIELDNAME>NAME</FIELDNAME><FIELDTYPE>STRING</FIELDTYPE></FIELD>"
                + "</FIELDCOLLECTION></TYPE>", Relationships, Relationships, ref populate, ref relate);
            Assert.Null(error);
            // ODSITEM has no MOM key fields, so the expected procedure has no TRUNCATE and no
            // joins, only a straight INSERT ... SELECT of its own columns.
            Assert.Equal("CREATE PROCEDURE [DBO].[POPULATE] AS  INSERT INTO ODS.DBO.ODS_ITEM(ITEMID, NAME) ( SELECT MOMObjectType.ITEMID, MOMObjectType.NAME FROM MOM.DBO.ALENT_ITEM AS MOMObjectType)", populate);

            // A TYPE with no TABLENAME is reported as NoSchemaLoadedAtInitializationError.
            Assert.Equal(OMErrorCodes.NoSchemaLoadedAtInitializationError, processor.PrepareODSPopulationStoredProcedures("ODSITEM", ODSInfo, "<TYPE><FIELDCOLLECTION/></TYPE>", Relationships, Relationships, ref populate, ref relate).ErrorCode);

            string dropPopulate = null, dropRelate = null;
            // The DROP text needs only the configuration, from which it reads both procedure
            // names.
            Assert.Null(processor.PrepareQueryToDropODSStoredProcedures(ODSInfo, ref dropPopulate, ref dropRelate));
            Assert.Equal("DROP PROCEDURE [DBO].[POPULATE]", dropPopulate);
            Assert.Equal("DROP PROCEDURE [DBO].[RELATE]", dropRelate);
        }
    }
}
