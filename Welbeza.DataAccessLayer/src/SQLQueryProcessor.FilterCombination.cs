/*
 * Turns a hierarchy object's filter combination into T-SQL appended to the caller's StringBuilder.
 * A combination is a formula of filter numbers joined by AND/OR with parentheses, such as "1 AND
 * (2 OR 3)". The formula is checked, rewritten by ParseFilterCombination, then scanned one
 * character at a time: each number becomes a table variable through PrepareTableVariable, and a
 * stack of table names, operators and "(" markers folds pairs together through
 * CombineTableVariable as soon as an operator's right operand is complete. The one remaining table
 * variable then feeds an INSERT INTO @TEOBJECT that is paged or capped with TOP, or, for a child
 * object, goes to CombineTEWithRE.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using Microsoft.Data.SqlXml;
using System.Collections.Generic;

namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor : QueryProcessor
    {
        /// <summary>
        /// Returns null on success and an OMError otherwise; WhereClause may already hold partial
        /// SQL when an error is returned, since text is appended as the scan proceeds. Any
        /// exception thrown inside, such as a null m_FilterCombination, an index past the end of
        /// the string or a pop from an empty stack, becomes a system-type OMError in the catch at
        /// the end.
        /// </summary>
        private OMError PrepareQueryFromFilterCombination(HierarchyObject HierarchyObj, ref System.Text.StringBuilder WhereClause)
        {
            OMError rError = null;
            OMError tmpError = null;

            string strFilterComb = null;
            System.Text.StringBuilder strWhereClauseWithoutTE = null;           
            string strTeObject = null;       
                 
            // Set right after an AND or OR is pushed, so the next complete number is combined with
            // the operand below that operator instead of just being pushed; cleared by '(' and ')'
            // so a number that opens a group waits for its own operator.
            bool bUseOperationStack = false;   
            bool bValidComb = false;           
            // Set after any combination made in the number branch, whether AND or OR; it stays
            // false for a single filter such as "1" or "(1)", and that decides whether the first
            // table variable's query is appended near the end.
            bool bUsesAND = false;
            int i = 0;
            int j = 0;
            
            // Holds table-variable names, "(" markers and the operator text; both combine steps
            // pop the operator first and then expect its left operand directly beneath it.
            Stack<string> OperationStack = null;
            string SubString = null;
            string PostFixExp = null;               
            string TableName = null;
            char CurrentSymbol = new char();
            // Filled by PrepareTableVariable with an entry for each number met and passed to every
            // CombineTableVariable call; entry 0 supplies the query used when nothing was
            // combined.
            List<TableVariableCollection> TableVariableCollectionWithQueries = null;        
            string strFilterComb1 = null;

            
            try
            {       
                strFilterComb = HierarchyObj.m_FilterCombination;

                // A null combination throws on Length and ends in the catch; an empty one returns
                // this error.
                if (strFilterComb.Length == 0)
                {
                    rError = new OMError(OMErrorCodes.OMEC_DAL_FILTER_COMBINATION_IS_EMPTY,
                                        "Filter Combination is Empty", OMErrorObjectType.OMEOT_NSEARCH, "NSearch",
                                        OMErrorType.OMET_COMMON, null, null);

                    return rError;
                }

                bValidComb = ValidateFilterCombination(strFilterComb);
                // The invalid case reuses the EMPTY error code and differs only in its message.
                if (bValidComb == false)
                {
                    rError = new OMError(OMErrorCodes.OMEC_DAL_FILTER_COMBINATION_IS_EMPTY,
                                        "Filter Combination is Invalid", OMErrorObjectType.OMEOT_NSEARCH, "NSearch",
                                        OMErrorType.OMET_COMMON, null, null);
                    return rError;
                }

                tmpError = ParseFilterCombination(strFilterComb, ref strFilterComb1);
                if (tmpError != null)
                    return tmpError;
                // The scan below runs on the rewritten string returned through strFilterComb1, not
                // on m_FilterCombination itself.
                strFilterComb = strFilterComb1;
                // Separates the generated SQL from whatever the caller already placed in
                // WhereClause.
                WhereClause.Append(" ");
                OperationStack = new Stack<string>();
                bUseOperationStack = false;
                TableVariableCollectionWithQueries = new List<TableVariableCollection>();
                // i is also advanced inside the body: by two after AND, by one after OR, and once
                // for each extra digit of a number, so each token is read once.
                for (i = 0; i < strFilterComb.Length; i++)
                {
                    CurrentSymbol = strFilterComb[i];

                    switch (CurrentSymbol)
                    {
                        // Clears bUseOperationStack so the group's first number is pushed rather
                        // than combined with the operator outside the group.
                        case '(':
                            OperationStack.Push(CurrentSymbol.ToString());
                            bUseOperationStack = false;
                            break;

                        case ')':
                            string strParam1 = null;
                            string strParam2 = null;
                            string strLogicalOperator = null;

                            // The group's result is expected on top with its "(" just below it;
                            // the second pop discards that marker. For "(1 OR 2)" the stack here
                            // is ["(", T] with T the combined table, and it becomes [T].
                            SubString = OperationStack.Pop();
                            OperationStack.Pop();

                            // If the group stood alone or inside another group, its result is
                            // pushed back to serve as an operand later; otherwise an operator and
                            // its left operand wait below, and the group is the right operand.
                            if (OperationStack.Count == 0)
                                OperationStack.Push(SubString);
                            else if (OperationStack.Peek().Equals("("))
                                OperationStack.Push(SubString);
                            else
                            {
                                // strParam1 receives the operator, strParam2 the left operand and
                                // strLogicalOperator the group as right operand, the same order as
                                // in the number branch. In "1 AND (2 OR 3)", closing the group
                                // pops AND and the table for 1 and combines them with the table
                                // for 2 OR 3.
                                strParam1 = OperationStack.Pop();
                                strParam2 = OperationStack.Pop();
                                strLogicalOperator = SubString;

                                PostFixExp = "";

                                tmpError = CombineTableVariable(strParam1, strParam2, strLogicalOperator, TableVariableCollectionWithQueries, ref WhereClause, ref PostFixExp);

                                if (tmpError != null)
                                    return tmpError;

                                OperationStack.Push(PostFixExp);
                            }

                            bUseOperationStack = false;
                            break;

                        // Reads three characters and treats them as an operator only if they spell
                        // AND in any case; with fewer than two characters after this one the index
                        // throws and the catch reports it. Anything else is passed over by
                        // continue, which moves to the next character.
                        case 'A':
                        case 'a':
                            SubString = "";
                            SubString = CurrentSymbol.ToString() + strFilterComb[i + 1].ToString() + strFilterComb[i + 2].ToString();

                            if (SubString.ToUpper().CompareTo("AND") == 0)
                            {
                                i = i + 2;
                                OperationStack.Push(SubString);
                                bUseOperationStack = true;
                            }
                            else
                                continue;
                            break;

                        // Same as the AND case over two characters; i advances by one so the
                        // loop's own increment lands after the R.
                        case 'O':
                        case 'o':
                            SubString = "";
                            SubString = CurrentSymbol.ToString() + strFilterComb[i + 1].ToString();

                            if (SubString.ToUpper().CompareTo("OR") == 0)
                            {
                                i = i + 1; 
                                OperationStack.Push(SubString);
                                bUseOperationStack = true;
                            }
                            else
                                continue;
                            break;

                        default:
                            strParam1 = null;
                            strParam2 = null;
                            strLogicalOperator = null;

                            // Characters that are not digits, such as spaces, fall through and are
                            // ignored. A number of any length names one filter: the inner loop
                            // collects further digits and advances i with each, so the outer loop
                            // resumes after the last digit. The ')' or space that ends the number
                            // is not consumed; the next outer pass handles it, which is how a ')'
                            // right after a number still closes its group.
                            if (strFilterComb[i] >= '0' && strFilterComb[i] <= '9')
                            {                                
                                SubString = CurrentSymbol.ToString();

                                //step forward till a space or a bracket is met and concatenate them to  make the substring Eg  12 (&&) 3
                                for (j = i + 1; j < strFilterComb.Length; j++)
                                {
                                    CurrentSymbol = strFilterComb[j];

                                    if (CurrentSymbol >= '0' && CurrentSymbol <= '9')
                                    {
                                        SubString = SubString + CurrentSymbol.ToString();
                                        i++;
                                    }
                                    else if (CurrentSymbol == ')' || CurrentSymbol == ' ')
                                    {
                                        // Turns the filter number into a table variable, adds it
                                        // to the collection and returns its name in TableName.
                                        tmpError = PrepareTableVariable(SubString, HierarchyObj, TableVariableCollectionWithQueries, ref TableName);

                                        if (tmpError != null)
                                            return tmpError;

                                        // An operator was just pushed, so this number is its right
                                        // operand: the operator and the left operand beneath it
                                        // are popped and the three are replaced by the combined
                                        // table. For "1 OR 2)" the stack [T1, OR] becomes a single
                                        // table name before the ')' is read.
                                        if (bUseOperationStack)
                                        {
                                            strParam1 = OperationStack.Pop();
                                            strParam2 = OperationStack.Pop();
                                            strLogicalOperator = TableName;

                                            // Cleared so TableName can receive the combined
                                            // table's name from CombineTableVariable by ref.
                                            TableName = "";

                                            tmpError = CombineTableVariable(strParam1, strParam2, strLogicalOperator, TableVariableCollectionWithQueries, ref WhereClause, ref TableName);

                                            if (tmpError != null)
                                                return tmpError;

                                            OperationStack.Push(TableName);
                                            bUseOperationStack = false;
                                            bUsesAND = true;
                                            break; // break out of for j loop
                                        }

                                        // No operator is pending (first number overall or first in
                                        // a group), so the table is pushed to wait for one.
                                        OperationStack.Push(TableName);
                                        break; // break out of for j loop
                                    }
                                }

                                // j reaches the length only when no ')' or space followed the
                                // number, i.e. the number ends the string, like the 3 in "12 AND
                                // 3"; a break in the inner loop leaves j smaller, so a number
                                // handled there is not handled again here.
                                if (j == strFilterComb.Length)
                                {
                                    // string ends without closing brcket and space after the number, this can occur if the first operation in the formula is OR or AND
                                    tmpError = PrepareTableVariable(SubString, HierarchyObj, TableVariableCollectionWithQueries, ref TableName);

                                    if (tmpError != null)
                                        return tmpError;

                                    // Same pop-and-combine step as in the inner loop, for a final
                                    // number that completes an AND or OR.
                                    if (bUseOperationStack)
                                    {
                                        strParam1 = OperationStack.Pop();
                                        strParam2 = OperationStack.Pop();
                                        strLogicalOperator = TableName;

                                        tmpError = CombineTableVariable(strParam1, strParam2, strLogicalOperator, TableVariableCollectionWithQueries, ref WhereClause, ref TableName);

                                        if (tmpError != null)
                                            return tmpError;

                                        OperationStack.Push(TableName);
                                        bUseOperationStack = false;
                                        bUsesAND = true;
                                    }
                                    else
                                        OperationStack.Push(TableName);
                                }
                            }

                            break;
                    }
                }

                // After a well-formed formula the stack holds one entry, the table variable with
                // the final result; strTeObject is that name without '@' and serves as its alias
                // in the SQL below, so @X is aliased X.
                TableName = OperationStack.Pop();
                strTeObject = TableName;
                strTeObject = strTeObject.Replace("@", "");

                // A zero m_ParentID takes the top-level path that fills @TEOBJECT; any other value
                // hands the result alias to CombineTEWithRE.
                if (HierarchyObj.m_ParentID == 0)
                {
                    // With a single filter nothing was combined, so the first table variable's
                    // query is appended here; when something was combined this append is skipped.
                    if (bUsesAND == false)
                    {
                        WhereClause.Append(" ");
                        WhereClause.Append(TableVariableCollectionWithQueries[0].m_Query);
                    }

                    WhereClause.Append(" ");

              

                    // Paging wraps the result in ROW_NUMBER and keeps only rows StartNumber
                    // through EndNumber as returned by GetPagingRecordNumbers.
                    if (HierarchyObj.m_DoPaging == true)
                    {
                        int StartNumber = 0;
                        int EndNumber = 0;

                        GetPagingRecordNumbers(HierarchyObj.m_PageNumber, HierarchyObj.m_RecordsPerPage,
                                                out StartNumber, out EndNumber);

                        string strSortField = null;
                        // Falls back to the primary key column when no paging sort field is set.
                        if (!string.IsNullOrEmpty(HierarchyObj.m_PagingSortField))
                        {
                            strSortField = HierarchyObj.m_PagingSortField;
                        }
                        else
                        {
                            strSortField = HierarchyObj.m_PrimaryKeyName;                         
                        }

                        // When authorization is required this paging block is bypassed and the
                        // else branch writes the plain DISTINCT/TOP insert instead, with no row
                        // numbers.
                        if (m_NSearchCommonObj.IsAuthorizationRequired == false)
                        {
                   
                            string strSelect = null;
                            string strOrderBy = null;
                            string strGroupBy = null;   
                     
                         
                            // Builds, from SortSpecificationList and the <table>_ALIAS alias, the
                            // extra select columns, the ORDER BY list and the list that the first
                            // branch puts inside ROW_NUMBER.
                            GetSortFields(HierarchyObj.SortSpecificationList, HierarchyObj.m_TableName + "_ALIAS",
                                        HierarchyObj.m_PrimaryKeyName, ref strSelect, ref strOrderBy, ref strGroupBy);
                                    
                            WhereClause.Append("INSERT INTO @TEOBJECT (FILTEREDOBJID)  ");

                           
                            if (string.IsNullOrEmpty(HierarchyObj.m_FilterCombination))
                            {
                                //Filter combination is empty means all objects are selected. For optimisation, apply paging to the master table only
                                WhereClause.Append(" SELECT FILTEREDOBJID FROM ( ");                              
                                WhereClause.AppendFormat("SELECT DISTINCT  ");

                                // Without sort specifications rows are numbered by FILTEREDOBJID
                                // in m_PagingSortFieldOrder; with them, by strGroupBy, and the
                                // strSelect columns are added to the select list.
                                if (HierarchyObj.SortSpecificationList.Count == 0)
                                {
                                    WhereClause.AppendFormat("{1}.FILTEREDOBJID, ROW_NUMBER() OVER (ORDER BY {1}.FILTEREDOBJID {3}) AS ROWNUMBER FROM {0} {1} ",
                                             TableName, strTeObject, strSortField, HierarchyObj.m_PagingSortFieldOrder);
                                }
                                else
                                {                                 
                                    WhereClause.AppendFormat("{1}.FILTEREDOBJID, ROW_NUMBER() OVER (ORDER BY ", TableName, strTeObject);
                                    WhereClause.Append(strGroupBy);
                                    WhereClause.Append( " ) AS ROWNUMBER");
                                    WhereClause.Append(strSelect);
                                    WhereClause.AppendFormat(" FROM {0} {1} ", TableName, strTeObject);                                   
                                }

                                // Joining the object's table on its primary key keeps only ids
                                // present there and exposes the _ALIAS columns named in the sort
                                // lists.
                                WhereClause.AppendFormat("INNER JOIN {0} {0}_ALIAS ", HierarchyObj.m_TableName);
                                WhereClause.AppendFormat("ON {0}.FILTEREDOBJID = {1}_ALIAS.{2} ",
                                                        strTeObject, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                                
                                // With a simple search string, ids are also restricted to those in
                                // @SSFILTEREDTABLE, a table variable the surrounding SQL batch has
                                // to declare.
                                if (!string.IsNullOrEmpty(HierarchyObj.m_SimpleSearchString))
                                {
                                    WhereClause.AppendFormat(" AND {0}.FILTEREDOBJID IN( SELECT SSOBJECTID from @SSFILTEREDTABLE)  ", strTeObject);
                                }
                                // Keeps only the window of row numbers; e.g. with StartNumber 11
                                // and EndNumber 20 the rows numbered 11 to 20 are inserted. When
                                // sort specifications exist, the outer ORDER BY applies strOrderBy
                                // again.
                                WhereClause.AppendFormat ( ") AS TEOBJECTWITHROWNUMBERS WHERE ROWNUMBER BETWEEN {0} AND {1}", StartNumber, EndNumber);
                                if (HierarchyObj.SortSpecificationList.Count != 0)
                                {
                                    WhereClause.Append(" order by ");                                   
                                    WhereClause.Append(strOrderBy);
                                    WhereClause.Append(" ");
                                }

                                // PagingCountFromClause gets the same FROM, join and simple-search
                                // restriction as the paged query, but without row numbers or the
                                // page window.
                                System.Text.StringBuilder SbPagingCountFromClause = new System.Text.StringBuilder(200);
                                SbPagingCountFromClause.AppendFormat(" FROM {0} {1}  ", TableName, strTeObject);
                                SbPagingCountFromClause.AppendFormat("INNER JOIN {0} {0}_ALIAS ", HierarchyObj.m_TableName);
                                SbPagingCountFromClause.AppendFormat("ON {0}.FILTEREDOBJID = {1}_ALIAS.{2} ",
                                                        strTeObject, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);

                                if (!string.IsNullOrEmpty(HierarchyObj.m_SimpleSearchString))
                                {
                                    SbPagingCountFromClause.AppendFormat(" AND {0}.FILTEREDOBJID IN( SELECT SSOBJECTID from @SSFILTEREDTABLE)  ", strTeObject);
                                }
                                PagingCountFromClause = SbPagingCountFromClause.ToString();
                                SbPagingCountFromClause.Remove(0, SbPagingCountFromClause.Length);
                                SbPagingCountFromClause = null; 
                            }
                            else
                            {
                                // Here DISTINCT runs in the innermost query and ROW_NUMBER in the
                                // query around it, so duplicate ids from the join are removed
                                // before numbering and each id takes one row number.
                                WhereClause.Append(" SELECT FILTEREDOBJID FROM ( SELECT FILTEREDOBJID ");

                                if (HierarchyObj.SortSpecificationList.Count == 0)
                                {
                                    // Without sort specifications the numbering order is fixed to
                                    // FILTEREDOBJID descending.
                                    WhereClause.Append(", ROW_NUMBER() OVER (ORDER BY  FILTEREDOBJID DESC ) AS ROWNUMBER FROM (   ");
                                    WhereClause.AppendFormat(" SELECT DISTINCT {1}.FILTEREDOBJID FROM {0} {1} ",
                                                    TableName, strTeObject, strSortField, HierarchyObj.m_PagingSortFieldOrder);
                                }
                                else
                                {
                                    // With sort specifications the strSelect columns are carried
                                    // in both the inner DISTINCT and the numbering query, and
                                    // ROW_NUMBER orders by strOrderBy.
                                    WhereClause.Append(", ROW_NUMBER() OVER (ORDER BY ");
                                    WhereClause.Append(strOrderBy);
                                    WhereClause.Append(" ) AS ROWNUMBER");
                                    WhereClause.Append(strSelect);

                                    WhereClause.AppendFormat(" from (select distinct {0}.FILTEREDOBJID {1} ", strTeObject, strSelect);
                                    WhereClause.AppendFormat(" FROM {0} {1} ", TableName, strTeObject);
                                }               

                                WhereClause.AppendFormat("INNER JOIN {0} {0}_ALIAS ", HierarchyObj.m_TableName);
                                WhereClause.AppendFormat("ON {0}.FILTEREDOBJID = {1}_ALIAS.{2} ",
                                                        strTeObject, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                                if (!string.IsNullOrEmpty(HierarchyObj.m_SimpleSearchString))
                                {
                                    WhereClause.AppendFormat(" AND {0}.FILTEREDOBJID IN( SELECT SSOBJECTID from @SSFILTEREDTABLE)  ", strTeObject);
                                }
                                // Both derived tables take the alias TEOBJECTWITHROWNUMBERS; the
                                // outer filter keeps StartNumber through EndNumber.
                                WhereClause.AppendFormat(") AS TEOBJECTWITHROWNUMBERS) AS TEOBJECTWITHROWNUMBERS WHERE ROWNUMBER BETWEEN {0} AND {1}", 
                                                        StartNumber, EndNumber);

                                if (HierarchyObj.SortSpecificationList.Count != 0)
                                {
                                    WhereClause.Append(" order by ");                                   
                                    WhereClause.Append(strOrderBy);
                                    WhereClause.Append(" ");
                                }

                                // Stores the unpaged FROM clause the same way as the other branch.
                                System.Text.StringBuilder SbPagingCountFromClause = new System.Text.StringBuilder(200);
                                SbPagingCountFromClause.AppendFormat(" FROM {0} {1}  ", TableName, strTeObject);
                                SbPagingCountFromClause.AppendFormat("INNER JOIN {0} {0}_ALIAS ", HierarchyObj.m_TableName);
                                SbPagingCountFromClause.AppendFormat("ON {0}.FILTEREDOBJID = {1}_ALIAS.{2} ",
                                                        strTeObject, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                                if (!string.IsNullOrEmpty(HierarchyObj.m_SimpleSearchString))
                                {
                                    SbPagingCountFromClause.AppendFormat(" AND {0}.FILTEREDOBJID IN( SELECT SSOBJECTID from @SSFILTEREDTABLE)  ", strTeObject);
                                }
                                PagingCountFromClause = SbPagingCountFromClause.ToString();
                                SbPagingCountFromClause.Remove(0, SbPagingCountFromClause.Length);
                                SbPagingCountFromClause = null;
                            }
                        }
                        else
                        {                            
                            // Unpaged insert of every distinct id, capped by TOP when
                            // m_MaxResultSize is non-zero: 100 gives "SELECT DISTINCT TOP 100 ",
                            // and 0 gives no cap.
                            WhereClause.AppendFormat("INSERT INTO @TEOBJECT (FILTEREDOBJID) ");
                            WhereClause.AppendFormat("SELECT DISTINCT {0} ", HierarchyObj.m_MaxResultSize != 0 ? "TOP " + HierarchyObj.m_MaxResultSize.ToString() : "");                          
                            WhereClause.AppendFormat("{1}.FILTEREDOBJID FROM {0} {1} ", TableName, strTeObject);
                            WhereClause.AppendFormat("INNER JOIN {0} {0}_ALIAS ", HierarchyObj.m_TableName);
                            WhereClause.AppendFormat("ON {0}.FILTEREDOBJID = {1}_ALIAS.{2} ",
                                                        strTeObject, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                            if (!string.IsNullOrEmpty(HierarchyObj.m_SimpleSearchString))
                            {
                                WhereClause.AppendFormat(" AND {0}.FILTEREDOBJID IN( SELECT SSOBJECTID from @SSFILTEREDTABLE)  ", strTeObject);
                            }
                        }
                    }
                    else
                    {
                        // Same unpaged insert as above, used when m_DoPaging is false.
                        WhereClause.AppendFormat("INSERT INTO @TEOBJECT (FILTEREDOBJID) ");
                        WhereClause.AppendFormat("SELECT DISTINCT {0} ", HierarchyObj.m_MaxResultSize != 0 ? "TOP " + HierarchyObj.m_MaxResultSize.ToString() : "");                     
                        WhereClause.AppendFormat("{1}.FILTEREDOBJID FROM {0} {1} ", TableName, strTeObject);
                        WhereClause.AppendFormat("INNER JOIN {0} {0}_ALIAS ", HierarchyObj.m_TableName);
                        WhereClause.AppendFormat("ON {0}.FILTEREDOBJID = {1}_ALIAS.{2} ",
                                                strTeObject, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                        if (!string.IsNullOrEmpty(HierarchyObj.m_SimpleSearchString))
                        {
                            WhereClause.AppendFormat(" AND {0}.FILTEREDOBJID IN( SELECT SSOBJECTID from @SSFILTEREDTABLE)  ", strTeObject);
                        }
                    }
                }
                else
                {
                    // For a child object, CombineTEWithRE builds the SQL from the result alias and
                    // returns it through strWhereClauseWithoutTE, which is appended after a space;
                    // the single-filter query append above is not done on this path.
                    strWhereClauseWithoutTE = null;

                    tmpError = CombineTEWithRE(HierarchyObj, strTeObject, ref strWhereClauseWithoutTE);

                    if (tmpError != null)
                        return tmpError;

                    WhereClause.AppendFormat(" {0}", strWhereClauseWithoutTE.ToString());
                }
            }
            catch (System.Exception exc)
            {
                // Each exception becomes an OMError of type OMET_SYSTEM carrying the exception,
                // under the same error code as the empty case.
                rError = new OMError(OMErrorCodes.OMEC_DAL_FILTER_COMBINATION_IS_EMPTY,
                                    "Exception in PrepareQueryFromFilterCombination", OMErrorObjectType.OMEOT_NSEARCH, "",
                                    OMErrorType.OMET_SYSTEM, exc, "");

                return rError;
            }

            // Null tells the caller the SQL in WhereClause is complete.
            return null; 
        }
    }
}
