/*
 * Checks the search SQL that SQLQueryProcessor builds from an NSearchCommon tree of
 * HierarchyObject nodes, along with the smaller filter, date and quick-search methods the
 * processor exposes. Search tests build a tree with ItemSearch, ItemWithPartsSearch or NoteSearch,
 * change a few members, and pass it to PrepareSearch. PrepareSearch takes a processor from the
 * injected fixture, runs PrepareDynamicSQL and returns the text after SqlText.Squeeze, so
 * assertions match fragments of one long string. The helper tests call processor methods directly,
 * with XML nodes built by Node, and mostly use the ItemType schema for field types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Welbeza;
using Welbeza.DataAccessLayer;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The search SQL, filters, dates and quick searches SQLQueryProcessor writes.</summary>
    [Collection("StandIn")]
    public class SearchQueryTests
    {
        /// <summary>
        /// Schema node for FilterString. TAGS is a named-hierarchy MULTISELECT string, and PRICE,
        /// WEIGHT and RATIO give one field each of CURRENCY, DECIMAL and FLOAT for the
        /// type-specific filter checks.
        /// </summary>
        private const string ItemType = "<TYPE><TYPENAME>ITEM</TYPENAME><TABLENAME>ALENT_ITEM</TABLENAME><PRIMARYKEY>ITEMID</PRIMARYKEY><FIELDCOLLECTION>"
            + "<FIELD><FIELDNAME>ITEMID</FIELDNAME><FIELDTYPE>BIGINT</FIELDTYPE><FIELDSIZE>8</FIELDSIZE></FIELD>"
            + "<FIELD><FIELDNAME>NAME</FIELDNAME><FIELDTYPE>STRING</FIELDTYPE><FIELDSIZE>50</FIELDSIZE></FIELD>"
            + "<FIELD><FIELDNAME>TAGS</FIELDNAME><FIELDTYPE>STRING</FIELDTYPE><FIELDSIZE>50</FIELDSIZE><ISNAMEDHIERARCHY>TRUE</ISNAMEDHIERARCHY><FIELDUITYPE>MULTISELECT</FIELDUITYPE></FIELD>"
            + "<FIELD><FIELDNAME>PRICE</FIELDNAME><FIELDTYPE>CURRENCY</FIELDTYPE><FIELDSIZE>8</FIELDSIZE></FIELD>"
            + "<FIELD><FIELDNAME>WEIGHT</FIELDNAME><FIELDTYPE>DECIMAL</FIELDTYPE><FIELDSIZE>8</FIELDSIZE></FIELD>"
            + "<FIELD><FIELDNAME>RATIO</FIELDNAME><FIELDTYPE>FLOAT</FIELDTYPE><FIELDSIZE>8</FIELDSIZE></FIELD>"
            + "<FIELD><FIELDNAME>CREATED</FIELDNAME><FIELDTYPE>DATETIME</FIELDTYPE><FIELDSIZE>8</FIELDSIZE></FIELD>"
            + "</FIELDCOLLECTION></TYPE>";

        private readonly StandInFixture m_StandIn;

        public SearchQueryTests(StandInFixture StandIn)
        {
            m_StandIn = StandIn;
        }

        /// <summary>ITEM (tag 1) with its id and name shown and two filters: NAME = Widget (1), ITEMID &gt; 0 (2).</summary>
        private static NSearchCommon ItemSearch()
        {
            var search = new NSearchCommon();
            // In these tests a node with m_TagID n becomes FOR XML EXPLICIT tags 2n-1 for its
            // collection and 2n for its objects: ITEMS!1 and ITEM!2 here, OWNS!3 and PART!4 for
            // tag 2.
            var item = new HierarchyObject
            {
                m_TagID = 1, m_CollectionName = "ITEMS", m_ObjectTypeName = "ITEM", m_ObjectType = "ENTITY", m_ObjectTypeID = 10,
                m_TableName = "ALENT_ITEM", m_PrimaryKeyName = "ITEMID", m_ObjectAliasName = "ITEM"
            };
            // The sorted primary key produces the [ITEM!2!ITEMID!ELEMENTXSINIL] ASC term in the
            // final ORDER BY.
            item.FieldCollectionList.Add(new FieldCollection { m_FieldName = "ITEMID", m_Alias = "ITEMID", m_FieldDataType = "BIGINT", m_IsPrimaryKey = true, m_IsSortRequested = true, m_SortType = "ASC" });
            item.FieldCollectionList.Add(new FieldCollection { m_FieldName = "NAME", m_Alias = "NAME", m_FieldDataType = "STRING" });
            // The two filters become @Var0 (NVARCHAR(MAX), NAME) and @Var1 (BIGINT, ITEMID), in
            // list order, even though the expected WHERE clause tests ITEMID first.
            item.FilterCollectionList.Add(new FilterCollection { m_FilterID = 1, m_FieldName = "NAME", m_Operator = "EQUALTO", m_FieldValue = "Widget" });
            item.FilterCollectionList.Add(new FilterCollection { m_FilterID = 2, m_FieldName = "ITEMID", m_Operator = "GREATERTHAN", m_FieldValue = "0" });
            search.HierarchyObjectList.Add(item);
            return search;
        }

        /// <summary>Adds PART (tag 2) under ITEM through OWNS, and a filter on the part's name through OWNS.</summary>
        private static NSearchCommon ItemWithPartsSearch()
        {
            NSearchCommon search = ItemSearch();
            // The part hangs under tag 1 through OWNS with relationship type 7, and
            // m_ContainerName CONTAINSID picks the ALOM_ASSEMBLY column joined to PARTID.
            var part = new HierarchyObject
            {
                m_TagID = 2, m_ParentID = 1, m_IsRelatedEntity = true, m_RelationshipName = "OWNS", m_RelatedObjectLevel = 1, m_ContainerName = "CONTAINSID",
                m_RelationshipTypeID = 7, m_CollectionName = "PARTS", m_ObjectTypeName = "PART", m_ObjectType = "ENTITY", m_ObjectTypeID = 11,
                m_TableName = "ALENT_PART", m_PrimaryKeyName = "PARTID", m_ObjectAliasName = "PART"
            };
            part.FieldCollectionList.Add(new FieldCollection { m_FieldName = "PARTID", m_Alias = "PARTID", m_FieldDataType = "BIGINT", m_IsPrimaryKey = true, m_IsSortRequested = true, m_SortType = "ASC" });
            part.FieldCollectionList.Add(new FieldCollection { m_FieldName = "PNAME", m_Alias = "PNAME", m_FieldDataType = "STRING" });
            search.HierarchyObjectList.Add(part);
            // This filter sits on the ITEM node but names OWNS, so it narrows items by their
            // parts. It becomes @Var2 and a join through ALOM_ASSEMBLY restricted to
            // RELATIONSHIPTYPEID 7.
            search.HierarchyObjectList[0].FilterCollectionList.Add(new FilterCollection { m_FilterID = 3, m_FieldName = "PNAME", m_Operator = "STARTSWITH", m_FieldValue = "Bo", m_RelationshipName = "OWNS" });
            // Node 1 and node 2 share sort partition 5, and node 2 fills the SP1 column with the
            // sibling sort value 1, as the part row's trailing 1 in the expected SQL shows.
            search.SortPartitionList.Add(new SortPartition { m_NodeID = 1, SiblingList = { new Sibling { m_SortPartitionID = 5, m_SortValue = "1" } } });
            search.SortPartitionList.Add(new SortPartition
            {
                m_NodeID = 2, m_ParentID = 1, m_SortPartitionID = 5, m_SortPartitionColumnName = "SP1", m_StartColumnNumber = 8,
                PredecessorList = { new Predecessor { m_PredecessorID = 1, m_NumberofFields = 2, m_StartColumnNumber = 5, m_RelationshipName = "OWNS", m_RelatedObjectLevel = 1 } }
            });
            // Nine columns: TAG, PARENT, ITEMS, ITEM, ITEMID, NAME, OWNS, PARTID and PNAME. The
            // SP1 sort column is not counted.
            search.m_TotalNumberOfFields = 9;
            return search;
        }

        /// <summary>NOTE (tag 1) with Child (tag 2) under it, the child paged and sorted as given.</summary>
        private static NSearchCommon NoteSearch(HierarchyObject Child, params SortSpecification[] Sorts)
        {
            var search = new NSearchCommon();
            var note = new HierarchyObject
            {
                m_TagID = 1, m_CollectionName = "NOTES", m_ObjectTypeName = "NOTE", m_ObjectType = "FACET", m_ObjectTypeID = 20,
                m_TableName = "ALFCT_NOTE", m_PrimaryKeyName = "NOTEID", m_ObjectAliasName = "NOTE"
            };
            note.FieldCollectionList.Add(new FieldCollection { m_FieldName = "NOTEID", m_Alias = "NOTEID", m_FieldDataType = "BIGINT", m_IsPrimaryKey = true, m_IsSortRequested = true, m_SortType = "ASC" });
            // The caller's child is wired in as tag 2 under the note, one level down and paged ten
            // records per page, so each test supplies only the relationship and type it wants to
            // check.
            Child.m_TagID = 2;
            Child.m_ParentID = 1;
            Child.m_RelatedObjectLevel = 1;
            Child.m_DoPaging = true;
            Child.m_PageNumber = 1;
            Child.m_RecordsPerPage = 10;
            Child.SortSpecificationList.AddRange(Sorts);
            search.HierarchyObjectList.Add(note);
            search.HierarchyObjectList.Add(Child);
            search.SortPartitionList.Add(new SortPartition { m_NodeID = 1, SiblingList = { new Sibling { m_SortPartitionID = 5, m_SortValue = "1" } } });
            search.SortPartitionList.Add(new SortPartition
            {
                m_NodeID = 2, m_ParentID = 1, m_SortPartitionID = 5, m_SortPartitionColumnName = "SP1", m_StartColumnNumber = 7,
                PredecessorList = { new Predecessor { m_PredecessorID = 1, m_NumberofFields = 1, m_StartColumnNumber = 5 } }
            });
            search.m_TotalNumberOfFields = 6;
            return search;
        }

        /// <summary>
        /// Before and after receive whatever statement lists PrepareDynamicSQL fills, and they are
        /// discarded; only the main SQL and the error are checked.
        /// </summary>
        private string PrepareSearch(NSearchCommon Search, out OMError Error)
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            var sql = new StringBuilder();
            var before = new List<string>();
            var after = new List<string>();
            Error = processor.PrepareDynamicSQL(ref Search, ref sql, ref before, ref after);
            return SqlText.Squeeze(sql);
        }

        private static XmlNode Node(string Xml)
        {
            var document = new XmlDocument();
            document.LoadXml(Xml);
            return document.DocumentElement;
        }

        [Fact]
        public void SearchQueryIsTaggedXmlOverTheFilteredObjects()
        {
            OMError error;
            string sql = PrepareSearch(ItemSearch(), out error);

            Assert.Null(error);
            // Variables are declared with the type of the field each one filters.
            Assert.Contains("DECLARE @Var0 NVARCHAR(MAX); DECLARE @Var1 BIGINT;", sql);
            // Matching ids go into the @TEOBJECT table variable first, and every later row joins
            // back to it.
            Assert.Contains("INSERT INTO @TEOBJECT (FILTEREDOBJID) SELECT DISTINCT(TE.ITEMID) FROM ALENT_ITEM AS TE WHERE ( ( TE.ITEMID > @Var1 ) AND (TE.NAME = @Var0 ) )", sql);
            // The first UNION branch is the header row: tag 1 with NULL in each column, where each
            // column alias spells out tag, element name and directive. Quotes inside the generated
            // text come out doubled.
            Assert.Contains("SELECT 1 AS TAG, NULL AS PARENT, NULL AS [ITEMS!1], ''zzz'' AS [ITEM!2], NULL AS [ITEM!2!ITEMID!ELEMENTXSINIL], NULL AS [ITEM!2!NAME!ELEMENT]", sql);
            // NAME is wrapped in ISNULL so empty names still produce an element.
            Assert.Contains("UNION SELECT 2 AS TAG, 1 AS PARENT, NULL, NULL, TE.ITEMID, ISNULL(TE.NAME,'''') FROM @TEOBJECT AS TEEU INNER JOIN ALENT_ITEM AS TE ON TE.ITEMID = TEEU.FILTEREDOBJID", sql);
            // FOR XML EXPLICIT needs the rows in tree order. The ORDER BY first sorts on [ITEM!2],
            // with the header's ''zzz'' in that column, and then on the requested key.
            Assert.Contains("ORDER BY [ITEM!2] DESC , [ITEM!2!ITEMID!ELEMENTXSINIL] ASC FOR XML EXPLICIT", sql);
            // Values are assigned to the variables only after the text is built, and everything
            // runs through sp_executesql with the values passed as parameters. The STARTSWITH
            // value in other tests gets its % at this step.
            Assert.Contains("SET @Var0 = N'Widget'; SET @Var1 = 0; EXECUTE sp_executesql @SQLString, @ParmDefinition, @Var0,@Var1", sql);
        }

        [Fact]
        public void RelatedObjectsAndRelationshipFiltersJoinThroughTheAssembly()
        {
            OMError error;
            string sql = PrepareSearch(ItemWithPartsSearch(), out error);

            Assert.Null(error);
            // Generated aliases end in a number that varies, so the regex captures the ASSEMBLY
            // and ALENT_PART aliases once and back-references them. The relationship filter adds
            // both the PNAME test and RELATIONSHIPTYPEID = 7.
            Assert.Matches(@"FROM ALENT_ITEM AS TE INNER JOIN ALOM_ASSEMBLY (ASSEMBLY\d+) ON \1.CONTAINERID = TE.ITEMID INNER JOIN ALENT_PART (ALENT_PART\d+) ON \1.CONTAINSID = \2.PARTID WHERE \( \(\(\2.PNAME LIKE @Var2 \) AND \(\1.RELATIONSHIPTYPEID = 7\)\) AND \( TE.ITEMID > @Var1 \) AND \(TE.NAME = @Var0 \) \)", sql);
            Assert.Contains("SET @Var2 = N'Bo%';", sql);
            // Related part ids are collected into their own table variable, keyed by the filtered
            // item id they came from.
            Assert.Contains("INSERT INTO @REOWNS4 (OWNS1,FILTEREDOBJID ) SELECT ASSEMBLY.CONTAINSID, TEOBJECT_ALIAS.FILTEREDOBJID FROM ALOM_ASSEMBLY ASSEMBLY INNER JOIN @TEOBJECT TEOBJECT_ALIAS ON ASSEMBLY.CONTAINERID = TEOBJECT_ALIAS.FILTEREDOBJID AND ASSEMBLY.RELATIONSHIPTYPEID = 7", sql);
            // Besides the OWNS and PART columns, the header adds an INT-typed SORTPARTITION!5
            // column named SP1.
            Assert.Contains("NULL AS [OWNS!3!], NULL AS [PART!4!PARTID!ELEMENTXSINIL], NULL AS [PART!4!PNAME!ELEMENT], CAST(NULL AS INT) AS [SORTPARTITION!5!SP1!ELEMENT]", sql);
            // The part row (tag 4, parent 3) repeats the owning item id in the ITEMID column, so
            // ORDER BY places it under that item. It ends with the sort value 1 for SP1.
            Assert.Contains("UNION SELECT 4 AS TAG, 3 AS PARENT, NULL, NULL, REOWNS4.FILTEREDOBJID , NULL, NULL, RE.PARTID, ISNULL(RE.PNAME,''''), 1 FROM ALENT_PART AS RE INNER JOIN @REOWNS4 AS REOWNS4 ON RE.PARTID = REOWNS4.OWNS1", sql);
            Assert.Contains("[SORTPARTITION!5!SP1!ELEMENT] ASC", sql);
        }

        [Fact]
        public void FilterCombinationsBuildATableVariablePerFilter()
        {
            NSearchCommon search = ItemSearch();
            // A combination string replaces the default AND of all filters with one table variable
            // per filter id, and the combination is then joined.
            search.HierarchyObjectList[0].m_FilterCombination = "(1 AND 2)";
            OMError error;
            string sql = PrepareSearch(search, out error);

            Assert.Null(error);
            // Names include the filter id (1 or 2) plus a varying number, hence the \d+ and the
            // back-reference.
            Assert.Matches(@"DECLARE @(FILTER_ALENT_ITEM_1\d+) TABLE \(FILTEREDOBJID NUMERIC\) INSERT INTO @\1 \(FILTEREDOBJID\) SELECT ITEMID FROM ALENT_ITEM WHERE ALENT_ITEM.NAME = @Var0", sql);
            Assert.Matches(@"INNER JOIN @FILTER_ALENT_ITEM_2\d+ FILTER_ALENT_ITEM_2\d+_ALIAS ON", sql);
            // The AND of the two filter tables is written as inner joins into a FILTER_INNERJOIN
            // table, and @TEOBJECT is filled from that table.
            Assert.Matches(@"INSERT INTO @TEOBJECT \(FILTEREDOBJID\) SELECT DISTINCT FILTER_INNERJOIN_\d+.FILTEREDOBJID FROM @FILTER_INNERJOIN_\d+", sql);
        }

        [Fact]
        public void SearchErrorsComeBackAndSingleFilterCombinationsStayPlain()
        {
            OMError error;
            NSearchCommon search = ItemSearch();
            // A filter on a field the node lacks returns an OMError naming the field.
            search.HierarchyObjectList[0].FilterCollectionList[0].m_FieldName = "NOPE";
            PrepareSearch(search, out error);
            Assert.Equal("FieldName NOPE Not Found", error.ErrorMessage);

            search = ItemSearch();
            // The missing closing parenthesis makes the combination invalid.
            search.HierarchyObjectList[0].m_FilterCombination = "(1 AND 2";
            PrepareSearch(search, out error);
            Assert.Equal("Filter Combination is Invalid", error.ErrorMessage);

            // With one filter left, both an empty combination and a bare "1" yield one plain WHERE
            // and one @TEOBJECT insert, with no per-filter tables.
            foreach (string combination in new[] { "", "1" })
            {
                search = ItemSearch();
                search.HierarchyObjectList[0].FilterCollectionList.RemoveAt(1);
                search.HierarchyObjectList[0].m_FilterCombination = combination;
                string sql = PrepareSearch(search, out error);
                Assert.Null(error);
                Assert.Single(Regex.Matches(sql, "INSERT INTO @TEOBJECT"));
                Assert.Contains("FROM ALENT_ITEM AS TE WHERE ( (TE.NAME = @Var0 ) )", sql);
            }
        }

        [Fact]
        public void PagedSearchesNumberTheirRowsByTheSortedColumns()
        {
            OMError error;
            NSearchCommon search = ItemSearch();
            // Page 2 of 10 with m_PagingSortField NAME numbers rows by NAME inside a DISTINCT
            // subquery that carries NAME alongside the id.
            search.HierarchyObjectList[0].m_DoPaging = true;
            search.HierarchyObjectList[0].m_PageNumber = 2;
            search.HierarchyObjectList[0].m_RecordsPerPage = 10;
            search.HierarchyObjectList[0].m_PagingSortField = "NAME";
            string sql = PrepareSearch(search, out error);
            Assert.Null(error);
            Assert.Contains("select ITEMID from (SELECT DISTINCT(ITEMID), ROW_NUMBER() OVER (ORDER BY NAME ) AS ROWNUMBER FROM (select distinct(TE.ITEMID), TE.NAME from ALENT_ITEM as TE WHERE", sql);

            var subNote = new HierarchyObject { m_RelationshipName = "SUBNOTE", m_RelationshipTypeID = 9, m_CollectionName = "SUBNOTES", m_ObjectTypeName = "NOTE", m_ObjectType = "FACET",
                m_ObjectTypeID = 20, m_TableName = "ALFCT_NOTE", m_PrimaryKeyName = "NOTEID", m_ObjectAliasName = "SUBNOTE" };
            // A facet-to-facet child is paged through ALOM_ASSEMBLY, and its ROW_NUMBER follows
            // the child's SortSpecification (BODY DESC).
            sql = PrepareSearch(NoteSearch(subNote, new SortSpecification { m_SortFieldName = "BODY", m_SortOrder = "DESC" }), out error);
            Assert.Null(error);
            Assert.Contains("SELECT ALASSEMBLY.CONTAINSID, TEOBJECT_ALIAS.FILTEREDOBJID, row_number() OVER (ORDER BY ALFCT_NOTE_ALIAS.BODY DESC ) AS ROWNUMBER, BODY FROM ALOM_ASSEMBLY ALASSEMBLY", sql);

            var item = new HierarchyObject { m_RelationshipName = "HASNOTE", m_RelationshipTypeID = 8, m_CollectionName = "ITEMS", m_ObjectTypeName = "ITEM", m_ObjectType = "ENTITY",
                m_ObjectTypeID = 10, m_TableName = "ALENT_ITEM", m_PrimaryKeyName = "ITEMID", m_ObjectAliasName = "ITEM" };
            // An entity child of a facet, with no sort specification, is paged through
            // ALOM_ASSOENTITYFACET and numbered by ENTITYID ascending. Setting m_Paging on the
            // search adds a count(*) column for TotalRecordCount.
            search = NoteSearch(item);
            search.m_Paging = true;
            sql = PrepareSearch(search, out error);
            Assert.Null(error);
            Assert.Contains("SELECT ENTITYID, FILTEREDOBJID FROM ( SELECT ASSOENTFCT.ENTITYID, TEOBJECT_ALIAS.FILTEREDOBJID, row_number() OVER (ORDER BY (ASSOENTFCT.ENTITYID) ASC) AS ROWNUMBER FROM ALOM_ASSOENTITYFACET ASSOENTFCT", sql);
            Assert.Contains("count(*) as [Paging!1!TotalRecordCount] FROM ALOM_ASSOENTITYFACET ASSOENTFCT INNER JOIN @TEOBJECT", sql);
        }

        [Fact]
        public void AggregatesGroupByEveryShownFieldAndKeepTheColumnCount()
        {
            OMError error;
            NSearchCommon search = ItemSearch();
            // This aggregate names a relationship, so the item row leaves its column NULL. The MAX
            // aggregate is computed inline.
            search.HierarchyObjectList[0].AggregateAttrList.Add(new AggregateAttributes { m_FunctionName = "COUNT", m_FieldName = "PNAME", m_Alias = "PARTS", m_RelationshipName = "OWNS" });
            search.HierarchyObjectList[0].AggregateAttrList.Add(new AggregateAttributes { m_FunctionName = "MAX", m_FieldName = "NAME", m_Alias = "LAST" });
            // Eight counts TAG, PARENT, ITEMS, ITEM, ITEMID, NAME and the two aggregate columns.
            search.m_TotalNumberOfFields = 8;
            string sql = PrepareSearch(search, out error);
            Assert.Null(error);
            Assert.Contains("NULL AS [ITEM!2!PARTS!ELEMENT], NULL AS [ITEM!2!LAST!ELEMENT]", sql);
            // Once an aggregate is present, the item row is grouped by every shown field,
            // TE.ITEMID and TE.NAME.
            Assert.Contains("UNION SELECT 2 AS TAG, 1 AS PARENT, NULL, NULL, TE.ITEMID, ISNULL(TE.NAME,''''), NULL, MAX(ISNULL(TE.NAME,'''')) FROM @TEOBJECT AS TEEU INNER JOIN ALENT_ITEM AS TE ON TE.ITEMID = TEEU.FILTEREDOBJID GROUP BY TE.ITEMID, TE.NAME ORDER BY", sql);

            search = ItemSearch();
            // With no shown fields, the row holds only the COUNT and the SQL has no GROUP BY.
            search.HierarchyObjectList[0].FieldCollectionList.Clear();
            search.HierarchyObjectList[0].AggregateAttrList.Add(new AggregateAttributes { m_FunctionName = "COUNT", m_FieldName = "ITEMID", m_Alias = "ITEMS" });
            sql = PrepareSearch(search, out error);
            Assert.Null(error);
            Assert.Contains("UNION SELECT 2 AS TAG, 1 AS PARENT, NULL, NULL, COUNT(ISNULL(TE.ITEMID,'''')) FROM @TEOBJECT AS TEEU INNER JOIN ALENT_ITEM AS TE ON TE.ITEMID = TEEU.FILTEREDOBJID ORDER BY", sql);
        }

        [Fact]
        public void ChildFiltersThroughARecursiveRelationshipJoinTheRelatedRow()
        {
            OMError error;
            NSearchCommon search = ItemWithPartsSearch();
            // A child-node filter through another relationship (SUBPART) joins a second
            // ALOM_ASSEMBLY from the part row, and m_IsParent decides which end is which. BOTTOMUP
            // matches the part as CONTAINERID and the filtered part as CONTAINSID.
            search.HierarchyObjectList[1].FilterCollectionList.Add(new FilterCollection { m_FilterID = 4, m_FieldName = "PNAME", m_Operator = "EQUALTO", m_FieldValue = "Axle", m_RelationshipName = "SUBPART", m_IsParent = "BOTTOMUP" });
            string sql = PrepareSearch(search, out error);
            Assert.Null(error);
            Assert.Matches(@"INNER JOIN ALENT_PART ALENT_PART_ALIAS ON ALENT_PART_ALIAS.PARTID = ASSEMBLY.CONTAINSID INNER JOIN ALOM_ASSEMBLY (ASSEMBLY\d+) ON \1.CONTAINERID = ALENT_PART_ALIAS.PARTID INNER JOIN ALENT_PART (ALENT_PART\d+) ON \1.CONTAINSID = \2.PARTID WHERE", sql);

            search = ItemWithPartsSearch();
            // TOPDOWN reverses the two ends: the part is CONTAINSID and the filtered part is
            // CONTAINERID.
            search.HierarchyObjectList[1].FilterCollectionList.Add(new FilterCollection { m_FilterID = 4, m_FieldName = "PNAME", m_Operator = "EQUALTO", m_FieldValue = "Axle", m_RelationshipName = "SUBPART", m_IsParent = "TOPDOWN" });
            sql = PrepareSearch(search, out error);
            Assert.Matches(@"INNER JOIN ALOM_ASSEMBLY (ASSEMBLY\d+) ON \1.CONTAINSID = ALENT_PART_ALIAS.PARTID INNER JOIN ALENT_PART (ALENT_PART\d+) ON \1.CONTAINERID = \2.PARTID WHERE", sql);
        }

        [Fact]
        public void FileSystemRowsKeepTheColumnsOfTheStructure()
        {
            OMError error;
            NSearchCommon search = ItemSearch();
            // The AL$FILESYSTEM_AL$ relationship gives FILESYSTEM!3 and FILE!4 columns. The node
            // has no m_ObjectAliasName or type id and only a FILE custom field.
            var files = new HierarchyObject
            {
                m_TagID = 2, m_ParentID = 1, m_IsRelatedEntity = true, m_RelationshipName = "AL$FILESYSTEM_AL$", m_RelatedObjectLevel = 1,
                m_CollectionName = "FILES", m_ObjectTypeName = "FILE", m_ObjectType = "ENTITY", m_TableName = "ALFS_FILE", m_PrimaryKeyName = "FILEID"
            };
            files.CustomFieldCollectionList.Add(new FieldCollection { m_FieldName = "ATTACHMENT", m_FieldDataType = "FILE" });
            search.HierarchyObjectList.Add(files);
            search.SortPartitionList.Add(new SortPartition { m_NodeID = 1 });
            search.SortPartitionList.Add(new SortPartition
            {
                m_NodeID = 2, m_ParentID = 1, m_SortPartitionColumnName = "SP1", m_StartColumnNumber = 7,
                PredecessorList = { new Predecessor { m_PredecessorID = 1, m_NumberofFields = 2, m_StartColumnNumber = 5 }, new Predecessor { m_PredecessorID = 1, m_StartColumnNumber = 7 } }
            });
            // Eight counts TAG, PARENT, ITEMS, ITEM, ITEMID, NAME, FILESYSTEM and FILE.
            search.m_TotalNumberOfFields = 8;
            string sql = PrepareSearch(search, out error);
            Assert.Null(error);
            Assert.Contains("NULL AS [ITEM!2!NAME!ELEMENT], NULL AS [FILESYSTEM!3!], NULL AS [FILE!4!] UNION", sql);
            // The filesystem row fills only the item id column and leaves the remaining columns
            // NULL, so the UNION keeps one column count.
            Assert.Contains("UNION SELECT 3 AS TAG, 2 AS PARENT , NULL, NULL, TEOBJECT_ALIAS.FILTEREDOBJID , NULL, NULL, NULL FROM @TEOBJECT AS TEOBJECT_ALIAS", sql);
        }

        [Fact]
        public void FlatSearchQueryJoinsTemporaryTables()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            NSearchCommon search = ItemWithPartsSearch();
            var sql = new StringBuilder();

            // The flat variant uses #TEOBJECT and #REOWNS temporary tables instead of table
            // variables. It selects columns named OBJECT$FIELD through LEFT OUTER JOINs, and it
            // needs no before and after lists.
            Assert.Null(processor.PrepareDynamicSQL_Scalar(ref search, ref sql));
            string text = SqlText.Squeeze(sql);
            Assert.Contains("CREATE TABLE #TEOBJECT(FILTEREDOBJID NUMERIC) INSERT INTO #TEOBJECT (FILTEREDOBJID) SELECT DISTINCT(TE.ITEMID) FROM ALENT_ITEM AS TE", text);
            Assert.Contains("SELECT ITEM.ITEMID AS ITEM$ITEMID,ITEM.NAME AS ITEM$NAME,PART.PARTID AS PART$PARTID,PART.PNAME AS PART$PNAME FROM #TEOBJECT TEOBJECT_ALIAS LEFT OUTER JOIN ALENT_ITEM AS ITEM ON TEOBJECT_ALIAS.FILTEREDOBJID = ITEM.ITEMID", text);
            Assert.Contains("LEFT OUTER JOIN #REOWNS0 REOWNS0_ALIAS ON ITEM.ITEMID = REOWNS0_ALIAS.FILTEREDOBJID LEFT OUTER JOIN ALENT_PART AS PART ON PART.PARTID = REOWNS0_ALIAS.OWNS1", text);
            Assert.Contains("EXECUTE sp_executesql @SQLString, @ParmDefinition, @Var0,@Var1,@Var2", text);

            search = ItemSearch();
            // The CURRENCY field is placed first and shows as PRICE_C and PRICE_A columns.
            // Renaming NAME's alias to LABEL shows the alias is used in both the select list and
            // the ORDER BY.
            search.HierarchyObjectList[0].FieldCollectionList.Insert(0, new FieldCollection { m_FieldName = "PRICE", m_Alias = "PRICE", m_FieldDataType = "CURRENCY" });
            search.HierarchyObjectList[0].FieldCollectionList[2].m_Alias = "LABEL";
            // The expected ORDER BY lists LABEL DESC before ITEMID ASC.
            search.HierarchyObjectList[0].SortSpecificationList.Add(new SortSpecification { m_SortFieldName = "NAME", m_SortOrder = "DESC", m_SortSequence = 2 });
            search.HierarchyObjectList[0].SortSpecificationList.Add(new SortSpecification { m_SortFieldName = "ITEMID", m_SortOrder = "ASC" });
            Assert.Null(processor.PrepareDynamicSQL_Scalar(ref search, ref sql));
            text = SqlText.Squeeze(sql);
            Assert.Contains("SELECT ITEM.PRICE_C AS ITEM$PRICE_C,ITEM.PRICE_A AS ITEM$PRICE_A,ITEM.ITEMID AS ITEM$ITEMID,", text);
            Assert.Contains("ITEM.NAME AS ITEM$LABEL", text);
            Assert.Contains("ORDER BY ITEM$LABEL DESC,ITEM$ITEMID ASC", text);
        }

        /// <summary>
        /// Builds one filter against ITEMTYPE with alias TE and returns either the squeezed clause
        /// or "ERROR " followed by the message. FilterXML, when given, becomes the filter's
        /// m_XMLNode, which supplies typed values.
        /// </summary>
        private static string FilterString(string FieldName, string Operator, string Value, out FilterCollection Filter, string FilterXML = null)
        {
            XmlNode typeNode = Node(ItemType);
            Filter = new FilterCollection { m_FieldName = FieldName, m_Operator = Operator, m_FieldValue = Value, m_XMLNode = FilterXML == null ? null : Node(FilterXML) };
            var clause = new StringBuilder();
            OMError error = new SQLQueryProcessor().GetFilterString("TE", Filter, ref clause, ref typeNode, false);
            return error != null ? "ERROR " + error.ErrorMessage : SqlText.Squeeze(clause).Trim();
        }

        [Fact]
        public void FilterCriterionIsParameterized()
        {
            FilterCollection filter;
            // The value never appears in the clause. It goes to m_FieldValueParameterized with its
            // own quote doubled and the whole literal quoted a second time, as
            // ReplaceSingleQuote(…, true) does in the next test.
            Assert.Equal("TE.NAME = @PARAM1", FilterString("NAME", "EQUALTO", "O'Brien", out filter));
            Assert.Equal("NVARCHAR(MAX)", filter.m_FieldDataType);
            Assert.Equal(new[] { "@PARAM1" }, filter.m_ParameterizedVariables);
            Assert.Equal(new[] { "N''O''''Brien''" }, filter.m_FieldValueParameterized);
        }

        [Fact]
        public void LikeValuesEscapeTheirWildcards()
        {
            FilterCollection filter;
            // In the LIKE value, %, _ and [ are each wrapped in brackets so they match literally,
            // and the CONTAINS operator then surrounds the value with %.
            Assert.Equal("TE.NAME LIKE @PARAM1", FilterString("NAME", "CONTAINS", "50%_[x]", out filter));
            Assert.Equal("N''%50[%][_][[]x]%''", filter.m_FieldValueParameterized[0]);
            // NOTLIKE also accepts NULL columns, which NOT LIKE alone would skip.
            Assert.Equal("TE.NAME NOT LIKE @PARAM1 or TE.NAME is null", FilterString("NAME", "NOTLIKE", "x", out filter));
            // EQUALTO on a named-hierarchy multiselect turns into a LIKE that looks for the value
            // between $AL$ markers.
            Assert.Equal("TE.TAGS LIKE @PARAM1", FilterString("TAGS", "EQUALTO", "red", out filter));
            Assert.Equal("N''%$AL$red$AL$%''", filter.m_FieldValueParameterized[0]);

            var processor = new SQLQueryProcessor();
            Assert.Equal("N''a%''", processor.GetStringValue("a", "STARTSWITH"));
            Assert.Equal("x = N'y' ", processor.GetCaseDependentClause("x", "=", "N'y'", "false").ToString());
            Assert.Equal("x COLLATE SQL_Latin1_General_CP1_CS_AS = N'y' ", processor.GetCaseDependentClause("x", "=", "N'y'", "True").ToString());
            Assert.Equal("a''''b", processor.ReplaceSingleQuote("a'b", true));
            Assert.Equal("a''b", processor.ReplaceSingleQuote("a'b", false));
        }

        [Fact]
        public void InListsSplitTheirValues()
        {
            FilterCollection filter;
            // The quoted items are unwrapped and joined with commas. The split function is given
            // the joined list and a second parameter, '3'.
            Assert.Equal("TE.NAME IN ( Select Data From dbo.splitEx( @PARAM1 ,'','', @PARAM2 ) )", FilterString("NAME", "IN", "'ab','c,d'", out filter));
            Assert.Equal(new[] { "N''ab,c,d''", "'3'" }, filter.m_FieldValueParameterized);
            // For NOTIN the surrounding parentheses are stripped and dbo.split takes only the
            // list.
            Assert.Equal("TE.ITEMID NOT IN ( Select Data From dbo.split( @PARAM1 ,'','') )", FilterString("ITEMID", "NOTIN", "(1,2,3)", out filter));
            Assert.Equal("N''1,2,3''", filter.m_FieldValueParameterized[0]);
        }

        [Fact]
        public void NullsAndAmountsCompareAsSqlServerNeeds()
        {
            FilterCollection filter;
            Assert.Equal("TE.NAME IS NULL", FilterString("NAME", "IS", "NULL", out filter));
            Assert.Equal("TE.ITEMID IS NOT NULL", FilterString("ITEMID", "IS NOT", "NULL", out filter));
            // On a CURRENCY field, the expression TYPE selects the half to compare: CURRENCY tests
            // PRICE_C and CURRENCY_AMOUNT tests PRICE_A as MONEY.
            Assert.Equal("TE.PRICE_C IS NULL", FilterString("PRICE", "IS", "", out filter, "<FILTER><EXPRESSIONVALUE><TYPE>CURRENCY</TYPE><VALUE Order='1'>NULL</VALUE></EXPRESSIONVALUE></FILTER>"));
            Assert.Equal("TE.PRICE_A > @PARAM1", FilterString("PRICE", "GREATERTHAN", "", out filter, "<FILTER><EXPRESSIONVALUE><TYPE>CURRENCY_AMOUNT</TYPE><VALUE Order='1'>12.5</VALUE></EXPRESSIONVALUE></FILTER>"));
            Assert.Equal("MONEY", filter.m_FieldDataType);
            Assert.Equal("TE.WEIGHT > @PARAM1", FilterString("WEIGHT", "GREATERTHAN", "", out filter, "<FILTER><EXPRESSIONVALUE><VALUE Order='1'>10.75</VALUE></EXPRESSIONVALUE></FILTER>"));
            Assert.Equal("DECIMAL(30,4)", filter.m_FieldDataType);
            Assert.Equal("TE.WEIGHT IS NULL", FilterString("WEIGHT", "IS", "NULL", out filter, "<FILTER><EXPRESSIONVALUE><VALUE Order='1'>NULL</VALUE></EXPRESSIONVALUE></FILTER>"));
            // A NULL comparison is written inline and records no parameters.
            Assert.Empty(filter.m_ParameterizedVariables);
            Assert.Equal("TE.RATIO > @PARAM1", FilterString("RATIO", "GREATERTHAN", "12345.678", out filter));
            // FLOAT values are parameterized without quotes.
            Assert.Equal("12345.678", filter.m_FieldValueParameterized[0]);
            Assert.Equal("ERROR FieldName NOPE Not Found", FilterString("NOPE", "EQUALTO", "x", out filter));
        }

        /// <summary>
        /// Pulls every M/d/yyyy H:m:s timestamp from the text in order, parsed with the invariant
        /// culture, so expected dates can be compared without caring about the surrounding SQL.
        /// </summary>
        private static List<DateTime> Dates(string Sql)
        {
            return Regex.Matches(Sql, @"(\d+)/(\d+)/(\d+) (\d+):(\d+):(\d+)").Cast<Match>()
                .Select(M => DateTime.ParseExact(M.Value, "M/d/yyyy H:m:s", CultureInfo.InvariantCulture)).ToList();
        }

        [Fact]
        public void DateFiltersCoverTheWholeDay()
        {
            var processor = new SQLQueryProcessor();
            XmlNode filter = Node("<FILTER><EXPRESSIONVALUE><VALUE><DAY>10</DAY><MONTH>3</MONTH><YEAR>2024</YEAR></VALUE></EXPRESSIONVALUE></FILTER>");

            // Equality on a date covers the whole day, from 0:0:0 through 23:59:59. Convert style
            // 101 reads the month first, so 3/10/2024 is March 10.
            Assert.Equal("TE.CREATED BETWEEN CONVERT(DATETIME,''3/10/2024 0:0:0'',101) AND CONVERT(DATETIME,''3/10/2024 23:59:59'',101)", SqlText.Squeeze(processor.PrepareDateFilter("TE.CREATED", " =", filter)).Trim());
            // Less-than compares against the start of the day only.
            Assert.Equal("TE.CREATED < CONVERT(DATETIME,''3/10/2024 0:0:0'',101)", SqlText.Squeeze(processor.PrepareDateFilter("TE.CREATED", " <", filter)).Trim());
            var parameterized = new FilterCollection();
            // Not-equal becomes NOT BETWEEN, and the two day bounds are stored as @PARAM1 and
            // @PARAM2 values.
            Assert.Equal("TE.CREATED NOT BETWEEN @PARAM1 AND @PARAM2", SqlText.Squeeze(processor.PrepareDateFilterEx(parameterized, "TE.CREATED", " <>", filter)).Trim());
            Assert.Equal("CONVERT(DATETIME,''3/10/2024 23:59:59'',101)", parameterized.m_FieldValueParameterized[1]);
            Assert.Equal("CONVERT(DATETIME,'3/10/2024',101)", processor.ConvertDate("3/10/2024"));
        }

        public static IEnumerable<object[]> DateMacros()
        {
            DateTime today = DateTime.Today;
            // Weeks start on Sunday. On a Wednesday DayOfWeek is 3, so week lands three days back.
            DateTime week = today.AddDays(-(int)today.DayOfWeek);
            DateTime month = today.AddDays(1 - today.Day);
            // Month 5 gives (5-1)/3*3+1 = 4, so the quarter starts on the first of April.
            DateTime quarter = new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1);
            DateTime year = new DateTime(today.Year, 1, 1);
            var ranges = new Dictionary<string, DateTime[]>
            {
                { "TODAY", new[] { today, today } },
                { "YESTERDAY", new[] { today.AddDays(-1), today.AddDays(-1) } },
                { "THIS_WEEK", new[] { week, week.AddDays(6) } },
                { "THIS_WEEK_TO_DATE", new[] { week, today } },
                { "LAST_WEEK", new[] { week.AddDays(-7), week.AddDays(-1) } },
                { "LAST_WEEK_TO_DATE", new[] { week.AddDays(-7), today } },
                { "THIS_MONTH", new[] { month, month.AddMonths(1).AddDays(-1) } },
                { "THIS_MONTH_TO_DATE", new[] { month, today } },
                { "LAST_MONTH", new[] { month.AddMonths(-1), month.AddDays(-1) } },
                { "LAST_MONTH_TO_DATE", new[] { month.AddMonths(-1), today } },
                { "THIS_QUARTER", new[] { quarter, quarter.AddMonths(3).AddDays(-1) } },
                { "THIS_QUARTER_TO_DATE", new[] { quarter, today } },
                { "LAST_QUARTER", new[] { quarter.AddMonths(-3), quarter.AddDays(-1) } },
                { "LAST_QUARTER_TO_DATE", new[] { quarter.AddMonths(-3), today } },
                { "THIS_YEAR", new[] { year, year.AddYears(1).AddDays(-1) } },
                { "THIS_YEAR_TO_DATE", new[] { year, today } },
                { "LAST_YEAR", new[] { year.AddYears(-1), year.AddDays(-1) } },
                { "LAST_YEAR_TO_DATE", new[] { year.AddYears(-1), today } },
            };
            foreach (KeyValuePair<string, DateTime[]> range in ranges)
            {
                // Each range ends 86399 seconds (24*3600 - 1) after the midnight of its last day,
                // so the last day is covered through 23:59:59.
                yield return new object[] { range.Key, " BETWEEN ", new[] { range.Value[0], range.Value[1].AddSeconds(86399) } };
            }
            // A strict less-than stops at today's midnight, while less-or-equal runs to the end of
            // today. Greater-than and greater-or-equal are the mirror image.
            yield return new object[] { "LESS_THAN_TODAY", " < ", new[] { today } };
            yield return new object[] { "LESS_THAN_EQUALTO_TODAY", " <= ", new[] { today.AddSeconds(86399) } };
            yield return new object[] { "GREATER_THAN_TODAY", " > ", new[] { today.AddSeconds(86399) } };
            yield return new object[] { "GREATER_THAN_EQUALTO_TODAY", " >= ", new[] { today } };
        }

        [Theory]
        [MemberData(nameof(DateMacros))]
        public void DateMacrosCoverTheirPeriod(string Macro, string Comparison, DateTime[] Expected)
        {
            var processor = new SQLQueryProcessor();
            string plain = SqlText.Squeeze(processor.PrepareDateMacroFilter("TE.CREATED", Macro, (string)null));
            var parameterized = new FilterCollection();
            string withParameters = SqlText.Squeeze(processor.PrepareDateMacroFilterEx(parameterized, "TE.CREATED", Macro, null));
            string fromNode = SqlText.Squeeze(processor.PrepareDateMacroFilter("TE.CREATED", Macro, Node("<FILTER/>")));

            Assert.Contains("TE.CREATED" + Comparison, plain);
            Assert.Equal(Expected, Dates(plain));
            Assert.Contains("TE.CREATED" + Comparison + "@PARAM1", withParameters);
            Assert.Equal(Expected, Dates(string.Join(" ", parameterized.m_FieldValueParameterized)));
            // The node-based overload must produce the same SQL as the string one. Both sides are
            // normalized so midnight written as 0:0:0 or as 00:00:00 compares equal.
            Assert.Equal(plain.Replace("0:0:0", "00:00:00"), fromNode.Replace("0:0:0", "00:00:00"));
        }

        [Fact]
        public void QuickSearchesFindObjectsByTheirSearchFields()
        {
            SQLQueryProcessor processor = m_StandIn.NewProcessor();
            XmlNode note = Node("<TYPE><OBJECTTYPE>FACET</OBJECTTYPE><TYPEID>20</TYPEID><TYPENAME>NOTE</TYPENAME><TABLENAME>ALFCT_NOTE</TABLENAME><PRIMARYKEY>NOTEID</PRIMARYKEY><FIELDCOLLECTION>"
                + "<FIELD><FIELDNAME>BODY</FIELDNAME><FIELDTYPE>STRING</FIELDTYPE><ISSEARCHFIELD>TRUE</ISSEARCHFIELD><ISNAMEDHIERARCHY>FALSE</ISNAMEDHIERARCHY></FIELD>"
                + "<FIELD><FIELDNAME>TITLE</FIELDNAME><FIELDTYPE>STRING</FIELDTYPE><ISSEARCHFIELD>TRUE</ISSEARCHFIELD><ISNAMEDHIERARCHY>FALSE</ISNAMEDHIERARCHY></FIELD>"
                + "<FIELD><FIELDNAME>ATTACHMENT</FIELDNAME><FIELDTYPE>FILE</FIELDTYPE></FIELD></FIELDCOLLECTION></TYPE>");
            XmlNode item = Node("<TYPE><OBJECTTYPE>ENTITY</OBJECTTYPE><TYPENAME>ITEM</TYPENAME><TABLENAME>ALENT_ITEM</TABLENAME><PRIMARYKEY>ITEMID</PRIMARYKEY><FIELDCOLLECTION/></TYPE>");
            // The clause is written for DummyField, and the expected SQL repeats it once per
            // ISSEARCHFIELD field (BODY, TITLE), joined by OR. The FILE field ATTACHMENT is not
            // searched.
            const string dummy = "DummyField LIKE N''%bolt%''";
            string target = null, entityFacets = null, facetFacets = null, fullText = null, itemFiles = null, noteFiles = null;

            Assert.Null(processor.SearchTargetObjectForQueryString(note, dummy, "DummyField", ref target));
            Assert.Equal(" INSERT INTO @SSFILTEREDTABLE (SSOBJECTID) SELECT NOTEID FROM ALFCT_NOTE where ( BODY LIKE N''%bolt%'' OR TITLE LIKE N''%bolt%'' )", target);
            // An entity parent finds matching note facets through ALOM_ASSOENTITYFACET, limited to
            // ENTITYTYPEID 10. A facet parent uses ALOM_ASSEMBLY with CONTAINERTYPEID 20 instead.
            Assert.Null(processor.SearchSubFacetsForQueryString(note, "ENTITY", 10, dummy, "DummyField", ref entityFacets));
            Assert.Contains("Select ALOM_ASSOENTITYFACET.ENTITYID from ALOM_ASSOENTITYFACET inner join ALFCT_NOTE on ALOM_ASSOENTITYFACET.FACETID = ALFCT_NOTE.NOTEID where ALOM_ASSOENTITYFACET.ENTITYTYPEID = 10  and ( BODY LIKE", entityFacets);
            Assert.Null(processor.SearchSubFacetsForQueryString(note, "FACET", 20, dummy, "DummyField", ref facetFacets));
            Assert.Equal("Select CONTAINERID from ALOM_ASSEMBLY where CONTAINERTYPEID = 20 and CONTAINSID in ( SELECT NOTEID FROM ALFCT_NOTE where BODY LIKE N''%bolt%'' OR TITLE LIKE N''%bolt%'' )", facetFacets);
            // Marking the type FULLTEXTENABLED switches to a single CONTAINS over the search
            // fields. Each bare word and each quoted phrase becomes its own "*...*" term, and the
            // terms are joined with AND.
            note.AppendChild(note.OwnerDocument.CreateElement("FULLTEXTENABLED")).InnerText = "TRUE";
            Assert.Null(processor.SearchSubFacetsForQueryString(note, "ENTITY", 10, dummy, "DummyField", "steel \"hex bolt\"", ref fullText));
            Assert.EndsWith("and ( CONTAINS((BODY,TITLE),N'' (\"*steel*\") AND (\"*hex bolt*\") '') )", fullText);
            Assert.Null(processor.SearchSubFacetsForQueryString(note, "ENTITY", 10, dummy, "DummyField", "\"steel\" bolt \"hex nut\"", ref fullText));
            Assert.EndsWith("N'' (\"*steel*\") AND (\"*bolt*\") AND (\"*hex nut*\") '') )", fullText);

            // The file-text search upper-cases the terms, and "the" does not appear among them. It
            // joins ALFCT_SEARCHABLE_FILE_TEXT on the target's own id and reaches the note through
            // the HASNOTE entity-facet association.
            Assert.Null(processor.SearchTargetObjectForQueryStringInFile(item, "the steel bolt", "HASNOTE", ref itemFiles));
            Assert.Equal(" INSERT INTO @SSFILTEREDTABLE (SSOBJECTID) SELECT ITEMID FROM ALENT_ITEM  INNER JOIN ALOM_ASSOENTITYFACET ON ALENT_ITEM.ITEMID = ALOM_ASSOENTITYFACET.ENTITYID  INNER JOIN ALFCT_NOTE ON ALOM_ASSOENTITYFACET.FACETID = ALFCT_NOTE.NOTEID "
                + "INNER JOIN ALFCT_SEARCHABLE_FILE_TEXT ON ALENT_ITEM.ITEMID = ALFCT_SEARCHABLE_FILE_TEXT.OBJECTID AND CONTAINS ((FILETEXT),N'' (\"*STEEL*\") AND (\"*BOLT*\") '')", itemFiles);
            Assert.Null(processor.SearchSubFacetsForQueryStringInFile(note, 10, "the steel bolt", ref noteFiles));
            Assert.Contains("AND ALOM_ASSOENTITYFACET.ENTITYTYPEID = 10   INNER JOIN ALFCT_SEARCHABLE_FILE_TEXT ON ALFCT_NOTE.NOTEID = ALFCT_SEARCHABLE_FILE_TEXT.OBJECTID", noteFiles);
            Assert.Equal("SELECT NOTEID FROM ALFCT_NOTE", processor.GetSelectClauseForObject(note));
        }
    }
}
