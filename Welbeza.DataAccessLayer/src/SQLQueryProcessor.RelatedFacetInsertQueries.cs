/*
 * Builds the T-SQL text that declares a table variable for one related level of a hierarchy query
 * and fills it with rows reached from the parent level's table variable. It also hands out
 * sequential numbers from a counter kept on the processor. FormRFInsertQueries finds the parent in
 * m_NSearchCommonObj.HierarchyObjectList and picks the link table from the parent's and child's
 * object types. It builds an inner SELECT, optionally wrapped in a row_number paging query sorted
 * through GetSortFields, then adds the filter text from GetFilterClause. The result is appended to
 * the caller's builder. Finally it rewrites HierarchyObj's table name, column list and key so that
 * a level processed later can join to this one as its parent.
 */
using System;
using System.Text;
using Welbeza;
using Microsoft.Data.SqlXml;
using System.Collections.Generic;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// This class returns the records based on the input query model passed to it in the form of instance of NSearchCommon.
    /// This class will form the SQL query model based on the Generic SP
    /// </summary>
    public partial class SQLQueryProcessor : QueryProcessor
    {
        /// <summary>
        /// To handle REs and RFs
        /// </summary>
        /// <param name="HierarchyObj"></param>
        /// <returns></returns>
        private OMError FormRFInsertQueries(HierarchyObject HierarchyObj, ref StringBuilder REandRFInsertQuery)
        {
            // Returns the OMError that GetFilterClause produced for this level, which may be null,
            // or a new ERR_105 error if anything throws. The SQL itself goes into the caller's
            // REandRFInsertQuery. On an exception, any DECLARE and INSERT text already appended
            // there stays in it.
            OMError FilterCondition = null;
            OMError VMError = null;
            OMError retVal = null;
            HierarchyObject ParentHierarchyObj = null;
            String DefinedObjectTableColumnNames = null;
            String DefinedObjectInsertColumns = null;
            String DefinedObjectInsertColumnsWithType = null;
            String[] splitDefinedObjectInsertColumn = null;
            String SelectColumnNames = null;
            String SelectColumnNamesForMax = null;
            String STATIC_orderby_SortingOrderClause = null;
            String SortWhereClause = null;
            String SelectWhereClause = null;
            // Filled only on the paged path by GetPagingRecordNumbers and used as the two ends of
            // the ROWNUMBER BETWEEN filter.
            int FirstRecordNumber;
            int LastRecordNumber;
            // Counts columns as a loop walks them so the last column can be told apart: only the
            // last one gets the row_number expression and the FROM clause. Only one of the three
            // loops runs per call, so it is never reset.
            int SplitCount = 0;
            char[] Splitter = { ',' };
            // SelectColumnNamesForMaxOne collects the outer SELECT of the paged query: the key
            // column, the bare column names, then 'FROM ( '. REandRFInsertQueryPart holds the
            // inner SELECT with its joins. SelectColumnNamesForMaxTwo gets the same FROM, JOIN and
            // WHERE text without any column list, and ends up in PagingCountFromClause.
            StringBuilder SelectColumnNamesForMaxOne = new StringBuilder();
            StringBuilder SelectColumnNamesForMaxTwo = new StringBuilder(200);
            StringBuilder REandRFInsertQueryPart = new StringBuilder(CONST_MAX_IDS_FOR_IN);
            try
            {
                // The parent is the first object in the shared list whose m_TagID equals this
                // object's m_ParentID. If none matches, ParentHierarchyObj stays null and its
                // first use below throws, which the catch turns into an ERR_105 error. The
                // parent's m_EveryOneUserTableName, m_ColumnList and m_PrimaryKeyforTableVariable
                // must already be set, since they name the table variable joined below and its
                // columns.
                foreach (HierarchyObject Parent in m_NSearchCommonObj.HierarchyObjectList)
                {
                    if (Parent.m_TagID == HierarchyObj.m_ParentID)
                    {
                        ParentHierarchyObj = Parent;
                        break;
                    }
                }

                NSearchCommon.GetPrivilegeValueFromName(HierarchyObj.m_PrivilegeLevel);

                // Builds this level's own key column definition from relationship name plus
                // related object level. For example, relationship OWNS at level 2 gives 'OWNS2
                // NUMERIC, ', which is put in front of the parent's column list.
                DefinedObjectTableColumnNames = String.Concat(HierarchyObj.m_RelationshipName, HierarchyObj.m_RelatedObjectLevel, " NUMERIC, ");

                // The key column name without its type, e.g. OWNS2. Child levels join on it once
                // this object becomes their parent.
                HierarchyObj.m_PrimaryKeyforTableVariable = String.Concat(HierarchyObj.m_RelationshipName, HierarchyObj.m_RelatedObjectLevel);

                // Full column definition list for this level's table variable: its own key first,
                // then every column the parent carried. With a parent list 'ID1 NUMERIC, ID2
                // NUMERIC' this gives 'OWNS2 NUMERIC, ID1 NUMERIC, ID2 NUMERIC'.
                DefinedObjectInsertColumnsWithType =
                    DefinedObjectTableColumnNames +
                    ParentHierarchyObj.m_ColumnList;

                // Removing the type word leaves the parent's bare column names, e.g. 'ID1 , ID2 ',
                // which are then selected from the parent's table variable.
                SelectColumnNames =
                    ParentHierarchyObj.m_ColumnList.Replace("NUMERIC", "");

                // The INSERT column list, e.g. 'OWNS2 , ID1 , ID2 '. It lines up by position with
                // each SELECT built below, which starts with one related id column followed by the
                // parent's columns in the same order.
                DefinedObjectInsertColumns =
                    DefinedObjectInsertColumnsWithType.Replace("NUMERIC", "");

                // Split on commas. RemoveEmptyEntries drops empty pieces, and the spaces left
                // around names such as ' ID2 ' are removed by the Trim calls at each use.
                splitDefinedObjectInsertColumn =
                    SelectColumnNames.Split(Splitter, StringSplitOptions.RemoveEmptyEntries);

                // Check for whether the FilterCombination is empty or null. On the basis of that
                //consider the where condition for the else condiiton too
                if (HierarchyObj.m_FilterCombination == null ||
                    HierarchyObj.m_FilterCombination == "")
                {
                    // Reached only when m_FilterCombination is null or empty; otherwise this whole
                    // block is skipped. An entity parent is linked through ALOM_ASSOENTITYFACET:
                    // ENTITYID is matched to the parent's key and FACETID becomes this level's
                    // key, and the child's own object type is not checked in this branch. A parent
                    // type other than ENTITY or FACET appends nothing here.
                    if (ParentHierarchyObj.m_ObjectType.ToUpper() == "ENTITY")
                    {
                        // The table variable is named @RF + relationship name + m_ActualTagID. The
                        // same name without the @ is written to m_EveryOneUserTableName at the
                        // end, so a child level can join to it.
                        REandRFInsertQuery.AppendFormat(" DECLARE @RF{0}{1} TABLE ({2})",
                                                            HierarchyObj.m_RelationshipName, HierarchyObj.m_ActualTagID,
                                                            DefinedObjectTableColumnNames + ParentHierarchyObj.m_ColumnList);

                        REandRFInsertQuery.AppendFormat(" INSERT INTO @RF{0}{1} ({2})",
                                                            HierarchyObj.m_RelationshipName, HierarchyObj.m_ActualTagID,
                                                            DefinedObjectInsertColumns);
                        // For paging, the INSERT reads from an outer SELECT over a derived table.
                        // This starts that outer select list with the bare id column name that the
                        // inner select exposes.
                        if (HierarchyObj.m_DoPaging == true)
                        {
                            SelectColumnNamesForMaxOne.Append(" SELECT FACETID, ");
                        }

                        // The inner select puts the related id first, matching the first INSERT
                        // column.
                        REandRFInsertQueryPart.Append(" SELECT ASSOENTFCT.FACETID, ");

                        foreach (String ColumnName in splitDefinedObjectInsertColumn)
                        {
                            SplitCount += 1;
                            if (HierarchyObj.m_DoPaging == true)
                            {
                                // Only the last column closes the select list. With paging it is
                                // followed by a row_number column; without a sort specification
                                // that numbering orders by the related id ascending.
                                if (SplitCount == splitDefinedObjectInsertColumn.Length)
                                {
                                    if (HierarchyObj.SortSpecificationList.Count == 0)
                                    {
                                        REandRFInsertQueryPart.AppendFormat("{0}.{1}, " +
                                                    "row_number() OVER (ORDER BY (" + ""
                                                                + "ASSOENTFCT.FACETID) {2}) AS ROWNUMBER  FROM ALOM_ASSOENTITYFACET ASSOENTFCT ",
                                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ColumnName.Trim(), "ASC");

                                        // The outer select gets the last column and opens the
                                        // derived table. The count builder gets only the FROM
                                        // part, with no columns.
                                        SelectColumnNamesForMaxOne.AppendFormat("{0} FROM ( ", ColumnName.Trim());
                                        SelectColumnNamesForMaxTwo.Append(" FROM ALOM_ASSOENTITYFACET ASSOENTFCT ");

                                    }
                                    else
                                    {
                                        // Cleared before each GetSortFields call so nothing from
                                        // an earlier call is passed back in through the ref
                                        // parameters.
                                        SelectColumnNamesForMax = null;
                                        STATIC_orderby_SortingOrderClause = null;
                                        SortWhereClause = null;

                                        REandRFInsertQueryPart.AppendFormat("{0}.{1}, " +
                                                    "row_number() OVER (ORDER BY ",
                                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ColumnName.Trim());

                                        // GetSortFields gets HierarchyObj's table alias as prefix.
                                        // That alias resolves because the second pass below joins
                                        // m_TableName as m_TableName_ALIAS whenever a filter
                                        // clause exists, or when paging and sorting are both on.
                                        GetSortFields(HierarchyObj.SortSpecificationList,
                                            HierarchyObj.m_TableName + "_ALIAS", null,
                                                        ref SelectColumnNamesForMax,
                                                        ref STATIC_orderby_SortingOrderClause,
                                                        ref SortWhereClause);

                                        // SortWhereClause becomes the ORDER BY expression inside
                                        // OVER(...). The literal that follows closes it, and
                                        // SelectColumnNamesForMax is appended after the ROWNUMBER
                                        // column in the inner select list.
                                        REandRFInsertQueryPart.Append(SortWhereClause);
                                        REandRFInsertQueryPart.Append(" ) AS ROWNUMBER");
                                        REandRFInsertQueryPart.Append(SelectColumnNamesForMax);
                                        REandRFInsertQueryPart.AppendFormat(" FROM ALOM_ASSOENTITYFACET ASSOENTFCT ");

                                        SelectColumnNamesForMaxOne.AppendFormat("{0} FROM ( ", ColumnName.Trim());
                                        SelectColumnNamesForMaxTwo.Append(" FROM ALOM_ASSOENTITYFACET ASSOENTFCT ");

                                    }
                                }
                                else
                                {
                                    // Columns before the last are listed with a trailing comma in
                                    // both selects: the inner one qualified by the parent alias,
                                    // the outer one bare.
                                    REandRFInsertQueryPart.AppendFormat("{0}.{1} , ",
                                                        ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ColumnName.Trim());


                                    SelectColumnNamesForMaxOne.AppendFormat("{0} , ", ColumnName.Trim());
                                }
                            }
                            else
                            {
                                // Without paging there is no derived table, so the last column is
                                // followed directly by the FROM clause and the outer builders stay
                                // unused.
                                if (SplitCount == splitDefinedObjectInsertColumn.Length)
                                {
                                    REandRFInsertQueryPart.AppendFormat("{0}.{1} FROM ALOM_ASSOENTITYFACET ASSOENTFCT ",
                                                            ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ColumnName.Trim());
                                }
                                else
                                {
                                    REandRFInsertQueryPart.AppendFormat("{0}.{1} , ",
                                                            ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ColumnName.Trim());
                                }
                            }
                        } //--for each end

                        // Keeps only link rows whose ENTITYID equals the key column of the
                        // parent's table variable. That table variable also supplies the parent's
                        // columns selected above, through the alias formed from its name plus
                        // _ALIAS.
                        REandRFInsertQueryPart.AppendFormat(" INNER JOIN @{0} {1} ON ASSOENTFCT.ENTITYID = {1}.{2} ",
                                            ParentHierarchyObj.m_EveryOneUserTableName.Trim(),
                                            ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",
                                            ParentHierarchyObj.m_PrimaryKeyforTableVariable);


                        // The count builder gets the identical join, so the FROM tail in
                        // PagingCountFromClause covers the same rows as the paged select.
                        SelectColumnNamesForMaxTwo.AppendFormat(" INNER JOIN @{0} {1} ON ASSOENTFCT.ENTITYID = {1}.{2} ",
                                            ParentHierarchyObj.m_EveryOneUserTableName.Trim(),
                                            ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",
                                            ParentHierarchyObj.m_PrimaryKeyforTableVariable);

                    }
                    else if (ParentHierarchyObj.m_ObjectType.ToUpper() == "FACET")
                    {
                        // Under a facet parent the child's type picks the link table. A facet
                        // child comes from ALOM_ASSEMBLY, with the parent as CONTAINERID and the
                        // child as CONTAINSID. An entity child comes from ALOM_ASSOENTITYFACET,
                        // with the parent as FACETID and the child as ENTITYID. Any other child
                        // type matches no case and appends nothing.
                        switch (HierarchyObj.m_ObjectType.ToUpper())
                        {
                            case "FACET":
                                REandRFInsertQuery.AppendFormat(" DECLARE @RF{0}{1} TABLE ({2})",
                                                            HierarchyObj.m_RelationshipName, HierarchyObj.m_ActualTagID,
                                                            DefinedObjectTableColumnNames + ParentHierarchyObj.m_ColumnList);

                                REandRFInsertQuery.AppendFormat(" INSERT INTO @RF{0}{1} ({2})",
                                                                HierarchyObj.m_RelationshipName, HierarchyObj.m_ActualTagID,
                                                                DefinedObjectInsertColumns);
                                if (HierarchyObj.m_DoPaging == true)
                                {
                                    SelectColumnNamesForMaxOne.Append(" SELECT CONTAINSID, ");
                                }

                                REandRFInsertQueryPart.Append(" SELECT ALASSEMBLY.CONTAINSID, ");



                                foreach (String ColumnName in splitDefinedObjectInsertColumn)
                                {
                                    SplitCount += 1;
                                    if (HierarchyObj.m_DoPaging == true)
                                    {
                                        if (SplitCount == splitDefinedObjectInsertColumn.Length)
                                        {
                                            if (HierarchyObj.SortSpecificationList.Count == 0)
                                            {
                                                // Without sort fields the row numbers follow
                                                // CONTAINSID ascending.
                                                REandRFInsertQueryPart.AppendFormat("{0}.{1}, " +
                                                            "row_number() OVER (ORDER BY (" + "ALASSEMBLY.CONTAINSID) {2}) AS ROWNUMBER" +
                                                 " FROM ALOM_ASSEMBLY ALASSEMBLY ",
                                                 ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ColumnName.Trim(), "ASC");

                                                SelectColumnNamesForMaxOne.AppendFormat("{0} FROM ( ", ColumnName.Trim());
                                                SelectColumnNamesForMaxTwo.Append(" FROM ALOM_ASSEMBLY ALASSEMBLY ");
                                            }
                                            else
                                            {
                                                SelectColumnNamesForMax = null;
                                                STATIC_orderby_SortingOrderClause = null;
                                                SortWhereClause = null;

                                                REandRFInsertQueryPart.AppendFormat("{0}.{1}, " +
                                                            "row_number() OVER (ORDER BY ",
                                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ColumnName.Trim());

                                                GetSortFields(HierarchyObj.SortSpecificationList,
                                                    HierarchyObj.m_TableName + "_ALIAS", null,
                                                                ref SelectColumnNamesForMax,
                                                                ref STATIC_orderby_SortingOrderClause,
                                                                ref SortWhereClause);

                                                REandRFInsertQueryPart.Append(SortWhereClause);
                                                REandRFInsertQueryPart.Append(" ) AS ROWNUMBER");
                                                REandRFInsertQueryPart.Append(SelectColumnNamesForMax);
                                                REandRFInsertQueryPart.AppendFormat(" FROM ALOM_ASSEMBLY ALASSEMBLY ");

                                                SelectColumnNamesForMaxOne.AppendFormat("{0} FROM ( ", ColumnName.Trim());
                                                SelectColumnNamesForMaxTwo.Append(" FROM ALOM_ASSEMBLY ALASSEMBLY ");


                                            }
                                        }
                                        else
                                        {
                                            REandRFInsertQueryPart.AppendFormat("{0}.{1} , ",
                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",

                                                                ColumnName.Trim());

                                            SelectColumnNamesForMaxOne.AppendFormat("{0} , ", ColumnName.Trim());
                                        }
                                    }
                                    else
                                    {
                                        if (SplitCount == splitDefinedObjectInsertColumn.Length)
                                        {
                                            // Unpaged: the last parent column is followed straight
                                            // by the FROM clause for the assembly table.
                                            REandRFInsertQueryPart.AppendFormat("{0}.{1} FROM ALOM_ASSEMBLY ALASSEMBLY ",
                                                                               ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",
                                                                ColumnName.Trim());
                                        }
                                        else
                                        {
                                            REandRFInsertQueryPart.AppendFormat("{0}.{1} , ",
                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",

                                                                ColumnName.Trim());
                                        }
                                    }
                                } //--for each end
                                // The parent key is matched on CONTAINERID, and the selected
                                // CONTAINSID becomes this level's key column.
                                REandRFInsertQueryPart.AppendFormat(" INNER JOIN @{0} {1} ON ALASSEMBLY.CONTAINERID = {1}.{2} ",
                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim(),
                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",
                                                ParentHierarchyObj.m_PrimaryKeyforTableVariable);

                                SelectColumnNamesForMaxTwo.AppendFormat(" INNER JOIN @{0} {1} ON ALASSEMBLY.CONTAINERID = {1}.{2} ",
                                                    ParentHierarchyObj.m_EveryOneUserTableName.Trim(),
                                                    ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",
                                                    ParentHierarchyObj.m_PrimaryKeyforTableVariable);

                                break;

                            // Same shape as the facet case with the link table's roles reversed.
                            // Here the outer 'FROM (' and the count builder's FROM are appended
                            // after the sort test, so both sort paths add them once.
                            case "ENTITY":

                                REandRFInsertQuery.AppendFormat(" DECLARE @RF{0}{1} TABLE ({2})",
                                                    HierarchyObj.m_RelationshipName, HierarchyObj.m_ActualTagID,
                                                    DefinedObjectTableColumnNames + ParentHierarchyObj.m_ColumnList);

                                REandRFInsertQuery.AppendFormat(" INSERT INTO @RF{0}{1} ({2})",
                                                                HierarchyObj.m_RelationshipName, HierarchyObj.m_ActualTagID,
                                                                DefinedObjectInsertColumns);
                                if (HierarchyObj.m_DoPaging == true)
                                {
                                    SelectColumnNamesForMaxOne.Append(" SELECT ENTITYID, ");
                                }

                                REandRFInsertQueryPart.Append(" SELECT ASSOENTFCT.ENTITYID, ");



                                foreach (String ColumnName in splitDefinedObjectInsertColumn)
                                {
                                    SplitCount += 1;
                                    if (HierarchyObj.m_DoPaging == true)
                                    {
                                        if (SplitCount == splitDefinedObjectInsertColumn.Length)
                                        {
                                            if (HierarchyObj.SortSpecificationList.Count == 0)
                                            {
                                                // Without sort fields the row numbers follow
                                                // ENTITYID ascending.
                                                REandRFInsertQueryPart.AppendFormat("{0}.{1}, " +
                                                            "row_number() OVER (ORDER BY (" + "ASSOENTFCT.ENTITYID) {2}) AS ROWNUMBER" +
                                                 " FROM ALOM_ASSOENTITYFACET ASSOENTFCT ",
                                                 ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ColumnName.Trim(), "ASC");
                                            }
                                            else
                                            {
                                                SelectColumnNamesForMax = null;
                                                STATIC_orderby_SortingOrderClause = null;
                                                SortWhereClause = null;

                                                REandRFInsertQueryPart.AppendFormat("{0}.{1}, " +
                                                            "row_number() OVER (ORDER BY ",
                                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ColumnName.Trim());

                                                GetSortFields(HierarchyObj.SortSpecificationList,
                                                    HierarchyObj.m_TableName + "_ALIAS", null,
                                                                ref SelectColumnNamesForMax,
                                                                ref STATIC_orderby_SortingOrderClause,
                                                                ref SortWhereClause);

                                                REandRFInsertQueryPart.Append(SortWhereClause);
                                                REandRFInsertQueryPart.Append(" ) AS ROWNUMBER");
                                                REandRFInsertQueryPart.Append(SelectColumnNamesForMax);
                                                REandRFInsertQueryPart.AppendFormat(" FROM ALOM_ASSOENTITYFACET ASSOENTFCT ");
                                            }

                                            SelectColumnNamesForMaxOne.AppendFormat("{0} FROM (", ColumnName.Trim());

                                            SelectColumnNamesForMaxTwo.Append(" FROM ALOM_ASSOENTITYFACET ASSOENTFCT ");
                                        }
                                        else
                                        {
                                            REandRFInsertQueryPart.AppendFormat("{0}.{1} , ",
                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",

                                                                ColumnName.Trim());

                                            SelectColumnNamesForMaxOne.AppendFormat("{0} , ", ColumnName.Trim());
                                        }
                                    }
                                    else
                                    {
                                        if (SplitCount == splitDefinedObjectInsertColumn.Length)
                                        {
                                            // Unpaged: the last parent column is followed straight
                                            // by the FROM clause for the link table.
                                            REandRFInsertQueryPart.AppendFormat("{0}.{1} FROM ALOM_ASSOENTITYFACET ASSOENTFCT ",
                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",

                                                                ColumnName.Trim());
                                        }
                                        else
                                        {
                                            REandRFInsertQueryPart.AppendFormat("{0}.{1} , ",
                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",

                                                                ColumnName.Trim());
                                        }
                                    }
                                } //--for each end
                                // The parent's key is matched on FACETID, because in this branch
                                // the parent is the facet side of the link row.
                                REandRFInsertQueryPart.AppendFormat(" INNER JOIN @{0} {1} ON ASSOENTFCT.FACETID = {1}.{2} ",
                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim(),
                                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",
                                                ParentHierarchyObj.m_PrimaryKeyforTableVariable);

                                SelectColumnNamesForMaxTwo.AppendFormat(" INNER JOIN @{0} {1} ON ASSOENTFCT.FACETID = {1}.{2} ",
                                                    ParentHierarchyObj.m_EveryOneUserTableName.Trim(),
                                                    ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS",
                                                    ParentHierarchyObj.m_PrimaryKeyforTableVariable);

                                break;

                        }// SWITCH CLOSE

                    }
                }

                // GetFilterClause fills SelectWhereClause, and its result is what this method
                // returns on success. That clause is appended after the joins and type conditions
                // built next, both to the inner select and to the count tail.
                FilterCondition = this.GetFilterClause(HierarchyObj, ref SelectWhereClause);

                // Second pass for the same no-filter-combination case. It adds the type
                // conditions, whose form depends on whether GetFilterClause produced a clause.
                if (String.IsNullOrEmpty(HierarchyObj.m_FilterCombination))
                {
                    if (ParentHierarchyObj.m_ObjectType.ToUpper() == "ENTITY")
                    {
                        // With a filter clause, the related object's own table is joined on its
                        // primary key to the link row's FACETID. The type conditions are appended
                        // with AND, so they extend that join's ON clause and the WHERE text is
                        // left to SelectWhereClause.
                        if (SelectWhereClause != null && SelectWhereClause != "")
                        {
                            REandRFInsertQueryPart.AppendFormat(" INNER JOIN {0} {0}_ALIAS ON {0}_ALIAS.{1} = ASSOENTFCT.FACETID ",
                                HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName,
                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ParentHierarchyObj.m_PrimaryKeyforTableVariable);


                            // Keeps only link rows between the parent's type and this level's type
                            // with this relationship type; a NULL RELATIONSHIPTYPEID also passes.
                            REandRFInsertQueryPart.AppendFormat(" AND ASSOENTFCT.ENTITYTYPEID = {0} " +
                            "AND  ASSOENTFCT.FACETTYPEID = {1} AND (ASSOENTFCT.RELATIONSHIPTYPEID = {2} OR " +
                                "ASSOENTFCT.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);

                            SelectColumnNamesForMaxTwo.AppendFormat(" INNER JOIN {0} {0}_ALIAS ON {0}_ALIAS.{1} = ASSOENTFCT.FACETID ",
                                HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName,
                                ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ParentHierarchyObj.m_PrimaryKeyforTableVariable);


                            SelectColumnNamesForMaxTwo.AppendFormat(" AND ASSOENTFCT.ENTITYTYPEID = {0} " +
                                                                    "AND  ASSOENTFCT.FACETTYPEID = {1} AND (ASSOENTFCT.RELATIONSHIPTYPEID = {2} OR " +
                                                        "ASSOENTFCT.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                                            HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);
                        }
                        else
                        {
                            // Without a filter clause, the table join is needed only when paging
                            // with sort fields, because the row_number ORDER BY built by
                            // GetSortFields refers to m_TableName_ALIAS. The count builder does
                            // not get this join, since counting needs no order.
                            if (HierarchyObj.m_DoPaging == true && HierarchyObj.SortSpecificationList.Count != 0)
                            {
                                REandRFInsertQueryPart.AppendFormat(" inner join {0} {0}_ALIAS on {0}_ALIAS.{1} = ASSOENTFCT.FACETID ",
                                    HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                            }

                            // Here the type conditions open the WHERE clause themselves.
                            // SelectWhereClause is null or empty in this branch, so appending it
                            // later adds nothing.
                            REandRFInsertQueryPart.AppendFormat(" WHERE ASSOENTFCT.ENTITYTYPEID = {0} " +
                                                                "AND  ASSOENTFCT.FACETTYPEID = {1} AND (ASSOENTFCT.RELATIONSHIPTYPEID = {2} OR " +
                                                "ASSOENTFCT.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                                            HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);

                            SelectColumnNamesForMaxTwo.AppendFormat(" WHERE ASSOENTFCT.ENTITYTYPEID = {0} " +
                                                                            "AND  ASSOENTFCT.FACETTYPEID = {1} AND (ASSOENTFCT.RELATIONSHIPTYPEID = {2} OR " +
                                                        "ASSOENTFCT.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                                            HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);
                        }
                    }
                    else if (ParentHierarchyObj.m_ObjectType.ToUpper() == "FACET")
                    {
                        switch (HierarchyObj.m_ObjectType.ToUpper())
                        {
                            case "FACET":
                                if (SelectWhereClause != null && SelectWhereClause != "")
                                {

                                    // Facet under facet: the related table is joined to the
                                    // assembly row through the column named by
                                    // HierarchyObj.m_ContainerName. The paging-only join below
                                    // uses CONTAINSID instead.
                                    REandRFInsertQueryPart.AppendFormat(" INNER JOIN {0} {0}_ALIAS ON {0}_ALIAS.{1} = ALASSEMBLY.{2} ",
                                        HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_ContainerName);

                                    // The parent type must be the container type and this level's
                                    // type the contained type.
                                    REandRFInsertQueryPart.AppendFormat(" AND ALASSEMBLY.CONTAINERTYPEID = {0} " +
                                                            "AND  ALASSEMBLY.CONTAINSTYPEID = {1} AND (ALASSEMBLY.RELATIONSHIPTYPEID = {2} OR " +
                                                "ALASSEMBLY.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                                        HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);


                                    SelectColumnNamesForMaxTwo.AppendFormat(" INNER JOIN {0} {0}_ALIAS ON {0}_ALIAS.{1} = ALASSEMBLY.{2} ",
                                        HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_ContainerName);

                                    SelectColumnNamesForMaxTwo.AppendFormat(" AND ALASSEMBLY.CONTAINERTYPEID = {0} " +
                                                            "AND  ALASSEMBLY.CONTAINSTYPEID = {1} AND (ALASSEMBLY.RELATIONSHIPTYPEID = {2} OR " +
                                                "ALASSEMBLY.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                                        HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);
                                }
                                else
                                {
                                    if (HierarchyObj.m_DoPaging == true && HierarchyObj.SortSpecificationList.Count != 0)
                                    {
                                        REandRFInsertQueryPart.AppendFormat(" inner join {0} {0}_ALIAS on {0}_ALIAS.{1} = ALASSEMBLY.CONTAINSID ",
                                            HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                                    }

                                    REandRFInsertQueryPart.AppendFormat(" WHERE ALASSEMBLY.CONTAINERTYPEID = {0} " +
                                                            "AND  ALASSEMBLY.CONTAINSTYPEID = {1} AND (ALASSEMBLY.RELATIONSHIPTYPEID = {2} OR " +
                                                "ALASSEMBLY.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                                        HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);


                                    SelectColumnNamesForMaxTwo.AppendFormat(" WHERE ALASSEMBLY.CONTAINERTYPEID = {0} " +
                                                                            "AND  ALASSEMBLY.CONTAINSTYPEID = {1} AND (ALASSEMBLY.RELATIONSHIPTYPEID = {2} OR " +
                                                            "ALASSEMBLY.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                                                    HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);
                                }
                                break;
                            case "ENTITY":
                                if (SelectWhereClause != null && SelectWhereClause != "")
                                {
                                    // Entity under facet: the related entity table is joined on
                                    // ENTITYID. The type conditions name FACETTYPEID for the
                                    // parent and ENTITYTYPEID for this level, the reverse of the
                                    // entity-parent branch.
                                    REandRFInsertQueryPart.AppendFormat(" INNER JOIN {0} {0}_ALIAS ON {0}_ALIAS.{1} = ASSOENTFCT.ENTITYID ",
                                        HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName,
                                    ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ParentHierarchyObj.m_PrimaryKeyforTableVariable);

                                    REandRFInsertQueryPart.AppendFormat(" AND ASSOENTFCT.FACETTYPEID = {0} " +
                                                "AND  ASSOENTFCT.ENTITYTYPEID = {1} AND (ASSOENTFCT.RELATIONSHIPTYPEID = {2} OR " +
                                                 "ASSOENTFCT.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                                    HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);


                                    SelectColumnNamesForMaxTwo.AppendFormat(" INNER JOIN {0} {0}_ALIAS ON {0}_ALIAS.{1} = ASSOENTFCT.ENTITYID ",
                                        HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName,
                                        ParentHierarchyObj.m_EveryOneUserTableName.Trim() + "_ALIAS", ParentHierarchyObj.m_PrimaryKeyforTableVariable);

                                    SelectColumnNamesForMaxTwo.AppendFormat(" AND ASSOENTFCT.FACETTYPEID = {0} " +
                                                "AND  ASSOENTFCT.ENTITYTYPEID = {1} AND (ASSOENTFCT.RELATIONSHIPTYPEID = {2} OR " +
                                                 "ASSOENTFCT.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                                    HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);
                                }
                                else
                                {

                                    if (HierarchyObj.m_DoPaging == true && HierarchyObj.SortSpecificationList.Count != 0)
                                    {
                                        REandRFInsertQueryPart.AppendFormat(" inner join {0} {0}_ALIAS on {0}_ALIAS.{1} = ASSOENTFCT.ENTITYID ",
                                            HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                                    }

                                    REandRFInsertQueryPart.AppendFormat(" WHERE ASSOENTFCT.FACETTYPEID = {0} " +
                                                                            "AND  ASSOENTFCT.ENTITYTYPEID = {1} AND (ASSOENTFCT.RELATIONSHIPTYPEID = {2} OR " +
                                                            "ASSOENTFCT.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                                                HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);

                                    SelectColumnNamesForMaxTwo.AppendFormat(" WHERE ASSOENTFCT.FACETTYPEID = {0} " +
                                                                            "AND  ASSOENTFCT.ENTITYTYPEID = {1} AND (ASSOENTFCT.RELATIONSHIPTYPEID = {2} OR " +
                                                            "ASSOENTFCT.RELATIONSHIPTYPEID IS NULL)", ParentHierarchyObj.m_ObjectTypeID,
                                                                HierarchyObj.m_ObjectTypeID, HierarchyObj.m_RelationshipTypeID);
                                }
                                break;
                        }// SWITCH CLOSE
                    }
                }

                // Paging applies only without a filter combination. The final text is the outer
                // select ending in 'FROM (', then the inner select with joins, the where clause,
                // and the closing parenthesis with a row range filter on the derived table.
                if (HierarchyObj.m_DoPaging == true && String.IsNullOrEmpty(HierarchyObj.m_FilterCombination))
                {
                    // The bounds come from GetPagingRecordNumbers, and BETWEEN keeps rows at both
                    // ends.
                    this.GetPagingRecordNumbers(HierarchyObj.m_PageNumber, HierarchyObj.m_RecordsPerPage, out FirstRecordNumber, out LastRecordNumber);

                    REandRFInsertQuery.Append(SelectColumnNamesForMaxOne.ToString());
                    REandRFInsertQuery.Append(REandRFInsertQueryPart.ToString());
                    REandRFInsertQuery.Append(SelectWhereClause);
                    // With two parent columns and no sort, the text reads: INSERT INTO @RF..
                    // (OWNS2 , ID1 , ID2 ) SELECT FACETID, ID1 , ID2 FROM ( SELECT
                    // ASSOENTFCT.FACETID, P_ALIAS.ID1 , P_ALIAS.ID2, row_number() OVER (ORDER BY
                    // (ASSOENTFCT.FACETID) ASC) AS ROWNUMBER FROM ... ) as TEOBJECTWITHROWNUMBERS
                    // WHERE ROWNUMBER BETWEEN first AND last.
                    REandRFInsertQuery.AppendFormat(") as TEOBJECTWITHROWNUMBERS WHERE ROWNUMBER BETWEEN {0} AND {1} ",
                        FirstRecordNumber, LastRecordNumber);

                    if (HierarchyObj.SortSpecificationList.Count != 0)
                    {
                        SelectColumnNamesForMax = null;
                        STATIC_orderby_SortingOrderClause = null;
                        SortWhereClause = null;
                        REandRFInsertQuery.Append(" order by ");


                        // GetSortFields is called again with an empty prefix because the outer
                        // query reads from the derived table, where the inner aliases do not
                        // exist. Only its orderby clause output is used here.
                        GetSortFields(HierarchyObj.SortSpecificationList, "", null, ref SelectColumnNamesForMax,
                                    ref STATIC_orderby_SortingOrderClause, ref SortWhereClause);


                        REandRFInsertQuery.Append(STATIC_orderby_SortingOrderClause);
                        REandRFInsertQuery.Append(" ");


                    }

                    // PagingCountFromClause gets the count builder's FROM, JOIN and WHERE text
                    // plus the same where clause, without columns, row numbers or the sort-only
                    // join. Being a member, it holds the tail of the most recent paged call.
                    PagingCountFromClause = SelectColumnNamesForMaxTwo.ToString() + SelectWhereClause;

                }
                else
                {
                    // This path covers the unpaged case or a set filter combination, with the
                    // inner select going straight after the INSERT. With a filter combination the
                    // part builder is empty, so only SelectWhereClause is appended and no DECLARE
                    // or INSERT comes from this call.
                    REandRFInsertQuery.Append(REandRFInsertQueryPart.ToString());
                    REandRFInsertQuery.Append(SelectWhereClause);
                }





                // The builders' text has already been copied out with ToString, so emptying them
                // here does not change the result.
                SelectColumnNamesForMaxOne.Remove(0, SelectColumnNamesForMaxOne.Length);
                SelectColumnNamesForMaxOne = null;
                REandRFInsertQueryPart.Remove(0, REandRFInsertQueryPart.Length);
                REandRFInsertQueryPart = null;
                SelectColumnNamesForMaxTwo.Remove(0, SelectColumnNamesForMaxTwo.Length);
                SelectColumnNamesForMaxTwo = null;
                // These writes make HierarchyObj usable as a parent. Its table name becomes the
                // table variable declared above without the @, and its column list becomes this
                // level's full typed list; its key was set to the new key column at the start.
                // They are written even when a filter combination skipped the DECLARE.
                HierarchyObj.m_EveryOneUserTableName = "RF" + HierarchyObj.m_RelationshipName + HierarchyObj.m_ActualTagID;
                HierarchyObj.m_ColumnList = DefinedObjectInsertColumnsWithType;

                // On success the result is GetFilterClause's OMError, which may be null.
                retVal = FilterCondition;
            }
            catch (Exception exp)
            {
                // Any exception, including a missing parent or a null column list or object type,
                // is reported as an Information-type ERR_105 error carrying the exception.
                VMError = new OMError
                    (OMErrorCodes.ERR_105_EXCEPTION,
                    "Exception in" + " " + "FormRFInsertQuries",
                    OMErrorObjectType.QUERYPROCESSOR,
                    "", OMErrorType.Information,
                    exp, "");

                retVal = VMError;
            }
            return retVal;
        }

        /// <summary>
        /// This returns Unique Id with increment on every new call.
        /// Used for new Columns add in the FORM.
        /// </summary>
        /// <param name="UniqueID"></param>
        /// <returns></returns>
        private OMError GetUniqueId(ref long UniqueID)
        {
            // Pre-increments the int_UniqueIDCount member and hands back the new value, so
            // consecutive calls on one processor yield consecutive numbers: a count of 4 gives 5,
            // then 6. The counter is shared by every caller on this instance.
            UniqueID = int_UniqueIDCount = int_UniqueIDCount + 1;
            // Never reports an error.
            return null;
        }
    }
}
