/*
 * Builds SQL Server batches for a hierarchical search and runs them, returning FOR XML output,
 * scalars, DataSets or stored procedure text. PrepareDynamicSQL and PrepareDynamicSQL_Scalar walk
 * the hierarchy list held by the NSearchCommon object. For each object with parent id 0 they join
 * a filtered insert batch, a child insert batch and select parts, then pass the text through
 * ParameterizeDynamicSQL. Both store the NSearchCommon object in m_NSearchCommonObj, which
 * PrepareJoinQueries, AppendSortClause and ConvertTableVartoTempTableQuery read, so those helpers
 * depend on a Prepare call having set it first. The Execute methods read a connection string from
 * the tenant XML when none is passed, and turn exceptions into a returned OMError instead of
 * throwing.
 */
using System;
using System.Data;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using Microsoft.Data.SqlXml;
using System.Collections;


namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor : QueryProcessor
    {
        #region Constants

        private const int CONST_MAX_IDS_FOR_IN = 500;
        #endregion Constants

        #region Data
        /// <summary>
        /// Member variable used to store the local instance of NsearchCommon object
        /// </summary>
        private NSearchCommon m_NSearchCommonObj;
        /// <summary>
        /// Member variable used to Store the Dynamic Paging 1st Query
        /// </summary>
        private string PagingCountField;

        /// <summary>
        /// Member variable used to Store the Dynamic Paging 2nd Query
        /// </summary>
        private string PagingCountFromClause;

        #endregion Data


        
        #region Methods

        /// <summary>
        /// The method preparees the dynamic sql for TE structure
        /// </summary>
        /// <returns>OPERROR if any error occurs else null</returns>
        public override OMError PrepareDynamicSQL(ref NSearchCommon NSearchCommonObj, ref StringBuilder DynamicSQL, 
            ref List<string> ExecBeforeDynamicQueries, ref List<string> CleanupAfterDynamicQueries)
        {
            // opError holds the result of the latest build step, and opToReturn holds a threshold
            // warning or a caught exception. At Cleanup opToReturn wins and opError is the
            // fallback, so a step failure reached by goto still comes back to the caller.
            OMError opToReturn = null;
            OMError opError = null;
            string FilterClause = null;
            StringBuilder SB_FillTEStructure = null;
            StringBuilder SB_SelectQuery = null;
            StringBuilder SB_SelectRIRFQuery = null;
            StringBuilder SB_SelectRessQuery = null;


            int Privilegelevel = -1;
            string ParameterizedQuery = null;
            StringBuilder SB_InsertQuery = null;
            try
            {
                // Both paging fields live on the instance. PagingCountFromClause grows with +=
                // below, so without this reset a second call on the same instance could carry
                // filter text from the previous search into its count query.
                PagingCountField = null;
                PagingCountFromClause = null;
                // PrepareJoinQueries, AppendSortClause and ConvertTableVartoTempTableQuery read
                // the hierarchy from this field rather than from a parameter, so it must be set
                // before any of them runs.
                m_NSearchCommonObj = NSearchCommonObj;
                // Only objects with parent id 0 produce SQL. DynamicSQL is rebuilt from scratch
                // for each such object, so when the list holds several top-level objects the
                // returned text comes from the last one.
                foreach (HierarchyObject TEObject in m_NSearchCommonObj.HierarchyObjectList)
                {
                    if (TEObject.m_ParentID == 0) //Only top level will have parent id as 0
                    {
                        SB_FillTEStructure = new StringBuilder();
                        // The structure query is built in three steps that all append to the same
                        // builder: first the top-level object's columns, then its RE and RF
                        // children using the object's tag id, then the sort columns from the sort
                        // partition list. Any failing step stops the whole build.
                        opError = FormTEXMLStructureQuery(TEObject, ref SB_FillTEStructure);
                        if (opError != null)
                            goto Cleanup;
                        opError = FormXMLStructureQueryforREandRF(TEObject, ref SB_FillTEStructure,TEObject.m_TagID);
                        if (opError != null)
                            goto Cleanup;
                        opError = AddSortColumnstoStructureQuery(ref m_NSearchCommonObj.SortPartitionList, ref SB_FillTEStructure);
                        if (opError != null)
                            goto Cleanup;
                        // FilterClause is filled here and used by all three branches below. When
                        // an object has no filters it is expected to stay null or empty, so
                        // nothing is appended.
                        opError = GetFilterClause(TEObject, ref FilterClause);
                        if (opError != null)
                            goto Cleanup;
                        // Three cases pick the base query. With no filter combination, or with
                        // exactly one filter collection, PrepareQuerys builds the base query and
                        // the filter text is appended to it. Otherwise the filter clause alone
                        // becomes the query text. For example, an empty m_FilterCombination takes
                        // the first branch even when several filter collections exist.
                        if ((TEObject.m_FilterCombination == null) || (TEObject.m_FilterCombination == ""))
                        {
                            opError = PrepareQuerys(TEObject, ref ParameterizedQuery);
                            // The same filter text also goes onto PagingCountFromClause, so the
                            // paging count query counts the same rows as the main query.
                            if (!string.IsNullOrEmpty(FilterClause))
                            {
                                ParameterizedQuery += " " + FilterClause;
                                PagingCountFromClause += FilterClause;
                            }
                        }
                        else if ((TEObject.FilterCollectionList.Count == 1) && (TEObject.m_FilterCombination != null))
                        {
                            opError = PrepareQuerys(TEObject, ref ParameterizedQuery);
                            if (!string.IsNullOrEmpty(FilterClause))
                            {
                                ParameterizedQuery += " " + FilterClause;
                                PagingCountFromClause += FilterClause;
                            }
                        }
                        else
                        {
                            // In this branch PrepareQuerys is not called, so opError still holds
                            // the null from GetFilterClause. PagingCountFromClause is also not
                            // extended with the filter here.
                            ParameterizedQuery = " " + FilterClause;
                        }

                        // The privilege name is turned into a numeric level before the error
                        // check. The check that follows covers the PrepareQuerys result from
                        // whichever branch ran.
                        Privilegelevel = NSearchCommon.GetPrivilegeValueFromName(TEObject.m_PrivilegeLevel);

                        if (opError != null)
                            goto Cleanup;
                        SB_InsertQuery = new StringBuilder();
                        // The object is flagged as processed before its insert queries are built,
                        // so other code that reads this flag sees it as handled.
                        TEObject.m_IsHierarchyObjectProcessed = true;

                        opError = FormTEInsertQuriesWithAccessControl(TEObject, ParameterizedQuery, Privilegelevel, ref SB_InsertQuery);
                        if (opError != null)
                            goto Cleanup;

                        // A negative threshold turns this check off. Otherwise the insert batch is
                        // run once with a count over the filled table variable, as a separate
                        // round trip before the main query is built. For example, with a threshold
                        // of 1000 a count of 1000 passes, while 1500 returns a warning whose
                        // ErrorXML is <SEARCHRESULT_COUNT>1500</SEARCHRESULT_COUNT>.
                        if (TEObject.m_ThresholdResultCount >= 0)
                        {
                            // The extra 200 characters leave room for the count select appended
                            // below.
                            StringBuilder SB_ThresholdDynamicSQL = new StringBuilder(SB_InsertQuery.Capacity + 200);
                            SB_ThresholdDynamicSQL.Append(SB_InsertQuery.ToString());
                            // When authorization is required, the authorized-user table variable
                            // is counted, so the threshold applies to rows the user may see.
                            // Otherwise the raw object table variable is counted.
                            if (m_NSearchCommonObj.IsAuthorizationRequired)
                            {
                                SB_ThresholdDynamicSQL.Append("select count(*) as TECount from @TEAUTHEVERYONEUSER");
                            }
                            else
                            {
                                SB_ThresholdDynamicSQL.Append("select count(*) as TECount from @TEOBJECT");
                            }
                            object SearchResultCount = null;
                            StringBuilder SB_paramterizedSQL = new StringBuilder();
                            // The check batch goes through the same parameterization as the final
                            // text, so it runs in the same form as the main query would.
                            ParameterizeDynamicSQL(NSearchCommonObj, SB_ThresholdDynamicSQL, ref SB_paramterizedSQL);
                            SB_ThresholdDynamicSQL = SB_paramterizedSQL;
                            // Passing null makes ExecuteDynamicSQLForScalar read
                            // CONFIGURATION/DATABASE/CONNECTIONSTRING from the tenant XML.
                            opError = ExecuteDynamicSQLForScalar(SB_ThresholdDynamicSQL.ToString(),null, ref SearchResultCount);
                            if (opError != null)
                                goto Cleanup;
                            // SQL Server returns count(*) as int, so the boxed value is unboxed as
                            // int and then widened to long.
                            long SearchCountValue = (int)SearchResultCount;
                            if (SearchCountValue > TEObject.m_ThresholdResultCount)
                            {
                                opError = new OMError();
                                opError.ErrorMessage = "Result count has exceeded the threshold limit of " + TEObject.m_ThresholdResultCount;
                                opError.ErrorType = OMErrorType.WARNING;
                                opError.ErrorXML = "<SEARCHRESULT_COUNT>" + SearchCountValue + "</SEARCHRESULT_COUNT>";
                                opError.ErrorCode = OMErrorCodes.UNACCEPTABLE_SEARCH_RESULT_COUNT;

                                // The warning leaves through opToReturn. DynamicSQL is not rebuilt
                                // for this object, so the caller should act on the warning rather
                                // than on the text.
                                opToReturn = opError;
                                goto Cleanup;
                            }

                        }

                        // The remaining parts are built in this order: the top-level select, the
                        // RE and RF inserts with access control, and the RE and RF selects using
                        // the sort partitions. The sort clause is then appended to the RE and RF
                        // select text.
                        SB_SelectQuery = new StringBuilder();
                        opError = FormTESelectQuery(TEObject, ref SB_SelectQuery);
                        if (opError != null)
                            goto Cleanup;

                        SB_SelectRIRFQuery = new StringBuilder();
                        opError = FormREandRFInsertQueriesWithAccessControl(TEObject, ref SB_SelectRIRFQuery);
                        if (opError != null)
                            goto Cleanup;

                        SB_SelectRessQuery = new StringBuilder();
                        opError = FormREandRFSelectQueries(TEObject, ref m_NSearchCommonObj.SortPartitionList, ref SB_SelectRessQuery);
                        if (opError != null)

                            goto Cleanup;
                        opError = FormSortClause(ref SB_SelectRessQuery);
                        if (opError != null)
                            goto Cleanup;

                        // A new builder per top-level object replaces any text the caller passed
                        // in or an earlier loop pass built.
                        DynamicSQL = new StringBuilder();

                        // if no dynamic table to select - skip.
                        if (!string.IsNullOrEmpty(SB_FillTEStructure.ToString()))
                        {
                            // Inserts come first so the table variables are filled before the
                            // structure, top-level and child selects read them. All of that forms
                            // one FOR XML EXPLICIT statement. If the structure query is empty,
                            // DynamicSQL stays empty.
                            DynamicSQL.AppendFormat("{0} {1} ", SB_InsertQuery, SB_SelectRIRFQuery);
                            DynamicSQL.Append(SB_FillTEStructure);
                            DynamicSQL.Append(SB_SelectQuery);
                            if (SB_SelectRessQuery.Length > 0)
                            {
                                DynamicSQL.Append(SB_SelectRessQuery);
                            }
                            DynamicSQL.Append(" FOR XML EXPLICIT ");

                            // In paging mode a second FOR XML EXPLICIT statement follows. The
                            // column name [Paging!1!TotalRecordCount] makes SQL Server emit a
                            // Paging element with a TotalRecordCount attribute. A zero
                            // m_MaxResultSize counts every row, while other sizes count distinct
                            // objectid with authorization or distinct primary key values without
                            // it.
                            if (m_NSearchCommonObj.m_Paging)
                            {
                                if (TEObject.m_MaxResultSize == 0)
                                {
                                    PagingCountField = String.Format(" select 1 as tag, null as parent, count(*) as [Paging!1!TotalRecordCount] ");
                                }
                                else
                                {
                                    if (m_NSearchCommonObj.IsAuthorizationRequired)
                                    {
                                        PagingCountField = String.Format(" select 1 as tag, null as parent, count(distinct(objectid)) as [Paging!1!TotalRecordCount] ", TEObject.m_PrimaryKeyName);
                                    }
                                    else
                                    {
                                        PagingCountField = String.Format(" select 1 as tag, null as parent, count(distinct({0})) as [Paging!1!TotalRecordCount] ", TEObject.m_PrimaryKeyName);
                                    }

                                }
                                DynamicSQL.Append(PagingCountField);
                                // PagingCountFromClause supplies the FROM part and the filter text
                                // gathered above, so the count has its own source rows independent
                                // of the main select.
                                DynamicSQL.Append(PagingCountFromClause);
                                DynamicSQL.Append(" FOR XML EXPLICIT ");
                            }
                        }
                    }
                    if (opError != null)
                        goto Cleanup;
                }
                // Parameterization runs once over the whole text after the loop. If no object has
                // parent id 0, the caller's DynamicSQL is parameterized unchanged.
                StringBuilder SB_paramterizedSQLQuery = new StringBuilder();
                ParameterizeDynamicSQL(NSearchCommonObj, DynamicSQL, ref SB_paramterizedSQLQuery);
                DynamicSQL = SB_paramterizedSQLQuery;
                opToReturn = opError;
            }
            catch (System.Exception excep)
            {
                opError = new OMError(OMErrorCodes.EXCEPTION,
                                         "Exception in PrepareDynamicSQL",
                                         OMErrorObjectType.SEARCH,
                                         "",
                                         OMErrorType.EXCEPTION,
                                         excep, "");
                opToReturn = opError;
            }
        // Reached by goto when a step fails or the threshold is exceeded. The final
        // parameterization is skipped on that path, so DynamicSQL then holds whatever text it had
        // at that point.
        Cleanup:
            return opToReturn != null ? opToReturn : opError;
        }

        public override OMError PrepareDynamicSQL_Scalar(ref NSearchCommon NSearchCommonObj, ref StringBuilder DynamicSQL)
        {
            // Same error handling as PrepareDynamicSQL: opToReturn for warnings and exceptions,
            // opError for step results.
            OMError opToReturn = null;
            OMError opError = null;
            string FilterClause = null;
            StringBuilder SB_SelectRIRFQuery = null;
            int Privilegelevel = -1;
            string ParameterizedQuery = null;
            StringBuilder SB_InsertQuery = null;
            try
            {
                // Only the FROM clause field is reset, because this path never builds the paging
                // count field. The reset keeps the += below from adding to text left by an earlier
                // call.
                PagingCountFromClause = null;
                m_NSearchCommonObj = NSearchCommonObj;

                // Unlike PrepareDynamicSQL, this loop ends with break after the first object with
                // parent id 0, so later top-level objects are never built.
                foreach (HierarchyObject TEObject in m_NSearchCommonObj.HierarchyObjectList)
                {
                    if (TEObject.m_ParentID == 0) //Only top level will have parent id as 0
                    {

                        // The filter clause and the three-way choice of base query match
                        // PrepareDynamicSQL exactly.
                        opError = GetFilterClause(TEObject, ref FilterClause);
                        if (opError != null)
                            goto Cleanup;

                        if ((TEObject.m_FilterCombination == null) || (TEObject.m_FilterCombination == ""))
                        {
                            opError = PrepareQuerys(TEObject, ref ParameterizedQuery);
                            if (!string.IsNullOrEmpty(FilterClause))
                            {
                                ParameterizedQuery += " " + FilterClause;
                                PagingCountFromClause += FilterClause;
                            }
                        }
                        else if ((TEObject.FilterCollectionList.Count == 1) && (TEObject.m_FilterCombination != null))
                        {
                            opError = PrepareQuerys(TEObject, ref ParameterizedQuery);
                            if (!string.IsNullOrEmpty(FilterClause))
                            {
                                ParameterizedQuery += " " + FilterClause;
                                PagingCountFromClause += FilterClause;
                            }
                        }
                        else
                        {
                            ParameterizedQuery = " " + FilterClause;
                        }

                        Privilegelevel = NSearchCommon.GetPrivilegeValueFromName(TEObject.m_PrivilegeLevel);

                        if (opError != null)
                            goto Cleanup;


                        // As in PrepareDynamicSQL, the object is flagged as processed before its
                        // access-controlled insert batch is built.
                        SB_InsertQuery = new StringBuilder();
                        TEObject.m_IsHierarchyObjectProcessed = true;

                        opError = FormTEInsertQuriesWithAccessControl(TEObject, ParameterizedQuery, Privilegelevel, ref SB_InsertQuery);
                        if (opError != null)
                            goto Cleanup;

                        // Same threshold check as PrepareDynamicSQL. A negative threshold skips
                        // it, and a count above the threshold returns a warning before any select
                        // is built.
                        if (TEObject.m_ThresholdResultCount >= 0)
                        {
                            StringBuilder SB_ThresholdDynamicSQL = new StringBuilder(SB_InsertQuery.Capacity + 200);
                            SB_ThresholdDynamicSQL.Append(SB_InsertQuery.ToString());
                            if (m_NSearchCommonObj.IsAuthorizationRequired)
                            {
                                SB_ThresholdDynamicSQL.Append("select count(*) as TECount from @TEAUTHEVERYONEUSER");
                            }
                            else
                            {
                                SB_ThresholdDynamicSQL.Append("select count(*) as TECount from @TEOBJECT");
                            }
                            object SearchResultCount = null;
                            StringBuilder SB_paramterizedSQL = new StringBuilder();
                            ParameterizeDynamicSQL(NSearchCommonObj, SB_ThresholdDynamicSQL, ref SB_paramterizedSQL);
                            SB_ThresholdDynamicSQL = SB_paramterizedSQL;
                            opError = ExecuteDynamicSQLForScalar(SB_ThresholdDynamicSQL.ToString(), null, ref SearchResultCount);
                            if (opError != null)
                                goto Cleanup;
                            long SearchCountValue = (int)SearchResultCount;
                            if (SearchCountValue > TEObject.m_ThresholdResultCount)
                            {
                                opError = new OMError();
                                opError.ErrorMessage = "Result count has exceeded the threshold limit of " + TEObject.m_ThresholdResultCount;
                                opError.ErrorType = OMErrorType.WARNING;
                                opError.ErrorXML = "<SEARCHRESULT_COUNT>" + SearchCountValue + "</SEARCHRESULT_COUNT>";
                                opError.ErrorCode = OMErrorCodes.UNACCEPTABLE_SEARCH_RESULT_COUNT;
                                opToReturn = opError;
                                goto Cleanup;
                            }

                        }

                        // The select list comes first. PrepareJoinQueries then appends the FROM
                        // and JOIN clauses, and AppendSortClause appends ORDER BY last, so these
                        // calls have to stay in this order for the statement to be valid.
                        StringBuilder SB_SearchQuery = new StringBuilder(256);
                        opError = FormSelectQuery_Scalar(ref SB_SearchQuery);
                        if (opError != null)
                            goto Cleanup;

                        SB_SelectRIRFQuery = new StringBuilder();
                        opError = FormREandRFInsertQueriesWithAccessControl(TEObject, ref SB_SelectRIRFQuery);
                        if (opError != null)
                            goto Cleanup;

                        // PrepareJoinQueries always returns null, so its result is not checked.
                        PrepareJoinQueries(ref SB_SearchQuery);
                        opError = AppendSortClause(ref SB_SearchQuery);
                        if (opError != null)
                            goto Cleanup;


                        DynamicSQL = new StringBuilder();
                        // The batch runs TE inserts, then RE and RF inserts, then the select. The
                        // table-variable conversion runs before parameterization because it
                        // matches on the raw @EVERYONEID and " @" prefixes in the text.
                        DynamicSQL.AppendFormat("{0} {1} ", SB_InsertQuery, SB_SelectRIRFQuery);
                        DynamicSQL.Append(SB_SearchQuery.ToString());
                        ConvertTableVartoTempTableQuery(ref DynamicSQL);
                        StringBuilder SB_paramterizedSQLQuery = new StringBuilder(512);
                        ParameterizeDynamicSQL(NSearchCommonObj, DynamicSQL, ref SB_paramterizedSQLQuery);
                        DynamicSQL = SB_paramterizedSQLQuery;
                        // Only the first top-level object is built, as noted at the loop.
                        break;
                    }
                }
                opToReturn = opError;
            }
            catch (System.Exception excep)
            {
                opError = new OMError(OMErrorCodes.EXCEPTION,
                                         "Exception in PrepareDynamicSQL_Scalar",
                                         OMErrorObjectType.SEARCH,
                                         "",
                                         OMErrorType.EXCEPTION,
                                         excep, "");
                opToReturn = opError;
            }
        // Reached by goto on a failed step or a threshold warning, which skips conversion and
        // parameterization.
        Cleanup:
            return opToReturn != null ? opToReturn : opError;
        }

        private string PrepareJoinQueries(ref StringBuilder SB_DynamicQuery)
        {
            foreach (HierarchyObject TEObject in m_NSearchCommonObj.HierarchyObjectList)
            {
                // A FROM part is written for each object with parent id 0.
                if (TEObject.m_ParentID == 0) //Only top level will have parent id as 0
                {
                    SB_DynamicQuery.AppendFormat(" FROM  @{2} {2}_ALIAS LEFT OUTER JOIN {0} AS {1} ON {2}_ALIAS.{4} = {1}.{3} ", 
                        TEObject.m_TableName, TEObject.m_ObjectAliasName, TEObject.m_EveryOneUserTableName, 
                        TEObject.m_PrimaryKeyName, TEObject.m_PrimaryKeyforTableVariable);
                }
                // Every object is compared with every other, so the number of comparisons grows
                // with the square of the list size. Children of non-top-level objects are joined
                // too, through their parent's alias.
                foreach (HierarchyObject TEObject2 in m_NSearchCommonObj.HierarchyObjectList)
                {
                    if (TEObject2.m_ParentID == TEObject.m_TagID )
                    {
                        SB_DynamicQuery.AppendFormat(@" LEFT OUTER JOIN @{0} {0}_ALIAS ON {1}.{2} = {0}_ALIAS.FILTEREDOBJID 
                                                    LEFT OUTER JOIN {3} AS {4} ON {4}.{5} = {0}_ALIAS.{6}
                                                     ",
                            TEObject2.m_EveryOneUserTableName, TEObject.m_ObjectAliasName, TEObject.m_PrimaryKeyName, TEObject2.m_TableName,
                            TEObject2.m_ObjectAliasName, TEObject2.m_PrimaryKeyName, TEObject2.m_PrimaryKeyforTableVariable);
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Gathers the sort specifications of all objects into a SortedList keyed by sequence
        /// number and writes them as one ORDER BY in key order. Currency fields are skipped. A
        /// field with an alias is sorted by that alias, matching the select list. Example:
        /// sequences 2, 2, 0 give keys 2; then Count+1=2, which is taken, so 3; then Count+1=3,
        /// which is taken, so 4.
        /// </summary>
        private OMError AppendSortClause(ref StringBuilder SB_DynamicQuery)
        {
            string OutputString = string.Empty;
            SortedList SL_SortedFileds = null;
            int SortSequence = 0;
            string SortClauseString = null;
            bool IsCurrencyType = false;
            string SortColumnName = null;
            SL_SortedFileds = new System.Collections.SortedList();

            foreach (HierarchyObject TEObject in m_NSearchCommonObj.HierarchyObjectList)
            {
                if (TEObject.SortSpecificationList.Count > 0)
                {
                    foreach (SortSpecification SortSpecificationObj in TEObject.SortSpecificationList)
                    {
                        // The defaults are reset for every specification. When no field of that
                        // name is found, the sort uses the raw sort field name and is treated as
                        // non-currency.
                        IsCurrencyType = false;
                        SortColumnName = SortSpecificationObj.m_SortFieldName;
                        foreach (FieldCollection FieldCollectionObj in TEObject.FieldCollectionList)
                        {
                            if (FieldCollectionObj.m_FieldName == SortSpecificationObj.m_SortFieldName)
                            {
                                if (FieldCollectionObj.m_FieldDataType.ToUpper() == "CURRENCY")
                                {
                                    IsCurrencyType = true;
                                }
                                // The select list names the column by the field's alias, as
                                // FormSelectQuery_Scalar writes it.
                                if (!string.IsNullOrEmpty(FieldCollectionObj.m_Alias))
                                {
                                    SortColumnName = FieldCollectionObj.m_Alias;
                                }
                                break;
                            }
                        }
                        // Currency-typed fields never reach the ORDER BY.
                        if (!IsCurrencyType)
                        {
                            // A sequence of 0 means no position was given, so the sort goes after
                            // the entries already collected.
                            if (SortSpecificationObj.m_SortSequence != 0)
                            {
                                SortSequence = SortSpecificationObj.m_SortSequence;
                                if (SL_SortedFileds.ContainsKey(SortSequence))
                                {
                                    SortSequence = SL_SortedFileds.Count +1;
                                }
                            }
                            else
                                SortSequence = SL_SortedFileds.Count +1;
                            // A place another sort already holds goes to the next free one.
                            while (SL_SortedFileds.ContainsKey(SortSequence))
                            {
                                SortSequence++;
                            }
                            // Each entry is written as alias$column followed by the sort order,
                            // e.g. "A$NAME ASC".
                            SortClauseString = string.Format("{0}${1} {2}", TEObject.m_ObjectAliasName,
                                SortColumnName, SortSpecificationObj.m_SortOrder);

                            // SortedList.Add throws on a duplicate key, which the probing loop
                            // above rules out.
                            SL_SortedFileds.Add(SortSequence, SortClauseString);
                        }
                    }
                }
            }

            // OutputString starts empty and becomes a comma after the first entry, so entries are
            // joined as "x, y" with no leading comma. With no entries, no ORDER BY is written.
            if (SL_SortedFileds.Count > 0)
            {
                SB_DynamicQuery.Append(" ORDER BY ");
                for (int i = 0; i < SL_SortedFileds.Count; i++)
                {
                    SB_DynamicQuery.AppendFormat("{0}{1}", OutputString, SL_SortedFileds.GetByIndex(i));
                    if (OutputString == string.Empty)
                        OutputString = ",";
                }
            }

            return null;

        }

        private OMError ConvertTableVartoTempTableQuery(ref StringBuilder DynamicSQL)
        {
            int IndexOfEveryoneID = 0;
            string ToBeScope = null;
            string FromBeReplaced = null;
            IndexOfEveryoneID = DynamicSQL.ToString().IndexOf("@EVERYONEID");
            if (IndexOfEveryoneID != -1)
            {
                // StringBuilder.Replace changes the builder in place and returns that same
                // instance, so the assignments keep the caller's ref pointing at the changed
                // builder.
                DynamicSQL = DynamicSQL.Replace(" @", " #");
                DynamicSQL = DynamicSQL.Replace("#EVERYONEID", "@EVERYONEID");
                foreach (HierarchyObject TEObject in m_NSearchCommonObj.HierarchyObjectList)
                {
                    foreach (FilterCollection FilterCollectionObj in TEObject.FilterCollectionList)
                    {
                        for (int i = 0; i < FilterCollectionObj.m_ParameterizedVariables.Count; i++)
                        {
                            // Spaces on both sides mean a parameter is restored only where it
                            // stands between spaces. For example, @P1 becomes " #P1 " above and is
                            // set back to " @P1 " here.
                            ToBeScope = " #" + FilterCollectionObj.m_ParameterizedVariables[i].Substring(1) + " ";
                            FromBeReplaced = " " + FilterCollectionObj.m_ParameterizedVariables[i] + " ";
                            DynamicSQL = DynamicSQL.Replace(ToBeScope, FromBeReplaced);
                        }
                    }
                }
                DynamicSQL = DynamicSQL.Replace(" TABLE ", "");
                // The DECLARE replacement is limited to the range that starts at the index of
                // @EVERYONEID in the original text. Declarations before that point keep their
                // DECLARE form.
                DynamicSQL = DynamicSQL.Replace(" DECLARE ", " CREATE TABLE ", IndexOfEveryoneID, DynamicSQL.Length - IndexOfEveryoneID);
            }
            return null;

        }



        /// <summary>
        /// This method executes the dynamic SQL passed and returns a scalar result
        /// </summary>
        /// <returns>OPError if any error occurs else null</returns>
        public override OMError ExecuteDynamicSQLForScalar(string DynamicSQL, string ConnectionString, ref object ScalarResult)
        {
            // When no connection string is given, the tenant config XML is loaded and
            // CONFIGURATION/DATABASE/CONNECTIONSTRING is decrypted. If that node is missing the
            // string stays empty, opening the connection fails, and the catch returns an OMError.
            StringBuilder SB_path = new StringBuilder();
            XmlDocument XMLDoc = null;
            OMError opError = null;
            try
            {
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    SB_path = new StringBuilder();
                    ALCommon.GetInstallationDir();
                    SB_path.AppendFormat("{0}", ALCommon.GetTenantXMLPath(TenantName));
                    XMLDoc = new XmlDocument();
                    XMLDoc.Load(SB_path.ToString());

                    if (XMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRING") != null)
                        ConnectionString = ALCommon.Decrypt(XMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRING").InnerText);
                }

                string FormedSP_EXECUTESQL = DynamicSQL.ToString();

                using (var con = new SqlConnection(ConnectionString))
                {
                    using (var command = new SqlCommand(FormedSP_EXECUTESQL, con))
                    {
                        con.Open();
                        // ExecuteScalar returns the first column of the first row, null when there
                        // are no rows, and DBNull when that value is NULL in SQL.
                        ScalarResult = command.ExecuteScalar();
                    }
                }
                return opError;
            }
            catch (System.Exception excep)
            {
                opError = new OMError(OMErrorCodes.EXCEPTION,
                                         "Exception in ExecuteDynamicSQL",
                                         OMErrorObjectType.SEARCH,
                                         "",
                                         OMErrorType.EXCEPTION,
                                         excep, "");
                return opError;
            }
        }

        /// <summary>
        /// This method executes the dynamic SQL passed
        /// </summary>
        /// <param name="DS_Result">DataSet object with all the received data</param>
        /// <returns>OPError if any error occurs else null</returns>
        public override OMError ExecuteDynamicSQL_Scalar(string DynamicSQL, string ConnectionString, ref DataSet DS_Result)
        {

            // The connection string is looked up the same way as in ExecuteDynamicSQLForScalar,
            // from the CONNECTIONSTRING node.
            StringBuilder SB_path = new StringBuilder();
            XmlDocument XMLDoc = null;
            OMError opError = null;
            try
            {
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    SB_path = new StringBuilder();
                    ALCommon.GetInstallationDir();
                    SB_path.AppendFormat("{0}", ALCommon.GetTenantXMLPath(TenantName));
                    XMLDoc = new XmlDocument();
                    XMLDoc.Load(SB_path.ToString());

                    if (XMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRING") != null)
                        ConnectionString = ALCommon.Decrypt(XMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRING").InnerText);
                }

                using (var con = new SqlConnection(ConnectionString))
                {
                    using (var command = new SqlCommand(DynamicSQL.ToString(), con))
                    {
                        // Queries get 180 seconds instead of the default timeout.
                        command.CommandTimeout = 180;
                        DS_Result = new DataSet();
                        // SqlDataAdapter.Fill opens the closed connection itself and closes it
                        // when done. Each result set of the batch becomes its own table in
                        // DS_Result.
                        SqlDataAdapter da = new SqlDataAdapter(command);
                        da.Fill(DS_Result);
                    }
                }
                return opError;
            }
            catch (System.Exception excep)
            {
                opError = new OMError(OMErrorCodes.EXCEPTION,
                                         "Exception in ExecuteDynamicSQL_Scalar",
                                         OMErrorObjectType.SEARCH,
                                         "",
                                         OMErrorType.EXCEPTION,
                                         excep, "");
                return opError;
            }
        }

        public override string GetUnicodeCharacterSpecifier()
        {
            // "N" is the T-SQL prefix that marks a string literal as Unicode, as in N'text'.
            return "N";
        }

        /// <summary>
        /// This method executes the dynamic SQL passed through SP_EXECUTESQL
        /// </summary>
        /// <param name="SPOutputXML">XML with all the received data</param>
        /// <returns>OPError if any error occurs else null</returns>
        public override OMError ExecuteDynamicSQL(string DynamicSQL, string ConnectionString, NSearchCommon NSearchCommonObj, ref string SPOutputXML)
        {
           
            // This variant reads the CONNECTIONSTRINGFORSP node instead of CONNECTIONSTRING when
            // no connection string is given.
            StringBuilder SB_path = new StringBuilder();
            XmlDocument XMLDoc = null;
            OMError opError = null;
            SqlXmlCommand SqlAdapter = null;
            XmlDocument XMLSPResult = null;
            XmlReader XMLReaderObj = null;
            try
            {
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    SB_path = new StringBuilder();
                    ALCommon.GetInstallationDir();
                    SB_path.AppendFormat("{0}", ALCommon.GetTenantXMLPath(TenantName));
                    XMLDoc = new XmlDocument();
                    XMLDoc.Load(SB_path.ToString());

                    if (XMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRINGFORSP") != null)
                        ConnectionString = ALCommon.Decrypt(XMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRINGFORSP").InnerText);
                }

                SqlAdapter = new SqlXmlCommand(ConnectionString);
                // The whole batch is embedded in an N'...' literal for SP_EXECUTESQL, so any
                // single quote inside DynamicSQL must already be doubled, or the literal ends
                // early.
                SqlAdapter.CommandText = "EXEC SP_EXECUTESQL N'" + DynamicSQL.ToString() + "'";
                try
                {
                    // XmlDocument.Load needs the result to form one document with a single root
                    // element. Otherwise it throws, and the outer catch returns the exception as
                    // an OMError.
                    XMLReaderObj = SqlAdapter.ExecuteXmlReader();
                    XMLSPResult = new XmlDocument();
                    XMLSPResult.Load(XMLReaderObj);
                    SPOutputXML = XMLSPResult.OuterXml;
                }
                catch
                {
                    // Rethrowing lets the finally close the reader before the outer catch wraps
                    // the exception.
                    throw;
                }
                finally
                {
                    //Close the SQL reader object.
                    if (XMLReaderObj != null && XMLReaderObj.ReadState != System.Xml.ReadState.Closed)
                        XMLReaderObj.Close();
                }
                return opError;
            }
            catch (System.Exception excep)
            {
                opError = new OMError(OMErrorCodes.EXCEPTION,
                                         "Exception in ExecuteDynamicSQL",
                                         OMErrorObjectType.SEARCH,
                                         "",
                                         OMErrorType.EXCEPTION,
                                         excep, "");
                return opError;
            }
        }
        /// <summary>
        /// This method executes the dynamic SQL passed
        /// </summary>
        /// <param name="SPOutputXML">XML with all the received data</param>
        /// <returns>OPError if any error occurs else null</returns>
        public override OMError ExecuteDynamicSQLEx(ref string DynamicSQL, string ConnectionString, NSearchCommon NSearchCommonObj, ref string SPOutputXML)
        {
            // Runs the text as given, without the SP_EXECUTESQL wrapper, and reads the XML result
            // as a sequence of fragments. Several top-level elements, such as the main result and
            // the Paging count from PrepareDynamicSQL, are joined into one string. DynamicSQL is
            // passed by ref but is not changed here.
            StringBuilder SB_path = new StringBuilder();
            XmlDocument XMLDoc = null;
            OMError opError = null;
            SqlXmlCommand SqlAdapter = null;
            XmlReader XMLReaderObj = null;
            StringBuilder opBuilder = null;
            try
            {
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    SB_path = new StringBuilder();
                    ALCommon.GetInstallationDir();
                    SB_path.AppendFormat("{0}", ALCommon.GetTenantXMLPath(TenantName));
                    XMLDoc = new XmlDocument();
                    XMLDoc.Load(SB_path.ToString());

                    if (XMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRINGFORSP") != null)
                        ConnectionString = ALCommon.Decrypt(XMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRINGFORSP").InnerText);
                }

                SqlAdapter = new SqlXmlCommand(ConnectionString);
                SqlAdapter.CommandText = DynamicSQL.ToString();
                try
                {
                    // Uses the CONNECTIONSTRINGFORSP connection read above.
                    XMLReaderObj = SqlAdapter.ExecuteXmlReader();
                    // The first Read positions the reader on the first node. ReadOuterXml returns
                    // that node's markup and moves past it, so the loop ends when the reader
                    // reaches EndOfFile.
                    XMLReaderObj.Read();
                    while ((XMLReaderObj.ReadState) != System.Xml.ReadState.EndOfFile)
                    {
                        if (opBuilder == null)
                        {
                            //Build the retrieval of search.

                            opBuilder = new StringBuilder(XMLReaderObj.ReadOuterXml());
                        }
                        else
                        {
                            //Build the retrieval of search.
                            opBuilder.Append(XMLReaderObj.ReadOuterXml());
                        }
                    }
                    // A query that returns no rows gives an empty result.
                    if (opBuilder == null)
                    {
                        opBuilder = new StringBuilder();
                    }
                    // Namespace declarations are removed from the joined text before it is
                    // returned.
                    RemoveXMLNameSpaceDeclarations(ref opBuilder);
                    SPOutputXML = opBuilder.ToString();                    
                }

                catch
                {
                    throw;
                }
                finally
                {
                    //Close the SQL reader object.
                    if (XMLReaderObj != null && XMLReaderObj.ReadState != System.Xml.ReadState.Closed)
                        XMLReaderObj.Close();
                }
                return opError;
            }
            catch (System.Exception excep)
            {
                opError = new OMError(OMErrorCodes.EXCEPTION,
                                         "Exception in ExecuteDynamicSQL",
                                         OMErrorObjectType.SEARCH,
                                         "",
                                         OMErrorType.EXCEPTION,
                                         excep, "");
                return opError;
            }
        }


        /// <summary>
        /// This method executes the stored procedure passed as input.
        /// </summary>
        /// <returns>OPError</returns>
        public override OMError ExecuteStoredProcedure(string StoredProcedureName, string ParameterCollectionXML, ref string ObjectCollectionXML)
        {
            // Runs a stored procedure on the instance's shared command, connection and
            // transaction. Parameters come from XML whose root holds PARAMETER nodes, each with
            // TYPE, NAME and VALUE. The first column of every result row is appended to
            // ObjectCollectionXML, so any value the caller passed in stays as a prefix. The
            // command's type is restored and its parameters cleared afterwards so the shared
            // command can be reused.
            OMError opError = null;

            try
            {

                XmlDocument xmlDoc = null;
                XmlNode nParameterCollectionNode = null;
                XmlNodeList nlParameters = null;
                string ParaType = null;
                string ParaName = null;
                System.Data.SqlTypes.SqlDateTime ParaDateValue;
                SqlParameter SPParameterObj = null;

                SqlDataReader MyReader = null;

                // The current command type is saved so the finally block can put it back after the
                // procedure runs.
                CommandType CurrCommandType = CommandObj.CommandType;

                CommandObj.CommandType = System.Data.CommandType.StoredProcedure;
                CommandObj.Connection = ConnectionObj;
                CommandObj.Transaction = TransactionObj;
                CommandObj.CommandText = StoredProcedureName;
                try
                {
                    if (!string.IsNullOrEmpty(ParameterCollectionXML))
                    {
                        //load the param list into Xmldoc
                        xmlDoc = new XmlDocument();
                        // With no resolver, external resources referenced by the parameter XML are
                        // not fetched while it loads.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.LoadXml(ParameterCollectionXML);
                        nParameterCollectionNode = xmlDoc.DocumentElement;

                        //select all the PARAMETER Node
                        nlParameters = nParameterCollectionNode.SelectNodes("PARAMETER");

                        foreach (XmlNode nParam in nlParameters)
                        {
                            // A PARAMETER node missing TYPE, NAME or VALUE causes a
                            // NullReferenceException, which the outer catch returns as an OMError.
                            ParaType = nParam.SelectSingleNode("TYPE").InnerText;
                            ParaName = nParam.SelectSingleNode("NAME").InnerText;

                            SPParameterObj = new SqlParameter();
                            SPParameterObj.ParameterName = ParaName;

                            // Type names are matched case-insensitively. DATETIME goes through
                            // ALCommon.XmlToDateTime, FLOAT becomes a double, and INTEGER and
                            // BIGINT both become Int64. Any other type, e.g. "VARCHAR", is sent as
                            // a string.
                            switch (ParaType.ToUpper())
                            {
                                case "DATETIME":
                                    ParaDateValue = new System.Data.SqlTypes.SqlDateTime(ALCommon.XmlToDateTime(nParam.SelectSingleNode("VALUE")));
                                    SPParameterObj.DbType = System.Data.DbType.DateTime;
                                    SPParameterObj.Value = ParaDateValue;
                                    break;

                                case "FLOAT":
                                    SPParameterObj.DbType = System.Data.DbType.Double;
                                    SPParameterObj.Value = Convert.ToDouble(nParam.SelectSingleNode("VALUE").InnerText);
                                    break;

                                case "INTEGER":
                                case "BIGINT":
                                    SPParameterObj.DbType = System.Data.DbType.Int64;
                                    SPParameterObj.Value = Convert.ToInt64(nParam.SelectSingleNode("VALUE").InnerText);
                                    break;

                                default:
                                    SPParameterObj.DbType = System.Data.DbType.String;
                                    SPParameterObj.Value = nParam.SelectSingleNode("VALUE").InnerText;
                                    break;
                            }

                            CommandObj.Parameters.Add(SPParameterObj);
                        }
                    }

                    //Execute the SP
                    MyReader = ((SqlCommand)CommandObj).ExecuteReader();

                    //Fetch the results into return value.
                    while (MyReader.Read())
                    {
                        // Each row's first column is concatenated as text, and a DBNull value adds
                        // nothing. This rebuilds one string from a result that arrives split over
                        // several rows.
                        ObjectCollectionXML = ObjectCollectionXML + MyReader[0];
                    }
                }
                catch (System.Exception excep)
                {
                    throw excep;
                }
                finally
                {
                    //Close the reader.
                    if (MyReader != null && !MyReader.IsClosed)
                    {
                        MyReader.Close();
                    }

                    // Restoring the type and clearing the parameters in finally leaves the shared
                    // command ready for the next call, even after a failure.
                    CommandObj.CommandType = CurrCommandType;
                    CommandObj.Parameters.Clear();
                }

                return opError;
            }
            catch (System.Exception excep)
            {
                opError = new OMError(OMErrorCodes.EXCEPTION,
                                         "Exception in ExecuteStoredProcedure",
                                         OMErrorObjectType.SEARCH,
                                         "",
                                         OMErrorType.EXCEPTION,
                                         excep, "");
                return opError;
            }
        }                 


        /// <summary>
        /// This method executes Dynamic SQL for paging
        /// </summary>
        /// <param name="SPOutputXML">SPOutputXML which contains the tagged xml</param>
        /// <returns>OPError if any error occurs else null</returns>
        public override OMError ExecutePagingDynamicSQL(string DynamicSQL, string ConnectionString, NSearchCommon NSearchCommonObj, ref string SPOutputXML)
        {
            // Runs a paging query and turns its XML output into plain XML. Doubled quotes are
            // undone first, then the FOR XML result is read into an XPathDocument and transformed
            // with PlainXML.xslt from the installation's Binaries folder. The result is finally
            // passed to ProcessPagingXML.
            StringBuilder SB_path = new StringBuilder();
            XmlDocument XMLDoc = null;
            OMError opError = null;
            XmlReader XMLReaderObj = null;
            try
            {
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    SB_path = new StringBuilder();
                    ALCommon.GetInstallationDir();
                    SB_path.AppendFormat("{0}", ALCommon.GetTenantXMLPath(TenantName));
                    XMLDoc = new XmlDocument();
                    XMLDoc.Load(SB_path.ToString());

                    if (XMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRINGFORSP") != null)
                        ConnectionString = ALCommon.Decrypt(XMLDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRINGFORSP").InnerText);
                }
                try
                {
                    using (var con = new SqlConnection(ConnectionString))
                    {
                        // The text arrives with single quotes doubled for a string literal, and it
                        // runs directly here, so they are undone first. For example, NAME = ''A''
                        // becomes NAME = 'A'.
                        using (var command = new SqlCommand(DynamicSQL.Replace("''", "'"), con))
                        {
                            con.Open();
                            // Like ExecuteDynamicSQL_Scalar, paging queries get 180 seconds.
                            command.CommandTimeout = 180;
                            XMLReaderObj = command.ExecuteXmlReader();
                            // XmlSpace.Preserve keeps whitespace nodes from the result, so the
                            // transform sees text content exactly as SQL Server returned it.
                            System.Xml.XPath.XPathDocument XMLSQLOutput = new System.Xml.XPath.XPathDocument(XMLReaderObj, XmlSpace.Preserve);

                            //Fetch the results into return value.
                            string InstallationDir = Path.Combine(ALCommon.GetInstallationDir(), "Binaries", "PlainXML.xslt");
                            System.Xml.Xsl.XslTransform TransformPagingXMLObj = new System.Xml.Xsl.XslTransform();
                            TransformPagingXMLObj.Load(InstallationDir);

                            StringWriter ObjStringWriter = new System.IO.StringWriter();

                            // A null argument list means the stylesheet receives no parameters,
                            // and all output is collected in the string writer.
                            TransformPagingXMLObj.Transform(XMLSQLOutput, null, ObjStringWriter);

                            SPOutputXML = ObjStringWriter.ToString();

                            ObjStringWriter.Close();
                            ObjStringWriter.Dispose();
                            ObjStringWriter = null;

                            // ProcessPagingXML works on the transformed string in place and sets
                            // the final SPOutputXML.
                            ProcessPagingXML(ref SPOutputXML);
                        }

                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    //Close the SQL reader object.
                    if (XMLReaderObj != null && XMLReaderObj.ReadState != System.Xml.ReadState.Closed)
                        XMLReaderObj.Close();
                }
                return opError;
            }
            catch (System.Exception excep)
            {
                opError = new OMError(OMErrorCodes.EXCEPTION,
                                         "Exception in ExecuteDynamicSQL",
                                         OMErrorObjectType.SEARCH,
                                         "",
                                         OMErrorType.EXCEPTION,
                                         excep, "");
                return opError;
            }
        }
        #endregion Methods
    }
}
