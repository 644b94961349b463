/*
 * Builds the SQL text for a hierarchy search: a key-selecting SELECT head, optionally wrapped for
 * ROW_NUMBER paging, plus WHERE fragments for date filters read from an XML filter node.
 * PrepareQuerys decides between a TOP-limited select, a plain DISTINCT select and a paged select
 * from the hierarchy's result size, paging flag, authorization flag and filter count, and it also
 * sets the shared PagingCountFromClause. PrepareDateFilter puts escaped date literals straight
 * into the SQL text. PrepareDateFilterEx produces the same shapes with placeholder names and
 * records each converted value and its placeholder on the FilterCollection, in matching order.
 */
using System;
using System.Text;
using System.Xml;

namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor:QueryProcessor  
    {
        /// <summary>
        /// Prepares the query to be executed 
        /// </summary>
        /// <param name="HierarchyObj">Hierachy object</param>
        /// <param name="Query">Query to be excuted</param>
        /// <returns>OMError</returns>
        private OMError PrepareQuerys(HierarchyObject HierarchyObj, ref string Query)
        {

            // Returns null on success and an OMError if building throws; the SQL goes out through
            // Query, and on failure Query keeps whatever value the caller passed in.
            OMError retObj = null;
            OMError readerObj = null;
            StringBuilder queryStrBuilder = new StringBuilder();
            string sortField = null;
            try
            {
                // A size of zero, or a positive size with paging, takes the DISTINCT or paged
                // paths; a positive size without paging, or a negative size, falls to the TOP
                // branch below.
                if ((HierarchyObj.m_MaxResultSize == 0) || ((HierarchyObj.m_MaxResultSize > 0) && (HierarchyObj.m_DoPaging)))
                {
                    
                    if (HierarchyObj.m_DoPaging)
                    {

                        // Both branches build the same count clause; the format string only uses
                        // placeholder {1}, so the key name passed as {0} does not appear in it.
                        if (m_NSearchCommonObj.IsAuthorizationRequired  == false)
                        {
                            PagingCountFromClause = string.Format(" FROM {1} AS TE ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName);
                           

                        }
                        else
                        {

                            PagingCountFromClause = string.Format(" FROM {1} AS TE ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName);
                           
                            

                        }

                    }


                // ROW_NUMBER paging is built only when authorization is not required and paging is
                // on; every other combination gets the plain DISTINCT key select at the outer
                // else.
                if ((m_NSearchCommonObj.IsAuthorizationRequired == false) && (HierarchyObj.m_DoPaging))
                {

                    // Paging is applied only when there is no filter combination or exactly one
                    // filter; several combined filters fall back to a plain DISTINCT select.
                    if ((string.IsNullOrEmpty(HierarchyObj.m_FilterCombination)) || (HierarchyObj.FilterCollectionList.Count == 1))
                    {
                     

                        // The paging sort field falls back to the primary key, so ROW_NUMBER
                        // always has something to order by.
                        if (!string.IsNullOrEmpty(HierarchyObj.m_PagingSortField))
                        {
                            sortField = HierarchyObj.m_PagingSortField;
                        }
                        else
                        {
                            sortField = HierarchyObj.m_PrimaryKeyName;
                        }

                        // Example with key ID, table T, order ASC and no paging sort field:
                        // "select ID from (SELECT DISTINCT(ID), ROW_NUMBER() OVER (ORDER BY ID
                        // ASC) AS ROWNUMBER FROM (select distinct(TE.ID) from T as TE ". With sort
                        // field Name the inner select becomes "distinct(TE.ID), TE.Name". Two
                        // parentheses stay open, so the text appended after this must close them.
                        if (HierarchyObj.SortSpecificationList.Count == 0)
                        {
                               // A paging sort field other than the key is selected by the inner
                               // query too, so that ROW_NUMBER can order by it.
                               queryStrBuilder.AppendFormat("select {0} from (SELECT DISTINCT({0}), ROW_NUMBER() OVER (ORDER BY {2} {3}) AS ROWNUMBER FROM (select distinct(TE.{0}){4} from {1} as TE ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName, sortField, HierarchyObj.m_PagingSortFieldOrder,
                                   sortField == HierarchyObj.m_PrimaryKeyName ? "" : ", TE." + sortField);
                      
                        }
                        else
                        {
                            string orderAndPageFetchQuery = null;
                            string sortFieds = null;
                            string psortField = null;
                            // GetSortFields fills the ORDER BY list for ROW_NUMBER (psortField)
                            // and the extra column text (orderAndPageFetchQuery), both built
                            // against the alias TE and the primary key.
                            GetSortFields(HierarchyObj.SortSpecificationList, "TE", HierarchyObj.m_PrimaryKeyName, ref orderAndPageFetchQuery,ref psortField,ref sortFieds );
                            // orderAndPageFetchQuery is placed twice, after ROWNUMBER in the
                            // middle select and after the key in the inner select, so the sort
                            // columns the inner query exposes are passed outward.
                            queryStrBuilder.AppendFormat("select {0} from (SELECT DISTINCT({0}), ROW_NUMBER() OVER (ORDER BY {2}) AS ROWNUMBER {3}  FROM (select distinct(TE.{0}) {3} from {1} as TE ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName,psortField, orderAndPageFetchQuery);

                        }

                        // Sets the count clause again for this path, with the same text as above,
                        // so the paged select and its count read from the same aliased table.
                        PagingCountFromClause = string.Format(" FROM {1} AS TE ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName);


                    }
                    else
                    {
                        // Combined filters get no row numbering, only the distinct keys.
                        queryStrBuilder.AppendFormat("SELECT DISTINCT(TE.{0}) FROM {1} AS TE ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName);
                    }
                 
               }
                else
                {

                    queryStrBuilder.AppendFormat("SELECT DISTINCT(TE.{0}) FROM {1} AS TE ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName);

                }


                }
                else
                {
                    // Caps the result at m_MaxResultSize rows, with no paging wrapper.
                    queryStrBuilder.AppendFormat("SELECT DISTINCT TOP {0} TE.{1} FROM {2} AS TE ", HierarchyObj.m_MaxResultSize, HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName);
              
                }

                // The query is assigned only after every branch has finished appending, so an
                // exception in the builder leaves Query untouched.
                Query = queryStrBuilder.ToString();
                // retObj is still null here, so a successful build returns null.
                readerObj = retObj;
              
            }
            catch (Exception e)
            {
                // Any exception during building is wrapped as a QueryBuildException error instead
                // of being rethrown.
                retObj = new OMError(OMErrorCodes.QueryBuildException, "Exception in PrepareQuerys", OMErrorObjectType.NSearch, "", OMErrorType.Exception, e, "");
                readerObj = retObj;
            }

            return (readerObj);

        }
        /// <summary>
        /// Filters the Date according to underlying DBMS
        /// </summary>
        /// <param name="FieldName">Specifies the field name</param>
        /// <param name="SearchOperator">Specifies the search operator for comparision</param>
        /// <param name="FilterNode">Specifies the filter node</param>
        /// <returns>StringBuilder</returns>
        public StringBuilder PrepareDateFilter(string FieldName, string SearchOperator, XmlNode FilterNode)
        {
            // Turns one date filter node into a WHERE fragment with the converted dates written
            // inline. When a time is not given, equality widens to the whole day and each bound is
            // moved to the start or end of the day to suit the operator. An operator not matched
            // by the switch returns an empty builder.
            XmlNode dayNode = null;
            XmlNode monthNode = null;
            XmlNode yearNode = null;
            XmlNode hourNode = null;
            XmlNode minuteNode = null;
            XmlNode secondNode = null;

            string firstDate = "";
            string secondDate = "";
            StringBuilder dateValueStr = new StringBuilder();
            StringBuilder whereClauseStr = new StringBuilder();

            // These XPaths pick the first matching DAY, MONTH and so on in document order under
            // any VALUE, so BETWEEN's first bound is whichever VALUE comes first. DAY, MONTH and
            // YEAR must exist, because LiteralText reads InnerText from the node it is given.
            dayNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/DAY");
            monthNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/MONTH");
            yearNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/YEAR");
            hourNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/HOUR");
            minuteNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/MINUTE");
            secondNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/SECOND");

            // Operator strings are matched exactly, including their leading space; only BETWEEN
            // has no space.
            switch (SearchOperator)
            {
                case " =":
                case " <>":
                    // The time is used only when HOUR, MINUTE and SECOND are all present; if any
                    // one is missing, the whole time is replaced by a day boundary.
                    if ((hourNode != null) && (minuteNode != null) && (secondNode != null))
                    {
                        // The literal is built as 'month/day/year h:m:s' inside single quotes and
                        // then passed to ConvertDate; the field order here must match what
                        // ConvertDate expects.
                        dateValueStr.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", LiteralText(monthNode), LiteralText(dayNode), LiteralText(yearNode), LiteralText(hourNode), LiteralText(minuteNode), LiteralText(secondNode));
                        firstDate = ConvertDate(dateValueStr.ToString());
                        whereClauseStr.AppendFormat(" {0} {1} {2}", FieldName, SearchOperator, firstDate);
                    }
                    else
                    {
                        // Date-only equality matches any moment of that day: the value must fall
                        // between 0:0:0 and 23:59:59, and <> becomes NOT BETWEEN the same two
                        // bounds.
                        dateValueStr.AppendFormat("'{0}/{1}/{2} 0:0:0'", LiteralText(monthNode), LiteralText(dayNode), LiteralText(yearNode));
                        firstDate = ConvertDate(dateValueStr.ToString());
                        
                        // The builder is cleared before reuse; without this the second literal
                        // would be appended to the first.
                        dateValueStr.Length = 0;
                        dateValueStr.AppendFormat("'{0}/{1}/{2} 23:59:59'", LiteralText(monthNode), LiteralText(dayNode), LiteralText(yearNode));
                        secondDate = ConvertDate(dateValueStr.ToString());
                        if (SearchOperator.Equals(" <>"))
                        {
                            whereClauseStr.AppendFormat(" {0} NOT BETWEEN {1} AND {2} ", FieldName, firstDate, secondDate);
                        }
                        else
                        {
                            whereClauseStr.AppendFormat(" {0} BETWEEN {1} AND {2} ", FieldName, firstDate, secondDate);
                        }


                    }
                    break;

                // Without a time, <= and > compare against 23:59:59. For example, "<= day D" then
                // keeps every time on D, and "> day D" starts at the next day.
                case " <=":
                case " >":
                    if ((hourNode != null) && (minuteNode != null) && (secondNode != null))
                    {
                        dateValueStr.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", LiteralText(monthNode), LiteralText(dayNode), LiteralText(yearNode), LiteralText(hourNode), LiteralText(minuteNode), LiteralText(secondNode));
                    }
                    else
                    {

                        dateValueStr.AppendFormat("'{0}/{1}/{2} 23:59:59'", LiteralText(monthNode), LiteralText(dayNode), LiteralText(yearNode));
                    }

                    firstDate = ConvertDate(dateValueStr.ToString());
                    whereClauseStr.AppendFormat(" {0} {1} {2}", FieldName, SearchOperator, firstDate);
                    break;

                // Without a time, >= and < compare against 0:0:0, so ">= day D" includes all of D
                // and "< day D" excludes all of it.
                case " >=":
                case " <":
                    if ((hourNode != null) && (minuteNode != null) && (secondNode != null))
                    {
                        dateValueStr.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", LiteralText(monthNode), LiteralText(dayNode), LiteralText(yearNode), LiteralText(hourNode), LiteralText(minuteNode), LiteralText(secondNode));
                    }
                    else
                    {
                        dateValueStr.AppendFormat("'{0}/{1}/{2} 0:0:0'", LiteralText(monthNode), LiteralText(dayNode), LiteralText(yearNode));
                    }

                    firstDate = ConvertDate(dateValueStr.ToString());
                    whereClauseStr.AppendFormat(" {0} {1} {2}", FieldName, SearchOperator, firstDate);
                    break;

                // The lower bound defaults to the start of its day and the upper bound to the end
                // of its day, so both end days are fully included.
                case "BETWEEN":
                    if ((hourNode != null) && (minuteNode != null) && (secondNode != null))
                    {
                        dateValueStr.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", LiteralText(monthNode), LiteralText(dayNode), LiteralText(yearNode), LiteralText(hourNode), LiteralText(minuteNode), LiteralText(secondNode));
                    }
                    else
                    {

                        dateValueStr.AppendFormat("'{0}/{1}/{2} 0:0:0'", LiteralText(monthNode), LiteralText(dayNode), LiteralText(yearNode));
                    }
                    firstDate = ConvertDate(dateValueStr.ToString());

                    dateValueStr.Length = 0;
                    // The upper bound is read only from the VALUE whose Order attribute is '2';
                    // the node variables are overwritten, so the first bound must already be
                    // converted before this point.
                    dayNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/DAY");
                    monthNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/MONTH");
                    yearNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/YEAR");
                    hourNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/HOUR");
                    minuteNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/MINUTE");
                    secondNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/SECOND");
                    if ((hourNode != null) && (minuteNode != null) && (secondNode != null))
                    {
                        dateValueStr.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", LiteralText(monthNode), LiteralText(dayNode), LiteralText(yearNode), LiteralText(hourNode), LiteralText(minuteNode), LiteralText(secondNode));
                    }
                    else
                    {

                        dateValueStr.AppendFormat("'{0}/{1}/{2} 23:59:59'", LiteralText(monthNode), LiteralText(dayNode), LiteralText(yearNode));
                    }

                    secondDate = ConvertDate(dateValueStr.ToString());
                    whereClauseStr.AppendFormat(" {0} {1} {2} AND {3} ", FieldName, SearchOperator, firstDate, secondDate);
                    break;

                // IS and IS NOT skip date parsing and use the VALUE text directly.
                case " IS":
                case " IS NOT":
                    // The comparison is exact and case-sensitive, so only the text "NULL" is
                    // written bare; "null" is quoted like any other value.
                    if (FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE").InnerText != "NULL")
                    {
                        whereClauseStr.AppendFormat(" {0} {1} '{2}' ", FieldName, SearchOperator, LiteralText(FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE")));
                    }
                    else
                    {
                        // The bare NULL keeps the SQL form "IS NULL" or "IS NOT NULL", which a
                        // quoted 'NULL' string would not give.
                        whereClauseStr.AppendFormat(" {0} {1} {2} ", FieldName, SearchOperator, FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE").InnerText);
                    }
                    break;
            }
            return whereClauseStr;
        }

        private static string LiteralText(XmlNode node)
        {
            // Doubles every single quote so the value stays inside its quoted literal; for example
            // O'Neil becomes O''Neil. A null node throws here.
            return node.InnerText.Replace("'", "''");
        }

        /// <summary>
        /// Filters the Date according to underlying DBMS
        /// </summary>
        /// <param name="FieldName">Specifies the field name</param>
        /// <param name="SearchOperator">Specifies the search operator for comparision</param>
        /// <param name="FilterNode">Specifies the filter node</param>
        /// <returns>StringBuilder</returns>
        public StringBuilder PrepareDateFilterEx(FilterCollection TempFilterObj, string FieldName, string SearchOperator, XmlNode FilterNode)
        {
            // Produces the same WHERE shapes as PrepareDateFilter, but writes placeholder names in
            // place of dates. Each converted value is added to m_FieldValueParameterized and its
            // placeholder to m_ParameterizedVariables at the same position, so the two lists stay
            // index-aligned, and the field type is marked DATETIME. An unmatched operator reserves
            // no placeholders and leaves TempFilterObj unchanged.
            XmlNode dayNode = null;
            XmlNode monthNode = null;
            XmlNode yearNode = null;
            XmlNode hourNode = null;
            XmlNode minuteNode = null;
            XmlNode secondNode = null;

            string firstDateParamVariable;
            string secondDateParamVariable;

            string firstDate = "";
            string secondDate = "";
            StringBuilder dateValueStr = new StringBuilder();
            StringBuilder whereClauseStr = new StringBuilder();

            dayNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/DAY");
            monthNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/MONTH");
            yearNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/YEAR");
            hourNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/HOUR");
            minuteNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/MINUTE");
            secondNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE/SECOND");

            switch (SearchOperator)
            {
                case " =":
                case " <>":
                    if ((hourNode != null) && (minuteNode != null) && (secondNode != null))
                    {
                        // Each GetNextParameterizedVariable call supplies one placeholder name
                        // that appears in the SQL text; the matching value is added to the filter
                        // lists below.
                        firstDateParamVariable = GetNextParameterizedVariable();
                        // Node text is used without quote doubling, because it is converted into a
                        // parameter value rather than spliced into the SQL.
                        dateValueStr.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", monthNode.InnerText, dayNode.InnerText, yearNode.InnerText, hourNode.InnerText, minuteNode.InnerText, secondNode.InnerText);
                        firstDate = ConvertDate(dateValueStr.ToString());
                        whereClauseStr.AppendFormat(" {0} {1} {2} ", FieldName, SearchOperator, firstDateParamVariable);

                        TempFilterObj.m_FieldDataType = "DATETIME";
                        // Value and placeholder are added in the same order so that position N in
                        // one list pairs with position N in the other.
                        TempFilterObj.m_FieldValueParameterized.Add(firstDate);
                        TempFilterObj.m_ParameterizedVariables.Add(firstDateParamVariable);
                    }
                    else
                    {
                        // Two placeholders are taken for the whole-day range: the first for the
                        // 0:0:0 bound and the second for the 23:59:59 bound, and they are added to
                        // the lists in that same order.
                        firstDateParamVariable = GetNextParameterizedVariable();
                        secondDateParamVariable = GetNextParameterizedVariable();

                        dateValueStr.AppendFormat("'{0}/{1}/{2} 0:0:0'", monthNode.InnerText, dayNode.InnerText, yearNode.InnerText);
                        firstDate = ConvertDate(dateValueStr.ToString());

                        dateValueStr.Length = 0;
                        dateValueStr.AppendFormat("'{0}/{1}/{2} 23:59:59'", monthNode.InnerText, dayNode.InnerText, yearNode.InnerText);
                        secondDate = ConvertDate(dateValueStr.ToString());

                        if (SearchOperator.Equals(" <>"))
                        {
                            whereClauseStr.AppendFormat(" {0} NOT BETWEEN {1} AND {2} ", FieldName, firstDateParamVariable, secondDateParamVariable);
                        }
                        else
                        {
                            whereClauseStr.AppendFormat(" {0} BETWEEN {1} AND {2} ", FieldName, firstDateParamVariable, secondDateParamVariable);
                        }

                        TempFilterObj.m_FieldDataType = "DATETIME";
                        TempFilterObj.m_FieldValueParameterized.Add(firstDate);
                        TempFilterObj.m_FieldValueParameterized.Add(secondDate);
                        TempFilterObj.m_ParameterizedVariables.Add(firstDateParamVariable);
                        TempFilterObj.m_ParameterizedVariables.Add(secondDateParamVariable);
                    }
                    break;

                case " <=":
                case " >":
                    // The placeholder is reserved before the literal is built; this does not
                    // change the result, since only the name is used here.
                    firstDateParamVariable = GetNextParameterizedVariable();
                    if ((hourNode != null) && (minuteNode != null) && (secondNode != null))
                    {
                        dateValueStr.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", monthNode.InnerText, dayNode.InnerText, yearNode.InnerText, hourNode.InnerText, minuteNode.InnerText, secondNode.InnerText);
                    }
                    else
                    {

                        dateValueStr.AppendFormat("'{0}/{1}/{2} 23:59:59'", monthNode.InnerText, dayNode.InnerText, yearNode.InnerText);
                    }

                    firstDate = ConvertDate(dateValueStr.ToString());
                    whereClauseStr.AppendFormat(" {0} {1} {2} ", FieldName, SearchOperator, firstDateParamVariable);

                    TempFilterObj.m_FieldDataType = "DATETIME";
                    TempFilterObj.m_FieldValueParameterized.Add(firstDate);
                    TempFilterObj.m_ParameterizedVariables.Add(firstDateParamVariable);
                    break;

                case " >=":
                case " <":
                    firstDateParamVariable = GetNextParameterizedVariable();
                    if ((hourNode != null) && (minuteNode != null) && (secondNode != null))
                    {
                        dateValueStr.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", monthNode.InnerText, dayNode.InnerText, yearNode.InnerText, hourNode.InnerText, minuteNode.InnerText, secondNode.InnerText);
                    }
                    else
                    {
                        dateValueStr.AppendFormat("'{0}/{1}/{2} 0:0:0'", monthNode.InnerText, dayNode.InnerText, yearNode.InnerText);
                    }

                    firstDate = ConvertDate(dateValueStr.ToString());
                    whereClauseStr.AppendFormat(" {0} {1} {2} ", FieldName, SearchOperator, firstDateParamVariable);

                    TempFilterObj.m_FieldDataType = "DATETIME";
                    TempFilterObj.m_FieldValueParameterized.Add(firstDate);
                    TempFilterObj.m_ParameterizedVariables.Add(firstDateParamVariable);
                    break;

                case "BETWEEN":
                    // Both placeholders are reserved up front, first for the lower bound and
                    // second for the upper, matching the order of the values added at the end of
                    // this case.
                    firstDateParamVariable = GetNextParameterizedVariable();
                    secondDateParamVariable = GetNextParameterizedVariable();
                    if ((hourNode != null) && (minuteNode != null) && (secondNode != null))
                    {
                        dateValueStr.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", monthNode.InnerText, dayNode.InnerText, yearNode.InnerText, hourNode.InnerText, minuteNode.InnerText, secondNode.InnerText);
                    }
                    else
                    {

                        dateValueStr.AppendFormat("'{0}/{1}/{2} 0:0:0'", monthNode.InnerText, dayNode.InnerText, yearNode.InnerText);
                    }
                    firstDate = ConvertDate(dateValueStr.ToString());

                    dateValueStr.Length = 0;
                    dayNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/DAY");
                    monthNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/MONTH");
                    yearNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/YEAR");
                    hourNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/HOUR");
                    minuteNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/MINUTE");
                    secondNode = FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']/SECOND");
                    if ((hourNode != null) && (minuteNode != null) && (secondNode != null))
                    {
                        dateValueStr.AppendFormat("'{0}/{1}/{2} {3}:{4}:{5}'", monthNode.InnerText, dayNode.InnerText, yearNode.InnerText, hourNode.InnerText, minuteNode.InnerText, secondNode.InnerText);
                    }
                    else
                    {

                        dateValueStr.AppendFormat("'{0}/{1}/{2} 23:59:59'", monthNode.InnerText, dayNode.InnerText, yearNode.InnerText);
                    }

                    secondDate = ConvertDate(dateValueStr.ToString());
                    // Gives " F BETWEEN p1 AND p2 ", where p1 and p2 are bound to the lower and
                    // upper converted dates.
                    whereClauseStr.AppendFormat(" {0} {1} {2} AND {3} ", FieldName, SearchOperator, firstDateParamVariable, secondDateParamVariable);

                    TempFilterObj.m_FieldDataType = "DATETIME";
                    TempFilterObj.m_FieldValueParameterized.Add(firstDate);
                    TempFilterObj.m_FieldValueParameterized.Add(secondDate);
                    TempFilterObj.m_ParameterizedVariables.Add(firstDateParamVariable);
                    TempFilterObj.m_ParameterizedVariables.Add(secondDateParamVariable);
                    break;

                case " IS":
                case " IS NOT":
                    // A non-NULL value becomes one parameter holding the raw VALUE text; unlike
                    // the other cases, it is not passed through ConvertDate.
                    if (FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE").InnerText != "NULL")
                    {
                        firstDateParamVariable = GetNextParameterizedVariable();
                        whereClauseStr.AppendFormat(" {0} {1} {2} ", FieldName, SearchOperator, firstDateParamVariable);

                        TempFilterObj.m_FieldDataType = "DATETIME";
                        TempFilterObj.m_FieldValueParameterized.Add(FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE").InnerText);
                        TempFilterObj.m_ParameterizedVariables.Add(firstDateParamVariable);
                    }
                    else
                    {
                        // For NULL, the text is written directly and no parameter is recorded, so
                        // the filter lists gain nothing in this case.
                        whereClauseStr.AppendFormat(" {0} {1} {2} ", FieldName, SearchOperator, FilterNode.SelectSingleNode("EXPRESSIONVALUE/VALUE").InnerText);
                    }
                    break;
            }
            return whereClauseStr;
        }
    }
}
