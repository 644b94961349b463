/*
 * Tests SQLQueryProcessor's query helpers on the fixture's database: criteria added with AddClause
 * and consumed by record reads, type details read from the schema, error results returned in place
 * of exceptions, and UPDATE and WHERE text built with bound parameters. Clauses stay on the
 * processor until a read uses them and are then cleared, so the order of AddClause and read calls
 * decides what each read returns.
 */
using System.Collections.Specialized;
using System.Xml;
using Welbeza;
using Welbeza.DataAccessLayer;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The QueryProcessor helpers the jobs read the ALOM schema and run statements through.</summary>
    [Collection("StandIn")]
    public class QueryProcessorTests
    {
        /// <summary>
        /// Type info for ALENT_ITEM's fields; the update and filter builders look up each field's
        /// type here, and a name missing from it is refused.
        /// </summary>
        private const string ItemTypeInfo = "<TYPE><FIELDCOLLECTION><FIELD><FIELDNAME>ITEMID</FIELDNAME><FIELDTYPE>BIGINT</FIELDTYPE></FIELD>"
            + "<FIELD><FIELDNAME>NAME</FIELDNAME><FIELDTYPE>STRING</FIELDTYPE></FIELD><FIELD><FIELDNAME>CREATED</FIELDNAME><FIELDTYPE>DATETIME</FIELDTYPE></FIELD>"
            + "<FIELD><FIELDNAME>NOTES</FIELDNAME><FIELDTYPE>XML</FIELDTYPE></FIELD></FIELDCOLLECTION></TYPE>";

        private readonly StandInFixture m_StandIn;

        public QueryProcessorTests(StandInFixture StandIn)
        {
            m_StandIn = StandIn;
        }

        [Fact]
        public void RecordReadersReturnRowsAsXmlAndClearTheirCriteria()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            string record = null, all = null;

            // The second clause joins with OR, so both rows match; rows are wrapped in
            // ITEMCOLLECTION, and the null CREATED of Gadget comes out as an empty element.
            Assert.Null(processor.AddClause("NAME", OMFieldDataType.STRING, OMOperator.EQUALTO, "Gadget", OMConjunction.AND));
            Assert.Null(processor.AddClause("ITEMID", OMFieldDataType.INTEGRAL, OMOperator.EQUALTO, "1", OMConjunction.Or));
            Assert.Null(processor.ReadAllRecord("ITEM", "ALENT_ITEM", null, ref all));
            Assert.Equal("<ITEMCOLLECTION><ITEM><ITEMID>1</ITEMID><NAME>Widget</NAME><CREATED>2024-03-10 12:00:00</CREATED></ITEM>"
                + "<ITEM><ITEMID>2</ITEMID><NAME>Gadget</NAME><CREATED /></ITEM></ITEMCOLLECTION>", all);

            Assert.Null(processor.AddClause("NAME", OMFieldDataType.DbString, OMOperator.EqualTo, "Gadget", OMConjunction.AND));
            // Only ITEMID is read, and this read uses the NAME clause; the next read has no clause
            // left and returns the first row.
            Assert.Null(processor.ReadRecord("ITEM", "ALENT_ITEM", "ITEMID", ref record));
            Assert.Equal("<ITEM><ITEMID>2</ITEMID></ITEM>", record);
            Assert.Null(processor.ReadRecord("ITEM", "ALENT_ITEM", "ITEMID", ref record));
            Assert.Equal("<ITEM><ITEMID>1</ITEMID></ITEM>", record);

            Assert.Null(processor.AddClause("NAME", OMFieldDataType.STRING, OMOperator.EQUALTO, "None", OMConjunction.AND));
            // When nothing matches, all is set back to null rather than keeping the earlier
            // result.
            Assert.Null(processor.ReadAllRecord("ITEM", "ALENT_ITEM", null, ref all));
            Assert.Null(all);
        }

        [Fact]
        public void TypeDetailsHoldTheTypeAndTheFieldsOfItsTable()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            XmlNode type = null;

            // The result holds the type's table name and a FIELDCOLLECTION from the schema, with
            // the key field marked by ISPRIMARYKEY; an unknown id gives CORE_PARAM_EXCEPTION.
            Assert.Null(processor.ReadTypeDetails("FACET", 20, ref type));
            Assert.Equal("ALFCT_NOTE", type.SelectSingleNode("TABLENAME").InnerText);
            Assert.Equal("NOTEID", type.SelectSingleNode("//FIELDCOLLECTION/FIELD[ISPRIMARYKEY='TRUE']/FIELDNAME").InnerText);
            Assert.Equal("TEXT", type.SelectSingleNode("FIELDCOLLECTION/FIELD[FIELDNAME='BODY']/FIELDTYPE").InnerText);
            Assert.Equal("CORE_PARAM_EXCEPTION", processor.ReadTypeDetails("ENTITY", 99, ref type).ErrorCode.ToString());
        }

        [Fact]
        public void HelpersReturnErrorsRatherThanThrow()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            string record = null;

            // A non-numeric value for an INTEGRAL clause is refused and not kept, so the next
            // ReadRecord runs unfiltered and returns the first row.
            Assert.Equal(OMErrorCodes.CORE_PARAM_EXCEPTION, processor.AddClause("ITEMID", OMFieldDataType.INTEGRAL, OMOperator.EQUALTO, "one", OMConjunction.AND).ErrorCode);
            Assert.Null(processor.ReadRecord("ITEM", "ALENT_ITEM", "ITEMID", ref record));
            Assert.Equal("<ITEM><ITEMID>1</ITEMID></ITEM>", record);
            // A failing statement gives QueryFailed, and so does RetrieveResult on a processor
            // with no connection.
            Assert.Equal(OMErrorCodes.QueryFailed, processor.Execute("DROP TABLE NOPE").ErrorCode);
            Assert.Equal(OMErrorCodes.QueryFailed, new SQLQueryProcessor().RetrieveResult("SELECT 1").ErrorCode);
        }

        [Fact]
        public void UpdateAndFilterTextBindTheirValuesAsParameters()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            var xmlFields = new NameValueCollection();
            string update = null, where = null;

            // XML fields are left out of SET and returned in xmlFields as their inner XML; the
            // NAME value, quote included, is bound as a parameter rather than written into the
            // text.
            Assert.Null(processor.PrepareUpdateQuery("ALENT_ITEM", "<ITEM><NAME>It's new</NAME><NOTES><N>x</N></NOTES></ITEM>", ItemTypeInfo, true, ref xmlFields, ref update));
            Assert.Matches(@"^UPDATE ALENT_ITEM SET \[NAME\] = @PARAM\d+$", update);
            Assert.Equal("<N>x</N>", xmlFields["NOTES"]);
            // A field that is not in the type info gives CORE_PARAM_EXCEPTION.
            Assert.Equal(OMErrorCodes.CORE_PARAM_EXCEPTION, processor.PrepareUpdateQuery("ALENT_ITEM", "<ITEM><NOPE>1</NOPE></ITEM>", ItemTypeInfo, true, ref xmlFields, ref update).ErrorCode);

            // ENDSWITH becomes LIKE with a parameter, NOTIN gets one parameter per listed value,
            // IS NULL stays literal, and the clauses are joined with AND.
            Assert.Null(processor.PrepareWhereClauseFromFilterList("ALENT_ITEM", "<FILTERLIST><FILTER><EXPRESSION>NAME</EXPRESSION><OPERATOR>ENDSWITH</OPERATOR><EXPRESSIONVALUE>dget</EXPRESSIONVALUE></FILTER>"
                + "<FILTER><EXPRESSION>ITEMID</EXPRESSION><OPERATOR>NOTIN</OPERATOR><EXPRESSIONVALUE>(3,4)</EXPRESSIONVALUE></FILTER>"
                + "<FILTER><EXPRESSION>CREATED</EXPRESSION><OPERATOR>IS</OPERATOR><EXPRESSIONVALUE>NULL</EXPRESSIONVALUE></FILTER></FILTERLIST>", ItemTypeInfo, ref where));
            Assert.Matches(@"^WHERE \(\[NAME\] LIKE @PARAM\d+\) AND \(\[ITEMID\] NOT IN \(@PARAM\d+, @PARAM\d+\)\) AND \(\[CREATED\] IS NULL\)$", where);
            // The parameters stay on the processor, so the WHERE text runs as built: only Gadget,
            // id 2, ends in dget, is neither 3 nor 4 and has a null CREATED.
            Assert.Null(processor.RetrieveResult("SELECT ITEMID FROM ALENT_ITEM " + where));
            Assert.True(processor.DataReaderObj.Read());
            Assert.Equal(2, processor.DataReaderObj.GetInt32(0));
            Assert.False(processor.DataReaderObj.Read());
            processor.DataReaderObj.Close();

            // An operator the builder does not know gives CORE_PARAM_EXCEPTION.
            Assert.Equal(OMErrorCodes.CORE_PARAM_EXCEPTION, processor.PrepareWhereClauseFromFilterList("ALENT_ITEM", "<FILTERLIST><FILTER><EXPRESSION>NAME</EXPRESSION><OPERATOR>NEAR</OPERATOR><EXPRESSIONVALUE>x</EXPRESSIONVALUE></FILTER></FILTERLIST>", ItemTypeInfo, ref where).ErrorCode);
        }
    }
}
