/*
 * Builds T-SQL batch text for a search query inside SQLQueryProcessor and reports failure through
 * a returned OMError, with null meaning success. CombineTEWithRE emits DECLARE, INSERT and SELECT
 * statements for one hierarchy step. They move ids from the parent's table variable (or @TEOBJECT)
 * through an assembly or entity-facet table into an intermediate table variable, then filter that
 * into a final one, optionally with row-number paging and a count FROM clause.
 * ParseFilterCombination puts spaces around operators in a filter expression and strips brackets
 * around lone numbers. CombineTableVariable merges two named entries of a shared
 * List<TableVariableCollection> into a new entry by INNER JOIN or UNION. It uses the three
 * name-based helpers to find, flag and remove entries, so each operand's declaration reaches the
 * WHERE text once, before the combined query reads it.
 */
namespace Welbeza.DataAccessLayer
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;

    public partial class SQLQueryProcessor : QueryProcessor
    {
        /// <summary>
        /// Writes SQL that fills intermediate and final table variables for a related-entity or
        /// related-facet step of the hierarchy. It links the parent's filtered results through
        /// GARLANO_ASSEMBLY or GARLANO_ASSOENTITYFACET, then joins them to
        /// ProcessedFilterTableVariableName. When the parent is not the top-level TEOBJECT node,
        /// its column list is carried through, and paging and count text may be built as well.
        /// </summary>
        private OMError CombineTEWithRE(HierarchyObject HierarchyObj, string ProcessedFilterTableVariableName, ref StringBuilder TEWithREWhereClause)
        {
            OMError error = null;
            XmlNode relationshipNode = null;
            ulong containerTypeID = 0L;
            ulong containsTypeID = 0L;
            string containerType = null;
            string containsType = null;
            string assemblyIDColumn = null;
            string relationshipKind = null;
            StringBuilder tableVariableName = null;
            StringBuilder intermediateTableName = null;
            StringBuilder relatedIDColumn = null;
            bool parentHasTableVariable = false;
            HierarchyObject parentObject = null;
            string[] parentColumns = null;
            try
            {
                // The relationship definition is loaded as XML by name. On failure its error
                // details are kept but re-coded as QueryFailed, and no SQL is written.
                OMError readError = ReadByRelationShipNameEx(HierarchyObj.m_RelationshipName, ref relationshipNode);
                if (null != readError)
                {
                    error = new OMError(OMErrorCodes.QueryFailed, readError.ErrorMessage, readError.ObjectType, readError.ObjectTypeName, readError.ErrorType, readError.ExceptionObject, readError.ErrorXML);
                    return error;
                }
                ulong.Parse(relationshipNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText.ToString());
                // Each value is read with ulong.Parse or InnerText. A missing child node or
                // non-numeric text throws, and the catch at the end turns that into a QueryFailed
                // error.
                containerTypeID = ulong.Parse(relationshipNode.SelectSingleNode("CONTAINERTYPEID").InnerText.ToString());
                containsTypeID = ulong.Parse(relationshipNode.SelectSingleNode("CONTAINSTYPEID").InnerText.ToString());
                containerType = relationshipNode.SelectSingleNode("CONTAINERTYPE").InnerText.ToString();
                containsType = relationshipNode.SelectSingleNode("CONTAINSTYPE").InnerText.ToString();
                // For same-kind relationships the side is chosen from the object type. If the type
                // matches neither the container nor the contains type, assemblyIDColumn stays null.
                // Entity-to-facet always reads CONTAINSID, and any other type pair leaves
                // relationshipKind null, so the CompareTo below throws.
                if (((containerType.ToUpper() == "ENTITY") && (containsType.ToUpper() == "ENTITY")) || ((containerType.ToUpper() == "FACET") && (containsType.ToUpper() == "FACET")))
                {
                    // The container test runs first, so when the container and contains type ids
                    // are equal, the object reads CONTAINERID.
                    if (HierarchyObj.m_ObjectTypeID == containerTypeID)
                    {
                        assemblyIDColumn = "CONTAINERID";
                    }
                    else if (HierarchyObj.m_ObjectTypeID == containsTypeID)
                    {
                        assemblyIDColumn = "CONTAINSID";
                    }
                    relationshipKind = (containerType.ToUpper() == "ENTITY") ? "RELATEDENTITY" : "FACETFACET";
                }
                else if ((containerType.ToUpper() == "ENTITY") && (containsType.ToUpper() == "FACET"))
                {
                    relationshipKind = "RELATEDFACET";
                    assemblyIDColumn = "CONTAINSID";
                }
                // The caller's builder is replaced, not appended to, so the caller gets only this
                // method's SQL through the ref parameter.
                TEWithREWhereClause = new StringBuilder(1000);
                tableVariableName = new StringBuilder(100);
                intermediateTableName = new StringBuilder(100);
                relatedIDColumn = new StringBuilder(100);
                // tableVariableName names the intermediate table, for example "REINTERMEDIATE" +
                // relationship name + tag id. intermediateTableName keeps that name for later joins,
                // because tableVariableName is reused for the final table.
                tableVariableName.Append((relationshipKind.CompareTo("RELATEDENTITY") == 0) ? "RE" : "RF");
                tableVariableName.AppendFormat("INTERMEDIATE{0}{1}", HierarchyObj.m_RelationshipName, HierarchyObj.m_TagID);
                intermediateTableName.Append(tableVariableName.ToString());
                // relatedIDColumn is the relationship name followed by m_RelatedObjectLevel, for
                // example "OWNS" at level 2 gives "OWNS2". It is the first column of both the
                // intermediate and the final table variable.
                relatedIDColumn.AppendFormat("{0}{1}", HierarchyObj.m_RelationshipName, HierarchyObj.m_RelatedObjectLevel);
                // The parent is the list entry whose m_TagID equals this object's m_ParentID. If
                // no entry matches, or the match uses "TEOBJECT", parentHasTableVariable stays
                // false and the SQL reads from @TEOBJECT with a single FILTEREDOBJID column.
                foreach (HierarchyObject hierarchyObject in this.m_NSearchCommonObj.HierarchyObjectList)
                {
                    if (HierarchyObj.m_ParentID == hierarchyObject.m_TagID)
                    {
                        if (0 == hierarchyObject.m_EveryOneUserTableName.CompareTo("TEOBJECT"))
                        {
                            break;
                        }
                        parentHasTableVariable = true;
                        parentObject = hierarchyObject;
                        break;
                    }
                }
                if (parentHasTableVariable)
                {
                    // The parent's m_ColumnList is used verbatim as column definitions, then with
                    // "NUMERIC" removed as the insert column list. For example, "A NUMERIC, B
                    // NUMERIC" becomes "A , B ". This keeps the parent's columns in the same order
                    // in both lists.
                    TEWithREWhereClause.AppendFormat(" DECLARE @{0} TABLE ({1}{2} NUMERIC, {3}) ", tableVariableName, HierarchyObj.m_RelationshipName, HierarchyObj.m_RelatedObjectLevel, parentObject.m_ColumnList);
                    TEWithREWhereClause.AppendFormat("INSERT INTO @{0} ({1}{2}, {3}) ", tableVariableName, HierarchyObj.m_RelationshipName, HierarchyObj.m_RelatedObjectLevel, parentObject.m_ColumnList.Replace("NUMERIC", ""));
                }
                else
                {
                    TEWithREWhereClause.AppendFormat(" DECLARE @{0} TABLE ({1}{2} NUMERIC, FILTEREDOBJID NUMERIC) ", tableVariableName, HierarchyObj.m_RelationshipName, HierarchyObj.m_RelatedObjectLevel);
                    TEWithREWhereClause.AppendFormat("INSERT INTO @{0} ({1}{2}, FILTEREDOBJID) ", tableVariableName, HierarchyObj.m_RelationshipName, HierarchyObj.m_RelatedObjectLevel);
                }
                // RELATEDENTITY and FACETFACET steps link through GARLANO_ASSEMBLY. RELATEDFACET
                // steps take the else branches and link through GARLANO_ASSOENTITYFACET.
                if ((0 == relationshipKind.CompareTo("RELATEDENTITY")) || (0 == relationshipKind.CompareTo("FACETFACET")))
                {
                    if (parentHasTableVariable)
                    {
                        parentColumns = parentObject.m_ColumnList.Split(',');
                        // The first selected value is this object's side of the assembly row. Then
                        // each parent column follows, qualified by the parent table alias, in the
                        // same order as the INSERT column list above.
                        TEWithREWhereClause.AppendFormat("SELECT ASSEMBLY_{0}_ALIAS.{1} ", HierarchyObj.m_RelationshipName, assemblyIDColumn);
                        foreach (string column in parentColumns)
                        {
                            TEWithREWhereClause.AppendFormat(", {0}_ALIAS.{1} ", parentObject.m_EveryOneUserTableName, column.Replace("NUMERIC", "").TrimStart(' '));
                        }
                        TEWithREWhereClause.AppendFormat("FROM GARLANO_ASSEMBLY ASSEMBLY_{0}_ALIAS ", HierarchyObj.m_RelationshipName, assemblyIDColumn);
                        TEWithREWhereClause.AppendFormat("INNER JOIN @{0} {0}_ALIAS ", parentObject.m_EveryOneUserTableName);
                        // The parent's key is matched against the opposite assembly column. If
                        // this object reads CONTAINERID, the parent key is compared with
                        // CONTAINSID, and the other way round, so each row pairs a parent with its
                        // related object.
                        TEWithREWhereClause.AppendFormat("ON {0}_ALIAS.{1} = ", parentObject.m_EveryOneUserTableName, parentObject.m_PrimaryKeyforTableVariable);
                        TEWithREWhereClause.AppendFormat("ASSEMBLY_{0}_ALIAS.{1} ", HierarchyObj.m_RelationshipName, (0 == assemblyIDColumn.CompareTo("CONTAINERID")) ? "CONTAINSID" : "CONTAINERID");
                        // Only assembly rows of this step's m_RelationshipTypeID qualify; rows
                        // with other relationship types are excluded.
                        TEWithREWhereClause.AppendFormat("AND ASSEMBLY_{0}_ALIAS.RELATIONSHIPTYPEID = {1}", HierarchyObj.m_RelationshipName, HierarchyObj.m_RelationshipTypeID);
                    }
                    else
                    {
                        // Without a parent table variable, the top-level @TEOBJECT ids are joined
                        // to the opposite assembly column. Each related id is then stored beside
                        // the FILTEREDOBJID it came from.
                        TEWithREWhereClause.AppendFormat("SELECT ASSEMBLY_{0}_ALIAS.{1}, TEOBJECT_{0}_ALIAS.FILTEREDOBJID FROM GARLANO_ASSEMBLY ASSEMBLY_{0}_ALIAS ", HierarchyObj.m_RelationshipName, assemblyIDColumn);
                        TEWithREWhereClause.AppendFormat("INNER JOIN @TEOBJECT TEOBJECT_{0}_ALIAS ", HierarchyObj.m_RelationshipName);
                        TEWithREWhereClause.AppendFormat("ON TEOBJECT_{0}_ALIAS.FILTEREDOBJID = ", HierarchyObj.m_RelationshipName);
                        TEWithREWhereClause.AppendFormat("ASSEMBLY_{0}_ALIAS.{1} ", HierarchyObj.m_RelationshipName, (0 == assemblyIDColumn.CompareTo("CONTAINSID")) ? "CONTAINERID" : "CONTAINSID");
                        TEWithREWhereClause.AppendFormat("AND ASSEMBLY_{0}_ALIAS.RELATIONSHIPTYPEID = {1}", HierarchyObj.m_RelationshipName, HierarchyObj.m_RelationshipTypeID);
                    }
                }
                else if (parentHasTableVariable)
                {
                    // The link direction follows the parent's object type. An ENTITY parent is
                    // matched on ENTITYID and yields FACETID, while a FACET parent is matched on
                    // FACETID and yields ENTITYID.
                    if (0 == parentObject.m_ObjectType.ToUpper().CompareTo("ENTITY"))
                    {
                        parentColumns = parentObject.m_ColumnList.Split(',');
                        TEWithREWhereClause.AppendFormat("SELECT ASSOENTFCT_{0}_ALIAS.FACETID ", HierarchyObj.m_RelationshipName);
                        foreach (string column in parentColumns)
                        {
                            TEWithREWhereClause.AppendFormat(", {0}_ALIAS.{1} ", parentObject.m_EveryOneUserTableName, column.Replace("NUMERIC", "").TrimStart(' '));
                        }
                        TEWithREWhereClause.AppendFormat("FROM GARLANO_ASSOENTITYFACET ASSOENTFCT_{0}_ALIAS ", HierarchyObj.m_RelationshipName);
                        TEWithREWhereClause.AppendFormat("INNER JOIN @{0} {0}_ALIAS ", parentObject.m_EveryOneUserTableName);
                        TEWithREWhereClause.AppendFormat("ON {0}_ALIAS.{1} =  ", parentObject.m_EveryOneUserTableName, parentObject.m_PrimaryKeyforTableVariable);
                        TEWithREWhereClause.AppendFormat("ASSOENTFCT_{0}_ALIAS.ENTITYID ", HierarchyObj.m_RelationshipName);
                        // Association rows whose RELATIONSHIPTYPEID is NULL are also accepted. The
                        // assembly branches above require an exact type match.
                        TEWithREWhereClause.AppendFormat("AND (ASSOENTFCT_{0}_ALIAS.RELATIONSHIPTYPEID = {1} OR ASSOENTFCT_{0}_ALIAS.RELATIONSHIPTYPEID IS NULL)", HierarchyObj.m_RelationshipName, HierarchyObj.m_RelationshipTypeID);
                    }
                    else if (0 == parentObject.m_ObjectType.ToUpper().CompareTo("FACET"))
                    {
                        parentColumns = parentObject.m_ColumnList.Split(',');
                        TEWithREWhereClause.AppendFormat("SELECT ASSOENTFCT_{0}_ALIAS.ENTITYID ", HierarchyObj.m_RelationshipName);
                        foreach (string column in parentColumns)
                        {
                            TEWithREWhereClause.AppendFormat(", {0}_ALIAS.{1} ", parentObject.m_EveryOneUserTableName, column.Replace("NUMERIC", "").TrimStart(' '));
                        }
                        TEWithREWhereClause.AppendFormat("FROM GARLANO_ASSOENTITYFACET ASSOENTFCT_{0}_ALIAS ", HierarchyObj.m_RelationshipName);
                        TEWithREWhereClause.AppendFormat("INNER JOIN @{0} {0}_ALIAS ", parentObject.m_EveryOneUserTableName);
                        TEWithREWhereClause.AppendFormat("ON {0}_ALIAS.{1} =  ", parentObject.m_EveryOneUserTableName, parentObject.m_PrimaryKeyforTableVariable);
                        TEWithREWhereClause.AppendFormat("ASSOENTFCT_{0}_ALIAS.FACETID ", HierarchyObj.m_RelationshipName);
                        TEWithREWhereClause.AppendFormat("AND (ASSOENTFCT_{0}_ALIAS.RELATIONSHIPTYPEID = {1} OR ASSOENTFCT_{0}_ALIAS.RELATIONSHIPTYPEID IS NULL)", HierarchyObj.m_RelationshipName, HierarchyObj.m_RelationshipTypeID);
                    }
                }
                else
                {
                    // At the top level, @TEOBJECT ids are always treated as entity ids, so this
                    // branch yields FACETID for each matched association row.
                    TEWithREWhereClause.AppendFormat("SELECT ASSOENTFCT_{0}_ALIAS.FACETID, TEOBJECT_{0}_ALIAS.FILTEREDOBJID FROM GARLANO_ASSOENTITYFACET ASSOENTFCT_{0}_ALIAS ", HierarchyObj.m_RelationshipName);
                    TEWithREWhereClause.AppendFormat("INNER JOIN @TEOBJECT TEOBJECT_{0}_ALIAS ", HierarchyObj.m_RelationshipName);
                    TEWithREWhereClause.AppendFormat("ON TEOBJECT_{0}_ALIAS.FILTEREDOBJID =  ", HierarchyObj.m_RelationshipName);
                    TEWithREWhereClause.AppendFormat("ASSOENTFCT_{0}_ALIAS.ENTITYID ", HierarchyObj.m_RelationshipName);
                    TEWithREWhereClause.AppendFormat("AND (ASSOENTFCT_{0}_ALIAS.RELATIONSHIPTYPEID = {1} OR ASSOENTFCT_{0}_ALIAS.RELATIONSHIPTYPEID IS NULL)", HierarchyObj.m_RelationshipName, HierarchyObj.m_RelationshipTypeID);
                }
                tableVariableName.Remove(0, tableVariableName.Length);
                tableVariableName.Append((relationshipKind.CompareTo("RELATEDENTITY") == 0) ? "RE" : "RF");
                // tableVariableName is reset and reused for the final table variable. That name is
                // keyed by m_ActualTagID, not by the m_TagID used for the intermediate table.
                tableVariableName.AppendFormat("{0}{1}", HierarchyObj.m_RelationshipName, HierarchyObj.m_ActualTagID);
                if (parentHasTableVariable)
                {
                    TEWithREWhereClause.AppendFormat(" DECLARE @{0} TABLE ({1}{2} NUMERIC, {3}) ", tableVariableName, HierarchyObj.m_RelationshipName, HierarchyObj.m_RelatedObjectLevel, parentObject.m_ColumnList);
                    TEWithREWhereClause.AppendFormat("INSERT INTO @{0} ({1}{2}, {3}) ", tableVariableName, HierarchyObj.m_RelationshipName, HierarchyObj.m_RelatedObjectLevel, parentObject.m_ColumnList.Replace("NUMERIC", ""));
                    // When the parent has a table variable, the final INSERT can be fed by a paged
                    // query. The inner SELECT reads the intermediate table. The outer SELECT takes
                    // the same columns from it as a derived table. countFromClause repeats the
                    // inner FROM and join without columns, so a row count can use the same filter.
                    StringBuilder outerSelect = new StringBuilder();
                    StringBuilder innerSelect = new StringBuilder();
                    StringBuilder countFromClause = new StringBuilder(200);
                    outerSelect.AppendFormat("SELECT {0} ", relatedIDColumn);
                    innerSelect.AppendFormat("SELECT {0}_ALIAS.{1} ", intermediateTableName, relatedIDColumn);
                    foreach (string parentColumn in parentColumns)
                    {
                        string columnName = parentColumn.Replace("NUMERIC", "").TrimStart(' ');
                        outerSelect.AppendFormat(", {0} ", columnName);
                        innerSelect.AppendFormat(", {0}_ALIAS.{1} ", intermediateTableName, columnName);
                    }
                    // parentColumns was filled by the SELECT branch for the parent above. Its last
                    // entry, with "NUMERIC" removed, is the default row_number sort key and the
                    // join column to m_TableName.
                    string lastColumnName = parentColumns[parentColumns.Length - 1].Replace("NUMERIC", "").TrimStart(' ');
                    outerSelect.Append(" from ( ");
                    string sortColumns = null;
                    string outerOrderBy = null;
                    string rowNumberOrderBy = null;
                    // The sort list is turned into three strings under the alias m_TableName +
                    // "_ALIAS". sortColumns is appended to the inner SELECT, rowNumberOrderBy
                    // orders row_number, and outerOrderBy orders the paged rows.
                    this.GetSortFields(HierarchyObj.SortSpecificationList, HierarchyObj.m_TableName + "_ALIAS", null, ref sortColumns, ref outerOrderBy, ref rowNumberOrderBy);
                    if (HierarchyObj.m_DoPaging)
                    {
                        // With no sort specification, rows are numbered by the last parent column
                        // in ascending order, so each page has a defined row order.
                        if (HierarchyObj.SortSpecificationList.Count == 0)
                        {
                            innerSelect.AppendFormat(", row_number() over (order by {0}_ALIAS.{1} asc) as rownumber ", intermediateTableName, lastColumnName);
                        }
                        else
                        {
                            innerSelect.Append(", row_number() over (order by ");
                            innerSelect.Append(rowNumberOrderBy);
                            innerSelect.Append(" ) AS ROWNUMBER");
                            innerSelect.Append(sortColumns);
                        }
                    }
                    innerSelect.AppendFormat(" FROM @{0} {0}_ALIAS ", intermediateTableName);
                    countFromClause.AppendFormat(" FROM @{0} {0}_ALIAS ", intermediateTableName);
                    innerSelect.AppendFormat("INNER JOIN @{0} {0}_ALIAS ", ProcessedFilterTableVariableName);
                    // The join to ProcessedFilterTableVariableName keeps only intermediate rows
                    // whose related id is among that table's FILTEREDOBJID values.
                    innerSelect.AppendFormat("ON {0}_ALIAS.FILTEREDOBJID = {1}_ALIAS.{2} ", ProcessedFilterTableVariableName, intermediateTableName, relatedIDColumn);
                    countFromClause.AppendFormat("INNER JOIN @{0} {0}_ALIAS ", ProcessedFilterTableVariableName);
                    countFromClause.AppendFormat("ON {0}_ALIAS.FILTEREDOBJID = {1}_ALIAS.{2} ", ProcessedFilterTableVariableName, intermediateTableName, relatedIDColumn);
                    if (HierarchyObj.m_DoPaging)
                    {
                        int startRecord;
                        int endRecord;
                        // The page number and page size are turned into start and end row numbers.
                        // SQL BETWEEN includes both ends, so the final table gets exactly that
                        // slice.
                        this.GetPagingRecordNumbers(HierarchyObj.m_PageNumber, HierarchyObj.m_RecordsPerPage, out startRecord, out endRecord);
                        TEWithREWhereClause.Append(outerSelect.ToString());
                        TEWithREWhereClause.Append(innerSelect.ToString());
                        // m_TableName is joined into the derived table so that the sort columns
                        // named with its alias exist inside it. Its primary key is matched to the
                        // last parent column of the filter alias.
                        TEWithREWhereClause.AppendFormat(" inner join {0} {0}_ALIAS on {1}_ALIAS.{2} = {0}_ALIAS.{3}", HierarchyObj.m_TableName, ProcessedFilterTableVariableName, lastColumnName, HierarchyObj.m_PrimaryKeyName);
                        TEWithREWhereClause.Append(" ) as TEOBJECTWITHROWNUMBERS ");
                        TEWithREWhereClause.AppendFormat(" where rownumber between {0} AND {1} ", startRecord, endRecord);
                        if (HierarchyObj.SortSpecificationList.Count != 0)
                        {
                            TEWithREWhereClause.Append(" order by ");
                            TEWithREWhereClause.Append(outerOrderBy);
                            TEWithREWhereClause.Append(" ");
                        }
                        // Only the paged path stores the count FROM text. Other paths leave
                        // PagingCountFromClause as it was.
                        this.PagingCountFromClause = countFromClause.ToString();
                    }
                    else
                    {
                        // Without paging, the inner SELECT alone feeds the INSERT. It has no row
                        // numbers or ordering, and every filtered row is kept.
                        TEWithREWhereClause.Append(innerSelect.ToString());
                    }
                    // Clearing and dropping the builders does not change the SQL already appended
                    // to TEWithREWhereClause.
                    outerSelect.Remove(0, outerSelect.Length);
                    outerSelect = null;
                    innerSelect.Remove(0, innerSelect.Length);
                    innerSelect = null;
                    countFromClause.Remove(0, countFromClause.Length);
                    countFromClause = null;
                }
                else
                {
                    // In the top-level case, the final table copies the related id and
                    // FILTEREDOBJID from the intermediate table, keeping only rows that pass the
                    // processed-filter join. No paging or count text is built here.
                    TEWithREWhereClause.AppendFormat(" DECLARE @{0} TABLE ({1}{2} NUMERIC, FILTEREDOBJID NUMERIC) ", tableVariableName, HierarchyObj.m_RelationshipName, HierarchyObj.m_RelatedObjectLevel);
                    TEWithREWhereClause.AppendFormat("INSERT INTO @{0} ({1}{2}, FILTEREDOBJID) ", tableVariableName, HierarchyObj.m_RelationshipName, HierarchyObj.m_RelatedObjectLevel);
                    TEWithREWhereClause.AppendFormat("SELECT {0}_ALIAS.{1},{0}_ALIAS.FILTEREDOBJID FROM @{0} {0}_ALIAS ", intermediateTableName, relatedIDColumn);
                    TEWithREWhereClause.AppendFormat("INNER JOIN @{0} {0}_ALIAS ", ProcessedFilterTableVariableName);
                    TEWithREWhereClause.AppendFormat("ON {0}_ALIAS.FILTEREDOBJID = {1}_ALIAS.{2} ", ProcessedFilterTableVariableName, intermediateTableName, relatedIDColumn);
                }
            }
            catch (Exception exceptionObject)
            {
                // Any exception returns QueryFailed with the exception attached, and SQL already
                // appended stays in TEWithREWhereClause. Such exceptions include a null
                // relationshipKind, a null assemblyIDColumn or a missing XML node.
                error = new OMError(OMErrorCodes.QueryFailed, "Exception in CombineTEWithRE", OMErrorObjectType.QueryProcessor, "", OMErrorType.Exception, exceptionObject, "");
                return error;
            }
            return null;
        }

        /// <summary>
        /// Merges operands named Operand1 and Operand2 into a new table variable named from
        /// Operator and a fresh unique id. The new entry is added to the list and both operands are
        /// removed. The first failing step's error is returned, or null when every step succeeds.
        /// </summary>
        private OMError CombineTableVariable(string Operator, string Operand1, string Operand2, List<TableVariableCollection> TableVariableCollectionListObj, ref StringBuilder WhereClause, ref string TableVariableName)
        {
            OMError error = null;
            OMError stepError;
            TableVariableCollection firstOperand = null;
            TableVariableCollection secondOperand = null;
            TableVariableCollection combinedTableVariable = null;
            StringBuilder combinedQuery = null;
            long uniqueId = 0L;
            try
            {
                // If a name has no entry, the operand stays null and no error is returned. The
                // first member access below then throws, and the catch returns QueryFailed.
                stepError = this.GetTableVariableFromCollection(Operand1, TableVariableCollectionListObj, ref firstOperand);
                if (null == stepError)
                {
                    stepError = this.GetTableVariableFromCollection(Operand2, TableVariableCollectionListObj, ref secondOperand);
                    if (null == stepError)
                    {
                        //@FILTER_UNION_7 TABLE (FILTEREDOBJID NUMERIC)
                        stepError = this.GetUniqueId(ref uniqueId);
                        if (null == stepError)
                        {
                            combinedTableVariable = new TableVariableCollection();
                            combinedQuery = new StringBuilder();
                            TableVariableName = "@FILTER_";
                            // Only "AND" and "and" give an INNERJOIN_ name; any other operator
                            // gives UNION_. For example, "and" with unique id 12 gives
                            // "@FILTER_INNERJOIN_12".
                            TableVariableName = TableVariableName + (((0 == Operator.CompareTo("AND")) || (0 == Operator.CompareTo("and"))) ? "INNERJOIN_" : "UNION_");
                            TableVariableName = TableVariableName + uniqueId.ToString();
                            // An operand's own DECLARE/INSERT text is appended only while its flag
                            // is false. A table variable must be declared before the combined
                            // query reads it, and declaring it twice in one batch would fail.
                            if (!firstOperand.m_IsTableVariableInWhereClause)
                            {
                                WhereClause.Append(firstOperand.m_Query);
                                WhereClause.Append(" ");
                            }
                            if (!secondOperand.m_IsTableVariableInWhereClause)
                            {
                                WhereClause.Append(secondOperand.m_Query);
                                WhereClause.Append(" ");
                            }
                            // Both operands are flagged before their entries are removed, so
                            // lookups made before removal see them as already written.
                            stepError = this.SetTableVariableFlagInCollection(firstOperand.m_TableVariableName, TableVariableCollectionListObj, true);
                            if (null == stepError)
                            {
                                stepError = this.SetTableVariableFlagInCollection(secondOperand.m_TableVariableName, TableVariableCollectionListObj, true);
                                if (null == stepError)
                                {
                                    //setting flag as true because the table variable added to the where clause
                                    //if the operator is "and" then do inner join if it is not then do union
                                    combinedQuery.AppendFormat("DECLARE {0} TABLE (FILTEREDOBJID NUMERIC) ", TableVariableName);
                                    combinedQuery.AppendFormat("INSERT INTO {0} (FILTEREDOBJID) ", TableVariableName);
                                    switch (Operator)
                                    {
                                        case "AND":
                                        case "and":
                                            {
                                                string firstOperandAlias = firstOperand.m_TableVariableName.Replace("@", "") + "_ALIAS";
                                                string secondOperandAlias = secondOperand.m_TableVariableName.Replace("@", "") + "_ALIAS";
                                                // INNER JOIN on the two primary keys keeps only ids
                                                // present in both operands, and the ids are taken
                                                // from the first operand's alias. An alias is the
                                                // name without "@" plus "_ALIAS", for example
                                                // "FILTER_X_ALIAS".
                                                combinedQuery.AppendFormat("SELECT {1}.FILTEREDOBJID FROM {0} {1} ", firstOperand.m_TableVariableName, firstOperandAlias);
                                                combinedQuery.AppendFormat("INNER JOIN {0} {1} ON {1}.{2} = {3}.{4}", secondOperand.m_TableVariableName, secondOperandAlias, secondOperand.m_TableVariablePrimaryKey, firstOperandAlias, firstOperand.m_TableVariablePrimaryKey);
                                                break;
                                            }
                                        case "OR":
                                        case "or":
                                            // SQL UNION also drops duplicate ids, so an id found
                                            // in both operands is stored once.
                                            combinedQuery.AppendFormat("SELECT FILTEREDOBJID FROM {0} UNION ", firstOperand.m_TableVariableName);
                                            combinedQuery.AppendFormat("SELECT FILTEREDOBJID FROM {0} ", secondOperand.m_TableVariableName);
                                            break;
                                        default:
                                            break;
                                    }
                                    combinedTableVariable.m_FilterID = firstOperand.m_FilterID + secondOperand.m_FilterID;
                                    // Construct a New Table Variable.
                                    combinedTableVariable.m_TableVariableName = TableVariableName;
                                    combinedTableVariable.m_Query = combinedQuery.ToString();
                                    combinedTableVariable.m_TableVariablePrimaryKey = "FILTEREDOBJID";
                                    // The new entry is flagged true because its query is appended
                                    // to WhereClause right below. A later combination that uses it
                                    // as an operand will not emit it again.
                                    combinedTableVariable.m_IsTableVariableInWhereClause = true;
                                    TableVariableCollectionListObj.Add(combinedTableVariable);
                                    // Replace the tableVariables with this TableVariable
                                    // Where Clause

                                    WhereClause.Append(combinedTableVariable.m_Query);
                                    WhereClause.Append(" ");
                                    stepError = this.RemoveTableVariableFromCollection(firstOperand.m_TableVariableName, TableVariableCollectionListObj);
                                    if (null == stepError)
                                    {
                                        stepError = this.RemoveTableVariableFromCollection(secondOperand.m_TableVariableName, TableVariableCollectionListObj);
                                        if (null == stepError)
                                        {
                                            combinedTableVariable = null;
                                            combinedQuery = null;
                                            return null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exceptionObject)
            {
                error = new OMError(OMErrorCodes.QueryFailed, "Exception in CombineTableVariable", OMErrorObjectType.QueryProcessor, "", OMErrorType.Exception, exceptionObject, "");
                return error;
            }
            return stepError;

        }

        /// <summary>
        /// Finds the first entry whose m_TableVariableName equals the given name under
        /// string.CompareTo, which compares using the current culture. If nothing matches, the ref
        /// argument keeps its incoming value and null is still returned, so callers must check the
        /// ref themselves.
        /// </summary>
        private OMError GetTableVariableFromCollection(string TableVariableName, List<TableVariableCollection> TableVariableCollectionListObj, ref TableVariableCollection TableVariableCollectionObj)
        {
            OMError error = null;
            try
            {
                foreach (TableVariableCollection collection in TableVariableCollectionListObj)
                {
                    if (0 == collection.m_TableVariableName.CompareTo(TableVariableName))
                    {
                        TableVariableCollectionObj = collection;
                        break;
                    }
                }
            }
            catch (Exception exceptionObject)
            {
                error = new OMError(OMErrorCodes.QueryFailed, "Exception in GetTableVariableFromCollection", OMErrorObjectType.QueryProcessor, "", OMErrorType.Exception, exceptionObject, "");
                return error;
            }
            return null;
        }

        /// <summary>
        /// Puts spaces around AND, OR, and, or, and removes brackets that enclose only a single
        /// number. For example, "(3)OR(4)" becomes "(3) OR (4)", then "3 OR 4". Brackets around a
        /// longer expression stay, because the scan after the number stops at a space or "(".
        /// </summary>
        private OMError ParseFilterCombination(string FilterCombination, ref string ParsedFilterCombinationString)
        {
            OMError error = null;
            string unmodifiedCombination = null;
            bool closingBracketFound = false;
            int scanIndex = 0;
            char ch = ' ';
            int openingBracketIndex = 0;
            int closingBracketIndex = 0;
            int removedCount = 0;
            try
            {
                // Upper-case AND is replaced before OR. AND contains no OR, so the second replace
                // never splits text that the first one added.
                FilterCombination = FilterCombination.Replace("AND", " AND ");
                FilterCombination = FilterCombination.Replace("OR", " OR ");
                FilterCombination = FilterCombination.Replace("and", " and ");
                FilterCombination = FilterCombination.Replace("or", " or ");
                // Bracket positions are found in this fixed copy, while the removals are applied
                // to FilterCombination. That is why the found positions are adjusted by
                // removedCount below.
                unmodifiedCombination = FilterCombination;
                for (int i = 0; i < unmodifiedCombination.Length; i++)
                {
                    ch = unmodifiedCombination[i];
                    // The i != 0 test keeps i - 1 inside the string. Only the first digit of a
                    // number can sit right after "(", so the later digits of "12" are skipped
                    // here.
                    if (((ch >= '0') && (ch <= '9')) && (i != 0))
                    {
                        openingBracketIndex = i - 1;
                        if ('(' == unmodifiedCombination[openingBracketIndex])
                        {
                            // The scan moves over the remaining digits and stops at the first
                            // other character. For "(12)", it passes '2' and finds ")". For "(1
                            // AND 2)", it stops at the space, so those brackets are kept.
                            for (scanIndex = i + 1; scanIndex < unmodifiedCombination.Length; scanIndex++)
                            {
                                ch = unmodifiedCombination[scanIndex];
                                if ((ch >= '0') && (ch <= '9'))
                                {
                                    continue;
                                }
                                if (')' == ch)
                                {
                                    closingBracketIndex = scanIndex;
                                    closingBracketFound = true;
                                    break;
                                }
                                if (('(' == ch) || (' ' == ch))
                                {
                                    break;
                                }
                            }
                            if (closingBracketFound)
                            {
                                // Each removal shifts later characters left by one, so removedCount
                                // counts the characters already removed and is subtracted from
                                // positions found in unmodifiedCombination. For example, "(1)AND(2)"
                                // drops "(" at 0 and ")" at 2, then "(" at 5-2=3 and ")" at 7-3=4.
                                FilterCombination = FilterCombination.Remove(openingBracketIndex - removedCount, 1);
                                removedCount++;
                                FilterCombination = FilterCombination.Remove(closingBracketIndex - removedCount, 1);
                                removedCount++;
                                closingBracketFound = false;
                            }
                        }
                    }
                }
                ParsedFilterCombinationString = FilterCombination;
            }
            catch (Exception exceptionObject)
            {
                error = new OMError(OMErrorCodes.QueryFailed, "Exception in ParseFilterCombination", OMErrorObjectType.QueryProcessor, "", OMErrorType.Exception, exceptionObject, "");
                // On an exception the output is set to null, so callers do not use a half-edited
                // expression.
                ParsedFilterCombinationString = null;
                return error;
            }
            return null;
        }

        /// <summary>
        /// Removes only the first entry with a matching name. The break right after Remove is
        /// needed because changing a List during foreach makes the enumerator throw on its next
        /// step. If nothing matches, the list is unchanged and null is returned.
        /// </summary>
        private OMError RemoveTableVariableFromCollection(string TableVariableName, List<TableVariableCollection> TableVariableCollectionListObj)
        {
            OMError error = null;
            try
            {
                foreach (TableVariableCollection collection in TableVariableCollectionListObj)
                {
                    if (0 == collection.m_TableVariableName.CompareTo(TableVariableName))
                    {
                        TableVariableCollectionListObj.Remove(collection);
                        break;
                    }
                }
            }
            catch (Exception exceptionObject)
            {
                error = new OMError(OMErrorCodes.QueryFailed, "Exception in RemoveTableVariableFromCollection", OMErrorObjectType.QueryProcessor, "", OMErrorType.Exception, exceptionObject, "");
                return error;
            }
            return null;
        }

        /// <summary>
        /// Sets m_IsTableVariableInWhereClause on the first entry with a matching name. If nothing
        /// matches, no entry changes and null is still returned. CombineTableVariable uses this
        /// flag to write each operand's declaration into the WHERE text only once.
        /// </summary>
        private OMError SetTableVariableFlagInCollection(string TableVariableName, List<TableVariableCollection> TableVariableCollectionListObj, bool IsTableVariableInWhereClause)
        {
            OMError error = null;
            try
            {
                foreach (TableVariableCollection collection in TableVariableCollectionListObj)
                {
                    if (0 == collection.m_TableVariableName.CompareTo(TableVariableName))
                    {
                        collection.m_IsTableVariableInWhereClause = IsTableVariableInWhereClause;
                        break;
                    }
                }
            }
            catch (Exception exceptionObject)
            {
                error = new OMError(OMErrorCodes.QueryFailed, "Exception in SetTableVariableFlagInCollection", OMErrorObjectType.QueryProcessor, "", OMErrorType.Exception, exceptionObject, "");
                return error;
            }
            return null;
        }
    }
}
