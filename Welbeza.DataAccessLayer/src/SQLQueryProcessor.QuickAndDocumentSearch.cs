/*
 * Builds T-SQL text for quick search and document search from XML descriptions of object types,
 * and turns a user's search words into SQL Server full-text CONTAINS conditions. The public Search
 * methods read an object type node (TABLENAME, PRIMARYKEY, TYPENAME, FIELDCOLLECTION) and assemble
 * a SELECT or an INSERT INTO the @SSFILTEREDTABLE table variable. They hand the text back through
 * a ref string and return a null OMError on success, or an OMError wrapping the exception. Text
 * fields go through a caller-supplied template query, while full-text fields and stored file text
 * go through RemoveNoiseWords and prepareSearchString. File searches walk relationship metadata
 * with AddClause followed by a read, so each clause is added just before the read it filters.
 */
using System;
using System.Collections.Generic;

namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor : QueryProcessor
    {
        /// <summary>
        /// Reads the ALOM_SCHEMA rows for one table and returns a SortedList, ordered by key, that
        /// maps each trimmed, upper-cased FIELDNAME to its upper-cased FIELDTYPE. Every failure
        /// collapses to null: a clause or read error, an empty result, or an exception. That
        /// includes the one SortedList.Add throws when two rows give the same key after trimming
        /// and upper-casing, for example "Name" and "NAME ".
        /// </summary>
        public System.Collections.SortedList GetListOfFieldsFromSchema(string TableName)
        {
            System.Xml.XmlDocument XmlDocSchema = null;
            System.Xml.XmlNodeList SchemaNodes = null;
            string ResultXML = null;
            System.Collections.SortedList oSortedListFields = null;
            try
            {
                oSortedListFields = new System.Collections.SortedList();
                // Building the where clause for fetching schema of one table.
                if (! (this.AddClause("TABLENAME", Welbeza.OMFieldDataType.STRING, Welbeza.OMOperator.EQUALTO, TableName, Welbeza.OMConjunction.AND) == null))
                {
                    // A non-null OMError from AddClause means the TABLENAME filter could not be
                    // set, so no read is attempted and the error itself is not passed on.
                    return null;
                }
                // Calling the ReadAllRecord method which does the parsing of the Read String & generates SQL statement.
                if (! (this.ReadAllRecord("SCHEMA", "ALOM_SCHEMA", null, ref ResultXML) == null))
                {
                    // The read comes after AddClause so the TABLENAME filter is in place for it; a
                    // read error also yields null rather than the OMError.
                    return null;
                }
                // Fetching the result list of fields.
                if (!string.IsNullOrEmpty(ResultXML))
                {
                    XmlDocSchema = new System.Xml.XmlDocument();
                    XmlDocSchema.LoadXml(ResultXML);
                    SchemaNodes = XmlDocSchema.SelectNodes("SCHEMACOLLECTION/SCHEMA");
                }
                else
                {
                    // An unknown table and a failed read both end as null, not as an empty list.
                    return null;
                }
                // Creating a sorted list out of schema xml.
                if (SchemaNodes != null)
                {
                    foreach (System.Xml.XmlNode SchemaNode in SchemaNodes)
                    {
                        // Each SCHEMA node needs FIELDNAME and FIELDTYPE children; a missing one
                        // throws inside the loop and the catch returns null for the whole call.
                        oSortedListFields.Add(SchemaNode.SelectSingleNode("FIELDNAME").InnerText.Trim().ToUpper(), SchemaNode.SelectSingleNode("FIELDTYPE").InnerText.Trim().ToUpper());
                    }
                    return oSortedListFields;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public override Welbeza.OMError SearchTargetObjectForQueryString(System.Xml.XmlNode ObjectTypeNode, string DummyQuery, string DummyField, ref string TEQuery)
        {
            System.Xml.XmlNodeList FieldNodes = null;
            System.Text.StringBuilder TargetObjectQuery = null;
            Welbeza.OMError OMErr = null;
            string SelectClause = null;
            string WhereClause = null;
            string strErrorMsg = null;
            try
            {
                string objectType = ObjectTypeNode.SelectSingleNode("OBJECTTYPE").InnerText.ToString();
                // TYPENAME is captured before the field work so that errors raised later name the
                // object type in the OMError; a missing OBJECTTYPE or TYPENAME node throws and
                // lands in the catch.
                strErrorMsg = ObjectTypeNode.SelectSingleNode("TYPENAME").InnerText.ToString();
                // The XPath comparison is case-sensitive, so a field marked 'true' or typed
                // 'String' is not searched.
                FieldNodes = ObjectTypeNode.SelectNodes("FIELDCOLLECTION/FIELD[ISSEARCHFIELD='TRUE' and FIELDTYPE='STRING']");
                if (FieldNodes.Count > 0)
                {
                    TargetObjectQuery = new System.Text.StringBuilder();
                    // Builds the select and where clause from all the field nodes
                    WhereClause = this.GetWhereClauseForObject(FieldNodes, DummyQuery, DummyField);
                    // GetWhereClauseForObject gives "" when every matching field has an empty
                    // FIELDNAME, and then no statement is produced.
                    if (!WhereClause.Equals(""))
                    {
                        SelectClause = " INSERT INTO @SSFILTEREDTABLE (SSOBJECTID) ";
                        //Select clause for Facet or Entity. the seclection of prinary key
                        SelectClause += this.GetSelectClauseForObject(ObjectTypeNode);
                        // combining the Select and where clause and sending it for search
                        TargetObjectQuery.AppendFormat("{0} where ( {1} )", SelectClause, WhereClause);
                        // The parentheses keep the OR-joined field tests together as one condition
                        // after the WHERE.
                        TEQuery = TargetObjectQuery.ToString();
                    }
                }
                return null;
            }
            catch (System.Exception exc)
            {
                OMErr = new Welbeza.OMError(Welbeza.OMErrorCodes.SERVER_CLIENT_INTERACTION_ERROR, "Exception in Searching TargetObject For QueryString", Welbeza.OMErrorObjectType.OMEOBJECT_CA, strErrorMsg, Welbeza.OMErrorType.FATAL, exc, "");
                return OMErr;
            }
        }

        /// <summary>
        /// Builds the query for one related object type, shaped by TargetObjectType compared
        /// without case. For ENTITY the object type's table is joined as a facet through
        /// ALOM_ASSOENTITYFACET; that SELECT already ends inside a WHERE on the target entity type,
        /// so the filter is appended with "and". For FACET it selects the containers holding a
        /// matching row. Any other type value leaves the builder empty, so RFQuery is set to "";
        /// with no search fields or an empty filter, RFQuery keeps its value.
        /// </summary>
        public override Welbeza.OMError SearchSubFacetsForQueryString(System.Xml.XmlNode ObjectTypeNode, string TargetObjectType, ulong TargetObjectTypeID, string DummyQuery, string DummyField, ref string RFQuery)
        {
            System.Xml.XmlNodeList FieldNodes = null;
            System.Text.StringBuilder TargetObjectQuery = null;
            Welbeza.OMError OMErr = null;
            string SelectClause = null;
            string WhereClause = null;
            string strErrorMsg = null;
            Welbeza.OMError functionReturnValue = default(Welbeza.OMError);
            try
            {
                string objectType = ObjectTypeNode.SelectSingleNode("OBJECTTYPE").InnerText.ToString();
                strErrorMsg = ObjectTypeNode.SelectSingleNode("TYPENAME").InnerText.ToString();
                FieldNodes = ObjectTypeNode.SelectNodes("FIELDCOLLECTION/FIELD[ISSEARCHFIELD='TRUE' and FIELDTYPE='STRING']");
                if (FieldNodes.Count > 0)
                {
                    TargetObjectQuery = new System.Text.StringBuilder();
                    // Builds the select and where clause from all the field nodes
                    WhereClause = this.GetWhereClauseForObject(FieldNodes, DummyQuery, DummyField);
                    if (!WhereClause.Equals(""))
                    {
                        switch (TargetObjectType.ToUpper())
                        {
                            case "ENTITY":
                                // With TargetObjectTypeID 12 the association text ends "where
                                // ALOM_ASSOENTITYFACET.ENTITYTYPEID = 12 ", and "and ( <filter> )"
                                // follows it here.
                                SelectClause = this.GetSelectClauseFromAssociation(ObjectTypeNode, TargetObjectTypeID);
                                TargetObjectQuery.AppendFormat("{0} and ( {1} )", SelectClause, WhereClause);
                                break;
                            case "FACET":
                                SelectClause = this.GetSelectClauseForObject(ObjectTypeNode);
                                // With TargetObjectTypeID 7 this gives "Select CONTAINERID from
                                // ALOM_ASSEMBLY where CONTAINERTYPEID = 7 and CONTAINSID in (
                                // SELECT <PRIMARYKEY> FROM <TABLENAME> where TITLE LIKE ... OR
                                // CODE LIKE ... )", a bare SELECT with no INSERT into
                                // @SSFILTEREDTABLE.
                                TargetObjectQuery.AppendFormat("Select CONTAINERID from ALOM_ASSEMBLY where CONTAINERTYPEID = {0} and CONTAINSID in ( {1} where {2} )", TargetObjectTypeID, SelectClause, WhereClause);
                                break;
                        }
                        RFQuery = TargetObjectQuery.ToString();
                    }
                }
                functionReturnValue = null;
            }
            catch (System.Exception exc)
            {
                OMErr = new Welbeza.OMError(Welbeza.OMErrorCodes.SERVER_CLIENT_INTERACTION_ERROR, "Exception in Searching TargetObject For QueryString", Welbeza.OMErrorObjectType.OMEOBJECT_ENTITY, strErrorMsg, Welbeza.OMErrorType.FATAL, exc, "");
                functionReturnValue = OMErr;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Works like the overload above, but the filter depends on the optional FULLTEXTENABLED
        /// node. TRUE, in any letter case, replaces the caller's template with a SQL Server
        /// CONTAINS over all search fields, built from simpleSearchQueryString. A missing node,
        /// FALSE or any other value keeps the template. The ENTITY and FACET shapes and the RFQuery
        /// rules are unchanged.
        /// </summary>
        public override Welbeza.OMError SearchSubFacetsForQueryString(System.Xml.XmlNode ObjectTypeNode, string TargetObjectType, ulong TargetObjectTypeID, string DummyQuery, string DummyField, string simpleSearchQueryString, ref string RFQuery)
        {
            System.Xml.XmlNodeList FieldNodes = null;
            System.Text.StringBuilder TargetObjectQuery = null;
            Welbeza.OMError OMErr = null;
            string SelectClause = null;
            string WhereClause = null;
            string strErrorMsg = null;
            string isFTSEnabled = null;
            Welbeza.OMError functionReturnValue = default(Welbeza.OMError);
            try
            {
                string objectType = ObjectTypeNode.SelectSingleNode("OBJECTTYPE").InnerText.ToString();
                // FULLTEXTENABLED is optional, so its presence is checked before InnerText is
                // read; isFTSEnabled stays null when it is absent.
                if (ObjectTypeNode.SelectSingleNode("FULLTEXTENABLED") != null)
                {
                    isFTSEnabled = ObjectTypeNode.SelectSingleNode("FULLTEXTENABLED").InnerText.ToString();
                }
                strErrorMsg = ObjectTypeNode.SelectSingleNode("TYPENAME").InnerText.ToString();
                FieldNodes = ObjectTypeNode.SelectNodes("FIELDCOLLECTION/FIELD[ISSEARCHFIELD='TRUE' and FIELDTYPE='STRING']");
                if (FieldNodes.Count > 0)
                {
                    TargetObjectQuery = new System.Text.StringBuilder();
                    // Builds the select and where clause from all the field nodes
                    if (string.IsNullOrEmpty(isFTSEnabled) || isFTSEnabled.ToUpper() == "FALSE")
                    {
                        WhereClause = this.GetWhereClauseForObject(FieldNodes, DummyQuery, DummyField);
                    }
                    else if (isFTSEnabled.ToUpper() == "TRUE")
                    {
                        // simpleSearchQueryString needs at least one non-blank word here, since
                        // prepareSearchString throws on an empty or all-space string; the catch
                        // then returns a FATAL OMError.
                        WhereClause = this.getFreeTextQuery(FieldNodes, simpleSearchQueryString);
                    }
                    else
                    {
                        WhereClause = this.GetWhereClauseForObject(FieldNodes, DummyQuery, DummyField);
                    }
                    if (!WhereClause.Equals(""))
                    {
                        switch (TargetObjectType.ToUpper())
                        {
                            case "ENTITY":
                                SelectClause = this.GetSelectClauseFromAssociation(ObjectTypeNode, TargetObjectTypeID);
                                TargetObjectQuery.AppendFormat("{0} and ( {1} )", SelectClause, WhereClause);
                                break;
                            case "FACET":
                                SelectClause = this.GetSelectClauseForObject(ObjectTypeNode);
                                TargetObjectQuery.AppendFormat("Select CONTAINERID from ALOM_ASSEMBLY where CONTAINERTYPEID = {0} and CONTAINSID in ( {1} where {2} )", TargetObjectTypeID, SelectClause, WhereClause);
                                break;
                        }
                        RFQuery = TargetObjectQuery.ToString();
                    }
                }
                functionReturnValue = null;
            }
            catch (System.Exception exc)
            {
                OMErr = new Welbeza.OMError(Welbeza.OMErrorCodes.SERVER_CLIENT_INTERACTION_ERROR, "Exception in Searching TargetObject For QueryString", Welbeza.OMErrorObjectType.OMEOBJECT_ENTITY, strErrorMsg, Welbeza.OMErrorType.FATAL, exc, "");
                functionReturnValue = OMErr;
            }
            return functionReturnValue;
        }

        private string getFreeTextQuery(System.Xml.XmlNodeList SearchFieldList, string searchString)
        {
            System.Text.StringBuilder whereClause = null;
            string columnString = "";
            whereClause = new System.Text.StringBuilder();
            for (int i = 0; i < SearchFieldList.Count; i++)
            {
                System.Xml.XmlNode SearchFieldNode = SearchFieldList.Item(i);
                string searchFieldName = SearchFieldNode.SelectSingleNode("FIELDNAME").InnerText;
                columnString = columnString + searchFieldName + ",";
            }
            // Drops the trailing comma. The list needs at least one field, or Substring gets
            // length -1 and throws; the callers reach this only after their XPath found fields.
            columnString = columnString.Substring(0, columnString.Length - 1);
            searchString = this.prepareSearchString(searchString);
            whereClause.AppendFormat("CONTAINS(({0}),N''{1}'')", columnString, searchString);
            return whereClause.ToString();
        }

        /// <summary>
        /// Turns a space-separated search string into wildcard terms joined by FTSLogicalOperator,
        /// merging a word that opens a double quote with the words up to the next one ending in a
        /// quote. For red "stainless steel" pipe, the tokens red, "stainless, steel", pipe become
        /// red, "stainless steel", "", pipe. If ReplaceEscapeCharacters keeps these words, the
        /// result is  ("*red*") AND ("*stainless steel*") AND ("*pipe*") , with the final operator
        /// cut off.
        /// </summary>
        private string prepareSearchString(string searchString)
        {
            string result = "";
            string searchTermTemplate = "\"*$STR$*\"";
            // The operator is stored on the instance, so it defaults to AND on first use and later
            // calls reuse whatever value is set.
            if (this.FTSLogicalOperator == null)
            {
                this.FTSLogicalOperator = "AND";
            }
            bool contFlg = false;
            // Handling Special characters in Search string
            string[] strArr = null;
            char[] charArr = new char[] { ' ' };
            strArr = searchString.Split(charArr);
            for (int i = 0; i < strArr.Length; i++)
            {
                // Empty entries come from repeated spaces and from words already merged into an
                // earlier phrase; they are skipped here and in the output loop.
                if (strArr[i].Length != 0)
                {
                    // A quoted word that already closes its quote, such as "steel", is a phrase of
                    // its own.
                    if (strArr[i].StartsWith("\"") && !(strArr[i].Length > 1 && strArr[i].EndsWith("\"")))
                    {
                        // A lone double quote of length 1 also starts a merge, since it both
                        // starts and ends with a quote but fails the length test.
                        contFlg = true;
                    }
                    int pos = -1;
                    if (contFlg)
                    {
                        // Finds the first later word ending in a quote. If there is none, pos
                        // stays -1, nothing is merged, and the opening quote is stripped later, so
                        // the word stands alone.
                        for (int j = i + 1; j < strArr.Length; j++)
                        {
                            if (strArr[j].EndsWith("\""))
                            {
                                pos = j;
                                break;
                            }
                        }
                        // Folds the words up to and including the closing one into the opening
                        // word and blanks them, so the outer loop passes over them as empty.
                        for (int k = i + 1; k <= pos; k++)
                        {
                            strArr[i] = strArr[i] + " " + strArr[k];
                            strArr[k] = "";
                        }
                        contFlg = false;
                    }
                }
            }
            // Handling Special characters in Search string end.
            foreach (string strSearchItem in strArr)
            {
                if (!string.IsNullOrEmpty(strSearchItem))
                {
                    // Quotes are removed after escaping and apostrophes become spaces, so a
                    // phrase's quote marks never reach the text placed between the "* and *" of
                    // the template.
                    string strCellVal = this.ReplaceEscapeCharacters(strSearchItem.Trim(), "CONTAINS");
                    result = result + " (" + searchTermTemplate.Replace("$STR$", strCellVal.Replace("\"", "").Replace("'", " ")) + ") " + this.FTSLogicalOperator;
                }
            }
            // Strips the last operator, keeping the space before it. With no non-empty word,
            // result is "" and the negative length makes Substring throw
            // ArgumentOutOfRangeException.
            return result.Substring(0, result.Length - this.FTSLogicalOperator.Length);
        }

        /// <summary>
        /// Applies the template to each field and joins the non-empty results with OR, so a row
        /// matches when any search field matches; with no usable field it returns "".
        /// </summary>
        private string GetWhereClauseForObject(System.Xml.XmlNodeList SearchFieldList, string DummyQuery, string DummyField)
        {
            System.Text.StringBuilder whereClause = null;
            string whereClauseBuffer = null;
            whereClause = new System.Text.StringBuilder();
            for (int i = 0; i < SearchFieldList.Count; i++)
            {
                whereClauseBuffer = this.ProcessWhereClause(SearchFieldList.Item(i), DummyQuery, DummyField);
                if (!whereClauseBuffer.Equals(""))
                {
                    if (whereClause.Length > 0)
                    {
                        whereClause.Append(" OR ");

                    }
                    whereClause.Append(whereClauseBuffer);
                }
            }
            return whereClause.ToString();
        }

        /// <summary>
        /// Substitutes the field's FIELDNAME for every occurrence of DummyField in DummyQuery: with
        /// "FIELDNAME = 'x'" and "FIELDNAME", field CODE gives "CODE = 'x'". The ISNAMEDHIERARCHY
        /// child must exist, or reading it throws. An empty DummyField makes string.Replace throw
        /// ArgumentException.
        /// </summary>
        private string ProcessWhereClause(System.Xml.XmlNode SearchFieldNode, string DummyQuery, string DummyField)
        {
            string NamedHierarchy = null;
            string FieldName = null;
            NamedHierarchy = SearchFieldNode.SelectSingleNode("ISNAMEDHIERARCHY").InnerText;

            FieldName = SearchFieldNode.SelectSingleNode("FIELDNAME").InnerText;
            if (FieldName != "")
            {
                // Replacing 'FIELDNAME' in the dummy query by its acutal field name
                return DummyQuery.Replace(DummyField, FieldName);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns SELECT &lt;PRIMARYKEY&gt; FROM &lt;TABLENAME&gt; with no WHERE, so each caller
        /// appends its own where or joins; the names are inserted exactly as read from the XML.
        /// </summary>
        public string GetSelectClauseForObject(System.Xml.XmlNode EntityTypeNode)
        {
            System.Text.StringBuilder TargetObjectQuery = null;
            string TableName = null;
            string PrimaryKey = null;
            TableName = EntityTypeNode.SelectSingleNode("TABLENAME").InnerText;
            PrimaryKey = EntityTypeNode.SelectSingleNode("PRIMARYKEY").InnerText;
            TargetObjectQuery = new System.Text.StringBuilder();
            TargetObjectQuery.AppendFormat("SELECT {0} FROM {1}", PrimaryKey, TableName);
            return TargetObjectQuery.ToString();
        }

        private string GetSelectClauseFromAssociation(System.Xml.XmlNode FacetTypeNode, ulong TargetEntityTypeID)
        {
            System.Text.StringBuilder TargetObjectQuery = null;
            string TableName = null;
            string PrimaryKey = null;
            string EntityTypeID = null;
            TableName = FacetTypeNode.SelectSingleNode("TABLENAME").InnerText;
            PrimaryKey = FacetTypeNode.SelectSingleNode("PRIMARYKEY").InnerText;
            EntityTypeID = FacetTypeNode.SelectSingleNode("TYPEID").InnerText;

            TargetObjectQuery = new System.Text.StringBuilder();
            TargetObjectQuery.AppendFormat(" INSERT INTO @SSFILTEREDTABLE (SSOBJECTID) Select ALOM_ASSOENTITYFACET.ENTITYID from ALOM_ASSOENTITYFACET inner join {0} on ALOM_ASSOENTITYFACET.FACETID = {0}.{1} where ALOM_ASSOENTITYFACET.ENTITYTYPEID = {2} ", TableName, PrimaryKey, TargetEntityTypeID);
            return TargetObjectQuery.ToString();
        }

        /// <summary>
        /// Builds the same INSERT as GetSelectClauseFromAssociation, except that the ENTITYTYPEID
        /// test sits in the join's ON clause and no WHERE is opened. That lets
        /// SearchSubFacetsForQueryStringInFile add another INNER JOIN and extend that join's ON
        /// condition with AND CONTAINS.
        /// </summary>
        private string GetSelectClauseForAssociatedFacetInFile(System.Xml.XmlNode FacetTypeNode, ulong TargetEntityTypeID)
        {
            System.Text.StringBuilder TargetObjectQuery = null;
            string TableName = null;
            string PrimaryKey = null;
            string EntityTypeID = null;
            TableName = FacetTypeNode.SelectSingleNode("TABLENAME").InnerText;
            PrimaryKey = FacetTypeNode.SelectSingleNode("PRIMARYKEY").InnerText;
            EntityTypeID = FacetTypeNode.SelectSingleNode("TYPEID").InnerText;

            TargetObjectQuery = new System.Text.StringBuilder();
            TargetObjectQuery.AppendFormat(" INSERT INTO @SSFILTEREDTABLE (SSOBJECTID) Select ALOM_ASSOENTITYFACET.ENTITYID from ALOM_ASSOENTITYFACET inner join {0} on ALOM_ASSOENTITYFACET.FACETID = {0}.{1} AND ALOM_ASSOENTITYFACET.ENTITYTYPEID = {2} ", TableName, PrimaryKey, TargetEntityTypeID);
            return TargetObjectQuery.ToString();
        }

        /// <summary>
        /// Builds a SELECT of ALOM_ASSEMBLY.CONTAINERID joined to the facet table on its primary
        /// key, ending in a WHERE on ENTITYTYPEID; the type id arrives as int, unlike the ulong of
        /// the other builders.
        /// </summary>
        private string GetSelectClauseFromAssembly(System.Xml.XmlNode FacetTypeNode, int TargetEntityTypeID)
        {
            System.Text.StringBuilder TargetObjectQuery = null;
            string TableName = null;
            string PrimaryKey = null;
            TableName = FacetTypeNode.SelectSingleNode("TABLENAME").InnerText;
            PrimaryKey = FacetTypeNode.SelectSingleNode("PRIMARYKEY").InnerText;

            TargetObjectQuery = new System.Text.StringBuilder();
            TargetObjectQuery.AppendFormat("Select ALOM_ASSEMBLY.CONTAINERID from ALOM_ASSEMBLY inner join {0} on ALOM_ASSOENTITYFACET.FACETID = {0}.{1} where ALOM_ASSOENTITYFACET.ENTITYTYPEID = {2} ", TableName, PrimaryKey, TargetEntityTypeID);
            return TargetObjectQuery.ToString();
        }

        public override Welbeza.OMError SearchTargetObjectForQueryStringInFile(System.Xml.XmlNode ObjectTypeNode, string SearchString, string RelationshipName, ref string TEQuery)
        {
            System.Text.StringBuilder TargetObjectQuery = null;
            Welbeza.OMError OMErr = null;
            string SelectClause = null;
            string TableName = null;
            string PrimaryKey = null;
            string ObjectTypeName = null;
            string fileTextQuery = null;
            string[] arrString = null;
            bool isFileExist = false;
            System.Xml.XmlNode XMLNode = null;
            string tSearchStringFULLTEXT = null;

            try
            {
                if (!string.IsNullOrEmpty(SearchString))
                {
                    // Noise-word removal also upper-cases the text and turns apostrophes into
                    // spaces before any CONTAINS text is built.
                    SearchString = this.RemoveNoiseWords(SearchString);
                }
                if (string.IsNullOrEmpty(SearchString))
                {
                    return null;
                }
                TableName = ObjectTypeNode.SelectSingleNode("TABLENAME").InnerText.ToString();
                PrimaryKey = ObjectTypeNode.SelectSingleNode("PRIMARYKEY").InnerText.ToString();
                ObjectTypeName = ObjectTypeNode.SelectSingleNode("TYPENAME").InnerText.ToString();

                // One FILE field is enough to allow the search on the type's own file text.
                XMLNode = ObjectTypeNode.SelectSingleNode("FIELDCOLLECTION/FIELD[FIELDTYPE = 'FILE']");
                if (XMLNode != null)
                {
                    isFileExist = true;
                }

                TargetObjectQuery = new System.Text.StringBuilder();
                if (RelationshipName != null)
                {
                    // StringSplitOptions.None keeps empty entries, so "R1$ALSEP$" yields R1 and
                    // "", and the empty one is handled like a missing relationship.
                    arrString = RelationshipName.Split(new[] {"$ALSEP$"}, StringSplitOptions.None);
                }
                else
                {
                    arrString = new string[1];
                    arrString[0] = "";
                }

                foreach (string strRelationshipName in arrString)
                {
                    if (string.IsNullOrEmpty(strRelationshipName))
                    {
                        if (!isFileExist)
                        {
                            // Without a relationship and without a FILE field there is nothing to
                            // join, so this entry adds no statement.
                            continue;
                        }
                    }
                    fileTextQuery = this.GetFileTextQuery(strRelationshipName, TableName, PrimaryKey);
                    if (string.IsNullOrEmpty(fileTextQuery))
                    {
                        // A null from GetFileTextQuery skips that relationship instead of failing
                        // the whole search.
                        continue;
                    }
                    // Builds the select and where clause from all the field nodes
                    SelectClause = " INSERT INTO @SSFILTEREDTABLE (SSOBJECTID) ";
                    //Select clause or Entity 
                    SelectClause += this.GetSelectClauseForObject(ObjectTypeNode);
                    // fileTextQuery ends with the join onto ALFCT_SEARCHABLE_FILE_TEXT, so the AND
                    // CONTAINS appended next becomes part of that join's ON condition rather than
                    // a WHERE.
                    TargetObjectQuery.AppendFormat("{0} {1}", SelectClause, fileTextQuery);
                    // After RemoveNoiseWords, red steel arrives as RED STEEL and, if
                    // ReplaceEscapeCharacters leaves those words as they are, becomes  ("*RED*")
                    // AND ("*STEEL*")  with the default operator.
                    tSearchStringFULLTEXT = this.prepareSearchString(SearchString);
                    TargetObjectQuery.AppendFormat(" AND CONTAINS ((FILETEXT),N''{0}'')", tSearchStringFULLTEXT);
                }
                // With no usable relationship this writes an empty string to TEQuery rather than
                // leaving it unchanged.
                TEQuery = TargetObjectQuery.ToString();
                return null;
            }
            catch (System.Exception exc)
            {
                OMErr = new Welbeza.OMError(Welbeza.OMErrorCodes.SERVER_CLIENT_INTERACTION_ERROR, "Exception in Searching TargetObject For QueryString", Welbeza.OMErrorObjectType.OMEOBJECT_CA, ObjectTypeName, Welbeza.OMErrorType.FATAL, exc, "");
                return OMErr;
            }
        }

        /// <summary>
        /// Returns the join chain from an object table to ALFCT_SEARCHABLE_FILE_TEXT, or null when
        /// a lookup fails or an exception occurs. Without a relationship it joins TableName on
        /// PrimaryKey directly. With one, it reads the container entity type and the contained
        /// type: an ENTITY is joined through ALOM_ASSEMBLY and a FACET through
        /// ALOM_ASSOENTITYFACET, and the file text is joined to the container table. Each AddClause
        /// sits directly before the ReadRecord it filters.
        /// </summary>
        private string GetFileTextQuery(string RelationshipName, string TableName, string PrimaryKey)
        {
            Welbeza.OMError OMErr = null;
            System.Xml.XmlNode TypeNode = null;
            System.Text.StringBuilder fileSBQuery = new System.Text.StringBuilder();
            System.Xml.XmlNode ContTypeId = null;
            System.Xml.XmlNode ContsTypeId = null;
            string ReadStr = null;
            string ReadStrContT = null;
            System.Xml.XmlDocument XmlDoc = null;
            System.Xml.XmlDocument XmlDocCont = null;
            string xml_entityTName = null;
            string xml_entityPK = null;
            string xml_contentTName = null;
            string xml_contentPK = null;
            string strContainsType = null;
            fileSBQuery = new System.Text.StringBuilder();
            try
            {
                if (!string.IsNullOrEmpty(RelationshipName))
                {
                    // If TypeNode comes back null, the next line throws and the catch returns
                    // null.
                    this.ReadByRelationShipNameEx(RelationshipName, ref TypeNode);
                    ContTypeId = TypeNode.SelectSingleNode("CONTAINERTYPEID");
                    ContsTypeId = TypeNode.SelectSingleNode("CONTAINSTYPEID");
                    strContainsType = TypeNode.SelectSingleNode("CONTAINSTYPE").InnerText.ToString();
                    // CONTAINERTYPEID selects the ALOM_ENTITYTYPE row whose TABLENAME and
                    // PRIMARYKEY name the container table used for every later join.
                    OMErr = this.AddClause("ENTITYTYPEID", Welbeza.OMFieldDataType.INTEGRAL, Welbeza.OMOperator.EQUALTO, ContTypeId.InnerText.ToString(), Welbeza.OMConjunction.AND);
                    if (!(OMErr == null))
                    {
                        return null;
                    }
                    OMErr = this.ReadRecord("ENTITYTYPE", "ALOM_ENTITYTYPE", null, ref ReadStr);
                    if (!(OMErr == null))
                    {
                        return null;
                    }
                    // An empty read leaves the container names null, which the ENTITY and FACET
                    // branches answer by returning null.
                    if (!string.IsNullOrEmpty(ReadStr))
                    {
                        XmlDoc = new System.Xml.XmlDocument();
                        XmlDoc.LoadXml(ReadStr);
                        xml_entityTName = XmlDoc.SelectSingleNode("ENTITYTYPE/TABLENAME").InnerText.ToString();
                        xml_entityPK = XmlDoc.SelectSingleNode("ENTITYTYPE/PRIMARYKEY").InnerText.ToString();
                    }
                    // CONTAINSTYPE is compared without case; a value that is neither ENTITY nor
                    // FACET adds no middle joins.
                    if (strContainsType.ToUpper().Equals("ENTITY"))
                    {
                        OMErr = this.AddClause("ENTITYTYPEID", Welbeza.OMFieldDataType.INTEGRAL, Welbeza.OMOperator.EQUALTO, ContsTypeId.InnerText.ToString(), Welbeza.OMConjunction.AND);
                        if (!(OMErr == null))
                        {
                            return null;
                        }
                        OMErr = this.ReadRecord("ENTITYTYPE", "ALOM_ENTITYTYPE", null, ref ReadStrContT);
                        if (!(OMErr == null))
                        {
                            return null;
                        }
                        if (!string.IsNullOrEmpty(ReadStrContT))
                        {
                            XmlDocCont = new System.Xml.XmlDocument();
                            XmlDocCont.LoadXml(ReadStrContT);
                            xml_contentTName = XmlDocCont.SelectSingleNode("ENTITYTYPE/TABLENAME").InnerText.ToString();
                            xml_contentPK = XmlDocCont.SelectSingleNode("ENTITYTYPE/PRIMARYKEY").InnerText.ToString();
                        }
                        if (xml_entityTName != null && xml_entityPK != null)
                        {
                            // For container T1 and contained T2, both keyed ID, this branch yields
                            // " INNER JOIN ALOM_ASSEMBLY ON T1.ID = ALOM_ASSEMBLY.CONTAINERID
                            // INNER JOIN T2 ON ALOM_ASSEMBLY.CONTAINSID = T2.ID ", then the file
                            // text join on T1.ID.
                            fileSBQuery.AppendFormat(" INNER JOIN ALOM_ASSEMBLY ON {0}.{1} = ALOM_ASSEMBLY.CONTAINERID ", xml_entityTName, xml_entityPK);
                        }
                        else
                        {
                            return null;
                        }
                        if (xml_contentTName != null && xml_contentPK != null)
                        {
                            fileSBQuery.AppendFormat(" INNER JOIN {0} ON ALOM_ASSEMBLY.CONTAINSID = {0}.{1} ", xml_contentTName, xml_contentPK);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else if (strContainsType.ToUpper().Equals("FACET"))
                    {
                        // Facet types are read from ALOM_FACETTYPE and filtered by FACETTYPEID
                        // rather than ENTITYTYPEID.
                        OMErr = this.AddClause("FACETTYPEID", Welbeza.OMFieldDataType.INTEGRAL, Welbeza.OMOperator.EQUALTO, ContsTypeId.InnerText.ToString(), Welbeza.OMConjunction.AND);
                        if (!(OMErr == null))
                        {
                            return null;
                        }
                        OMErr = this.ReadRecord("FACETTYPE", "ALOM_FACETTYPE", null, ref ReadStrContT);
                        if (!(OMErr == null))
                        {
                            return null;
                        }
                        if (!string.IsNullOrEmpty(ReadStrContT))
                        {
                            XmlDocCont = new System.Xml.XmlDocument();
                            XmlDocCont.LoadXml(ReadStrContT);
                            xml_contentTName = XmlDocCont.SelectSingleNode("FACETTYPE/TABLENAME").InnerText.ToString();
                            xml_contentPK = XmlDocCont.SelectSingleNode("FACETTYPE/PRIMARYKEY").InnerText.ToString();
                        }
                        if (xml_entityTName != null && xml_entityPK != null)
                        {
                            fileSBQuery.AppendFormat(" INNER JOIN ALOM_ASSOENTITYFACET ON {0}.{1} = ALOM_ASSOENTITYFACET.ENTITYID ", xml_entityTName, xml_entityPK);
                        }
                        else
                        {
                            return null;
                        }
                        if (xml_contentTName != null && xml_contentPK != null)
                        {
                            fileSBQuery.AppendFormat(" INNER JOIN {0} ON ALOM_ASSOENTITYFACET.FACETID = {0}.{1} ", xml_contentTName, xml_contentPK);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    // common table to store blob of all entities/facets.
                    fileSBQuery.AppendFormat("INNER JOIN ALFCT_SEARCHABLE_FILE_TEXT ON {0}.{1} = ALFCT_SEARCHABLE_FILE_TEXT.OBJECTID", xml_entityTName, xml_entityPK);
                }
                else
                {
                    // Without a relationship the object's own table is joined, e.g. INNER JOIN
                    // ALFCT_SEARCHABLE_FILE_TEXT ON T1.ID = ALFCT_SEARCHABLE_FILE_TEXT.OBJECTID.
                    fileSBQuery.AppendFormat("INNER JOIN ALFCT_SEARCHABLE_FILE_TEXT ON {0}.{1} = ALFCT_SEARCHABLE_FILE_TEXT.OBJECTID", TableName, PrimaryKey);
                }
                return fileSBQuery.ToString();
            }
            catch
            {
                // Any exception, including a missing XML child, yields null, which
                // SearchTargetObjectForQueryStringInFile treats as a relationship to skip.
                return null;
            }
        }

        public override Welbeza.OMError SearchSubFacetsForQueryStringInFile(System.Xml.XmlNode ObjectTypeNode, ulong TargetObjectTypeID, string simpleSearchQueryString, ref string RFQuery)
        {
            System.Text.StringBuilder TargetObjectQuery = null;
            Welbeza.OMError OMErr = null;
            string SelectClause = null;
            string ObjectPrimaryKey = null;
            string ObjectTableName = null;
            string ObjectTypeName = null;
            string FacetWhereClause = null;
            bool isFileExist = false;
            System.Xml.XmlNode fileNode = null;
            string tSearchStringFULLTEXT = null;
            Welbeza.OMError functionReturnValue = default(Welbeza.OMError);
            try
            {
                if (!string.IsNullOrEmpty(simpleSearchQueryString))
                {
                    simpleSearchQueryString = this.RemoveNoiseWords(simpleSearchQueryString);
                }
                if (string.IsNullOrEmpty(simpleSearchQueryString))
                {
                    return null;
                }
                string objectType = ObjectTypeNode.SelectSingleNode("OBJECTTYPE").InnerText.ToString();
                ObjectTableName = ObjectTypeNode.SelectSingleNode("TABLENAME").InnerText.ToString();
                ObjectPrimaryKey = ObjectTypeNode.SelectSingleNode("PRIMARYKEY").InnerText.ToString();

                ObjectTypeName = ObjectTypeNode.SelectSingleNode("TYPENAME").InnerText.ToString();
                fileNode = ObjectTypeNode.SelectSingleNode("FIELDCOLLECTION/FIELD[FIELDTYPE = 'FILE']");
                if (fileNode != null)
                {
                    isFileExist = true;
                }
                if (isFileExist)
                {
                    TargetObjectQuery = new System.Text.StringBuilder();
                    // Builds the select and where clause from all the field nodes
                    FacetWhereClause = this.GetFacetFileQuery(ObjectTableName, ObjectPrimaryKey);
                    // GetFacetFileQuery returns null only when the table name or primary key is
                    // empty.
                    if (!string.IsNullOrEmpty(FacetWhereClause))
                    {
                        SelectClause = this.GetSelectClauseForAssociatedFacetInFile(ObjectTypeNode, TargetObjectTypeID);
                        // With TargetObjectTypeID 5 the text reads "...
                        // ALOM_ASSOENTITYFACET.ENTITYTYPEID = 5  INNER JOIN
                        // ALFCT_SEARCHABLE_FILE_TEXT ON T.PK =
                        // ALFCT_SEARCHABLE_FILE_TEXT.OBJECTID", and the AND CONTAINS added next
                        // joins that last ON clause.
                        TargetObjectQuery.AppendFormat("{0} {1} ", SelectClause, FacetWhereClause);
                        tSearchStringFULLTEXT = this.prepareSearchString(simpleSearchQueryString);
                        TargetObjectQuery.AppendFormat(" AND CONTAINS ((FILETEXT),N''{0}'')", tSearchStringFULLTEXT);
                        RFQuery = TargetObjectQuery.ToString();
                    }
                }
                functionReturnValue = null;
            }
            catch (System.Exception exc)
            {
                OMErr = new Welbeza.OMError(Welbeza.OMErrorCodes.SERVER_CLIENT_INTERACTION_ERROR, "Exception in Searching TargetObject For QueryString", Welbeza.OMErrorObjectType.OMEOBJECT_ENTITY, ObjectTypeName, Welbeza.OMErrorType.FATAL, exc, "");
                functionReturnValue = OMErr;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Returns the single join from the object's table to ALFCT_SEARCHABLE_FILE_TEXT on its
        /// primary key, or null when either name is null or empty.
        /// </summary>
        private string GetFacetFileQuery(string ObjectTableName, string ObjectPrimaryKey)
        {
            System.Text.StringBuilder fileSBQuery = null;
            try
            {
                fileSBQuery = new System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(ObjectTableName) && !string.IsNullOrEmpty(ObjectPrimaryKey))
                {
                    fileSBQuery.AppendFormat(" INNER JOIN ALFCT_SEARCHABLE_FILE_TEXT ON {0}.{1} = ALFCT_SEARCHABLE_FILE_TEXT.OBJECTID ", ObjectTableName, ObjectPrimaryKey);
                }
                else
                {
                    return null;
                }
                return fileSBQuery.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Strips noise words and returns the remaining text upper-cased and trimmed, possibly
        /// empty. The tenant configuration's CONFIGURATION/FULLTEXTSEARCH/NOISEWORDS node, when
        /// present, replaces the built-in list; either list is split on |. Entries keep their
        /// surrounding spaces, so only space-bounded words go: red and the blue becomes " RED AND
        /// THE BLUE ", then " RED THE BLUE ", then " RED BLUE ", and finally RED BLUE.
        /// </summary>
        private string RemoveNoiseWords(string SearchString)
        {
            string[] dialectTokens = null;
            string strDefaultDiaList = " 1 | 2 | 3 | 4 | 5 | 6 | 7 | 8 | 9 | 0 | $ | ! | @ | # | $ | % | ^ | & | * | ( | ) | - | _ | + | = | [ | ] | { | } | about | after | all | also | an | and | another | any | are | as | at | be | because | been | before | being | between | both | but | by | came | can | come | could | did | do | does | each | else | for | from | get | got | has | had | he | have | her | here | him | himself | his | how | if | in | into | is | it | its | just | like | make | many | me | might | more | most | much | must | my | never | now | of | on | only | or | other | our | out | over | re | said | same | see | should | since | so | some | still | such | take | than | that | the | their | them | then | there | these | they | this | those | through | to | too | under | up | use | very | want | was | way | we | well | were | what | when | where | which | while | who | will | with | would | you | your | a | b | c | d | e | f | g | h | i | j | k | l | m | n | o | p | q | r | s | t | u | v | w | x | y | z ";
            string NoiseWords = null;
            // The file is loaded outside the try, so a missing or unreadable file throws to the
            // calling Search method, whose catch reports it as an OMError.
            string strFilePath = Welbeza.ALCommon.GetTenantXMLPath(this.TenantName);
            System.Xml.XmlDocument xmlDcmt = new System.Xml.XmlDocument();
            // A null XmlResolver stops the load from fetching external DTDs or entities the file
            // refers to.
            xmlDcmt.XmlResolver = null;
            xmlDcmt.Load(strFilePath);

            // Upper-casing matches the upper-cased list entries in any letter case; apostrophes
            // become spaces, so don't is searched as DON T.
            SearchString = SearchString.ToUpper();
            SearchString = SearchString.Replace("'", " ");

            if (xmlDcmt.SelectSingleNode("CONFIGURATION/FULLTEXTSEARCH/NOISEWORDS") != null)
            {
                NoiseWords = xmlDcmt.SelectSingleNode("CONFIGURATION/FULLTEXTSEARCH/NOISEWORDS").InnerText;
            }
            if (NoiseWords != null)
            {
                // A configured list must keep the " word " form with spaces on both sides, or its
                // entries remove matching text inside longer words.
                strDefaultDiaList = NoiseWords;
            }

            //searching paramter should start and end with space for removing starting and ending noise word.
            SearchString = " " + SearchString + " ";
            string derivedDiaList = strDefaultDiaList;
            dialectTokens = (derivedDiaList).Split('|');
            string FilterString = null;

            try
            {
                foreach (string key in dialectTokens)
                {
                    // Entries are applied in list order to the whole string. An empty entry, as an
                    // empty configured list gives, makes string.Replace throw ArgumentException,
                    // and the method returns null.
                    SearchString = SearchString.Replace(key.ToUpper(), " ");
                }
                FilterString = SearchString.Trim();
            }
            catch
            {
                // The callers treat null like an empty result and build no query.
                FilterString = null;
            }
            return FilterString;
        }

        private void ParameterizeDynamicSQL(Welbeza.NSearchCommon NSearchCommonObj, System.Text.StringBuilder DynamicSQL, ref System.Text.StringBuilder OutPutSQL)
        {
            System.Text.StringBuilder strVariablesDefinition = new System.Text.StringBuilder();
            System.Text.StringBuilder strVariablesValues = new System.Text.StringBuilder();
            System.Text.StringBuilder strVariablesParams = new System.Text.StringBuilder();
            int varCounter = 0;
            string currVariable = "@Var";
            OutPutSQL.Append("DECLARE @SQLString nvarchar(MAX); DECLARE @ParmDefinition nvarchar(MAX);");
            OutPutSQL.AppendFormat(Environment.NewLine);
            string strTempSQL = DynamicSQL.ToString();
            foreach (Welbeza.HierarchyObject oHierObj in this.m_NSearchCommonObj.HierarchyObjectList)
            {
                foreach (Welbeza.FilterCollection oFilterCollObj in oHierObj.FilterCollectionList)
                {
                    for (int i = 0; i < oFilterCollObj.m_ParameterizedVariables.Count; i++)
                    {
                        // Matching needs a space on both sides, so a placeholder at the very start
                        // or end of the text, or next to a comma or bracket, is left as it is.
                        if (DynamicSQL.ToString().Contains(" " + oFilterCollObj.m_ParameterizedVariables[i] + " "))
                        {
                            // varCounter rises only for placeholders that are found, so names run
                            // consecutively from @Var0 whatever their list positions.
                            currVariable = "@Var" + varCounter.ToString();
                            OutPutSQL.AppendFormat("DECLARE {0} {1};", currVariable, oFilterCollObj.m_FieldDataType);
                            OutPutSQL.AppendFormat(Environment.NewLine);
                            if (string.IsNullOrEmpty(strVariablesDefinition.ToString()))
                            {
                                strVariablesDefinition.AppendFormat("{0} {1}", currVariable, oFilterCollObj.m_FieldDataType);
                            }
                            else
                            {
                                strVariablesDefinition.AppendFormat(" ,{0} {1}", currVariable, oFilterCollObj.m_FieldDataType);
                            }
                            // The value is read at the same index as the placeholder, so
                            // m_FieldValueParameterized and m_ParameterizedVariables must stay
                            // parallel; doubled quotes are undone, so a stored ''abc'' becomes the
                            // literal 'abc' here.
                            strVariablesValues.AppendFormat("SET {0} = {1};", currVariable, oFilterCollObj.m_FieldValueParameterized[i].Replace("''", "'"));
                            strVariablesValues.AppendFormat(Environment.NewLine);
                            if (string.IsNullOrEmpty(strVariablesParams.ToString()))
                            {
                                strVariablesParams.AppendFormat("{0}", currVariable);
                            }
                            else
                            {
                                strVariablesParams.AppendFormat(",{0}", currVariable);
                            }
                            varCounter = varCounter + 1;
                            if (string.IsNullOrEmpty(strTempSQL))
                            {
                                // Every occurrence of the spaced placeholder is replaced, so
                                // repeated uses in the statement share one variable.
                                strTempSQL = strTempSQL.Replace(" " + oFilterCollObj.m_ParameterizedVariables[i] + " ", " " + currVariable + " ");
                            }
                            else
                            {
                                strTempSQL = strTempSQL.Replace(" " + oFilterCollObj.m_ParameterizedVariables[i] + " ", " " + currVariable + " ");
                            }
                        }
                    }
                    
                }
            }
            // For DynamicSQL "SELECT X FROM T WHERE A = P1 " with placeholder P1, type int and
            // value 5, the lines are: the two DECLAREs, DECLARE @Var0 int;, SET @SQLString =
            // N'SELECT X FROM T WHERE A = @Var0 ';, SET @ParmDefinition = N'@Var0 int', SET @Var0
            // = 5;, and EXECUTE sp_executesql @SQLString, @ParmDefinition, @Var0.
            OutPutSQL.AppendFormat("SET @SQLString = N'{0}';", strTempSQL);
            OutPutSQL.AppendFormat(Environment.NewLine);
            OutPutSQL.AppendFormat("SET @ParmDefinition = N'");
            OutPutSQL.AppendFormat(strVariablesDefinition.ToString());
            OutPutSQL.AppendFormat("'");
            OutPutSQL.AppendFormat(Environment.NewLine);
            OutPutSQL.Append(strVariablesValues);
            // Without parameters the call passes only the statement and an empty definition.
            if(strVariablesParams.Length>0)
            {
                OutPutSQL.AppendFormat("EXECUTE sp_executesql @SQLString, @ParmDefinition, {0}", strVariablesParams.ToString());
            }
            else
            {
                OutPutSQL.AppendFormat("EXECUTE sp_executesql @SQLString, @ParmDefinition");
            }
                
        }

        /// <summary>
        /// Removes the xsi namespace declaration and the xsi:nil attribute in both its 1 and true
        /// forms, by exact text match only; StringBuilder.Replace changes the builder in place and
        /// returns the same instance.
        /// </summary>
        private void RemoveXMLNameSpaceDeclarations(ref System.Text.StringBuilder SB_OutputXML)
        {
            SB_OutputXML = SB_OutputXML.Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "");
            SB_OutputXML = SB_OutputXML.Replace(" xsi:nil=\"1\"", "");
            SB_OutputXML = SB_OutputXML.Replace(" xsi:nil=\"true\"", "");
        }
    }
}
