/*
 * Builds the T-SQL for one related-entity level of a hierarchy search and appends it to a shared
 * StringBuilder; relationships whose name contains FILESYSTEM are skipped. When the level has no
 * filter combination, the text declares a table variable @RE<relationship><tag> and fills it from
 * ALOM_ASSEMBLY joined to the parent level's table variable, with optional ROW_NUMBER paging. If
 * authorization is required, further text builds two group tables from ALOM_AUTHORIZATION and
 * merges them into @REAUTHEVERYONEUSER<tag>, paged or not. The method then writes the column list
 * and table-variable name back onto the level, where a child level's call reads them, so parents
 * must be processed before children. Paged cases also store a count FROM clause in
 * PagingCountFromClause.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using Welbeza.DataAccessLayer;
using System.Collections.Generic;

#region Disclaimer/Info
///////////////////////////////////////////////////////////////////////////////////////////////////
// Working File    :   SQLQueryProcessor.RelatedEntityInsertQueries.cs
// Description     :   Encapsulates the Query Processor class that has SQL specific Query related       
//                     Processing
///////////////////////////////////////////////////////////////////////////////////////////////////
#endregion

namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor : QueryProcessor
    {
        #region Public methods

        #region Private/Internal methods 

        
        #region Query construction methods for REInsertQueries

        /// <summary>
        /// This function is responsible for forming the query to incorporate all the access control related 
        /// information.
        /// </summary>
        /// <param name="HierarchyObj">Hierarchy level details</param>
        /// <param name="REandRFInsertQuery">Complete query with REs and RFs</param>
        private OMError FormREInsertQueriesWithAccessControl(HierarchyObject HierarchyObj,
                ref StringBuilder REandRFInsertQuery)
        {
            // Holds the method's result: the OMError from GetFilterClause, or the exception
            // wrapper from the catch block. It stays null for FILESYSTEM relationships, which
            // append nothing.
            OMError AccessClauseReturn = null;
            //ErrorObj variable is created here
            OMError ErrorObj = null;
            //HierarchyObject to hold the parent hierarchy object
            HierarchyObject ParentTagObj = null;
            // Holds the key column declaration for this level, of the form "<relationship><level>
            // NUMERIC, ".
            String Level_REInsertQuery1 = null;
            //To hold the select part of the insert query for a hierarchy level
            StringBuilder Level_REInsertQuery2 = new StringBuilder();
            //To hold the outer select part of the paged insert query
            StringBuilder PagingSelectQuery = new StringBuilder();
            //To hold the query used for counting the paged records
            StringBuilder PagingCountQuery = new StringBuilder(200);
            //To hold the filter conditions
            String FilterClause1 = null;
            // ColumnList is the full table-variable column declaration, ColumnList1 is the same
            // list with the NUMERIC types removed, and ColumnList2 is only the parent's columns
            // without types. For example, "PARTS1 NUMERIC, ROOT0 NUMERIC" gives ColumnList1
            // "PARTS1 , ROOT0 " and ColumnList2 "ROOT0 ".
            string ColumnList = null;
            string ColumnList1 = null;
            string ColumnList2 = null;
            string[] columnNames = null;
            // Filled by GetSortFields. sortFields1 goes inside the ROW_NUMBER ORDER BY, sortFields
            // is added after the ROWNUMBER alias, and sortOrders is used in the outer ORDER BY
            // clauses.
            String sortFields = null;
            string sortOrders = null;
            string sortFields1 = null;
            char[] delimiterWords = { ',' };
            int i = 0;
            // Stays -1 until it is set from the level's privilege name. It is only used in the
            // HAVING clause of the first authorization group.
            int privilegeLevel = -1;

            try
            {
                // FILESYSTEM relationships get no SQL here. They also leave m_ColumnList and
                // m_EveryOneUserTableName on the level unchanged.
                if (!HierarchyObj.m_RelationshipName.Contains("FILESYSTEM"))
                {
                    // Picks the first level whose m_TagID equals this level's m_ParentID. The
                    // later code reads the parent's m_ColumnList, m_EveryOneUserTableName and
                    // m_PrimaryKeyforTableVariable, so an earlier call must already have filled
                    // them for the parent.
                    foreach (HierarchyObject ParentObj in m_NSearchCommonObj.HierarchyObjectList)
                    {
                        if (ParentObj.m_TagID == HierarchyObj.m_ParentID)
                        {
                            ParentTagObj = ParentObj;
                            break;
                        }
                    }
                    // GetSortFields is called with an empty prefix and a null argument. Its three
                    // outputs are used both in the plain paging path and in the authorization
                    // paging path.
                    GetSortFields(HierarchyObj.SortSpecificationList, "", null, ref sortFields, ref sortOrders, ref sortFields1);

                    // Turns the level's privilege name into the number compared against
                    // MAX(AUTH.PRIVILEGEVALUE) in the first authorization group.
                    privilegeLevel = NSearchCommon.GetPrivilegeValueFromName(HierarchyObj.m_PrivilegeLevel);


                    // Example: relationship "PARTS" at level 1 gives "PARTS1 NUMERIC, ". That
                    // column holds this level's object ids and comes first in the table variable.
                    Level_REInsertQuery1 = HierarchyObj.m_RelationshipName
                        + HierarchyObj.m_RelatedObjectLevel
                        + " NUMERIC, ";

                    // Stored on the level so that a child level can join its ASSEMBLY rows to this
                    // column, and so the authorization queries below can group on it.
                    HierarchyObj.m_PrimaryKeyforTableVariable =
                        HierarchyObj.m_RelationshipName
                        + HierarchyObj.m_RelatedObjectLevel;

                    // A level's columns are its own key followed by all of its ancestors' keys,
                    // because the parent's m_ColumnList was built the same way. The table
                    // therefore widens by one column per level.
                    ColumnList =
                        Level_REInsertQuery1
                        + ParentTagObj.m_ColumnList;

                    // Only the parent's columns, without types. They are inserted after the new
                    // key and repeated in every SELECT, GROUP BY and UNION below.
                    ColumnList2 =
                        ParentTagObj.m_ColumnList.Replace("NUMERIC", ""); ;

                    ColumnList1 =
                        ColumnList.Replace("NUMERIC", "");

                    // Empty pieces are dropped, and each remaining name is trimmed where it is
                    // used. With "ROOT0 NUMERIC, X NUMERIC" the pieces are "ROOT0 " and " X ".
                    columnNames = ColumnList2.Split(delimiterWords, StringSplitOptions.RemoveEmptyEntries);

                    // The table declaration and the ASSEMBLY select are built only when the level
                    // has no filter combination. Otherwise Level_REInsertQuery2 receives just the
                    // filter clause below.
                    if ((string.IsNullOrEmpty(HierarchyObj.m_FilterCombination)))
                    {
                        // The table variable is named from the relationship name and
                        // m_ActualTagID, not from the level number. The same name is written back
                        // to m_EveryOneUserTableName at the end when no authorization is needed.
                        REandRFInsertQuery.AppendFormat(" DECLARE @RE{0}{1} TABLE ({2})", HierarchyObj.m_RelationshipName,
                                                      HierarchyObj.m_ActualTagID, ColumnList);
                        // Column order is the new key first, then the parent's columns. It must
                        // match the SELECT built below, which puts ASSEMBLY.<container> first.
                        REandRFInsertQuery.AppendFormat(" INSERT INTO @RE{0}{1} ({2},{3})", HierarchyObj.m_RelationshipName,
                                                      HierarchyObj.m_ActualTagID, HierarchyObj.m_PrimaryKeyforTableVariable,
                                                      ColumnList2);
                        // Paging at this stage applies only without authorization. With
                        // authorization, paging is applied later to the merged everyone-user table
                        // instead.
                        if (HierarchyObj.m_DoPaging && !m_NSearchCommonObj.IsAuthorizationRequired)
                        {
                            // Outer select of the paged form. It lists the same columns by name
                            // over the row-numbered subquery opened by the last column.
                            PagingSelectQuery.AppendFormat(" SELECT {0}, ", HierarchyObj.m_ContainerName);
                        }


                        // The container column from ALOM_ASSEMBLY fills this level's key column.
                        Level_REInsertQuery2.AppendFormat(" SELECT ASSEMBLY.{0}, ", HierarchyObj.m_ContainerName);



                        // i counts the columns so that the last one, found by i ==
                        // columnNames.Length, receives the FROM clause instead of a trailing
                        // comma. A FROM is therefore only written if the parent has at least one
                        // column.
                        foreach (string columnValue in columnNames)
                        {
                            i++;
                            if (HierarchyObj.m_DoPaging && !m_NSearchCommonObj.IsAuthorizationRequired)
                            {
                                // The last column closes the outer select with "FROM (" and, in
                                // the inner select, adds the ROWNUMBER column and the
                                // ALOM_ASSEMBLY source.
                                if (i == columnNames.Length)
                                {
                                    PagingSelectQuery.AppendFormat(" {0} FROM ( ", columnValue.Trim());
                                    // Without a sort specification, rows are numbered by the last
                                    // parent column in ascending order.
                                    if (HierarchyObj.SortSpecificationList.Count == 0)
                                    {
                                        Level_REInsertQuery2.AppendFormat("{0}.{1}, ROW_NUMBER() OVER (ORDER BY {0}.{1} {2}) AS ROWNUMBER FROM ALOM_ASSEMBLY ASSEMBLY ",
                                        ParentTagObj.m_EveryOneUserTableName.Trim() + "_ALIAS", columnValue.Trim(), "ASC");
                                    }
                                    else
                                    {
                                        // With a sort specification, the ROW_NUMBER order comes
                                        // from sortFields1, and the extra sortFields text is
                                        // placed after the ROWNUMBER alias and before FROM.
                                        Level_REInsertQuery2.AppendFormat("{0}.{1}, ROW_NUMBER() OVER (ORDER BY ",
                                        ParentTagObj.m_EveryOneUserTableName.Trim() + "_ALIAS", columnValue.Trim());
                                        Level_REInsertQuery2.Append(sortFields1);
                                        Level_REInsertQuery2.Append(" ) AS ROWNUMBER");
                                        Level_REInsertQuery2.Append(sortFields);
                                        Level_REInsertQuery2.AppendFormat(" from ALOM_ASSEMBLY ASSEMBLY ");

                                    }
                                
                                    // Only the FROM, JOIN and filter text of the count query is
                                    // built here. It is stored in PagingCountFromClause below.
                                    PagingCountQuery.Append(" from ALOM_ASSEMBLY ASSEMBLY ");
                                }
                                else
                                {
                                    Level_REInsertQuery2.AppendFormat("{0}.{1} , ", ParentTagObj.m_EveryOneUserTableName.Trim() 
                                        + "_ALIAS", columnValue.Trim());
                                    PagingSelectQuery.AppendFormat(" {0}, ", columnValue.Trim());
                                }
                            }
                            else
                            {
                                if (i == columnNames.Length)
                                {
                                    Level_REInsertQuery2.AppendFormat("{0}.{1} FROM ALOM_ASSEMBLY ASSEMBLY ",
                                       ParentTagObj.m_EveryOneUserTableName.Trim() + "_ALIAS", columnValue.Trim());
                                }
                                else
                                {
                                    Level_REInsertQuery2.AppendFormat("{0}.{1} , ", ParentTagObj.m_EveryOneUserTableName.Trim()
                                        + "_ALIAS", columnValue.Trim());
                                }
                            }
                        }
                        // Joins the parent's table variable through its recorded name, which is
                        // either @RE… or @REAUTHEVERYONEUSER… depending on how the parent was
                        // built.
                        Level_REInsertQuery2.AppendFormat(" INNER JOIN @{0} {1}", ParentTagObj.m_EveryOneUserTableName.Trim(),
                                                          ParentTagObj.m_EveryOneUserTableName.Trim() + "_ALIAS");
                        // The parent link sits on the opposite ASSEMBLY column from the one
                        // selected as the child key. If CONTAINERID is selected, the parent's key
                        // is matched on CONTAINSID, and the other way round.
                        if (HierarchyObj.m_ContainerName.ToUpper() == "CONTAINERID")
                        {
                            Level_REInsertQuery2.AppendFormat(" ON ASSEMBLY.CONTAINSID = {0}.{1}", ParentTagObj.m_EveryOneUserTableName.Trim()
                                + "_ALIAS", ParentTagObj.m_PrimaryKeyforTableVariable); 
                        }
                        else
                        {
                            Level_REInsertQuery2.AppendFormat(" ON ASSEMBLY.CONTAINERID = {0}.{1}", ParentTagObj.m_EveryOneUserTableName.Trim()
                                + "_ALIAS", ParentTagObj.m_PrimaryKeyforTableVariable);
                        }
                        // Restricts the assembly rows to this level's relationship type.
                        Level_REInsertQuery2.AppendFormat(" AND ASSEMBLY.RELATIONSHIPTYPEID = {0}", HierarchyObj.m_RelationshipTypeID);
                        // The count query repeats the same parent join and relationship type, so
                        // it counts the same rows that get numbered.
                        if (HierarchyObj.m_DoPaging && !m_NSearchCommonObj.IsAuthorizationRequired)
                        {
                            PagingCountQuery.AppendFormat(" INNER JOIN @{0} {1}", ParentTagObj.m_EveryOneUserTableName.Trim(),
                                ParentTagObj.m_EveryOneUserTableName.Trim() + "_ALIAS");
                            if (HierarchyObj.m_ContainerName.ToUpper() == "CONTAINERID")
                            {
                                PagingCountQuery.AppendFormat(" ON ASSEMBLY.CONTAINSID = {0}.{1}", ParentTagObj.m_EveryOneUserTableName.Trim()
                                    + "_ALIAS", ParentTagObj.m_PrimaryKeyforTableVariable);
                            }
                            else
                            {
                                PagingCountQuery.AppendFormat(" ON ASSEMBLY.CONTAINERID = {0}.{1}", ParentTagObj.m_EveryOneUserTableName.Trim()
                                    + "_ALIAS", ParentTagObj.m_PrimaryKeyforTableVariable);
                            }
                            PagingCountQuery.AppendFormat(" AND ASSEMBLY.RELATIONSHIPTYPEID = {0}", HierarchyObj.m_RelationshipTypeID);
                        }
                    }
                    // GetFilterClause runs whether or not a filter combination is set. The OMError
                    // it returns becomes the method's result unless an exception follows.
                    AccessClauseReturn = GetFilterClause(HierarchyObj, ref FilterClause1);

                    if ((string.IsNullOrEmpty(HierarchyObj.m_FilterCombination)))
                    {
                        if (!(String.IsNullOrEmpty(FilterClause1)))
                        {
                            // A non-empty filter causes the level's own table to be joined under
                            // <table>_ALIAS, on the ASSEMBLY column selected as the child key.
                            // This is the reverse of the parent join above.
                            if (HierarchyObj.m_ContainerName.ToUpper() == "CONTAINERID")
                            {
                                Level_REInsertQuery2.AppendFormat(" INNER JOIN {0} {1} ON {1}.{2} = ASSEMBLY.CONTAINERID ",
                                                  HierarchyObj.m_TableName, HierarchyObj.m_TableName + "_ALIAS",
                                                  HierarchyObj.m_PrimaryKeyName);
                            }
                            else
                            {
                                Level_REInsertQuery2.AppendFormat(" INNER JOIN {0} {1} ON {1}.{2} = ASSEMBLY.CONTAINSID ",
                                                HierarchyObj.m_TableName, HierarchyObj.m_TableName + "_ALIAS",
                                                HierarchyObj.m_PrimaryKeyName);
                            }
                            // The count query gets the same table join so that the filter clause
                            // appended to it is applied in the same way.
                            if (HierarchyObj.m_DoPaging && !m_NSearchCommonObj.IsAuthorizationRequired)
                            {
                                if (HierarchyObj.m_ContainerName.ToUpper() == "CONTAINERID")
                                {
                                    PagingCountQuery.AppendFormat(" INNER JOIN {0} {1} ON {1}.{2} = ASSEMBLY.CONTAINERID ",
                                                  HierarchyObj.m_TableName, HierarchyObj.m_TableName + "_ALIAS",
                                                  HierarchyObj.m_PrimaryKeyName);
                                }
                                else
                                {
                                    PagingCountQuery.AppendFormat(" INNER JOIN {0} {1} ON {1}.{2} = ASSEMBLY.CONTAINSID ",
                                                    HierarchyObj.m_TableName, HierarchyObj.m_TableName + "_ALIAS",
                                                    HierarchyObj.m_PrimaryKeyName);
                                }
                            }
                        }
                        else if (HierarchyObj.m_DoPaging && !m_NSearchCommonObj.IsAuthorizationRequired)
                        {
                            // Without a filter, the level's table is joined only when paging with
                            // a sort specification, matching ASSEMBLY.<container> to the table's
                            // primary key.
                            if (HierarchyObj.SortSpecificationList.Count != 0)
                            {
                                Level_REInsertQuery2.AppendFormat(" inner join {0} {0}_ALIAS on assembly.{1} = {0}_ALIAS.{2}",
                                    HierarchyObj.m_TableName, HierarchyObj.m_ContainerName.ToUpper(), HierarchyObj.m_PrimaryKeyName);
                            }
                            if (HierarchyObj.SortSpecificationList.Count != 0)
                            {
                                PagingCountQuery.AppendFormat(" inner join {0} {0}_ALIAS on assembly.{1} = {0}_ALIAS.{2}",
                                    HierarchyObj.m_TableName, HierarchyObj.m_ContainerName.ToUpper(), HierarchyObj.m_PrimaryKeyName);
                            }
                        }
                    }

                    // Appended to both builders even when it is empty. In the filter-combination
                    // case, this clause is the only text in Level_REInsertQuery2.
                    Level_REInsertQuery2.Append(FilterClause1);

                    PagingCountQuery.Append(FilterClause1);
                    
                    // Paging is applied here only when there is no filter combination and no
                    // authorization, which are the same conditions under which PagingSelectQuery
                    // was filled.
                    if( HierarchyObj.m_DoPaging && string.IsNullOrEmpty(HierarchyObj.m_FilterCombination)
                        && !m_NSearchCommonObj.IsAuthorizationRequired)
                    {
                        int initial = 0;
                        int final = 0;
                        // GetPagingRecordNumbers turns the page number and page size into the
                        // inclusive ROWNUMBER bounds used in the BETWEEN clause.
                        GetPagingRecordNumbers(HierarchyObj.m_PageNumber, HierarchyObj.m_RecordsPerPage, out initial, out final); 
                        // Order matters: the outer select ends in "FROM (", so it must come before
                        // the inner select, and the alias with the row range closes the
                        // parenthesis after it.
                        REandRFInsertQuery.Append(PagingSelectQuery.ToString());
                        REandRFInsertQuery.Append(Level_REInsertQuery2.ToString());
                        REandRFInsertQuery.AppendFormat(" ) AS TEOBJECTWITHROWNUMBERS WHERE ROWNUMBER BETWEEN {0} AND {1} ",
                            initial, final);
                        // With a sort specification, the paged result is ordered again by
                        // sortOrders, outside the row-numbered subquery.
                        if (HierarchyObj.SortSpecificationList.Count != 0)
                        {
                            REandRFInsertQuery.Append(" order by ");
                            REandRFInsertQuery.Append(sortOrders);
                            REandRFInsertQuery.Append(" ");
                        }
                        // Keeps the count query's FROM clause on the instance for use after this
                        // method returns.
                        PagingCountFromClause = PagingCountQuery.ToString();
                    }
                    else
                    {
                        REandRFInsertQuery.Append(Level_REInsertQuery2.ToString());
                    }
                    // The builders are cleared and set to null. PagingCountQuery is therefore
                    // recreated at the null check in the paging-with-authorization branch.
                    Level_REInsertQuery2.Remove(0, Level_REInsertQuery2.Length);
                    Level_REInsertQuery2 = null;

                    PagingSelectQuery.Remove(0, PagingSelectQuery.Length);
                    PagingSelectQuery = null;

                    PagingCountQuery.Remove(0, PagingCountQuery.Length);
                    PagingCountQuery = null;

                    // Authorization path. It reduces the @RE rows to those the user's groups may
                    // see and stores them in @REAUTHEVERYONEUSER<tag>, which child levels then
                    // join.
                    if (m_NSearchCommonObj.IsAuthorizationRequired)
                    {
                        // First group table: the same columns as the level table, plus the winning
                        // privilege value and an accessor id.
                        REandRFInsertQuery.AppendFormat(" DECLARE @REAUTHGROUP1{0} TABLE ({1}, PRIVILEGEVALUE NUMERIC,ACCESSORID NUMERIC) ",
                            HierarchyObj.m_ActualTagID, ColumnList);

                        REandRFInsertQuery.AppendFormat(" INSERT INTO @REAUTHGROUP1{0} ({1}, PRIVILEGEVALUE, ACCESSORID) ",
                            HierarchyObj.m_ActualTagID,
                            ColumnList1);
                        // Keeps each @RE row that has an authorization entry for any id in
                        // GroupIDList, with the row's highest privilege. UserID is written as the
                        // ACCESSORID constant.
                        REandRFInsertQuery.AppendFormat(" SELECT REO.{0} ,{1}, MAX(AUTH.PRIVILEGEVALUE) , {2} FROM @RE{3}{4} REO ",
                            HierarchyObj.m_PrimaryKeyforTableVariable, ColumnList2, m_NSearchCommonObj.UserID, HierarchyObj.m_RelationshipName,
                        HierarchyObj.m_ActualTagID);

                        REandRFInsertQuery.AppendFormat(" INNER JOIN ALOM_AUTHORIZATION AUTH ON AUTH.OBJECTID = REO.{0} ",
                            HierarchyObj.m_PrimaryKeyforTableVariable);

                        // GroupIDList is placed into the IN list as raw text.
                        REandRFInsertQuery.AppendFormat(" AND AUTH.ACCESSORID IN ({0})", m_NSearchCommonObj.GroupIDList);
                        REandRFInsertQuery.AppendFormat(" GROUP BY REO.{0} ",
                            HierarchyObj.m_PrimaryKeyforTableVariable.Trim());
                        // Splits ColumnList2 again, giving the same names as before. These are
                        // used for the GROUP BY continuations and the UNION selects below.
                        columnNames = ColumnList2.Split(delimiterWords, StringSplitOptions.RemoveEmptyEntries);
                        // Every non-aggregated parent column must be added to the GROUP BY, so one
                        // ",REO.<column>" is written per column.
                        foreach (string columnValue in columnNames)
                        {
                            REandRFInsertQuery.AppendFormat(",REO.{0}", columnValue.Trim());
                        }
                        // Keeps only groups whose highest privilege reaches the requested level
                        // and is not 5.
                        REandRFInsertQuery.AppendFormat(" HAVING MAX(AUTH.PRIVILEGEVALUE) >= {0} AND MAX(AUTH.PRIVILEGEVALUE) <> 5 ",
                            privilegeLevel);

                        // Second group table: rows with no matching authorization entry for any of
                        // the user's groups. These are candidates for the everyone check below.
                        REandRFInsertQuery.AppendFormat(" DECLARE @REAUTHGROUP2{0} TABLE ({1}, PRIVILEGEVALUE NUMERIC,ACCESSORID NUMERIC) ",
                            HierarchyObj.m_ActualTagID, ColumnList);

                        REandRFInsertQuery.AppendFormat(" INSERT INTO @REAUTHGROUP2{0} ({1}, PRIVILEGEVALUE, ACCESSORID) ",
                            HierarchyObj.m_ActualTagID,
                            ColumnList1);

                        REandRFInsertQuery.AppendFormat(" SELECT REO.{0} ,{1}, MAX(AUTH.PRIVILEGEVALUE) , {2} FROM @RE{3}{4} REO ",
                                   HierarchyObj.m_PrimaryKeyforTableVariable, ColumnList2, m_NSearchCommonObj.UserID, HierarchyObj.m_RelationshipName,
                                   HierarchyObj.m_ActualTagID);

                        // A LEFT OUTER JOIN with HAVING MAX(AUTH.PRIVILEGEVALUE) IS NULL keeps
                        // exactly the @RE rows that have no entry for any group in GroupIDList.
                        REandRFInsertQuery.AppendFormat(" LEFT OUTER JOIN ALOM_AUTHORIZATION AUTH ON AUTH.OBJECTID = REO.{0} ",
                            HierarchyObj.m_PrimaryKeyforTableVariable);

                        REandRFInsertQuery.AppendFormat(" AND AUTH.ACCESSORID IN ({0})", m_NSearchCommonObj.GroupIDList);
                        REandRFInsertQuery.AppendFormat(" GROUP BY REO.{0},AUTH.ACCESSORID ",
                            HierarchyObj.m_PrimaryKeyforTableVariable.Trim());

                        foreach (string columnValue in columnNames)
                        {
                            REandRFInsertQuery.AppendFormat(",REO.{0}", columnValue.Trim());
                        }

                        REandRFInsertQuery.AppendFormat(" HAVING MAX(AUTH.PRIVILEGEVALUE) IS NULL ");
                        // Unpaged merge: all of group 1, plus group-2 rows whose entries for
                        // @EVERYONEID reach privilege 2 and are not 5. @EVERYONEID must be
                        // declared elsewhere in the same batch.
                        if (!HierarchyObj.m_DoPaging)
                        {
                            REandRFInsertQuery.AppendFormat(" DECLARE @REAUTHEVERYONEUSER{0} TABLE ({1}, PRIVILEGEVALUE NUMERIC,ACCESSORID NUMERIC ) ",
                               HierarchyObj.m_ActualTagID, ColumnList);
                            REandRFInsertQuery.AppendFormat(" INSERT INTO @REAUTHEVERYONEUSER{0} ( {1} , PRIVILEGEVALUE,ACCESSORID ) ",
                                HierarchyObj.m_ActualTagID, ColumnList1);
                            // The merged rows keep the privilege value and accessor id from group
                            // 1 unchanged.
                            REandRFInsertQuery.AppendFormat(" SELECT {0},{1}, PRIVILEGEVALUE,ACCESSORID FROM @REAUTHGROUP1{2} ",
                                HierarchyObj.m_PrimaryKeyforTableVariable, ColumnList2, HierarchyObj.m_ActualTagID, m_NSearchCommonObj.UserID);
                            REandRFInsertQuery.AppendFormat(" UNION ");
                            REandRFInsertQuery.AppendFormat(" SELECT REAG2.{0}",
                               HierarchyObj.m_PrimaryKeyforTableVariable.Trim());
                            foreach (string columnValue in columnNames)
                            {
                                REandRFInsertQuery.AppendFormat(",REAG2.{0}", columnValue.Trim());
                            }
                            // Group-2 rows take the privilege value from the everyone entry and
                            // @EVERYONEID as their accessor. They are grouped by key and privilege
                            // value; the loop below completes the GROUP BY with the parent
                            // columns.
                            REandRFInsertQuery.AppendFormat(",AUTH.PRIVILEGEVALUE, @EVERYONEID \r\n                                                           FROM @REAUTHGROUP2{0} REAG2\r\n                                                           INNER JOIN ALOM_AUTHORIZATION AUTH ON REAG2.{1} = AUTH.OBJECTID\r\n                                                           AND AUTH.ACCESSORID IN (@EVERYONEID)\r\n                                                           GROUP BY REAG2.{1}, AUTH.PRIVILEGEVALUE ",
                               HierarchyObj.m_ActualTagID, HierarchyObj.m_PrimaryKeyforTableVariable.Trim());

                            foreach (string columnValue in columnNames)
                            {
                                REandRFInsertQuery.AppendFormat(",REAG2.{0}", columnValue.Trim());
                            }
                            REandRFInsertQuery.AppendFormat(" HAVING MAX(AUTH.PRIVILEGEVALUE) >= 2 and MAX(AUTH.PRIVILEGEVALUE) <> 5 ");
                        }
                        else
                        {
                            // Paged merge: the same group 1 and everyone-user union, wrapped in
                            // ROW_NUMBER numbering, joined to the level's table, and cut to the
                            // requested row range.
                            StringBuilder PagingClause1 = null;
                            StringBuilder PagingClause2 = null;
                            // Without a sort specification, rows are numbered by the FILTEREDOBJID
                            // column in ascending order, and no closing ORDER BY is added.
                            if (HierarchyObj.SortSpecificationList.Count == 0)
                            {
                                PagingClause1 = new StringBuilder(" ROW_NUMBER() OVER (ORDER BY FILTEREDOBJID ASC) AS ROWNUMBER ");
                                PagingClause2 = new StringBuilder("");
                            }
                            else
                            {
                                // With a sort specification, the numbering starts with the
                                // CONST_MAX_IDS_FOR_IN text and orders by sortOrders.
                                // PagingClause2 then repeats that order on the outer result.
                                PagingClause1 = new StringBuilder(CONST_MAX_IDS_FOR_IN);
                                PagingClause1.Append(" ROW_NUMBER() OVER (ORDER BY ");
                                PagingClause1.Append(sortOrders);
                                PagingClause1.AppendFormat(") AS ROWNUMBER {0} ", sortFields);

                                PagingClause2 = new StringBuilder(200);
                                PagingClause2.Append(" order by ");
                                PagingClause2.Append(sortOrders);
                            }
                            REandRFInsertQuery.AppendFormat(" DECLARE @REAUTHEVERYONEUSER{0} TABLE ({1}, PRIVILEGEVALUE NUMERIC,ACCESSORID NUMERIC ) ",
                                HierarchyObj.m_ActualTagID, ColumnList);
                            REandRFInsertQuery.AppendFormat(" INSERT INTO @REAUTHEVERYONEUSER{0} ( {1} , PRIVILEGEVALUE,ACCESSORID ) ",
                                HierarchyObj.m_ActualTagID, ColumnList1);
                            // Opens the outermost select. It returns the table columns and drops
                            // ROWNUMBER, which is only used to choose the page.
                            REandRFInsertQuery.AppendFormat(" SELECT {0},{1}, PRIVILEGEVALUE,ACCESSORID FROM ( ",
                                HierarchyObj.m_PrimaryKeyforTableVariable, ColumnList2);
                            REandRFInsertQuery.AppendFormat(" SELECT {0},{1}, PRIVILEGEVALUE,ACCESSORID, ",
                                HierarchyObj.m_PrimaryKeyforTableVariable , ColumnList2);
                            REandRFInsertQuery.Append(PagingClause1);
                            REandRFInsertQuery.Append(" from ( ");
                            
                            // The count query is rebuilt to mirror the union below. It has no row
                            // numbering and no table join, and is wrapped as "from ( … ) as
                            // PagingQuery".
                            if (PagingCountQuery == null)
                            {
                                PagingCountQuery = new StringBuilder(200);
                            }
                            else
                            {
                                PagingCountQuery.Remove(0, PagingCountQuery.Length);
                            }
                            REandRFInsertQuery.AppendFormat(" SELECT {0},{1}, PRIVILEGEVALUE,ACCESSORID FROM @REAUTHGROUP1{2} ",
                                HierarchyObj.m_PrimaryKeyforTableVariable, ColumnList2, HierarchyObj.m_ActualTagID, m_NSearchCommonObj.UserID);
                            PagingCountQuery.AppendFormat(" from (SELECT {0},{1}, PRIVILEGEVALUE,ACCESSORID FROM @REAUTHGROUP1{2} ",
                                HierarchyObj.m_PrimaryKeyforTableVariable, ColumnList2, HierarchyObj.m_ActualTagID, m_NSearchCommonObj.UserID);
                            REandRFInsertQuery.AppendFormat(" UNION ");
                            PagingCountQuery.AppendFormat(" UNION ");
                            REandRFInsertQuery.AppendFormat(" SELECT REAG2.{0}",
                               HierarchyObj.m_PrimaryKeyforTableVariable.Trim());
                            PagingCountQuery.AppendFormat(" SELECT REAG2.{0}",
                               HierarchyObj.m_PrimaryKeyforTableVariable.Trim());

                            // Each parent column is added to both the union select and the count
                            // query, so the two stay the same shape.
                            foreach (string columnValue in columnNames)
                            {
                                REandRFInsertQuery.AppendFormat(",REAG2.{0}", columnValue.Trim());
                                PagingCountQuery.AppendFormat(",REAG2.{0}", columnValue.Trim());
                            }
                            REandRFInsertQuery.AppendFormat(",AUTH.PRIVILEGEVALUE, @EVERYONEID \r\n                                                           FROM @REAUTHGROUP2{0} REAG2\r\n                                                           INNER JOIN ALOM_AUTHORIZATION AUTH ON REAG2.{1} = AUTH.OBJECTID\r\n                                                           AND AUTH.ACCESSORID IN (@EVERYONEID)\r\n                                                           GROUP BY REAG2.{1}, AUTH.PRIVILEGEVALUE ",
                               HierarchyObj.m_ActualTagID, HierarchyObj.m_PrimaryKeyforTableVariable.Trim());
                            PagingCountQuery.AppendFormat(",AUTH.PRIVILEGEVALUE, @EVERYONEID \r\n                                                           FROM @REAUTHGROUP2{0} REAG2\r\n                                                           INNER JOIN ALOM_AUTHORIZATION AUTH ON REAG2.{1} = AUTH.OBJECTID\r\n                                                           AND AUTH.ACCESSORID IN (@EVERYONEID)\r\n                                                           GROUP BY REAG2.{1}, AUTH.PRIVILEGEVALUE ",
                               HierarchyObj.m_ActualTagID, HierarchyObj.m_PrimaryKeyforTableVariable.Trim()); 

                            foreach (string columnValue in columnNames)
                            {
                                REandRFInsertQuery.AppendFormat(",REAG2.{0}", columnValue.Trim());
                                PagingCountQuery.AppendFormat(",REAG2.{0}", columnValue.Trim());
                            }
                            // The everyone check used in the paged form matches the unpaged form:
                            // highest privilege at least 2 and not 5.
                            REandRFInsertQuery.Append(" HAVING MAX(AUTH.PRIVILEGEVALUE) >= 2 and MAX(AUTH.PRIVILEGEVALUE) <> 5 ");
                            PagingCountQuery.Append(" HAVING MAX(AUTH.PRIVILEGEVALUE) >= 2 and MAX(AUTH.PRIVILEGEVALUE) <> 5 ");
                            PagingCountQuery.Append(" ) as PagingQuery ");
                            // Closes the unioned rows and joins the level's table on its primary
                            // key = FILTEREDOBJID before the ROW_NUMBER select is closed.
                            REandRFInsertQuery.Append(") as teobjectwithrownumbers ");
                            REandRFInsertQuery.AppendFormat("INNER JOIN {0} {0}_ALIAS on {0}_ALIAS.{1} = FILTEREDOBJID ", HierarchyObj.m_TableName,
                                HierarchyObj.m_PrimaryKeyName);
                            int initial = 0;
                            int final = 0;
                            // Page bounds are computed here and applied to the ROWNUMBER produced
                            // by PagingClause1.
                            GetPagingRecordNumbers(HierarchyObj.m_PageNumber, HierarchyObj.m_RecordsPerPage, out initial, out final);
                            REandRFInsertQuery.Append(") as teobjectwithrownumbers ");
                            REandRFInsertQuery.AppendFormat("where rownumber between {0} and {1} ",
                                initial, final);
                            REandRFInsertQuery.Append(PagingClause2);

                            // The count FROM clause for the authorized paging case replaces any
                            // value stored for the plain paging case.
                            PagingCountFromClause = PagingCountQuery.ToString();
                        }

                        // Records the level's column list so that a child level's ColumnList
                        // becomes its own key plus this list.
                        HierarchyObj.m_ColumnList = ColumnList;
                        // With authorization, child levels join the filtered
                        // @REAUTHEVERYONEUSER<tag> table instead of the unfiltered @RE table.
                        HierarchyObj.m_EveryOneUserTableName = "REAUTHEVERYONEUSER" + HierarchyObj.m_ActualTagID.ToString();
                    }
                    else
                    {
                        HierarchyObj.m_ColumnList = ColumnList;
                        // Without authorization, child levels join the @RE<relationship><tag>
                        // table declared above.
                        HierarchyObj.m_EveryOneUserTableName = "RE" + HierarchyObj.m_RelationshipName + HierarchyObj.m_ActualTagID.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is wrapped as a system error with code
                // PRE_PARE_REINSERT_QUERY_EXCEPTION. Text already appended to REandRFInsertQuery
                // is not removed.
                ErrorObj = new OMError(OMErrorCodes.PRE_PARE_REINSERT_QUERY_EXCEPTION,
                   "Exception in PrepareDynamicSQL", OMErrorObjectType.OMSystemError,
                   string.Empty,
                   OMErrorType.SystemExceptionError, ex,
                   string.Empty);

                // The exception error replaces any error that GetFilterClause had returned.
                AccessClauseReturn = ErrorObj;
            }
            return AccessClauseReturn;
        }
        #endregion

        #endregion
        #endregion
    }
}
