/*
 * Builds the SQL WHERE fragment for one filter criterion, plus helpers for XPath quoting, parent
 * hierarchy lookup, id-list parsing and binder and file field lists. GetFilterString finds the
 * field's FIELDTYPE in the object-type schema XML and maps the operator. It then runs one branch
 * per type, which writes text into the caller's FilterClause and records each bound value, its
 * variable name and a SQL type on the filter object. The value list and the variable list are
 * filled in step, so each value lines up with the variable at the same index. GetFilterString and
 * two of the helpers report failures as an OMError instead of throwing, and a null return means
 * success. GetParentHierarchyObject reads, and GetBinderandFileFields fills, lists held in
 * m_NSearchCommonObj.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Xml;
using System.Collections.Generic;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// This is responsible for generating SQL Query.
    /// </summary>
    public partial class SQLQueryProcessor : QueryProcessor
    {
        /// <summary>
        /// This function returns a filter string for all the criteria.
        /// </summary>
        /// <param name="TableAliasName">Alias name for the table.</param>
        /// <param name="FilterObj">Filter object containing the criteria against which the filter string is to be built.</param>
        /// <param name="FilterClause">Contains the Filter string for the criteria specified.</param>
        /// <param name="ObjectTypeNode">XMLNode for the base node where that object's schema resides.</param>
        /// <returns>None</returns>
        /// <exception cref="Raises an exception if errors during execution.</exception>	
        public override OMError GetFilterString(string TableAliasName, FilterCollection TempFilterObj, ref System.Text.StringBuilder FilterClause, ref XmlNode ObjectTypeNode,bool IsINToBeOptimized)
        {
            // The method works in three stages: look up the field's type in the schema, clear
            // FilterClause, then run one type branch that writes SQL text and records parameters.
            // The filter object is both input and output: m_FieldValueParameterized and
            // m_ParameterizedVariables receive value and variable pairs in matching order,
            // m_FieldDataType receives one SQL type for them, and some branches also set
            // m_IsINOptimized or rewrite m_FieldName.
            XmlNode objFieldtype = default(XmlNode);
            string strFieldType = null;
            XmlNode objPrimaryKeyNode = default(XmlNode);
            bool boolIsPrimaryKeyField = false;
            OMError objOMError = null;
            OMError objOMException = null;
            string strOperator = null;
            string strStringFieldVal=null;
            string strExpressionType=null;
            long ulBigIntFieldVal=0;
            long ulIntFieldVal = 0;
            decimal bigIntDesVal = 0;
            decimal intDesVal = 0;
            double fltFloatFieldVal=0;
            double fltFieldVal = 0;
            XmlNode xmlExpNode = null;
            XmlNode xmlExpValNode = null;
            XmlNode xmlExpTypeNode = null;
            decimal decCurVal = 0;
            decimal decCurAmt1 = 0;
            decimal decCurAmt2 = 0;
            string strVariable;
            string strVariable1;

            XmlNode objIsFieldMultiSelect = null;
            string tokenWithoutEscapedQuotes;
            string inclauses;
            IList<int> commasintokenlist;
            string[] tokenlist;
            // TokenIndex, iterator and counter serve the text IN branch; startindex starts at 2 to
            // skip the two quote characters that open the quoted value.
            int TokenIndex=0;
            string inputstring;
            string strRegX, strInputStringRegx;
            int iterator=0,counter=0;
            int startindex=2;
            try
            {

                // The field name is quoted by ToXPathStringLiteral so a name holding apostrophes
                // still forms a valid XPath; a field absent from FIELDCOLLECTION ends the call
                // with a Not Found error before FilterClause is touched.
                objFieldtype = ObjectTypeNode.SelectSingleNode("FIELDCOLLECTION/FIELD[FIELDNAME/text() = " + ToXPathStringLiteral(TempFilterObj.m_FieldName) + "]/FIELDTYPE");
                if (objFieldtype == null)
                {
                    objOMError = new OMError(OMErrorCodes.CORE_PARAM_EXCEPTION, "FieldName " + TempFilterObj.m_FieldName + " Not Found", OMErrorObjectType.SQLQUERYPROCESSOR, "");
                    return objOMError;
                }
                else
                    strFieldType = objFieldtype.InnerText.ToString();

                // The field must also declare FIELDSIZE; without it the same Not Found error is
                // returned, even though only FIELDTYPE chooses the branch below.
                XmlNode objFieldSize = ObjectTypeNode.SelectSingleNode("FIELDCOLLECTION/FIELD[FIELDNAME/text() = " + ToXPathStringLiteral(TempFilterObj.m_FieldName) + "]/FIELDSIZE");
                if (objFieldSize == null)
                {
                    objOMError = new OMError(OMErrorCodes.CORE_PARAM_EXCEPTION, "FieldName " + TempFilterObj.m_FieldName + " Not Found", OMErrorObjectType.SQLQUERYPROCESSOR, "");
                    return objOMError;
                }

                objFieldSize.InnerText.ToString();
                // The primary key flag is set only when the PRIMARYKEY text equals the field name
                // ignoring case; only the INTEGER and BIGINT IN branch reads it, to decide whether
                // it may switch to an XML id list.
                objPrimaryKeyNode = ObjectTypeNode.SelectSingleNode("PRIMARYKEY");
                if (objPrimaryKeyNode != null)
                {
                    if (String.Compare(objPrimaryKeyNode.InnerText.ToString(), TempFilterObj.m_FieldName, true) == 0)
                    {
                        boolIsPrimaryKeyField = true;
                    }
                }

                // DATEMACRO has no mapped operator: strOperator stays null and the DATETIME branch
                // reads the raw operator instead. Every other operator is translated by
                // GetSearchOperatorValue, and the branches test that mapped text, often after Trim
                // and ToUpper.
                if (TempFilterObj.m_Operator.ToUpper() != "DATEMACRO")
                {
                    strOperator = NSearchCommon.GetSearchOperatorValue(TempFilterObj.m_Operator);
                }

                // FilterClause belongs to the caller, so it is emptied first; several branches go
                // further and replace it with a new builder returned by a helper, which the ref
                // parameter hands back.
                FilterClause.Remove(0, FilterClause.Length);
                string tempStr = strFieldType.ToUpper();
                // The type is matched in upper case; a type with no case here leaves FilterClause
                // empty and the call still returns null.
                switch(tempStr)
                {
                    case "TEXT":
                    case "STRING":                     
                    {
                        inclauses = string.Empty;
                        // strVariable is drawn up front for the value itself; strVariable1 is
                        // drawn later only for IN and NOT IN, where it carries the position list.
                        strVariable = GetNextParameterizedVariable();
                        strVariable1 = null;
                        // A multiselect named-hierarchy field is matched differently: its value is
                        // wrapped in $AL$ markers, prepared as a CONTAINS value and compared with
                        // LIKE in place of the mapped operator.
                        objIsFieldMultiSelect = ObjectTypeNode.SelectSingleNode("FIELDCOLLECTION/FIELD[FIELDNAME/text() = " + ToXPathStringLiteral(TempFilterObj.m_FieldName) + " and ISNAMEDHIERARCHY/text()='TRUE' and FIELDUITYPE/text()='MULTISELECT']");
                        if (objIsFieldMultiSelect != null)
                        {
                            strStringFieldVal = GetStringValue(string.Format("$AL${0}$AL$", TempFilterObj.m_FieldValue), "CONTAINS");
                            strOperator = " LIKE";
                        }
                        else
                        {
                            strStringFieldVal = GetStringValue(TempFilterObj.m_FieldValue, TempFilterObj.m_Operator);
                        }
                        


                // IN and NOT IN on text are sent to dbo.splitEx with two parameters: the joined
                // value list and a quoted list of the positions where the separators between
                // values fall.
                if ((strOperator.Trim().ToUpper() == "IN" || strOperator.Trim().ToUpper() == "NOT IN")   )
                {
                    strStringFieldVal = strStringFieldVal.Trim();
                    // A value wrapped in one pair of parentheses has them removed; the length
                    // check keeps an empty or one-character value as it is.
                    if ((strStringFieldVal.Length >= 2) && (strStringFieldVal[0] == '(') && (strStringFieldVal[strStringFieldVal.Length - 1] == ')'))
                    {

                        strStringFieldVal = strStringFieldVal.Substring(1, strStringFieldVal.Length - 2);
                    }

                    // Separators written with a space are normalized so the single pattern '',''
                    // finds every boundary between values.
                    strStringFieldVal = strStringFieldVal.Replace("'', ''", "'',''");
                    inputstring = strStringFieldVal;
                    commasintokenlist = new List<int>();
                    IList<Int32> all_positions = new List<int>();
                  

                    // For each token the number of '''' runs is counted: removing the runs
                    // shortens the token by four characters each, so the token ''a''''b shrinks
                    // from 8 to 4 characters and counts 1.
                    tokenlist = inputstring.Split(new string[] { "'',''" }, StringSplitOptions.None);
                    for (TokenIndex = 0; TokenIndex < tokenlist.Length; TokenIndex++)
                    {
                        tokenWithoutEscapedQuotes = tokenlist[TokenIndex];
                        tokenWithoutEscapedQuotes = tokenWithoutEscapedQuotes.Replace("''''",string.Empty);
                        int count = ((tokenlist[TokenIndex].Length) - (tokenWithoutEscapedQuotes.Length))/4;
                        commasintokenlist.Add(count);
                    }
                    
                    strRegX = "'',''";
                    strInputStringRegx = strStringFieldVal;
                    // The pattern holds no regex metacharacters, so Matches yields the start index
                    // of each literal separator, from left to right.
                    foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(strInputStringRegx, strRegX))
                        all_positions.Add( match.Index);


                    // Each separator index becomes a 1-based position in the collapsed value: the
                    // two leading quote characters are dropped, every earlier separator shrinks to
                    // one comma (startindex grows by 4 each time), and every '''' run in the
                    // tokens so far counts as one character (counter times 3). For
                    // ''ab'',''cd'',''ef'' the separators sit at 4 and 11, giving 4-2+1=3 and
                    // 11-6+1=6, the comma positions in ab,cd,ef.
                    foreach (int index in all_positions)
                    {

                        if (string.IsNullOrEmpty(inclauses))
                        {
                            counter = counter + commasintokenlist[iterator];
                            inclauses = inclauses + "'" + (index - startindex + 1 - counter * 3);
                            startindex = startindex + 4;
                            iterator = iterator + 1;
                        }
                        else
                        {
                            counter = counter + commasintokenlist[iterator];
                            inclauses = inclauses + "," + (index - startindex + 1 - counter * 3);
                            startindex = startindex + 4;
                            iterator = iterator + 1;
                        }


                    }

                    // With no separators the position list is the empty quoted literal; otherwise
                    // the closing quote is added, so the example above yields '3,6'.
                    if (string.IsNullOrEmpty(inclauses))
                    {
                        inclauses = "''''";

                    }
                    else
                    {
                        inclauses = inclauses + "'";
                    }

                    // The value now gets real commas between items and an N prefix for a Unicode
                    // literal; an empty value is replaced by N''''.
                    strStringFieldVal = strStringFieldVal.Replace("'',''", ",");
                    strVariable1 = GetNextParameterizedVariable();
                    if (strStringFieldVal.Length > 0)
                        strStringFieldVal = 'N'+strStringFieldVal;
                    else
                        strStringFieldVal = "N''''";

                    // The case-sensitive collation is applied only when the filter's case flag
                    // prints exactly as TRUE; in both forms the column is compared against the
                    // rows dbo.splitEx returns for the two parameters.
                    if (TempFilterObj.m_IsCaseSensitive.ToString().Equals("TRUE"))
                            FilterClause.AppendFormat("{0} COLLATE SQL_Latin1_General_CP1_CS_AS {1} ( Select Data From dbo.splitEx( {2} ,'','', {3} ) ) ",
                                TableAliasName + "." + TempFilterObj.m_FieldName, strOperator, strVariable,strVariable1);
                    else
                        FilterClause.AppendFormat("{0} {1} ( Select Data From dbo.splitEx( {2} ,'','', {3} ) ) ",
                            TableAliasName + "." + TempFilterObj.m_FieldName, strOperator, strVariable, strVariable1);
                }
                else
                {

                    // IS and IS NOT are tested on the raw operator; the literal NULL is written
                    // inline, while any other value is compared through its variable.
                    if (TempFilterObj.m_Operator == "IS" || TempFilterObj.m_Operator == "IS NOT")
                    {
 
                        if (strStringFieldVal == "NULL")
                        {
                            FilterClause = GetCaseDependentClause((TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, "NULL", TempFilterObj.m_IsCaseSensitive.ToString());
                        }
                        else
                        {
                            FilterClause = GetCaseDependentClause((TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable, TempFilterObj.m_IsCaseSensitive.ToString());
                        }
                    }
                    else
                    {
 
                        FilterClause = GetCaseDependentClause((TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable, TempFilterObj.m_IsCaseSensitive.ToString());
                    }


            }
                        // A NOT LIKE filter also keeps rows whose column is NULL, since NOT LIKE
                        // alone never matches a NULL column.
                        if (string.Compare(strOperator, " NOT LIKE", true) == 0)
                        {
                            FilterClause.AppendFormat(" or {0} is null ", (TableAliasName + "." + TempFilterObj.m_FieldName));
                        }
                        // The value and its variable are recorded unless the value is the literal
                        // NULL; IN and NOT IN then add the position list and its variable as a
                        // second pair, keeping both lists aligned.
                        if (!(strStringFieldVal == "NULL") && (!(TempFilterObj.m_Operator == "IS") || !(TempFilterObj.m_Operator == "IS NOT")))
                        {
                                 
                            TempFilterObj.m_FieldDataType = "NVARCHAR(MAX)";
                                TempFilterObj.m_FieldValueParameterized.Add(strStringFieldVal);
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable);
                            if ((strOperator.Trim().ToUpper() == "IN" || strOperator.Trim().ToUpper() == "NOT IN"))
                            {
                                TempFilterObj.m_FieldValueParameterized.Add(inclauses);
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable1);
                            }

                        }

                    }
                break;

                    case "BOOLEAN":
                    {
                        // IS and IS NOT compare with NULL; any other operator binds the raw field
                        // value as BIT. A variable is drawn in both cases but recorded only in the
                        // second.
                        strVariable = GetNextParameterizedVariable();
                        switch (strOperator.Trim().ToUpper())
                        {
                            case "IS":
                            case "IS NOT":
                                FilterClause.AppendFormat(" {0} {1} {2} ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, "NULL");
                                break;
                            default:
                                FilterClause.AppendFormat(" {0} {1} {2} ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable);
                                break;
                        }


                        if (!(strOperator.Trim().ToUpper() == "IS" || strOperator.Trim().ToUpper() == "IS NOT"))
                            {
                                TempFilterObj.m_FieldDataType = "BIT";
                                TempFilterObj.m_FieldValueParameterized.Add(TempFilterObj.m_FieldValue);
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable);
                        }
                    }
                break;

                    case "DATETIME":
                // Date clauses are built entirely by helpers that return a new builder: DATEMACRO
                // passes the raw value and the relationship name, other operators pass the mapped
                // operator and the filter's XML node.
                if (TempFilterObj.m_Operator.ToUpper() == "DATEMACRO")
                {
                    FilterClause = PrepareDateMacroFilterEx(TempFilterObj, TableAliasName + "." + TempFilterObj.m_FieldName, TempFilterObj.m_FieldValue, TempFilterObj.m_RelationshipName);
                }
                else
                {
                    FilterClause = PrepareDateFilterEx(TempFilterObj, (TableAliasName + "."
                     + TempFilterObj.m_FieldName), strOperator, TempFilterObj.m_XMLNode);
                }

                        break;

                    case "INTEGER":
                    case "BIGINT":

                        {
                            // BETWEEN is matched exactly and untrimmed, unlike the other operator
                            // tests, and draws two variables for its bounds.
                            if (strOperator.Equals("BETWEEN"))
                            {
                                strVariable = GetNextParameterizedVariable();
                                strVariable1 = GetNextParameterizedVariable();

                                // Both BETWEEN bounds are read from the ordered VALUE nodes, not
                                // from m_FieldValue. A missing node, or a value outside BIGINT,
                                // throws and reaches the catch block.
                                ulBigIntFieldVal = Convert.ToInt64(TempFilterObj.m_XMLNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='1']").InnerText);
                                ulIntFieldVal = Convert.ToInt64(TempFilterObj.m_XMLNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']").InnerText);
                                FilterClause.AppendFormat(" {0} {1} {2} AND {3} ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable, strVariable1);
                                TempFilterObj.m_FieldDataType = "BIGINT";
                                TempFilterObj.m_FieldValueParameterized.Add(ulBigIntFieldVal.ToString());
                                TempFilterObj.m_FieldValueParameterized.Add(ulIntFieldVal.ToString());
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable);
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable1);
                            }
                            else
                            {
                                if (strOperator.Trim().ToUpper() == "IN")
                                {

                                    // Only a primary-key field with optimization requested can
                                    // switch to an XML id list; any other IN on integers is sent
                                    // through dbo.split.
                                    if (boolIsPrimaryKeyField == true && IsINToBeOptimized == true)
                                    {
                                        inputstring = TempFilterObj.m_FieldValue.Trim();
                                            if ((inputstring.Length >= 2) && (inputstring[0] == '(') && (inputstring[inputstring.Length - 1] == ')'))
                                        {
                                            inputstring = inputstring.Substring(1, inputstring.Length - 2);
                                        }
                                        inputstring = inputstring.Trim();
                                        System.Text.StringBuilder finalString = new System.Text.StringBuilder();

                                            // Tokens are split on bare commas. When their count
                                            // exceeds CONST_MAX_IDS_FOR_IN, FilterClause holds an
                                            // XML document instead of SQL, one IDLIST element per
                                            // trimmed, XML-escaped token, e.g. tokens 4 and 9 give
                                            // <ROOT><IDLIST FILTEREDOBJID="4"/><IDLIST
                                            // FILTEREDOBJID="9"/></ROOT>; m_IsINOptimized is set
                                            // and no parameter is recorded.
                                            tokenlist = inputstring.Split(',');
                                        if (tokenlist.Length > CONST_MAX_IDS_FOR_IN)
                                        {
                                            finalString.Append("<ROOT>");
                                            foreach (string token in tokenlist)
                                            {
                                                finalString.Append("<IDLIST FILTEREDOBJID=\"");
                                                finalString.Append(System.Security.SecurityElement.Escape(token.Trim()));
                                                finalString.Append("\"/>");
                                            }
                                            finalString.Append("</ROOT>");

                                            TempFilterObj.m_IsINOptimized = true;
                                            FilterClause.Append(finalString.ToString());
                                            finalString.Remove(0, finalString.Length);

                                            finalString = null;
                                        }
                                        else

                                        {
                                            // At or below the limit the ids go as one
                                            // NVARCHAR(MAX) parameter in the form N''…'', e.g.
                                            // (1,2,3) becomes N''1,2,3'', and dbo.split breaks it
                                            // apart in SQL.
                                            strVariable = GetNextParameterizedVariable();
                                            TempFilterObj.m_IsINOptimized = false;
                                                FilterClause.AppendFormat(" {0} {1} ( Select Data From dbo.split( {2} ,'','') )", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable);
                                                inputstring =  'N'+"''" + inputstring.ToString() + "''";
                                                TempFilterObj.m_FieldDataType = "NVARCHAR(MAX)";
                                                TempFilterObj.m_FieldValueParameterized.Add(inputstring.ToString());
                                                TempFilterObj.m_ParameterizedVariables.Add(strVariable);
                                            }
                                        }

                                    else
                                    {
                                        // IN without the optimization binds the same N''…'' list
                                        // form; the ids are passed as text, not converted to
                                        // numbers.
                                        strVariable = GetNextParameterizedVariable();
                                        inputstring = TempFilterObj.m_FieldValue.Trim();
                                        if ((inputstring.Length >= 2) && (inputstring[0] == '(') && (inputstring[inputstring.Length - 1] == ')'))
                                        {
                                            inputstring = inputstring.Substring(1, inputstring.Length - 2);
                                        }
                                            inputstring = 'N'+"''" + inputstring.Trim() + "''";

                                        TempFilterObj.m_IsINOptimized = false;
                                            FilterClause.AppendFormat(" {0} {1} ( Select Data From dbo.split( {2} ,'','') ) ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable);
                                            TempFilterObj.m_FieldDataType = "NVARCHAR(MAX)";
                                            TempFilterObj.m_FieldValueParameterized.Add(inputstring.ToString());
                                            TempFilterObj.m_ParameterizedVariables.Add(strVariable);
                                    }

                                }
                                else if (strOperator.Trim().ToUpper() == "NOT IN")
                                {
                                    // NOT IN uses the same list form as IN, but never the XML id
                                    // list and never sets m_IsINOptimized.
                                    strVariable = GetNextParameterizedVariable();
                                    inputstring = TempFilterObj.m_FieldValue.Trim();
                                    if ((inputstring.Length >= 2) && (inputstring[0] == '(') && (inputstring[inputstring.Length - 1] == ')'))
                                    {
                                        inputstring = inputstring.Substring(1, inputstring.Length - 2);
                                    }
                                        inputstring = "N''" + inputstring.Trim() + "''";

                                        FilterClause.AppendFormat(" {0} {1} ( Select Data From dbo.split( {2} ,'','') ) ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable);
                                    
                                        TempFilterObj.m_FieldDataType = "NVARCHAR(MAX)";                                        

                                        TempFilterObj.m_FieldValueParameterized.Add(inputstring.ToString());
                                        TempFilterObj.m_ParameterizedVariables.Add(strVariable);
                                    }
                                else if(strOperator.Trim().ToUpper() == "IS" || strOperator.Trim().ToUpper() == "IS NOT")
                                {
                                    FilterClause.AppendFormat(" {0} {1} {2}", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, "NULL");
                                    
                                }
                                else
                                {
                                    strVariable = GetNextParameterizedVariable();
                                    // Integer comparisons go through Int64, so the value must be a
                                    // whole number that BIGINT holds. It is bound as BIGINT.
                                    ulIntFieldVal = Convert.ToInt64(TempFilterObj.m_FieldValue);
                                    FilterClause.AppendFormat(" {0} {1} {2} ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable);
                                    TempFilterObj.m_FieldDataType = "BIGINT";
                                    TempFilterObj.m_FieldValueParameterized.Add(ulIntFieldVal.ToString());
                                    TempFilterObj.m_ParameterizedVariables.Add(strVariable);

                                }

                            }

                    }
                break;

                    case "DECIMAL":
                    {
                        // IS and IS NOT compare with the literal NULL, so no value is read and no
                        // parameter is added for them.
                        if (strOperator.Trim().ToUpper() == "IS" || strOperator.Trim().ToUpper() == "IS NOT")
                        {
                            FilterClause.AppendFormat("{0} {1} {2} ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, "NULL");
                            break;
                        }
                        // Every other operator reads the first VALUE node.
                        intDesVal = Convert.ToDecimal(TempFilterObj.m_XMLNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='1']").InnerText);

                        // BETWEEN adds the second VALUE node as the upper bound; both bounds, like
                        // a single value, are bound as DECIMAL(30,4).
                        if (strOperator.Equals("BETWEEN"))
                            {
                                strVariable = GetNextParameterizedVariable();
                                strVariable1 = GetNextParameterizedVariable();
                                bigIntDesVal = Convert.ToDecimal(TempFilterObj.m_XMLNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']").InnerText);

                                FilterClause.AppendFormat(" {0} {1} {2} AND {3} ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable, strVariable1);
                                TempFilterObj.m_FieldDataType = "DECIMAL(30,4)";
                                TempFilterObj.m_FieldValueParameterized.Add(intDesVal.ToString());
                                TempFilterObj.m_FieldValueParameterized.Add(bigIntDesVal.ToString());
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable);
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable1);
                            }
                            else

                            {
                                strVariable = GetNextParameterizedVariable();
                                FilterClause.AppendFormat("{0} {1} {2} ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable);
                                TempFilterObj.m_FieldDataType = "DECIMAL(30,4)";
                                TempFilterObj.m_FieldValueParameterized.Add(intDesVal.ToString());
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable);

                            }

                    }
                break;

                    case "FLOAT":
                    {
                        // FLOAT follows the INTEGER branch without the primary-key optimization:
                        // BETWEEN reads the ordered VALUE nodes, IN and NOT IN send an N''…'' list
                        // through dbo.split, IS and IS NOT use NULL.
                        if (strOperator.Equals("BETWEEN"))
                            {
                                strVariable = GetNextParameterizedVariable();
                                strVariable1 = GetNextParameterizedVariable();
                                fltFloatFieldVal = Convert.ToDouble(TempFilterObj.m_XMLNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='1']").InnerText);
                                fltFieldVal = Convert.ToDouble(TempFilterObj.m_XMLNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']").InnerText);

                                FilterClause.AppendFormat(" {0} {1} {2} AND {3} ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable, strVariable1);
                                TempFilterObj.m_FieldDataType = "FLOAT";
                                // Bounds pass through double, the precision of a FLOAT column.
                                TempFilterObj.m_FieldValueParameterized.Add(fltFloatFieldVal.ToString());
                                TempFilterObj.m_FieldValueParameterized.Add(fltFieldVal.ToString());
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable);
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable1);


                            }
                            else
                            {
                                if (strOperator.Trim().ToUpper() == "IN")
                                {
                                    strVariable = GetNextParameterizedVariable();

                                    inputstring = TempFilterObj.m_FieldValue.Trim();
                                    if ((inputstring.Length >= 2) && (inputstring[0] == '(') && (inputstring[inputstring.Length - 1] == ')'))
                                    {
                                        inputstring = inputstring.Substring(1, inputstring.Length - 2);
                                    }
                                        inputstring = 'N'+"''" + inputstring.Trim() + "''";

                                        FilterClause.AppendFormat(" {0} {1} ( Select Data From dbo.split( {2} ,'','') ) ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable);
                                    
                                        TempFilterObj.m_FieldDataType = "NVARCHAR(MAX)";                                        
                                        TempFilterObj.m_FieldValueParameterized.Add(inputstring);
                                        TempFilterObj.m_ParameterizedVariables.Add(strVariable);

                                    }
                                else if (strOperator.Trim().ToUpper() == "NOT IN")
                                {

                                    strVariable = GetNextParameterizedVariable();
                                    inputstring = TempFilterObj.m_FieldValue.Trim();
                                    if ((inputstring.Length >= 2) && (inputstring[0] == '(') && (inputstring[inputstring.Length - 1] == ')'))
                                    {
                                        inputstring = inputstring.Substring(1, inputstring.Length - 2);
                                    }
                                        inputstring = "N''" + inputstring.Trim() + "''";

                                        FilterClause.AppendFormat(" {0} {1} ( Select Data From dbo.split( {2} ,'','') )", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable);
                                    
                                        TempFilterObj.m_FieldDataType = "NVARCHAR(MAX)";                                        

                                        TempFilterObj.m_FieldValueParameterized.Add(inputstring.ToString());
                                        TempFilterObj.m_ParameterizedVariables.Add(strVariable);

                                    }
                                else if (strOperator.Trim().ToUpper() == "IS"|| strOperator.Trim().ToUpper() == "IS NOT")
                                {
                                    FilterClause.AppendFormat(" {0} {1} {2}", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, "NULL");
                                    
                                }
                                else
                                {

                                    strVariable = GetNextParameterizedVariable();
                                    fltFloatFieldVal = Convert.ToDouble(TempFilterObj.m_FieldValue);
                                    FilterClause.AppendFormat(" {0} {1} {2} ", (TableAliasName + "." + TempFilterObj.m_FieldName), strOperator, strVariable);
                                    TempFilterObj.m_FieldDataType = "FLOAT";
                                    TempFilterObj.m_FieldValueParameterized.Add(fltFloatFieldVal.ToString());
                                    TempFilterObj.m_ParameterizedVariables.Add(strVariable);
                                }

                            }

                    break;
                }

                    case "CURRENCY":
                    {

                        // Currency filters read EXPRESSIONVALUE/TYPE to pick the column: CURRENCY
                        // compares the code column with suffix _C, CURRENCY_AMOUNT the amount
                        // column with suffix _A, and any other TYPE appends nothing. A missing
                        // EXPRESSIONVALUE or TYPE node throws into the catch block.
                        xmlExpNode = TempFilterObj.m_XMLNode.SelectSingleNode("EXPRESSIONVALUE");
                        xmlExpTypeNode = xmlExpNode.SelectSingleNode("TYPE");
                        if (((xmlExpTypeNode.InnerText.ToUpper() == "CURRENCY")))
                        {
                            strVariable = GetNextParameterizedVariable();
                            xmlExpValNode = xmlExpNode.SelectSingleNode("VALUE");
                            strExpressionType = xmlExpValNode.InnerText.Trim();
                            if (strOperator.Trim().ToUpper() == "IS" || strOperator.Trim().ToUpper() == "IS NOT")
                            {
                                FilterClause.AppendFormat("{0} {1} {2} ", (TableAliasName + "." + TempFilterObj.m_FieldName + "_C"), strOperator, "NULL");
                                // m_FieldName is rewritten to the suffixed column so later readers
                                // of the filter see that column; the change is cumulative, so a
                                // second pass over the same filter object would append the suffix
                                // again.
                                TempFilterObj.m_FieldName = TempFilterObj.m_FieldName + "_C";
                            }
                            else
                            {
                                FilterClause.AppendFormat("{0} {1} {2} ", (TableAliasName + "." + TempFilterObj.m_FieldName + "_C"), strOperator, strVariable);
                                TempFilterObj.m_FieldName = TempFilterObj.m_FieldName + "_C";
                                // Currency codes are bound as NVARCHAR(25) in an N literal. IS and
                                // IS NOT compare with the literal NULL.
                                strExpressionType = 'N'+"''" + strExpressionType + "''";
                            }
                            // A value and variable are recorded in both code sub-branches; for IS
                            // and IS NOT the recorded value is the plain VALUE text while the
                            // clause itself uses NULL.
                            TempFilterObj.m_FieldDataType = "NVARCHAR(25)";
                            TempFilterObj.m_FieldValueParameterized.Add(strExpressionType);
                            TempFilterObj.m_ParameterizedVariables.Add(strVariable);
                        }
                        else if (xmlExpTypeNode.InnerText.ToUpper() == "CURRENCY_AMOUNT")
                            {
                            // Amount bounds come from the ordered VALUE nodes, are converted with
                            // Convert.ToDecimal and bound as MONEY against the _A column.
                            if (strOperator.Equals("BETWEEN"))
                            {
                                strVariable = GetNextParameterizedVariable();
                                strVariable1 = GetNextParameterizedVariable();

                                decCurAmt1 = Convert.ToDecimal(TempFilterObj.m_XMLNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='1']").InnerText.Trim());
                                decCurAmt2 = Convert.ToDecimal(TempFilterObj.m_XMLNode.SelectSingleNode("EXPRESSIONVALUE/VALUE[@Order='2']").InnerText.Trim());
                                FilterClause.AppendFormat(" {0} {1} {2} AND {3} ", (TableAliasName + "." + TempFilterObj.m_FieldName + "_A"), strOperator, strVariable, strVariable1);

                                TempFilterObj.m_FieldName = TempFilterObj.m_FieldName + "_A";
                                TempFilterObj.m_FieldDataType = "MONEY";
                                TempFilterObj.m_FieldValueParameterized.Add(decCurAmt1.ToString());
                                TempFilterObj.m_FieldValueParameterized.Add(decCurAmt2.ToString());
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable);
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable1);

                            }
                                else if (strOperator.Trim().ToUpper() == "IS" || strOperator.Trim().ToUpper() == "IS NOT")
                            {
                                    // IS and IS NOT on an amount write NULL inline, yet still
                                    // record the raw VALUE text with its variable as a MONEY
                                    // parameter.
                                    strVariable = GetNextParameterizedVariable();
                                    xmlExpValNode = xmlExpNode.SelectSingleNode("VALUE");
                                    strExpressionType = xmlExpValNode.InnerText.Trim();
                                    FilterClause.AppendFormat("{0} {1} {2} ", (TableAliasName + "." + TempFilterObj.m_FieldName + "_A"), strOperator, "NULL");
                                    TempFilterObj.m_FieldName = TempFilterObj.m_FieldName + "_A";
                                    TempFilterObj.m_FieldDataType = "MONEY";
                                    TempFilterObj.m_FieldValueParameterized.Add(strExpressionType);
                                    TempFilterObj.m_ParameterizedVariables.Add(strVariable);

                            }
                            else
                            {
                                strVariable = GetNextParameterizedVariable();
                                xmlExpValNode = xmlExpNode.SelectSingleNode("VALUE");
                                strExpressionType = xmlExpValNode.InnerText.Trim();
                                // Other amount operators convert the VALUE text with
                                // Convert.ToDecimal, so a non-numeric amount throws into the catch
                                // block.
                                decCurVal = Convert.ToDecimal(strExpressionType);
                                FilterClause.AppendFormat("{0} {1} {2} ", (TableAliasName + "." + TempFilterObj.m_FieldName + "_A"), strOperator, strVariable);
                                TempFilterObj.m_FieldName = TempFilterObj.m_FieldName + "_A";
                                TempFilterObj.m_FieldDataType = "MONEY";
                                TempFilterObj.m_FieldValueParameterized.Add(decCurVal.ToString());
                                TempFilterObj.m_ParameterizedVariables.Add(strVariable);

                            }

                        }

                    }
                break;

                }

                // objOMError is still null here, so a null return means the clause and its
                // parameters were built.
                return objOMError;

            }
            catch (Exception objError)
            {
                // Any exception, from a missing XML node, a failed conversion or a helper, is
                // wrapped as CORE_PARAM_EXCEPTION with the original attached, so callers get an
                // OMError in place of a throw.
                objOMException = new OMError(OMErrorCodes.CORE_PARAM_EXCEPTION, "Exception in GetFilterString", OMErrorObjectType.SQLQUERYPROCESSOR, "",OMErrorType.ERROR,objError,"");
                return objOMException;
            }
        }

        /// <summary>
        /// Builds an XPath 1.0 string literal, which has no escape character: a value without
        /// apostrophes goes in single quotes, one without double quotes goes in double quotes, and
        /// a value with both is split by concat, e.g. a'b"c becomes concat('a',"'",'b"c'). Null
        /// yields the empty literal.
        /// </summary>
        private static string ToXPathStringLiteral(string value)
        {
            if (value == null)
                return "''";
            if (value.IndexOf('\'') < 0)
                return "'" + value + "'";
            if (value.IndexOf('"') < 0)
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
        
        /// <summary>
        /// This function returns the node for the parent of the hierarchy object passed.
        /// </summary>
        /// <param name="HierarchyObject">HierarchyObject that was passed.</param>
        /// <param name="ParentHierarchyObject">HierarchyObject of the parent.</param>
        /// <returns>None</returns>
        /// <exception cref="Raises an exception if errors during execution.</exception>	
        private OMError GetParentHierarchyObject(HierarchyObject obj_HierarchyObject, ref HierarchyObject obj_ParentHierarchyObject)
        {

            OMError objOMException = null;

            try
            {
                //Looking for the HierarchyObject whose Tag is the ParentID of the HierarchyObject that was passed
                foreach (HierarchyObject tempOf_HierarchyObject in m_NSearchCommonObj.HierarchyObjectList)
                {
                    // The scan follows list order and stops at the first object whose m_TagID
                    // equals the given object's m_ParentID.
                    if (tempOf_HierarchyObject.m_TagID == obj_HierarchyObject.m_ParentID)
                    {
                        obj_ParentHierarchyObject = tempOf_HierarchyObject;
                        break;
                    }
                }
                // Null is returned whether or not a parent was found; on a miss
                // obj_ParentHierarchyObject keeps the value the caller passed in.
                return null;

            }
            catch (Exception objError)
            {

                objOMException = new OMError(OMErrorCodes.CORE_PARAM_EXCEPTION, "Exception in GetParentHierarchyObject", OMErrorObjectType.SQLQUERYPROCESSOR, "", OMErrorType.ERROR, objError, "");
                return objOMException;
            }
        }
        /// <summary>
        /// This function returns an arraylist containing all the ids specified in a InputString.
        /// </summary>
        /// <param name="InputString">String of ids separated by comma.</param>
        /// <returns>None</returns>
        /// <exception cref="">Raises an exception if errors during execution.</exception>	
        private ArrayList GetFilterIDList(string InputString)
        {
            // Collects each run of ASCII digits as one Int32 id; every other character, including
            // a minus sign or a space, ends the run. For (12, 7,x3) the list is 12, 7, 3; -5 gives
            // 5; an empty string gives an empty list.
            ArrayList AFilterTags = null;
            string strFilterID = null;

            AFilterTags = new ArrayList();
            strFilterID = "";
            for (int i = 0; i < InputString.Length; i++)
            {
                if (InputString[i] >= '0' && InputString[i] <= '9')
                {
                    strFilterID += InputString[i].ToString();
                }
                else
                {
                    if (strFilterID != "")
                    {
                        // A digit run too large for Int32 makes Convert.ToInt32 throw
                        // OverflowException, which this method does not catch.
                        AFilterTags.Add(Convert.ToInt32(strFilterID));
                    }
                    strFilterID = "";
                }

            }
            // An id that ends the string is added too.
            if (strFilterID != "")
            {
                AFilterTags.Add(Convert.ToInt32(strFilterID));
            }
            return AFilterTags;
        }        
        
        /// <summary>
        /// This method returns the binder and file fields.
        /// </summary>
        /// <returns>None</returns>
        /// <exception cref="">None</exception>
        /// 
        private OMError GetBinderandFileFields()
        {
            OMError objOMException = null;
            OMError objOMError = null;

            try
            {
                // The lists are first set to empty ones, so if a later schema read throws, the
                // lists not yet loaded stay empty instead of keeping earlier contents.
                m_NSearchCommonObj.m_BinderFields = new SortedList();
                m_NSearchCommonObj.m_FileFields = new SortedList();
                m_NSearchCommonObj.m_AssoFileBinderFields = new SortedList();

                m_NSearchCommonObj.m_BinderFields = GetListOfFieldsFromSchema("ALFS_BINDER");
                // A FIELDNAME entry of type STRING is added to the binder and file lists only;
                // SortedList.Add throws if the schema already supplied that key, and the catch
                // returns it as an OMError.
                m_NSearchCommonObj.m_BinderFields.Add("FIELDNAME", "STRING");

                m_NSearchCommonObj.m_FileFields = GetListOfFieldsFromSchema("ALFS_FILE");
                m_NSearchCommonObj.m_FileFields.Add("FIELDNAME", "STRING");

                m_NSearchCommonObj.m_AssoFileBinderFields = GetListOfFieldsFromSchema("ALFS_ASSOFILEBINDER");

                // Null means all three field lists were loaded.
                return objOMError;
            }
            catch (Exception objError)
            {
                objOMException = new OMError(OMErrorCodes.CORE_PARAM_EXCEPTION, "Exception in GetBinderandFileFields", OMErrorObjectType.SQLQUERYPROCESSOR, "", OMErrorType.ERROR, objError, "");
                return objOMException;
            }

        }
    }       //End of Class SQLQueryProcessor
}
