/*
 * Builds T-SQL batch text that gathers the matching object ids of a search into table variables,
 * optionally keeps only objects the current user may access (with a fallback to the EveryOne
 * role), and optionally cuts the result to one page using ROW_NUMBER.
 * FormTEInsertQuriesWithAccessControl appends to a caller-owned StringBuilder and combines the
 * caller's FilterQuery fragment, GetSortFields for ORDER BY lists and GetPagingRecordNumbers for
 * the row range. It then records on the HierarchyObject which table variable holds the final ids.
 * When authorization and paging both apply, it also sets PagingCountFromClause for a later count
 * query. FormREandRFInsertQueriesWithAccessControl walks the shared hierarchy list and hands each
 * child object to FormREInsertQueriesWithAccessControl or FormRFInsertQueries, and both methods
 * report failure as an OMError, with null meaning success.
 */
using System;
using System.Text;
using Welbeza;
using System.Collections.Generic;


namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor : QueryProcessor
    {
        /// <summary>
        /// SQLQueryProcessor.FormTEInsertQuriesWithAccessControl
        /// This function Constructs the SQL Query to Fetch the recors from the Database.
        /// </summary>
        /// <param name="HierarchyObj">Hierarchy Object</param>
        /// <param name="FilterQuery">Filter Query</param>
        /// <param name="PrivilegeValue">Privilege Value</param>
        /// <param name="TEInsertQuery">Query to be populated and returned</param>
        /// <returns>Returns OMError</returns>
        private OMError FormTEInsertQuriesWithAccessControl(HierarchyObject HierarchyObj, string FilterQuery, int PrivilegeValue, ref StringBuilder TEInsertQuery)
        {
            #region Declarations 

            // Never reassigned in this method, so a successful build returns null and only the
            // catch block produces an OMError.
            OMError omErrUnq = null;
            OMError omErr = null;
            int StartRecordNumber;
            int EndRecordNumber;
            string SortFieldNamesOnly;
            string SortFieldNamesWithOrder;
            string SortFieldNamesAliasedWithOrder;
            StringBuilder RowNumberPartQuery;
            StringBuilder SortOrderPartQuery;
            string SortColumnNameOnly;
            string SortColumnNameWithOrder;
            string SortColumnNameWithOrderAliased;
            string PaginQueryWithRownum;
            #endregion

            try
            {

                // @EVERYONEID is resolved first because both authorization branches below use it
                // for the EveryOne fallback; the doubled quotes are the T-SQL escaped form of a
                // quote inside a string literal.
                TEInsertQuery.Append(" DECLARE @EVERYONEID NUMERIC");
                TEInsertQuery.Append(" SELECT @EVERYONEID = (SELECT ACCESSORROLEID FROM ALOM_ACCESSORROLE");
                TEInsertQuery.Append(" WHERE ACCESSORROLENAME = ''EveryOne'')");

                // The table variable is declared before the search builders' text because T-SQL
                // needs a declaration before use; when document search is on, its text goes ahead
                // of the simple search text.
                if (!string.IsNullOrEmpty(HierarchyObj.m_SimpleSearchString))
                {
                    TEInsertQuery.Append(" DECLARE @SSFILTEREDTABLE TABLE (SSOBJECTID NUMERIC) ");
                    if (HierarchyObj.m_IsSearchInDocuments )
                    {
                        TEInsertQuery.Append(HierarchyObj.DocumentSearchQueryBuilder.ToString());
                    }
                    TEInsertQuery.Append(HierarchyObj.SimpleSearchQueryBuilder.ToString());
                }

                // The INSERT prefix is only added when there is no filter combination or exactly
                // one filter; in every other case FilterQuery follows with no INSERT into
                // @TEOBJECT coming from this method.
                TEInsertQuery.Append(" DECLARE @TEOBJECT TABLE (FILTEREDOBJID NUMERIC)");
                //We are directly inserting into the table variable so that we get the ids in insertion order. This is to ensure that sorting is done correctly
                if (HierarchyObj.m_FilterCombination == null || HierarchyObj.m_FilterCombination == "")
                    TEInsertQuery.Append(" INSERT INTO @TEOBJECT (FILTEREDOBJID) ");
                else if (HierarchyObj.FilterCollectionList.Count == 1)
                    TEInsertQuery.Append(" INSERT INTO @TEOBJECT (FILTEREDOBJID) ");

                // Paging is only cut inside FilterQuery when there are no filters or a single
                // filter and no authorization is needed; in the other paging cases FilterQuery
                // goes in whole, and with authorization the page is cut further down on the
                // authorized set.
                if (HierarchyObj.m_DoPaging)
                {
                    // Example: page 3 with 20 records per page gives StartRecordNumber 41 and
                    // EndRecordNumber 60.
                    GetPagingRecordNumbers(HierarchyObj.m_PageNumber, HierarchyObj.m_RecordsPerPage, out StartRecordNumber, out EndRecordNumber);

                    if (string.IsNullOrEmpty(HierarchyObj.m_FilterCombination) ||
                        HierarchyObj.FilterCollectionList.Count == 1)
                    {
                        if (!m_NSearchCommonObj.IsAuthorizationRequired)
                        {
                            //Only query filters or no filters are defined and no authorization required, we can page inside
                            if (HierarchyObj.m_MaxResultSize == 0)
                            {
                                // FilterQuery must leave two derived tables open and expose a
                                // ROWNUMBER column, because the next line closes both and filters
                                // on it; page 2 of 10 becomes WHERE ROWNUMBER BETWEEN 11 AND 20.
                                TEInsertQuery.Append(FilterQuery);
                                TEInsertQuery.AppendFormat(" ) AS TEOBJECTWITHROWNUMBERS ) AS TEOBJECTWITHROWNUMBERS " + "WHERE ROWNUMBER BETWEEN {0} AND {1} ", StartRecordNumber, EndRecordNumber);
                                if (HierarchyObj.SortSpecificationList.Count > 0)
                                {
                                    TEInsertQuery.Append(" order by ");
                                    SortFieldNamesOnly = null; SortFieldNamesWithOrder = null; SortFieldNamesAliasedWithOrder = null;
                                    // An empty alias keeps the names unqualified, and only the
                                    // ordered list is used here, for example " NAME ASC, MODIFIED
                                    // DESC", so the page comes back in the same order it was
                                    // numbered.
                                    GetSortFields(HierarchyObj.SortSpecificationList, "", HierarchyObj.m_PrimaryKeyName, ref SortFieldNamesOnly, ref SortFieldNamesWithOrder, ref SortFieldNamesAliasedWithOrder);
                                    TEInsertQuery.Append(SortFieldNamesWithOrder);
                                    TEInsertQuery.Append(" ");
                                }
                            }
                            else
                            {
                                TEInsertQuery.Append(FilterQuery);
                                TEInsertQuery.AppendFormat(" ) AS TEOBJECTWITHROWNUMBERS ) AS TEOBJECTWITHROWNUMBERS " + "WHERE ROWNUMBER BETWEEN {0} AND {1} ", StartRecordNumber, EndRecordNumber);
                                if (HierarchyObj.SortSpecificationList.Count > 0)
                                {
                                    TEInsertQuery.Append(" order by ");
                                    SortFieldNamesOnly = null; SortFieldNamesWithOrder = null; SortFieldNamesAliasedWithOrder = null;
                                    GetSortFields(HierarchyObj.SortSpecificationList, "", HierarchyObj.m_PrimaryKeyName, ref SortFieldNamesOnly, ref SortFieldNamesWithOrder, ref SortFieldNamesAliasedWithOrder);
                                    TEInsertQuery.Append(SortFieldNamesWithOrder);
                                    TEInsertQuery.Append(" ");
                                }
                            }
                        }
                        else
                        {
                            //Authorization required, first append the query filter and then do the paging
                            TEInsertQuery.Append(FilterQuery);
                        }
                    }
                    else
                    {
                        //Filter combination exists with both query and normal filters, first append the query filter and then do the paging
                        TEInsertQuery.Append(FilterQuery);
                    }
                }
                else
                {
                    // Without paging, the whole filter result is appended unchanged, with no row
                    // range.
                    TEInsertQuery.Append(FilterQuery);
                }

                //Authorization check.
                if (m_NSearchCommonObj.IsAuthorizationRequired)
                {
                    // The first table keeps each object whose highest privilege among the user
                    // ({0}, written in as a literal ACCESSORID) and the groups ({1}, inserted
                    // verbatim into IN, so it must be a valid comma-separated list) is at least
                    // {2} and not 5. The second table keeps objects with no row at all for those
                    // accessors. An object whose rows peak below the threshold or at 5 lands in
                    // neither: with PrivilegeValue 2, rows 1 and 3 give max 3 and it is kept,
                    // while a single row of 1 drops it.
                    TEInsertQuery.AppendFormat(" DECLARE @TEAUTHEVERYONEUSER1 TABLE (OBJECTID NUMERIC, PRIVILEGEVALUE NUMERIC,ACCESSORID NUMERIC)\r\n" +
                                                "INSERT INTO @TEAUTHEVERYONEUSER1 (OBJECTID, PRIVILEGEVALUE, ACCESSORID)\r\n" +
                                                "SELECT TEO.FILTEREDOBJID, MAX(AUTH.PRIVILEGEVALUE) AS PRIVILEGEVALUE,{0}" +
                                                "\r\nFROM @TEOBJECT TEO INNER JOIN ALOM_AUTHORIZATION AUTH ON AUTH.OBJECTID = TEO.FILTEREDOBJID" +
                                                "\r\nAND AUTH.ACCESSORID IN ({1})\r\n" +
                                                "GROUP BY TEO.FILTEREDOBJID HAVING MAX(AUTH.PRIVILEGEVALUE) >= {2} AND MAX(AUTH.PRIVILEGEVALUE) <> 5\r\n" +

                                                "\r\nDECLARE @TEAUTHEVERYONEUSER2 TABLE (OBJECTID NUMERIC, PRIVILEGEVALUE NUMERIC,ACCESSORID NUMERIC)\r\n" +
                                                "INSERT INTO @TEAUTHEVERYONEUSER2 (OBJECTID, PRIVILEGEVALUE, ACCESSORID)\r\n" +
                                                "SELECT TEO.FILTEREDOBJID, MAX(AUTH.PRIVILEGEVALUE) AS PRIVILEGEVALUE,AUTH.ACCESSORID" +
                                                "\r\nFROM @TEOBJECT TEO\r\n" +
                                                "LEFT OUTER JOIN ALOM_AUTHORIZATION AUTH ON AUTH.OBJECTID = TEO.FILTEREDOBJID\r\n" +
                                                "AND AUTH.ACCESSORID IN ({1})\r\n" +
                                                "GROUP BY TEO.FILTEREDOBJID, AUTH.ACCESSORID HAVING MAX(AUTH.PRIVILEGEVALUE) IS NULL",
                                        m_NSearchCommonObj.UserID, m_NSearchCommonObj.GroupIDList, PrivilegeValue);

                    // Without paging, the final set is the first table plus those objects from the
                    // second table where the EveryOne role alone meets the same threshold, so the
                    // EveryOne grants count only when the user and groups have no row; the two id
                    // sets are disjoint, so UNION yields one row per object.
                    if (HierarchyObj.m_DoPaging == false)
                    {
                        TEInsertQuery.AppendFormat(" DECLARE @TEAUTHEVERYONEUSER TABLE (FILTEREDOBJID NUMERIC, PRIVILEGEVALUE NUMERIC,ACCESSORID NUMERIC)\r\n" +
                                                "INSERT INTO @TEAUTHEVERYONEUSER (FILTEREDOBJID, PRIVILEGEVALUE, ACCESSORID)\r\n" +
                                                "SELECT TEAG1.OBJECTID,TEAG1.PRIVILEGEVALUE,TEAG1.ACCESSORID FROM @TEAUTHEVERYONEUSER1 TEAG1\r\n" +
                                                "\r\nUNION\r\n" +
                                                "\r\nSELECT TEG2.OBJECTID, MAX(AUTH.PRIVILEGEVALUE), @EVERYONEID \r\n" +
                                                "FROM @TEAUTHEVERYONEUSER2 TEG2\r\n" +
                                                "INNER JOIN ALOM_AUTHORIZATION AUTH ON TEG2.OBJECTID = AUTH.OBJECTID\r\n" +
                                                "AND AUTH.ACCESSORID IN (@EVERYONEID)\r\n" +
                                                "GROUP BY TEG2.OBJECTID\r\n" +
                                                "HAVING MAX(AUTH.PRIVILEGEVALUE) >= {2} and MAX(AUTH.PRIVILEGEVALUE) <> 5",
                                        m_NSearchCommonObj.UserID, m_NSearchCommonObj.GroupIDList, PrivilegeValue);
                    }
                    else
                    {
                        //We will be here only if authorization is required and paging is requested
                        RowNumberPartQuery = null;
                        SortOrderPartQuery = null;
                        SortColumnNameOnly = SortColumnNameWithOrder = SortColumnNameWithOrderAliased = null;
                        PaginQueryWithRownum = "";
                        // The range is recomputed with the same values as at the start of the
                        // paging branch. After the page query, PagingCountFromClause receives the
                        // same union without ROW_NUMBER, so a count over it gives all authorized
                        // objects rather than one page.
                        GetPagingRecordNumbers(HierarchyObj.m_PageNumber, HierarchyObj.m_RecordsPerPage, out StartRecordNumber, out EndRecordNumber);
                        if (HierarchyObj.SortSpecificationList.Count == 0)
                        {
                            // With no sort specification, rows are numbered by OBJECTID ascending,
                            // so page boundaries stay stable between calls.
                            RowNumberPartQuery = new StringBuilder(" ROW_NUMBER() OVER (ORDER BY OBJECTID ASC) AS ROWNUMBER ");
                            SortOrderPartQuery = new StringBuilder("");
                        }
                        else
                        {
                            RowNumberPartQuery = new StringBuilder(CONST_MAX_IDS_FOR_IN);
                            RowNumberPartQuery.Append(" ROW_NUMBER() OVER (ORDER BY ");
                            // A null primary key name makes SortColumnNameOnly list every sort
                            // field, prefixed with a comma (for example ", NAME, SIZE"), so it can
                            // follow ROWNUMBER in the select list through placeholder {4}.
                            GetSortFields(HierarchyObj.SortSpecificationList, "", null, ref SortColumnNameOnly, ref SortColumnNameWithOrder, ref SortColumnNameWithOrderAliased);
                            RowNumberPartQuery.Append(SortColumnNameWithOrder);
                            RowNumberPartQuery.Append(") AS ROWNUMBER ");

                            // The outer ORDER BY reuses the list that numbered the rows, so the
                            // page is returned in the same order it was cut.
                            SortOrderPartQuery = new StringBuilder(200);
                            SortOrderPartQuery.Append(" order by ");
                            SortOrderPartQuery.Append(SortColumnNameWithOrder);
                        }
                        // {3} is the ROW_NUMBER expression, {10} is empty and {4} holds the sort
                        // columns; a null {4} in the unsorted case is written as nothing by
                        // AppendFormat. The union is joined to table {8} on its key {9}, so the
                        // sort columns come from the entity table, and authorized ids with no row
                        // in {8} are dropped. {5} and {6} bound the page, and {7} orders it.
                        TEInsertQuery.AppendFormat(" DECLARE @TEAUTHEVERYONEUSER TABLE (FILTEREDOBJID NUMERIC, PRIVILEGEVALUE NUMERIC,ACCESSORID NUMERIC)\r\n" +
                            "\r\nINSERT INTO @TEAUTHEVERYONEUSER (FILTEREDOBJID, PRIVILEGEVALUE, ACCESSORID)\r\n" +
                            "\r\nSELECT OBJECTID, PRIVILEGEVALUE, ACCESSORID FROM (\r\n" +
                                "SELECT OBJECTID, PRIVILEGEVALUE, ACCESSORID, {3} {10} {4} FROM (\r\n" +
                                    "SELECT TEAG1.OBJECTID,TEAG1.PRIVILEGEVALUE,TEAG1.ACCESSORID FROM @TEAUTHEVERYONEUSER1 TEAG1\r\n" +
                                    "\r\nUNION\r\n" +
                                    "\r\nSELECT TEG2.OBJECTID, MAX(AUTH.PRIVILEGEVALUE), @EVERYONEID \r\n" +
                                    "FROM @TEAUTHEVERYONEUSER2 TEG2\r\n" +
                                    "INNER JOIN ALOM_AUTHORIZATION AUTH ON TEG2.OBJECTID = AUTH.OBJECTID\r\n" +
                                    "AND AUTH.ACCESSORID IN (@EVERYONEID)\r\n" +
                                    "GROUP BY TEG2.OBJECTID\r\n" +
                                    "HAVING MAX(AUTH.PRIVILEGEVALUE) >= {2} and MAX(AUTH.PRIVILEGEVALUE) <> 5\r\n" +
                                ") as TEOBJECTWITHROWNUMBERS \r\n" +
                                "inner join {8} {8}_ALIAS on {8}_ALIAS.{9} = OBJECTID \r\n" +
                            ") as TEOBJECTWITHROWNUMBERS \r\n" +
                            "WHERE ROWNUMBER BETWEEN {5} AND {6} {7}",
                            m_NSearchCommonObj.UserID, m_NSearchCommonObj.GroupIDList, PrivilegeValue, RowNumberPartQuery.ToString(),
                            SortColumnNameOnly, StartRecordNumber, EndRecordNumber, SortOrderPartQuery.ToString(), HierarchyObj.m_TableName,
                            HierarchyObj.m_PrimaryKeyName, PaginQueryWithRownum);

                        //Needed for Count Query (Paging)
                        PagingCountFromClause = string.Format(" FROM (\r\n" +
                                                "SELECT TEAG1.OBJECTID,TEAG1.PRIVILEGEVALUE,TEAG1.ACCESSORID FROM @TEAUTHEVERYONEUSER1 TEAG1\r\n" +
                                                "\r\nUNION\r\n" +
                                                "\r\nSELECT TEG2.OBJECTID, MAX(AUTH.PRIVILEGEVALUE), @EVERYONEID \r\n" +
                                                "FROM @TEAUTHEVERYONEUSER2 TEG2\r\n" +
                                                "INNER JOIN ALOM_AUTHORIZATION AUTH ON TEG2.OBJECTID = AUTH.OBJECTID\r\n" +
                                                "AND AUTH.ACCESSORID IN (@EVERYONEID)\r\n" +
                                                "GROUP BY TEG2.OBJECTID\r\n" +
                                                "HAVING MAX(AUTH.PRIVILEGEVALUE) >= {2} and MAX(AUTH.PRIVILEGEVALUE) <> 5) as PagingQuery ",
                                                m_NSearchCommonObj.UserID, m_NSearchCommonObj.GroupIDList, PrivilegeValue);
                    }


                    // Both final table variables name their id column FILTEREDOBJID, so later
                    // steps only need the table name to switch between the authorized set and the
                    // unfiltered set.
                    HierarchyObj.m_EveryOneUserTableName = "TEAUTHEVERYONEUSER";
                    HierarchyObj.m_PrimaryKeyforTableVariable = "FILTEREDOBJID";
                    HierarchyObj.m_ColumnList = "FILTEREDOBJID NUMERIC ";
                }
                else
                {
                    /* No Authorization Required */
                    HierarchyObj.m_EveryOneUserTableName = "TEOBJECT";
                    // Without authorization, @TEOBJECT itself is the final id set.
                    HierarchyObj.m_PrimaryKeyforTableVariable = "FILTEREDOBJID";
                    HierarchyObj.m_ColumnList = "FILTEREDOBJID NUMERIC ";
                }
            }
            catch (Exception exp)
            {
                // Any exception during the build, for example a null HierarchyObj or list, becomes
                // a Critical UnExpected error; text already appended stays in the caller's
                // builder.
                omErr = new OMError(OMErrorCodes.UnExpected, "Exception in PrepareDynamicSQL", OMErrorObjectType.None,
                                         "", OMErrorType.Critical, exp, "");
                return omErr;
            }
            return omErrUnq;
        }

        /// <summary>
        /// SQLQueryProcessor.GetSortFields
        /// This function gets the Sort Fields
        /// </summary>
        /// <param name="SortSpecificationList">Sort Specification List</param>
        /// <param name="TableNameAlias">Table Name Alias Name</param>
        /// <param name="TablePrimaryKeyName">Table Primary Key Name</param>
        /// <param name="SortFieldNamesOnly">Named Reference to hold Sort Field Names</param>
        /// <param name="SortFieldNamesWithOrder">Named Reference to hold Sort Field Names with Order</param>
        /// <param name="SortFieldNamesAliasedWithOrder">Named Reference to hold Sort Field Names Aliased with Order</param>
        private void GetSortFields(List<SortSpecification> SortSpecificationList, string TableNameAlias, string TablePrimaryKeyName, ref string SortFieldNamesOnly, ref string SortFieldNamesWithOrder, ref string SortFieldNamesAliasedWithOrder)
        {
            // Each builder collects comma-terminated pieces, and the last comma is trimmed once
            // the loop ends.
            StringBuilder SortFieldsOnlyQueryPile = new StringBuilder(200);
            StringBuilder SortFieldsWithOrderQueryPile = new StringBuilder(200);
            StringBuilder SortFieldsAliasedWithOrderQueryPile = new StringBuilder(200);
            // A non-empty alias gets a trailing dot so it can prefix field names: "T" becomes
            // "T.".
            if (TableNameAlias.Length > 0)
                TableNameAlias += ".";

            foreach (SortSpecification sortSpecificationTmp in SortSpecificationList)
            {
                // The names-only list leaves out the primary key when one is given; a null key
                // keeps every field.
                if (TablePrimaryKeyName == null || !TablePrimaryKeyName.Equals(sortSpecificationTmp.m_SortFieldName))
                {
                    SortFieldsOnlyQueryPile.AppendFormat(" {0},", sortSpecificationTmp.m_SortFieldName);
                }
                // Format index {0} is not used, so this list stays unqualified even when an alias
                // is passed, while the next list carries the alias.
                SortFieldsWithOrderQueryPile.AppendFormat(" {1} {2},", TableNameAlias, sortSpecificationTmp.m_SortFieldName, sortSpecificationTmp.m_SortOrder);
                SortFieldsAliasedWithOrderQueryPile.AppendFormat(" {0}{1} {2},", TableNameAlias, sortSpecificationTmp.m_SortFieldName, sortSpecificationTmp.m_SortOrder);
            }

            // For [(NAME, ASC), (ID, DESC)] with alias "T" and key "ID", the results are ",
            // NAME", " NAME ASC, ID DESC" and " T.NAME ASC, T.ID DESC". An empty list leaves all
            // three ref values as the caller set them.
            if (SortFieldsOnlyQueryPile.Length > 0)
                SortFieldNamesOnly = ", " + SortFieldsOnlyQueryPile.Remove(SortFieldsOnlyQueryPile.Length - 1, 1).ToString();

            if (SortFieldsWithOrderQueryPile.Length > 0)
                SortFieldNamesWithOrder = SortFieldsWithOrderQueryPile.Remove(SortFieldsWithOrderQueryPile.Length - 1, 1).ToString();

            if (SortFieldsAliasedWithOrderQueryPile.Length > 0)
                SortFieldNamesAliasedWithOrder = SortFieldsAliasedWithOrderQueryPile.Remove(SortFieldsAliasedWithOrderQueryPile.Length - 1, 1).ToString();

            SortFieldsOnlyQueryPile.Remove(0, SortFieldsOnlyQueryPile.Length); SortFieldsOnlyQueryPile = null;
            SortFieldsWithOrderQueryPile.Remove(0, SortFieldsWithOrderQueryPile.Length); SortFieldsWithOrderQueryPile = null;
            SortFieldsAliasedWithOrderQueryPile.Remove(0, SortFieldsAliasedWithOrderQueryPile.Length); SortFieldsAliasedWithOrderQueryPile = null;
        }

        /// <summary>
        /// SQLQueryProcessor.GetPagingRecordNumbers()
        /// This function gets the Paging Record Numbers
        /// </summary>
        /// <param name="PageNumber">Page Number</param>
        /// <param name="RecordsPerPage">Records Per Page</param>
        /// <param name="StartRecordNumber">Named Reference to hold StartRecordNumber</param>
        /// <param name="EndRecordNumber">Named Reference to hold EndRecordNumber</param>
        private void GetPagingRecordNumbers(int PageNumber, int RecordsPerPage, out int StartRecordNumber, out int EndRecordNumber)
        {
            // This gives a 1-based inclusive range matching ROW_NUMBER: page 3 of 20 gives 41 to
            // 60. Page 0 gives -19 to 0, which matches no rows, because there is no validation.
            EndRecordNumber = RecordsPerPage * PageNumber;
            StartRecordNumber = (EndRecordNumber - RecordsPerPage) + 1;
        }

        /// <summary>
        /// SQLQueryProcessor.FormREandRFInsertQueriesWithAccessControl
        /// This function Constructs the SQL Query to REandRF Insert the records from the Database.
        /// </summary>
        /// <param name="HierarchyObj">Hierarchy Object</param>
        /// <param name="REandRFInsertQuery">Query to be populated and returned</param>
        /// <returns>Returns OMError</returns>
        private OMError FormREandRFInsertQueriesWithAccessControl(HierarchyObject HierarchyObj, ref StringBuilder REandRFInsertQuery)
        {
            // Stays null, so success is reported, unless a child builder returns an error.
            OMError omErrUnq = null;
            OMError omErr = null;
            try
            {
                // The shared hierarchy list is walked, not the HierarchyObj argument, and the list
                // order sets the order of the appended SQL.
                foreach (HierarchyObject m_HObj in m_NSearchCommonObj.HierarchyObjectList)
                {
                    // Entries with parent id 0 are skipped, so only child objects add text here.
                    if (m_HObj.m_ParentID != 0)
                    {
                        if (m_HObj.m_IsRelatedEntity)
                        {
                            // Relationships whose name contains FILESYSTEM add nothing in either
                            // branch; a null relationship name throws and is turned into the error
                            // below.
                            if (m_HObj.m_RelationshipName.Contains("FILESYSTEM"))
                            {
                            }
                            else
                            {
                                
                                // The first error is returned at once: the remaining objects are
                                // not processed, and text already appended stays in the builder.
                                omErrUnq = FormREInsertQueriesWithAccessControl(m_HObj, ref REandRFInsertQuery);
                                if (omErrUnq != null)
                                    return omErrUnq;
                            }
                        }
                        else if (!m_HObj.m_RelationshipName.Contains("FILESYSTEM"))
                        {
                            // Child objects that are not related entities take the same early
                            // return on error.
                            omErrUnq = FormRFInsertQueries(m_HObj, ref REandRFInsertQuery);
                            if (omErrUnq != null)
                                return omErrUnq;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // An exception from either child builder, or from the loop itself, is reported as
                // a Critical UnExpected error.
                omErr = new OMError(OMErrorCodes.UnExpected, "Exception in PrepareDynamicSQL", OMErrorObjectType.None,
                                         "", OMErrorType.Critical, exp, "");
                return omErr;
            }

            return omErrUnq;
        }
    }
}
