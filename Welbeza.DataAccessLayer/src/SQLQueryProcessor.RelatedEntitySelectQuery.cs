/*
 * Builds T-SQL text for a hierarchical search result: rows with TAG and PARENT columns, plus
 * column headers in the "[SORTPARTITION!n!name!ELEMENT]" form used by SQL Server FOR XML EXPLICIT.
 * AddSortColumnstoStructureQuery registers one extra column per sort partition node in the shared
 * m_NSearchCommonObj state (m_TotalNumberOfFields, m_SortPartitionColumnsList, m_SPColTagIDList).
 * FormRESelectQuery later reads those totals to give every UNION branch the same column count. For
 * each hierarchy object, FormRESelectQuery appends two UNION SELECT branches: one for the related
 * entity, and one for its sort partition row below it. GetSortPartitionValues walks up the
 * partition tree to collect the sort values of the enclosing partitions, and
 * GetSortValuesSortedonSortColumns lays those values out in column order. Methods report failure
 * by returning an OMError instead of throwing; null means success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Welbeza;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Xml.Xsl;
using System.Collections;


namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor : QueryProcessor
    {
        /// <summary>
        /// Returns a unique alias for a table, counting repeats in the caller's dictionary under
        /// the upper-cased name. The first call for "orders" stores 0 and returns "ORDERS_ALIAS".
        /// The second call raises the count to 1 and returns "ORDERS_ALIAS_1", and the third
        /// returns "ORDERS_ALIAS_2". Names that differ only in case share one counter.
        /// </summary>
        private string PrepareAliasForFileSystemSelectQuery(string strTableName, ref Dictionary<string, int> dictTableAlias)
        {
            bool blnIsAliasExists = false;
            strTableName = strTableName.ToUpper();
            
            if (!dictTableAlias.ContainsKey(strTableName))
            {
                dictTableAlias.Add(strTableName, 0);
            }
            else
            {
                blnIsAliasExists = true;
            }

            if (blnIsAliasExists)
            {
                dictTableAlias[strTableName] = dictTableAlias[strTableName] + 1;
                return (strTableName + "_ALIAS_" + System.Convert.ToString(dictTableAlias[strTableName]));
            }
            else
            {
                return (strTableName + "_ALIAS");
            }
        }



        /// <summary>
        /// Appends " UNION SELECT …" text for one hierarchy object to REandRFSelectQuery, followed
        /// by a second UNION branch for its sort partition row. Both branches get the sort columns
        /// of the predecessors, and NULL padding up to m_TotalNumberOfFields. The sort partition
        /// branch also gets the object's own fields, and both end with the sort partition value
        /// columns. Returns null on success, or an e24001 OMError when a helper fails or an
        /// exception is caught. The SortPartitionList parameter is not read here; the list comes
        /// from m_NSearchCommonObj.
        /// </summary>
        private OMError FormRESelectQuery(HierarchyObject HierarchyObj, ref List<SortPartition> SortPartitionList, ref StringBuilder REandRFSelectQuery)
        {
            OMError oMEError = null;
            OMError oMERetError = null;
            Int64 ParentTagID = 0;
            int indexFieldName = 0;
            int endColumnNumber = 0;
            int CountofPreds = 0;
            int NullColsLoopCounter = 0;
            int count = 0;
            int AllocatedSPColumns = 0;
            int CountofSortFields = 0;
            int IndexforValuetoDecrement = 0;
            // Filled by GetUniqueId for each non-first predecessor. It makes the join alias
            // distinct when the same table is joined more than once.
            long tableNamePostfix = 0;
            StringBuilder SPWithValuesXML = null;
            SortPartition CurentlyProcessedSP = null;
            SortPartition ParentSortPartitionObj = null;
            StringBuilder SortPartitionSelectQuery = null;
            List<SortPartitionNamedValue> SortedListofColswithValues = null;
            ArrayList ArrofSortValues = null;
            HierarchyObject TempHierarchyObject = null;
            StringBuilder innerJoin = null;
            string strTableAlias = null;

            
            try
            {               

                //Get the SP node
                foreach (SortPartition objSortPartition in m_NSearchCommonObj.SortPartitionList)
                {
                    // The sort partition node shares its node ID with the hierarchy object's tag
                    // ID. If nothing matches, CurentlyProcessedSP stays null, the predecessor loop
                    // below throws, and the catch returns an e24001 error.
                    if (objSortPartition.m_NodeID == HierarchyObj.m_TagID)
                    {
                        CurentlyProcessedSP = objSortPartition;
                        break;
                    }
                }

                innerJoin  = new StringBuilder();
                SortPartitionSelectQuery = new StringBuilder();
                // Both branches start with UNION, so this text can only follow an earlier SELECT
                // that the caller has already written.
                REandRFSelectQuery.Append(" UNION");
                SortPartitionSelectQuery.Append(" UNION");
                
                //Form the Query for each HO
                foreach (HierarchyObject objHO in m_NSearchCommonObj.HierarchyObjectList)
                {
                    // Looks up the parent hierarchy object by tag ID to get its actual tag number
                    // for the PARENT column. If no parent matches, PARENT is written as 0.
                    if (objHO.m_TagID == HierarchyObj.m_ParentID)
                    {
                        ParentTagID = objHO.m_ActualTagID;
                        break;
                    }
                }

                //Form the select , from and Join clauses with Join on filtered objects
                REandRFSelectQuery.AppendFormat(" SELECT {0} AS TAG, {1} AS PARENT",(HierarchyObj.m_ActualTagID - 1), ParentTagID);
                // The RE branch uses tag ActualTagID-1 under the real parent. The sort partition
                // branch uses tag ActualTagID and names ActualTagID-1 as its parent, so each
                // partition row nests directly under the entity row. For example, ActualTagID 7
                // with parent tag 3 gives rows (6, 3) and (7, 6).
                SortPartitionSelectQuery.AppendFormat(" SELECT {0} AS TAG, {1} AS PARENT",HierarchyObj.m_ActualTagID, (HierarchyObj.m_ActualTagID - 1));
                // Two NULL placeholder columns follow TAG and PARENT in both branches, so every
                // branch here begins with four columns. The "4 +" used for endColumnNumber below
                // counts these same four.
                REandRFSelectQuery.Append(", NULL, NULL");
                SortPartitionSelectQuery.Append(", NULL, NULL");

                // Walks the predecessors in list order. Predecessors with no fields add no
                // columns, but they are still counted in CountofPreds.
                foreach (Predecessor objPredecessor in CurentlyProcessedSP.PredecessorList)
                {
                    indexFieldName = 0;
                    NullColsLoopCounter = 0;
                    if (objPredecessor.m_NumberofFields > 0)
                    {
                        // The first entry in PredecessorList is keyed by the FILTEREDOBJID column
                        // of the everyone-user table. Later predecessors use a relationship column
                        // instead. If the first entry has no fields, the next predecessor goes
                        // through the else branch.
                        if (CountofPreds == 0)
                        {
                            REandRFSelectQuery.AppendFormat(", {0}.{1} ", HierarchyObj.m_EveryOneUserTableName.Trim(), "FILTEREDOBJID");
                            SortPartitionSelectQuery.AppendFormat(", {0}.{1} ", HierarchyObj.m_EveryOneUserTableName.Trim(), "FILTEREDOBJID");

                            //fetch only the sort conditions corresponfing to the given predecessor. i.e; fetch the HO object from the list
                            if (objPredecessor.m_NumberofFields > 0)
                            {
                                // If no hierarchy object has this tag ID, TempHierarchyObject
                                // keeps whatever value it already held.
                                oMEError = GetHierarchyObjectfromList(objPredecessor.m_PredecessorID, ref TempHierarchyObject);
                                if (oMEError != null)
                                {
                                    oMERetError = oMEError;
                                    goto Error;
                                }
                                else
                                {
                                    CountofSortFields = 0;

                                    // add columns to select statement for each of the fields of the predecessor selected in the sort condition
                                    foreach (FieldCollection objFieldCollection in TempHierarchyObject.FieldCollectionList)
                                    {
                                        // Primary key fields produce no column at all. Other
                                        // fields produce a real value when a sort was requested,
                                        // and a NULL placeholder otherwise, so the column count
                                        // matches the predecessor's field list.
                                        if (!(objFieldCollection.m_IsPrimaryKey) && (objFieldCollection.m_IsSortRequested))
                                        {
                                            CountofSortFields++;
                                            // The first predecessor's table is joined under the
                                            // plain "<table>_ALIAS" name, with no numeric postfix.
                                            strTableAlias = TempHierarchyObject.m_TableName + "_ALIAS";
                                            switch (objFieldCollection.m_FieldDataType.ToUpper())
                                            {
                                                case "DATETIME":
                                                    // Builds a "<YEAR>…</YEAR><MONTH>…" text fragment
                                                    // from the date. CONVERT style 101 is mm/dd/yyyy, so
                                                    // characters 1–2 are the month and 4–5 the day.
                                                    // Style 121 is yyyy-mm-dd hh:mi:ss.mmm, giving hour,
                                                    // minute and second at 12, 15 and 18. A NULL date
                                                    // yields an empty string. The apostrophes are
                                                    // doubled because in T-SQL that is how a quote is
                                                    // written inside a string literal, so this text must
                                                    // be embedded in an outer quoted SQL string.
                                                    SortPartitionSelectQuery.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", strTableAlias, objFieldCollection.m_FieldName);
                                                    SortPartitionSelectQuery.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2) + ''</MONTH>''", strTableAlias, objFieldCollection.m_FieldName);
                                                    SortPartitionSelectQuery.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2) + ''</DAY>''", strTableAlias, objFieldCollection.m_FieldName);
                                                    SortPartitionSelectQuery.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", strTableAlias, objFieldCollection.m_FieldName);
                                                    SortPartitionSelectQuery.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", strTableAlias, objFieldCollection.m_FieldName);
                                                    SortPartitionSelectQuery.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", strTableAlias, objFieldCollection.m_FieldName);

                                                    REandRFSelectQuery.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", strTableAlias, objFieldCollection.m_FieldName);
                                                    REandRFSelectQuery.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2) + ''</MONTH>''", strTableAlias, objFieldCollection.m_FieldName);
                                                    REandRFSelectQuery.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2) + ''</DAY>''", strTableAlias, objFieldCollection.m_FieldName);
                                                    REandRFSelectQuery.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", strTableAlias, objFieldCollection.m_FieldName);
                                                    REandRFSelectQuery.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", strTableAlias, objFieldCollection.m_FieldName);
                                                    REandRFSelectQuery.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", strTableAlias, objFieldCollection.m_FieldName);
                                                    break;
                                                // Currency amounts and floats are both cast to
                                                // DECIMAL(30,4), so they compare numerically with a
                                                // fixed four-digit scale.
                                                case "CURRENCY_A":
                                                    SortPartitionSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", strTableAlias, objFieldCollection.m_FieldName);
                                                    REandRFSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", strTableAlias, objFieldCollection.m_FieldName);
                                                    break;
                                                case "BIGINT":
                                                case "INTEGER":
                                                    SortPartitionSelectQuery.AppendFormat(", {0}.{1}", strTableAlias, objFieldCollection.m_FieldName);
                                                    REandRFSelectQuery.AppendFormat(", {0}.{1}", strTableAlias, objFieldCollection.m_FieldName);
                                                    break;
                                                case "FLOAT":
                                                    SortPartitionSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", strTableAlias, objFieldCollection.m_FieldName);
                                                    REandRFSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", strTableAlias, objFieldCollection.m_FieldName);
                                                    break;
                                                // Any other type is selected as is, with NULL
                                                // replaced by an empty string.
                                                default:
                                                    SortPartitionSelectQuery.AppendFormat(", ISNULL({0}.{1},'''')", strTableAlias, objFieldCollection.m_FieldName);
                                                    REandRFSelectQuery.AppendFormat(", ISNULL({0}.{1},'''')", strTableAlias, objFieldCollection.m_FieldName);
                                                    break;
                                            }
                                        }
                                        else if (!(objFieldCollection.m_IsPrimaryKey))
                                        {
                                            // A non-key field with no sort requested still takes
                                            // its column position as a NULL.
                                            REandRFSelectQuery.AppendFormat(", NULL");
                                            SortPartitionSelectQuery.AppendFormat(", NULL");
                                        }
                                    }

                                    // Join only if any of the fields is selected as a sort condition
                                    if(CountofSortFields > 0)
                                    {
                                        // The table is joined only when at least one of its fields
                                        // is actually selected. This keeps the unsorted
                                        // predecessors from restricting or multiplying the rows.
                                        innerJoin.AppendFormat(" INNER JOIN {0} {1} on {1}.{2} = {3}.FILTEREDOBJID ", TempHierarchyObject.m_TableName, (TempHierarchyObject.m_TableName + "_ALIAS"), TempHierarchyObject.m_PrimaryKeyName, HierarchyObj.m_EveryOneUserTableName.Trim());
                                    }
                                }

                                //incase of Preds set a deafult value of 4 
                                endColumnNumber = 4 + objPredecessor.m_NumberofFields;
                            }

                            // indexFieldName records the last column number taken by this
                            // predecessor; for example, start column 5 with 3 fields gives 7. The
                            // padding steps after the loop use it as the current position.
                            indexFieldName = objPredecessor.m_StartColumnNumber + (objPredecessor.m_NumberofFields - 1);
                        }
                        else
                        {
                            // Pads the gap between the previous predecessor's end and this one's
                            // start. For example, endColumnNumber 6 and m_StartColumnNumber 9 add
                            // (9-1)-6 = 2 NULLs.
                            if (endColumnNumber < objPredecessor.m_StartColumnNumber)
                            {
                                SortPartitionSelectQuery = AddNullstoQuery((objPredecessor.m_StartColumnNumber - 1) - endColumnNumber, SortPartitionSelectQuery);
                                REandRFSelectQuery = AddNullstoQuery((objPredecessor.m_StartColumnNumber - 1) - endColumnNumber, REandRFSelectQuery);
                            }
                            
                            // For filtered Obj Id column...add the column /s with the name of the Predecessor
                            REandRFSelectQuery.AppendFormat(", {0}.{1}", HierarchyObj.m_EveryOneUserTableName.Trim(), objPredecessor.m_RelationshipName + objPredecessor.m_RelatedObjectLevel.ToString());
                            // The everyone-user table holds the related object's ID in a column
                            // named by relationship name plus level. The INNER JOIN below matches
                            // the predecessor's primary key against this column.
                            SortPartitionSelectQuery.AppendFormat(", {0}.{1}", HierarchyObj.m_EveryOneUserTableName.Trim(), objPredecessor.m_RelationshipName+objPredecessor.m_RelatedObjectLevel.ToString());
                           
                            //fetch only the sort conditions corresponfing to the given predecessor. i.e; fetch the HO object from the list
                            oMEError = GetHierarchyObjectfromList(objPredecessor.m_PredecessorID, ref TempHierarchyObject);
                            if (oMEError != null)
                            {
                                oMERetError = oMEError;
                                goto Error;
                            }
                            else
                            {
                                CountofSortFields = 0;
                                // The fresh postfix keeps this alias distinct even when an earlier
                                // predecessor joined the same table.
                                GetUniqueId(ref tableNamePostfix);
                                // add columns to select statement for each of the fields of the predecessor selected in the sort condition
                                foreach (FieldCollection objFieldCollection in TempHierarchyObject.FieldCollectionList)
                                {
                                    if (!(objFieldCollection.m_IsPrimaryKey) && (objFieldCollection.m_IsSortRequested))
                                    {
                                        CountofSortFields++;
                                        NullColsLoopCounter++;
                                        strTableAlias = TempHierarchyObject.m_TableName + "_ALIAS" + tableNamePostfix.ToString();
                                        switch (objFieldCollection.m_FieldDataType.ToUpper())
                                        {
                                            case "DATETIME":
                                                SortPartitionSelectQuery.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", strTableAlias, objFieldCollection.m_FieldName);
                                                SortPartitionSelectQuery.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2) + ''</MONTH>''", strTableAlias, objFieldCollection.m_FieldName);
                                                SortPartitionSelectQuery.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2) + ''</DAY>''", strTableAlias, objFieldCollection.m_FieldName);
                                                SortPartitionSelectQuery.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", strTableAlias, objFieldCollection.m_FieldName);
                                                SortPartitionSelectQuery.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", strTableAlias, objFieldCollection.m_FieldName);
                                                SortPartitionSelectQuery.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", strTableAlias, objFieldCollection.m_FieldName);

                                                REandRFSelectQuery.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, {0}.{1})) + ''</YEAR>''", strTableAlias, objFieldCollection.m_FieldName);
                                                REandRFSelectQuery.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),1,2) + ''</MONTH>''", strTableAlias, objFieldCollection.m_FieldName);
                                                REandRFSelectQuery.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},101),4,2) + ''</DAY>''", strTableAlias, objFieldCollection.m_FieldName);
                                                REandRFSelectQuery.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),12,2) + ''</HOUR>''", strTableAlias, objFieldCollection.m_FieldName);
                                                REandRFSelectQuery.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),15,2) + ''</MINUTE>''", strTableAlias, objFieldCollection.m_FieldName);
                                                REandRFSelectQuery.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), {0}.{1},121),18,2) + ''</SECOND>'','''')", strTableAlias, objFieldCollection.m_FieldName);
                                                break;
                                            case "CURRENCY_A":
                                                SortPartitionSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", strTableAlias, objFieldCollection.m_FieldName);
                                                REandRFSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", strTableAlias, objFieldCollection.m_FieldName);
                                                break;
                                            case "BIGINT":
                                            case "INTEGER":
                                                SortPartitionSelectQuery.AppendFormat(", {0}.{1}", strTableAlias, objFieldCollection.m_FieldName);
                                                REandRFSelectQuery.AppendFormat(", {0}.{1}", strTableAlias, objFieldCollection.m_FieldName);
                                                break;

                                            case "FLOAT":
                                                SortPartitionSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", strTableAlias, objFieldCollection.m_FieldName);
                                                REandRFSelectQuery.AppendFormat(", CAST({0}.{1} AS DECIMAL(30,4))", strTableAlias, objFieldCollection.m_FieldName);
                                                break;
                                            default:
                                                SortPartitionSelectQuery.AppendFormat(", ISNULL({0}.{1},'''')", strTableAlias, objFieldCollection.m_FieldName);
                                                REandRFSelectQuery.AppendFormat(", ISNULL({0}.{1},'''')", strTableAlias, objFieldCollection.m_FieldName);
                                                break;
                                        }
                                    }
                                    else if (!(objFieldCollection.m_IsPrimaryKey))
                                    {
                                        NullColsLoopCounter++;
                                        SortPartitionSelectQuery.AppendFormat(", NULL");
                                        REandRFSelectQuery.AppendFormat(", NULL");
                                    }
                                }


                                // NullColsLoopCounter counts the non-key columns written above. If
                                // the predecessor declares more fields, the rest are padded. For
                                // example, 5 declared fields with 3 written columns add 2 NULLs.
                                if (NullColsLoopCounter < objPredecessor.m_NumberofFields)
                                {
                                    SortPartitionSelectQuery = AddNullstoQuery((objPredecessor.m_NumberofFields - NullColsLoopCounter), SortPartitionSelectQuery);                                   
                                    REandRFSelectQuery = AddNullstoQuery((objPredecessor.m_NumberofFields - NullColsLoopCounter), REandRFSelectQuery);
                                }

                                //Append the Join Clauses only if there is sort  available and on these HOs
                                if ( CountofSortFields > 0 )
                                {
                                    // The join uses the postfixed alias that the select
                                    // expressions above refer to. Those expressions and this join
                                    // must use the same strTableAlias.
                                    innerJoin.AppendFormat(" INNER JOIN {0} {5} on {5}.{1} = {2}.{3}{4} ", TempHierarchyObject.m_TableName, TempHierarchyObject.m_PrimaryKeyName, HierarchyObj.m_EveryOneUserTableName.Trim(), TempHierarchyObject.m_RelationshipName, TempHierarchyObject.m_RelatedObjectLevel, strTableAlias);
                                }
                            }

                            // Here the end column is start plus field count, with no "4 +" offset.
                            // The next predecessor's gap padding is measured from this value.
                            endColumnNumber = objPredecessor.m_StartColumnNumber + objPredecessor.m_NumberofFields;
                            indexFieldName = objPredecessor.m_StartColumnNumber + objPredecessor.m_NumberofFields ;


                        }
                    }
                    // CountofPreds is incremented outside the field-count check, so only the first
                    // list entry ever takes the FILTEREDOBJID path.
                    CountofPreds++;
                }

                //added check for occurance of add null columns
                if (indexFieldName < CurentlyProcessedSP.m_StartColumnNumber)
                {
                    // Pads up to the column just before the sort partition's own start column. For
                    // example, indexFieldName 7 and start column 10 add 2 NULLs and move
                    // indexFieldName to 9.
                    NullColsLoopCounter = 0;
                    NullColsLoopCounter = CurentlyProcessedSP.m_StartColumnNumber - 1 - indexFieldName;
                    indexFieldName = indexFieldName + NullColsLoopCounter;
                    REandRFSelectQuery = AddNullstoQuery(NullColsLoopCounter, REandRFSelectQuery);
                    SortPartitionSelectQuery = AddNullstoQuery(NullColsLoopCounter, SortPartitionSelectQuery);
                }

                // check if the current node is a Sort Partition constituent node and get the associated Soft Description (also fetch the Parent's UI SPID to get associated soft Keys)
                if (m_NSearchCommonObj.m_SortPartitionColumnsList.ContainsValue(CurentlyProcessedSP.m_SortPartitionColumnName))
                {
                    // get the parent/ This will always be a SP
                    foreach (SortPartition objSPPartition in m_NSearchCommonObj.SortPartitionList)
                    {
                        // The enclosing partition node is found by parent ID. If none matches,
                        // ParentSortPartitionObj stays null, and GetSortPartitionValues then fails
                        // through its catch.
                        if (objSPPartition.m_NodeID == CurentlyProcessedSP.m_ParentID)
                        {
                            ParentSortPartitionObj = objSPPartition;
                            break;
                        }
                    }

                    //Fetch the List of Cols(as sortpartitionnamedvaluepair) and their corresponding values sorted based on Columns
                    SortedListofColswithValues = null;
                    SortedListofColswithValues = new List<SortPartitionNamedValue>();
                    // Collects name/value pairs for this partition and for each enclosing
                    // partition that is also a sort partition column. The current partition's pair
                    // comes first.
                    oMEError = GetSortPartitionValues(CurentlyProcessedSP.m_SortPartitionID, CurentlyProcessedSP.m_SortPartitionColumnName, ParentSortPartitionObj, ref SortedListofColswithValues);
                    if (oMEError != null)
                    {
                        oMERetError = oMEError;
                        goto Error;
                    }
                    else
                    {
                        if (SortedListofColswithValues.Count > 0)
                        {
                            ArrofSortValues = new ArrayList();
                            // ArrofSortValues receives one entry per sort partition column, in
                            // column order. IndexforValuetoDecrement receives the position of the
                            // current partition's column.
                            oMEError = GetSortValuesSortedonSortColumns(ref SortedListofColswithValues, ref ArrofSortValues, ref IndexforValuetoDecrement);
                            if (oMEError != null)
                            {
                                oMERetError = oMEError;
                                goto Error;
                            }
                        }
                    }
                }

                //Add the Nulls for if there are  columns pending to be filled.
                if (indexFieldName < m_NSearchCommonObj.m_TotalNumberOfFields)
                {
                    NullColsLoopCounter = 0;
                    // With sort values present, the trailing columns are reserved for the sort
                    // partition values. Only the columns before them are padded with NULL.
                    if ((SortedListofColswithValues != null) && (SortedListofColswithValues.Count > 0))
                    {
                        SPWithValuesXML = new StringBuilder();
                        // For example, 12 total fields, 3 sort partition columns and
                        // indexFieldName 6 give 12-3-6 = 3 NULLs.
                        NullColsLoopCounter = m_NSearchCommonObj.m_TotalNumberOfFields - m_NSearchCommonObj.m_SortPartitionColumnsList.Count - indexFieldName;

                        // padd only if necessary
                        if (indexFieldName > 0)
                        {
                            // When no predecessor columns were written (indexFieldName is 0), this
                            // padding is skipped for the RE branch.
                            REandRFSelectQuery = AddNullstoQuery(NullColsLoopCounter, REandRFSelectQuery);
                        }

                        // Moves the counter to the first sort partition column (9 in the example
                        // above). The loop below then fills one column per sort value.
                        NullColsLoopCounter = NullColsLoopCounter + indexFieldName;
                        if (NullColsLoopCounter < m_NSearchCommonObj.m_TotalNumberOfFields)
                        {
                            count = 0;
                            foreach (string strVal in ArrofSortValues)
                            {
                                NullColsLoopCounter++;
                                // In the current partition's column, the RE branch gets the sort
                                // value minus one while SPWithValuesXML keeps the value itself.
                                // For example, with values "5", "2" and "NULL" and index 0, RE
                                // gets ", 4, 2, NULL" and SPWithValuesXML gets ", 5, 2, NULL".
                                // Convert.ToInt32 requires that entry to be numeric text.
                                if (count == IndexforValuetoDecrement)
                                {
                                    AllocatedSPColumns = Convert.ToInt32(strVal);
                                    AllocatedSPColumns--;
                                    REandRFSelectQuery.AppendFormat(", {0}", AllocatedSPColumns.ToString());
                                    AllocatedSPColumns++;
                                    SPWithValuesXML.AppendFormat(", {0}", AllocatedSPColumns.ToString());
                                }
                                else
                                {
                                    SPWithValuesXML.AppendFormat(", {0}", strVal);
                                    REandRFSelectQuery.AppendFormat(", {0}", strVal);
                                }
                                count = count + 1;
                            }
                            // Tops up both lists to m_TotalNumberOfFields if there were fewer sort
                            // values than columns left.
                            if (NullColsLoopCounter < m_NSearchCommonObj.m_TotalNumberOfFields)
                            {
                                for (; NullColsLoopCounter < m_NSearchCommonObj.m_TotalNumberOfFields; NullColsLoopCounter++)
                                {
                                    REandRFSelectQuery.Append(", NULL");
                                    SPWithValuesXML.Append(", NULL");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without sort values, every remaining column of the RE branch is NULL,
                        // again only when indexFieldName is above 0.
                        NullColsLoopCounter = m_NSearchCommonObj.m_TotalNumberOfFields - indexFieldName;
                        if (indexFieldName > 0)
                        {
                            REandRFSelectQuery = AddNullstoQuery(NullColsLoopCounter, REandRFSelectQuery);
                        }
                    }
                }

                // loop through the properties part of the hieararchy
                foreach (FieldCollection objFieldCollection in HierarchyObj.FieldCollectionList)
                {
                    // The hierarchy object's own fields go only into the sort partition branch,
                    // read from the RE alias. Each field advances indexFieldName by one, so the
                    // trailing padding below is measured after them.
                    indexFieldName++;
                    switch (objFieldCollection.m_FieldDataType.ToUpper())
                    {
                        // Same date fragment as for the predecessors, built here from the entity's
                        // own column.
                        case "DATETIME":
                            SortPartitionSelectQuery.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, RE.{0})) + ''</YEAR>''", objFieldCollection.m_FieldName);
                            SortPartitionSelectQuery.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), RE.{0},101),1,2) + ''</MONTH>''", objFieldCollection.m_FieldName);
                            SortPartitionSelectQuery.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), RE.{0},101),4,2)  + ''</DAY>''", objFieldCollection.m_FieldName);
                            SortPartitionSelectQuery.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), RE.{0},121),12,2) + ''</HOUR>''", objFieldCollection.m_FieldName);
                            SortPartitionSelectQuery.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), RE.{0},121),15,2) + ''</MINUTE>''", objFieldCollection.m_FieldName);
                            SortPartitionSelectQuery.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), RE.{0},121),18,2) + ''</SECOND>'','''')", objFieldCollection.m_FieldName);
                            break;
                        // A CURRENCY field is stored as two columns, "<name>_C" and "<name>_A",
                        // and is emitted as one "<CURRENCY>…</CURRENCY><AMOUNT>…</AMOUNT>"
                        // fragment. Each part falls back to an empty string when NULL.
                        case "CURRENCY":
                            SortPartitionSelectQuery.AppendFormat(",ISNULL(''<CURRENCY>'' + RE.{0} + ''</CURRENCY>'','''')", objFieldCollection.m_FieldName +"_C");
                            SortPartitionSelectQuery.AppendFormat(" + ISNULL(''<AMOUNT>'' + RTRIM(CAST(RE.{0} AS DECIMAL(30,4))) + ''</AMOUNT>'','''')", objFieldCollection.m_FieldName+"_A");
                            break;
                        case "CURRENCY_A":
                            SortPartitionSelectQuery.AppendFormat(",CAST(RE.{0} AS DECIMAL(30,4))", objFieldCollection.m_FieldName);
                            break;
                        case "FLOAT":
                            SortPartitionSelectQuery.AppendFormat(", CAST(RE.{0} AS DECIMAL(30,4))", objFieldCollection.m_FieldName);
                            break;
                        case "BIGINT":
                        case "INTEGER":
                            SortPartitionSelectQuery.AppendFormat(", RE.{0}", objFieldCollection.m_FieldName);
                            break;
                        default:
                            SortPartitionSelectQuery.AppendFormat(", ISNULL(RE.{0},'''')", objFieldCollection.m_FieldName);
                            break;
                    }
                }


                // Add Null values for leftover columns if there are columns pending to be filled
                if (indexFieldName < m_NSearchCommonObj.m_TotalNumberOfFields)
                {
                    NullColsLoopCounter = 0;
                    if ((SortedListofColswithValues != null) && (SortedListofColswithValues.Count > 0))
                    {
                        // Pads the sort partition branch up to the reserved trailing columns, then
                        // appends the same sort values the RE branch received, but without the
                        // decrement.
                        NullColsLoopCounter = m_NSearchCommonObj.m_TotalNumberOfFields - m_NSearchCommonObj.m_SortPartitionColumnsList.Count - indexFieldName;
                        SortPartitionSelectQuery = AddNullstoQuery(NullColsLoopCounter, SortPartitionSelectQuery);
                        if (m_NSearchCommonObj.m_SortPartitionColumnsList.Count > 0)
                        {
                            // SPWithValuesXML was created only in the sort-values branch above,
                            // which is also the only path that reaches here.
                            SortPartitionSelectQuery.Append(SPWithValuesXML.ToString());
                        }
                    }
                    else
                    {
                        SortPartitionSelectQuery = AddNullstoQuery(m_NSearchCommonObj.m_TotalNumberOfFields - indexFieldName, SortPartitionSelectQuery);
                    }
                }

                // For Sort Partiton Structure Query
                SortPartitionSelectQuery.AppendFormat(" FROM {0} AS RE INNER JOIN {1} AS {2} ON RE.{3} = {4}.{5}", HierarchyObj.m_TableName, "@"+HierarchyObj.m_EveryOneUserTableName.Trim(), HierarchyObj.m_EveryOneUserTableName.Trim(), HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_EveryOneUserTableName.Trim(), HierarchyObj.m_PrimaryKeyforTableVariable);
                // Both branches read from the entity table as RE, inner-joined to the "@"-prefixed
                // T-SQL table variable of the everyone-user table. The predecessor joins collected
                // in innerJoin follow, so only filtered objects produce rows.
                SortPartitionSelectQuery.AppendFormat(innerJoin.ToString());
                REandRFSelectQuery.AppendFormat(" FROM {0} AS RE INNER JOIN {1} AS {2} ON RE.{3} = {4}.{5}", HierarchyObj.m_TableName, "@"+HierarchyObj.m_EveryOneUserTableName.Trim(), HierarchyObj.m_EveryOneUserTableName.Trim(), HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_EveryOneUserTableName.Trim(), HierarchyObj.m_PrimaryKeyforTableVariable);
                REandRFSelectQuery.AppendFormat(innerJoin.ToString());

                // The sort partition branch is appended last. The text written by this method is
                // therefore " UNION <RE branch> UNION <sort partition branch>".
                REandRFSelectQuery.Append(SortPartitionSelectQuery.ToString());
            }
            catch (Exception ex)
            {
                // Any runtime failure, including a null lookup result above, is returned as a
                // critical e24001 error instead of being thrown.
                oMEError = new OMError(OMErrorCodes.e24001, "Exception in FormRESelectQuery", OMErrorObjectType.QueryResult, "", OMErrorType.Critical, ex, "");
                oMERetError = oMEError;
            }
        // Every goto from a failed helper lands here. The partly built query text is left in
        // REandRFSelectQuery.
        Error:
            return oMERetError;
        }


        // Get the Node for the associated Hierarchy Object from the tree
        private OMError GetHierarchyObjectfromList(Int64 TagID, ref HierarchyObject TempHierarchyObject)
        {
            // Linear search of m_NSearchCommonObj.HierarchyObjectList by tag ID, stopping at the
            // first match. On no match it still returns null, and the ref argument is left as
            // passed in, so callers cannot tell a miss from a hit.
            OMError oMEError = null;
            OMError oMERetError = null;
            try
            {
                // Get the Corresponding Hierarchy Object
                foreach (HierarchyObject objHierarchyObject in m_NSearchCommonObj.HierarchyObjectList)
                {
                    if (objHierarchyObject.m_TagID == TagID)
                    {
                        TempHierarchyObject = objHierarchyObject;
                        break;
                    }
                }
                return oMERetError;
            }
            catch (Exception ex)
            {
                oMEError = new OMError(OMErrorCodes.e24001, "Exception in GetHierarchyObjectfromList", OMErrorObjectType.QueryResult, "", OMErrorType.Critical, ex, "");
                oMERetError = oMEError;
                return oMERetError;
            }
        }


        // Get a sorted list of columns and their corresponding values within a SP for a given SP col
        private OMError GetSortPartitionValues(long SortPartitionID, string SortPartitionColName, SortPartition ParentSortPartitionObj, ref List<SortPartitionNamedValue> SortedListofColswithValues)
        {
            // Finds this partition's sort value among the siblings of the given parent node and
            // adds it as (column name, value) to the caller's list. It then recurses one level up
            // while the parent is itself a sort partition column. The list therefore holds values
            // from the innermost partition outward. The search stops when no grandparent node
            // exists or the parent's column is not in m_SortPartitionColumnsList.
            OMError  oMEError = null;
            OMError oMERetError = null;
            SortPartition GrandParent = null;
            SortPartitionNamedValue sortPartitionNamedValue;

            try
            {
                // Get the corresponsing soft value for the given uisortpartitionid..Since this a parent node just search for the siblings
                foreach(Sibling objSibling in ParentSortPartitionObj.SiblingList)
                {
                    // Only the first sibling with a matching partition ID is used. If none
                    // matches, nothing is added for this level, but the upward walk still
                    // continues.
                    if(objSibling.m_SortPartitionID == SortPartitionID)
                    {
                       sortPartitionNamedValue = new SortPartitionNamedValue();
                       sortPartitionNamedValue.SortPartitionName = SortPartitionColName;
                       sortPartitionNamedValue.SortPartitionValue = objSibling.m_SortValue.ToString();
                       SortedListofColswithValues.Add(sortPartitionNamedValue);
                       break;
                    }
                }

                // Search for the grandparent..
                foreach (SortPartition objGrandParent in m_NSearchCommonObj.SortPartitionList)
                {
                    if (objGrandParent.m_NodeID == ParentSortPartitionObj.m_ParentID)
                    {
                        GrandParent = objGrandParent;
                        // Search further up if the current parent is also a sort col part of a SP constituent col
                        if (m_NSearchCommonObj.m_SortPartitionColumnsList.ContainsValue(ParentSortPartitionObj.m_SortPartitionColumnName))
                        {
                            // On the next level up, the parent becomes the partition being looked
                            // up and the grandparent becomes the node whose siblings are searched.
                            oMEError = GetSortPartitionValues(ParentSortPartitionObj.m_SortPartitionID, ParentSortPartitionObj.m_SortPartitionColumnName, GrandParent, ref SortedListofColswithValues);
                            if (oMEError != null)
                            {
                                oMERetError = oMEError;
                                goto Error;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                oMEError = new OMError(OMErrorCodes.e24001, "Exception in GetSortPartitionValues", OMErrorObjectType.QueryResult, "", OMErrorType.Critical, ex, "");
                oMERetError = oMEError;
            }
        Error:
            return oMERetError;
        }


        /// <summary>
        /// Turns the collected name/value pairs into a list with exactly one entry per sort
        /// partition column, in the enumeration order of m_SortPartitionColumnsList. Columns
        /// without a collected value get the text "NULL", which the caller writes into the SQL as a
        /// NULL literal. IndexforValuetoDecrement is set to the position of the first pair's
        /// column. For example, columns SP3, SP5, SP8 with pairs [SP8=2, SP5=7] give ["NULL", "7",
        /// "2"] and index 2.
        /// </summary>
        private OMError GetSortValuesSortedonSortColumns(ref List<SortPartitionNamedValue> SortedListofColswithValues,ref ArrayList ArrofSortValues, ref int IndexforValuetoDecrement)
        {
            OMError oMEError = null;
            OMError oMERetError = null;
            int IndexforValuetobeset = 0;
            bool ValueSorted = false;
            string Value = null;
            try
            {
                // Get the First value to be set
                foreach (SortPartitionNamedValue objSPNamedValuePair in SortedListofColswithValues)
                {
                    // The first pair belongs to the partition that GetSortPartitionValues started
                    // from, so its column is the one the caller decrements.
                    Value = objSPNamedValuePair.SortPartitionName;
                    break;
                }

                //Based on the above find the index in the SortPartitioonNames...This comes handy when we need to decrement a col value while rendering
                //otherwise time will be wasted when we move to sequential search of sorting...note a soft value can happen to be null...
                foreach (DictionaryEntry objSPColName in m_NSearchCommonObj.m_SortPartitionColumnsList)
                {
                    // If the name appears in no column, IndexforValuetoDecrement keeps the value
                    // the caller passed in.
                    if (objSPColName.Value.ToString() == Value)
                    {
                        IndexforValuetoDecrement = IndexforValuetobeset;
                    }
                    IndexforValuetobeset++;
                }

                //Order the sorted list of sortpartition name and values according to the sort partition columns
                 foreach(DictionaryEntry objSPColName in m_NSearchCommonObj.m_SortPartitionColumnsList)
                 {
                   // Both this loop and the one above enumerate the same collection, so the index
                   // found above lines up with the positions filled here.
                   ValueSorted = false;
                   foreach(SortPartitionNamedValue objSPNamedValuePair in SortedListofColswithValues)
                   {
                       if (objSPColName.Value.ToString() == objSPNamedValuePair.SortPartitionName)
                       {
                           ValueSorted = true;
                           ArrofSortValues.Add(objSPNamedValuePair.SortPartitionValue);
                           break;
                       }
                    }

                    //if the corresponding soft value is not there.... add Null
                    if (!ValueSorted)
                    {
                        ArrofSortValues.Add("NULL");
                    }
                }
                return oMERetError;
            }
            catch (Exception ex)
            {
                oMEError = new OMError(OMErrorCodes.e24001, "Exception in GetSortValuesSortedonSortColumns", OMErrorObjectType.QueryResult, "", OMErrorType.Critical, ex, "");
                oMERetError = oMEError;
                return oMERetError;
            }
        }

        // Method to add NULLs to the passed query
        private StringBuilder AddNullstoQuery(int NumberofNulls,StringBuilder SelectQuery)
        {
            // Appends ", NULL" NumberofNulls times to the builder passed in and returns that same
            // builder. A count of zero or less appends nothing, so callers may pass differences
            // that can come out negative.
            int loopcounter = 0;
            
            loopcounter = 0;
            for (; loopcounter < NumberofNulls; loopcounter++)
            {
                SelectQuery.Append(", NULL");

            }
            return SelectQuery;
        }



        // Modified code to Fetch SP rootname
        private OMError AddSortColumnstoStructureQuery(ref List<SortPartition> SortPartitionList, ref StringBuilder TEXMLStructQuery)
        {
            // For each sort partition node with at least one sibling, adds one result column. It
            // increments m_TotalNumberOfFields, records "SP<NodeID>" in m_SortPartitionColumnsList
            // keyed by the new total, and records the tag/parent pair in m_SPColTagIDList. Then,
            // for each entry in m_SortPartitionColumnsList, it appends a CAST(NULL AS INT) header
            // column named "[SORTPARTITION!n!SP<NodeID>!ELEMENT]" to the structure query.
            // FormRESelectQuery sizes its padding from these counts. The ref SortPartitionList
            // parameter is read only for numberofSPs; the loop itself uses
            // m_NSearchCommonObj.SortPartitionList.
            OMError oMEError = null;
            OMError oMERetError = null;
            int numberofSPs = SortPartitionList.Count;
            string SortPartitionStructColumnName = null;
            SortPartitionColumnTagIDPair objSortPartitionColumnTagIDPair;

            try
            {
                //Eventhough the processing enforced that nodecount>0 for SP, but this was failing for bug 52243, so added a check
                m_NSearchCommonObj.m_StructureSortPartitionList = new SortedList();
                foreach (SortPartition objSortPartition in m_NSearchCommonObj.SortPartitionList)
                {
                    // Nodes with an empty SiblingList get no column, so the number of partition
                    // columns can be smaller than the number of partition nodes.
                    if (objSortPartition.SiblingList.Count >= 1)
                    {
                        objSortPartitionColumnTagIDPair = new SortPartitionColumnTagIDPair();
                        // Incrementing first makes each new column's key its own position. For
                        // example, with 10 fields the first partition column is keyed 11 and the
                        // next 12.
                        m_NSearchCommonObj.m_TotalNumberOfFields++;
                        m_NSearchCommonObj.m_SortPartitionColumnsList.Add(m_NSearchCommonObj.m_TotalNumberOfFields, "SP" + objSortPartition.m_NodeID.ToString());
                        objSortPartitionColumnTagIDPair.SortPartitionColumnName = "SP" + objSortPartition.m_NodeID.ToString();
                        objSortPartitionColumnTagIDPair.TagID = objSortPartition.m_NodeID;
                        objSortPartitionColumnTagIDPair.ParentID = objSortPartition.m_ParentID;
                        m_NSearchCommonObj.m_SPColTagIDList.Add(objSortPartitionColumnTagIDPair);
                     }
                }


                foreach (DictionaryEntry objSPColumnName in m_NSearchCommonObj.m_SortPartitionColumnsList)
                {
                    // m_ParentNodeNumber gives each SORTPARTITION column its own tag number,
                    // continuing from wherever the shared counter was left.
                    m_NSearchCommonObj.m_ParentNodeNumber++;
                    SortPartitionStructColumnName = null;
                    SortPartitionStructColumnName = "[SORTPARTITION!" + m_NSearchCommonObj.m_ParentNodeNumber.ToString() + "!" + objSPColumnName.Value.ToString() + "!ELEMENT]";
                    TEXMLStructQuery.AppendFormat(", CAST(NULL AS INT) AS [SORTPARTITION!{0}!{1}!ELEMENT]", m_NSearchCommonObj.m_ParentNodeNumber, objSPColumnName.Value.ToString());
                    // Maps "SP<NodeID>" to its full header name. A repeated column name makes
                    // SortedList.Add throw, which the catch returns as an e24001 error.
                    m_NSearchCommonObj.m_StructureSortPartitionList.Add(objSPColumnName.Value, SortPartitionStructColumnName);
                    foreach (SortPartitionColumnTagIDPair obj in m_NSearchCommonObj.m_SPColTagIDList)
                    {
                        // Copies the header name onto the first tag/parent pair with the same
                        // column name, so later code can go from a node to its structure column.
                        if (obj.SortPartitionColumnName == objSPColumnName.Value.ToString())
                        {
                            obj.SortPartitionStructColumnName = SortPartitionStructColumnName;
                            break;
                        }
                    }
                }
                return oMERetError;
            }
            catch (Exception ex)
            {
                oMEError = new OMError(OMErrorCodes.e24001, "Exception in AddSortColumnstoStructureQuery", OMErrorObjectType.QueryResult, "", OMErrorType.Critical, ex, "");
                oMERetError = oMEError;
                return oMERetError;
            }
        }

    }
}
