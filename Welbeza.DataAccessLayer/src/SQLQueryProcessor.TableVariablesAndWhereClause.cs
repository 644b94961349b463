/*
 * Turns a search's filters into T-SQL text. PrepareTableVariable finds a filter in a
 * HierarchyObject, builds a batch that declares a one-column table variable and fills it with
 * matching row IDs, and appends a TableVariableCollection describing it to the caller's list.
 * ValidateFilterCombination checks that the parentheses in a combination string balance. The two
 * relationship lookups match RelationshipCollection entries by upper-cased name.
 * PrepareWhereClause groups clauses under those relationships and removes the ones it consumes
 * from the caller's SortedList. PrepareSortColumnValues renders one value per entry of the shared
 * m_NSearchCommonObj.m_SortPartitionColumnsList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using Microsoft.Data.SqlXml;
using System.Runtime.CompilerServices;

namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor : QueryProcessor
    {
        #region PRIVATE METHODS

        /// <summary>
        /// Returns null on success or an OMError, and every exception is caught and wrapped.
        /// TableVariableName is assigned through the ref parameter before most of the failure
        /// points, so the caller may see a name even when an error comes back. A
        /// TableVariableCollection is added to TableVariableCollectionListObj only when the whole
        /// query has been built, so a failed call leaves the list unchanged. The query goes one of
        /// two ways: straight against the hierarchy's own table when the filter has no relationship
        /// name, or through a relationship table otherwise.
        /// </summary>
        private OMError PrepareTableVariable(string FilterID, HierarchyObject HierarchyObj, List<TableVariableCollection> TableVariableCollectionListObj , ref string TableVariableName)
        {
            XmlNode     TypeDetailsNode                     = null;
            XmlNode     FilterPrimaryKeyNode                = null;

            OMError     ErrorObj                            = null;

            StringBuilder StrBuildObj                       = null;
            StringBuilder QueryString                       = null;

            string        RelationshipName                     = null;
            ulong           RelationshipTypeID                 = 0;
            ulong           ContainerTypeID                    = 0;
            ulong           ContainsTypeID                     = 0;
            ulong           FilterTypeID                       = 0;
            string          ContainerType                      = null;
            string          ContainsType                       = null;
            string          FilterTypeName                     = null;
            string          RelatedPropertyName                = null;
            string          FilterBaseTypeName                 = null;
            bool            IsSelfReferenced                   = false;
            bool            IsFilterAssociationFoundInHierarchy = false;
            
            FilterCollection                FilterCollectionObj = null;
            TableVariableCollection         TableVariableCollectionObj = null;
            long UniquId = 0;
            string QueryFormat = null;
            try
            {
                // Linear search over the hierarchy's filters, comparing m_FilterID as a string.
                // The first match wins, so a duplicate ID later in the list is never used.
                IsFilterAssociationFoundInHierarchy = false;
                foreach (FilterCollection TempFilterCollectionObj in HierarchyObj.FilterCollectionList)
                {
                    if (TempFilterCollectionObj.m_FilterID.ToString() == FilterID)
                    {
                        IsFilterAssociationFoundInHierarchy = true;
                        FilterCollectionObj = TempFilterCollectionObj;
                        break;
                    }
                }
                // An unknown FilterID is reported as a NewSearchException, and nothing is built.
                if (!IsFilterAssociationFoundInHierarchy)
                {
                    ErrorObj = new OMError(OMErrorCodes.NewSearchException, "Filter (" + FilterID + ") not found", OMErrorObjectType.NSEARCH);
                    return ErrorObj;
                }

                // The unique number goes at the end of the variable name, so repeated calls for
                // the same table and filter declare different variables. For example, table ITEMS,
                // filter "3" and id 17 give "@FILTER_ITEMS_317".
                ErrorObj = GetUniqueId(ref UniquId);
                if (ErrorObj != null)
                {
                    return ErrorObj;
                }

                QueryString = new StringBuilder();
                RelationshipName = FilterCollectionObj.m_RelationshipName;

                // Null or empty relationship name: the filter tests columns of the hierarchy's own
                // table, so the SELECT needs no join.
                if (RelationshipName == null || RelationshipName == "")
                {
                    // In this path the self-referenced flag comes from m_IsFilterCombinationAdded
                    // and is passed on to GetFilterString, which decides how it is used.
                    IsSelfReferenced = HierarchyObj.m_IsFilterCombinationAdded;

                    TableVariableName = "@FILTER_" + HierarchyObj.m_TableName + "_" + FilterID + UniquId;

                   

                    // The statements are joined only by trailing spaces, with no semicolons or
                    // newlines. Every fragment appended below keeps that trailing space.
                    QueryString.AppendFormat("DECLARE {0} TABLE ", TableVariableName);
                    QueryString.Append("(FILTEREDOBJID NUMERIC) ");
                    // Type details for the hierarchy's own type must be loaded before
                    // GetFilterString, which reads them through TypeDetailsNode.
                    ErrorObj = ReadTypeDetails(HierarchyObj.m_ObjectType, HierarchyObj.m_ObjectTypeID, ref TypeDetailsNode);
                    if (ErrorObj != null)
                    {
                        return ErrorObj;
                    }

                    StrBuildObj = new StringBuilder();
                    // GetFilterString writes the condition text into StrBuildObj. In the
                    // IN-optimized branch that text is used as an XML document, not as a WHERE
                    // condition.
                    ErrorObj = GetFilterString(HierarchyObj.m_TableName, FilterCollectionObj, ref StrBuildObj, ref TypeDetailsNode, IsSelfReferenced);
                    
                    if (ErrorObj != null)
                    {
                        return ErrorObj;
                    }

                    // IN-optimized filters load their IDs from an XML document with OPENXML
                    // instead of selecting them from the table. A second unique number is drawn,
                    // so the handle and document variable names do not follow the table variable's
                    // suffix.
                    if (FilterCollectionObj.m_IsINOptimized)
                    {
                        ErrorObj = GetUniqueId(ref UniquId);
                        if (ErrorObj != null)
                        {
                            return ErrorObj;
                        }

                        string xmlDocumentParamName = "@xmlDocument" + UniquId;
                        string xmlDocumentHandleName = "@docHandle" + UniquId;

                        QueryString.Append("DECLARE ");
                        QueryString.Append(xmlDocumentHandleName);
                        QueryString.Append(" int ");

                        QueryString.Append("declare ");
                        QueryString.Append(xmlDocumentParamName);
                        QueryString.Append(" nvarchar(max) ");

                        // The string delimiters are written as doubled single quotes, the escaped
                        // form of a quote inside an enclosing T-SQL string literal. This batch
                        // therefore reads correctly only when it is nested in such a literal. The
                        // same applies to the OPENXML path below.
                        QueryString.Append("set " + xmlDocumentParamName + " = N''");                        
                        QueryString.Append(StrBuildObj);
                        QueryString.Append("''");

                        // sp_xml_preparedocument parses the document and returns an int handle in
                        // the OUTPUT variable. OPENXML needs that handle, and
                        // sp_xml_removedocument releases it at the end of the batch.
                        QueryString.Append("EXEC sp_xml_preparedocument " + xmlDocumentHandleName + " OUTPUT, " + xmlDocumentParamName + " ");

                        // Rows are read from the /ROOT/IDLIST elements, and the WITH schema maps
                        // the FILTEREDOBJID column (attribute-centric by default). StrBuildObj
                        // must supply that shape for any IDs to be inserted.
                        QueryString.Append("INSERT " + TableVariableName + " " + "SELECT *  " +
                                                "FROM OPENXML(" + xmlDocumentHandleName + ", N''/ROOT/IDLIST'')  " +
                                                "  WITH (FILTEREDOBJID NUMERIC) " +
                                                "EXEC sp_xml_removedocument " + xmlDocumentHandleName + " ");
                    }
                    else
                    {
                        // Plain path: the table variable receives the primary key of every row of
                        // the hierarchy table that satisfies the filter condition.
                        QueryFormat =  string.Format("INSERT INTO {0} (FILTEREDOBJID) ", TableVariableName) ;
                        QueryString.AppendFormat(QueryFormat);
                        QueryString.AppendFormat("SELECT {0} FROM {1} ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName);
                        QueryString.AppendFormat("WHERE {0}", StrBuildObj);
                    }

                    // The descriptor records the variable name, the full batch text and the key
                    // column. m_IsTableVariableInWhereClause starts false.
                    TableVariableCollectionObj = new TableVariableCollection();
                    TableVariableCollectionObj.m_TableVariableName = TableVariableName;
                    TableVariableCollectionObj.m_Query = QueryString.ToString();
                    TableVariableCollectionObj.m_TableVariablePrimaryKey = "FILTEREDOBJID";
                    TableVariableCollectionObj.m_FilterID = FilterID;
                    TableVariableCollectionObj.m_IsTableVariableInWhereClause = false;
                    TableVariableCollectionListObj.Add(TableVariableCollectionObj);
                }

                else
                {
                    // With a relationship, the name carries the relationship name instead of the
                    // table name. The suffix rule is the same as above.
                    TableVariableName = "@FILTER_" + RelationshipName + "_" + FilterID + UniquId;

                    QueryString.AppendFormat("DECLARE {0} TABLE ", TableVariableName);
                    QueryString.Append("(FILTEREDOBJID NUMERIC) ");
                    // Only the INSERT header is written here. The SELECT that fills it is appended
                    // by one of the four branches further down, chosen by the relationship's
                    // container and contains types.
                    QueryString.AppendFormat("INSERT INTO {0} (FILTEREDOBJID) ", TableVariableName);

                    StrBuildObj = new StringBuilder();

                    // ReadByRelationShipNameEx loads the relationship definition into
                    // TypeDetailsNode. A failure is re-issued under the NewSearchException code,
                    // keeping the other fields of the original error.
                    ErrorObj = ReadByRelationShipNameEx(RelationshipName, ref TypeDetailsNode);

                    if (ErrorObj != null)
                    { 
                        ErrorObj = new OMError(OMErrorCodes.NewSearchException, ErrorObj.ErrorMessage, ErrorObj.ObjectType, ErrorObj.ObjectTypeName, ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                        return ErrorObj;
                    }

                    // A missing node or a non-numeric ID throws here (NullReferenceException or
                    // FormatException). The outer catch turns that into the generic
                    // PrepareTableVariable error.
                    RelationshipTypeID = ulong.Parse(TypeDetailsNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText.ToString());
                    ContainerTypeID = ulong.Parse(TypeDetailsNode.SelectSingleNode("CONTAINERTYPEID").InnerText.ToString());
                    ContainsTypeID = ulong.Parse(TypeDetailsNode.SelectSingleNode("CONTAINSTYPEID").InnerText.ToString());
                    ContainerType = TypeDetailsNode.SelectSingleNode("CONTAINERTYPE").InnerText.ToString();
                    ContainsType = TypeDetailsNode.SelectSingleNode("CONTAINSTYPE").InnerText.ToString();

                    // Entity-to-entity relationship: work out which side the hierarchy type is on.
                    // For example, with container 5 and contains 9, a hierarchy of type 5 gives
                    // FilterTypeID 9 and RelatedPropertyName CONTAINSID. A hierarchy of type 9
                    // gives FilterTypeID 5 and CONTAINERID.
                    if (ContainerType.ToUpper() == "ENTITY" && ContainsType.ToUpper() == "ENTITY")
                    {
                        if (HierarchyObj.m_ObjectTypeID == ContainerTypeID)
                        {
                            FilterTypeID = ContainsTypeID;
                            FilterTypeName = "ENTITY";
                            RelatedPropertyName = "CONTAINSID";
                        }
                        else if (HierarchyObj.m_ObjectTypeID == ContainsTypeID)
                        {
                            FilterTypeID = ContainerTypeID;
                            FilterTypeName = "ENTITY";
                            RelatedPropertyName = "CONTAINERID";
                        }

                        // When both sides are the hierarchy's own type, the first test above has
                        // already chosen CONTAINSID (top-down). BOTTOMUP, compared
                        // case-insensitively, switches the filtered side to CONTAINERID.
                        if (ContainerTypeID == HierarchyObj.m_ObjectTypeID && ContainsTypeID == HierarchyObj.m_ObjectTypeID)
                        {
                            IsSelfReferenced = true;

                            if (FilterCollectionObj.m_IsParent != null && FilterCollectionObj.m_IsParent.ToUpper().CompareTo("BOTTOMUP") == 0)
                            {
                                RelatedPropertyName = "CONTAINERID";
                            }
                        }

                        // FilterBaseTypeName picks the SQL shape built below: RelatedEntity and
                        // FacetFacet join through ALOM_ASSEMBLY. RelatedFacet is handled by the
                        // branches that test the hierarchy's object type.
                        FilterBaseTypeName = "RelatedEntity";
                    }

                    else if (ContainerType.ToUpper() == "FACET" && ContainsType.ToUpper() == "FACET")
                    {
                        if (HierarchyObj.m_ObjectTypeID == ContainerTypeID)
                        {
                            FilterTypeID = ContainsTypeID;
                            FilterTypeName = "FACET";
                            RelatedPropertyName = "CONTAINSID";
                        }
                        else if (HierarchyObj.m_ObjectTypeID == ContainsTypeID)
                        {
                            FilterTypeID = ContainerTypeID;
                            FilterTypeName = "FACET";
                            RelatedPropertyName = "CONTAINERID";
                        }

                        if (ContainerTypeID == HierarchyObj.m_ObjectTypeID && ContainsTypeID == HierarchyObj.m_ObjectTypeID)
                        {
                            IsSelfReferenced = true;

                            if (FilterCollectionObj.m_IsParent != null && FilterCollectionObj.m_IsParent.ToUpper().CompareTo("BOTTOMUP") == 0)
                            {
                                RelatedPropertyName = "CONTAINERID";
                            }
                        }

                        FilterBaseTypeName = "FacetFacet";
                    }

                    else if (ContainerType.ToUpper() == "ENTITY" && ContainsType.ToUpper() == "FACET")
                    {
                        if (HierarchyObj.m_ObjectTypeID == ContainerTypeID)
                        {
                            FilterTypeID = ContainsTypeID;
                            FilterTypeName = "FACET";
                        }
                        else if (HierarchyObj.m_ObjectTypeID == ContainsTypeID)
                        {
                            FilterTypeID = ContainerTypeID;
                            FilterTypeName = "ENTITY";
                        }

                        FilterBaseTypeName = "RelatedFacet";
                    }

                    // TypeDetailsNode is reused here and now holds the filter-side type. Its
                    // PRIMARYKEY and TYPENAME feed the joins below, and GetFilterString reads it
                    // afterwards.
                    ErrorObj = ReadTypeDetails(FilterTypeName, FilterTypeID, ref TypeDetailsNode);
                    if (ErrorObj != null)
                    {
                        return ErrorObj;
                    }

                    // This node's InnerText is the key column of the related table, used in every
                    // join that reaches it.
                    FilterPrimaryKeyNode = TypeDetailsNode.SelectSingleNode("PRIMARYKEY");

                    // The hierarchy table is aliased as its name plus FilterID. For example, ITEMS
                    // with filter 3 becomes "FROM ITEMS ITEMS3", and the assembly alias becomes
                    // ASSEMBLY3.
                    if (FilterBaseTypeName == "RelatedEntity")
                    {
                        QueryString.AppendFormat("SELECT {1}{2}.{0} FROM {1} {1}{2} ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName, FilterID);

                        // The hierarchy row joins ALOM_ASSEMBLY on the opposite column to the one
                        // that leads to the filter type. BOTTOMUP self-references join the
                        // hierarchy on CONTAINSID, because RelatedPropertyName was set to
                        // CONTAINERID. TOPDOWN, and non-self-referenced or null m_IsParent cases,
                        // use the default pairing.
                        if ( IsSelfReferenced && FilterCollectionObj.m_IsParent != null)
                        {
                            if (FilterCollectionObj.m_IsParent.ToUpper().CompareTo("BOTTOMUP") == 0)
                            {
                                QueryString.AppendFormat("INNER JOIN ALOM_ASSEMBLY ASSEMBLY{0} ON {1}{0}.{2} = ASSEMBLY{0}.CONTAINSID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                            }
                            else if (FilterCollectionObj.m_IsParent.ToUpper().CompareTo("TOPDOWN") == 0)
                            {
                                if (RelatedPropertyName == "CONTAINSID")
                                {
                                    QueryString.AppendFormat("INNER JOIN ALOM_ASSEMBLY ASSEMBLY{0} ON {1}{0}.{2} = ASSEMBLY{0}.CONTAINERID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                                }
                                else
                                {
                                    QueryString.AppendFormat("INNER JOIN ALOM_ASSEMBLY ASSEMBLY{0} ON {1}{0}.{2} = ASSEMBLY{0}.CONTAINSID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                                }
                            }
                        }
                        else if (RelatedPropertyName == "CONTAINSID")
                        {
                            QueryString.AppendFormat("INNER JOIN ALOM_ASSEMBLY ASSEMBLY{0} ON {1}{0}.{2} = ASSEMBLY{0}.CONTAINERID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                        }
                        else
                        {
                            QueryString.AppendFormat("INNER JOIN ALOM_ASSEMBLY ASSEMBLY{0} ON {1}{0}.{2} = ASSEMBLY{0}.CONTAINSID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                        }

                        // Only assembly rows of this relationship's type take part in the join.
                        QueryString.AppendFormat("AND ASSEMBLY{0}.RELATIONSHIPTYPEID = {1} ", FilterID, RelationshipTypeID);

                        // The related table name is built as "ALENT_" plus the filter type's
                        // TYPENAME. From here on FilterTypeName holds a table name, not "ENTITY"
                        // or "FACET".
                        FilterTypeName = "ALENT_" + TypeDetailsNode.SelectSingleNode("TYPENAME").InnerText;

                        // The related table joins on the assembly column named by
                        // RelatedPropertyName: CONTAINSID reaches the contained rows and
                        // CONTAINERID the containers.
                        if (RelatedPropertyName == "CONTAINSID")
                        {
                            QueryString.AppendFormat("INNER JOIN {0} ON ASSEMBLY{1}.CONTAINSID = {2}.{3} ", FilterTypeName, FilterID, FilterTypeName, FilterPrimaryKeyNode.InnerText);
                        }
                        else
                        {
                            QueryString.AppendFormat("INNER JOIN {0} ON ASSEMBLY{1}.CONTAINERID = {2}.{3}  ", FilterTypeName, FilterID, FilterTypeName, FilterPrimaryKeyNode.InnerText);
                        }

                        // The condition is now built against the related table, with
                        // self-reference turned off, so the filter tests the related rows. Only
                        // the hierarchy's keys are selected.
                        StrBuildObj = new StringBuilder();
                        ErrorObj = GetFilterString(FilterTypeName, FilterCollectionObj, ref StrBuildObj, ref TypeDetailsNode, false);  

                        if (ErrorObj != null)
                        {
                            return ErrorObj;
                        }

                        QueryString.AppendFormat("WHERE {0}", StrBuildObj);
                    }
                    else if (FilterBaseTypeName == "FacetFacet")
                    {
                        QueryString.AppendFormat("SELECT {1}{2}.{0} FROM {1} {1}{2} ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName, FilterID);
                        
                        if (IsSelfReferenced && FilterCollectionObj.m_IsParent != null)
                        {
                            if (FilterCollectionObj.m_IsParent.ToUpper().CompareTo("BOTTOMUP") == 0)
                            {
                                QueryString.AppendFormat("INNER JOIN ALOM_ASSEMBLY ASSEMBLY{0} ON {1}{0}.{2} = ASSEMBLY{0}.CONTAINSID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                            }
                            else if (FilterCollectionObj.m_IsParent.ToUpper().CompareTo("TOPDOWN") == 0)
                            {
                                if (RelatedPropertyName == "CONTAINSID")
                                {
                                    QueryString.AppendFormat("INNER JOIN ALOM_ASSEMBLY ASSEMBLY{0} ON {1}{0}.{2} = ASSEMBLY{0}.CONTAINERID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                                }
                                else
                                {
                                    QueryString.AppendFormat("INNER JOIN ALOM_ASSEMBLY ASSEMBLY{0} ON {1}{0}.{2} = ASSEMBLY{0}.CONTAINSID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                                }
                            }
                        }
                        else if (RelatedPropertyName == "CONTAINSID")
                        {
                            QueryString.AppendFormat("INNER JOIN ALOM_ASSEMBLY ASSEMBLY{0} ON {1}{0}.{2} = ASSEMBLY{0}.CONTAINERID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                        }
                        else
                        {
                            QueryString.AppendFormat("INNER JOIN ALOM_ASSEMBLY ASSEMBLY{0} ON {1}{0}.{2} = ASSEMBLY{0}.CONTAINSID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                        }

                        QueryString.AppendFormat("AND ASSEMBLY{0}.RELATIONSHIPTYPEID = {1} ", FilterID, RelationshipTypeID);

                        FilterTypeName = "ALFCT_" + TypeDetailsNode.SelectSingleNode("TYPENAME").InnerText;

                        if (RelatedPropertyName == "CONTAINSID")
                        {
                            QueryString.AppendFormat("INNER JOIN {0} ON ASSEMBLY{1}.CONTAINSID = {2}.{3} ", FilterTypeName, FilterID, FilterTypeName, FilterPrimaryKeyNode.InnerText);
                        }
                        else
                        {
                            QueryString.AppendFormat("INNER JOIN {0} ON ASSEMBLY{1}.CONTAINERID = {2}.{3}  ", FilterTypeName, FilterID, FilterTypeName, FilterPrimaryKeyNode.InnerText);
                        }

                        StrBuildObj = new StringBuilder();

                        ErrorObj = GetFilterString(FilterTypeName, FilterCollectionObj, ref StrBuildObj, ref TypeDetailsNode, false);
                    
                        if (ErrorObj != null)
                        {
                            return ErrorObj;
                        }

                        QueryString.AppendFormat("WHERE {0}", StrBuildObj);
                    }

                    else if (HierarchyObj.m_ObjectType.ToUpper() == "ENTITY")
                    {
                        QueryString.AppendFormat("SELECT {1}{2}.{0} FROM {1} {1}{2} ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName, FilterID);
                        QueryString.AppendFormat("INNER JOIN ALOM_ASSOENTITYFACET ASSOENTFCT{0} ON {1}{0}.{2} = ASSOENTFCT{0}.ENTITYID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                        // Association rows with a NULL RELATIONSHIPTYPEID also qualify, so untyped
                        // entity-facet links match every relationship of this kind.
                        QueryString.AppendFormat("AND (ASSOENTFCT{0}.RELATIONSHIPTYPEID = {1} OR ASSOENTFCT{0}.RELATIONSHIPTYPEID IS NULL)  ", FilterID, RelationshipTypeID);

                        FilterTypeName = "ALFCT_" + TypeDetailsNode.SelectSingleNode("TYPENAME").InnerText;

                        QueryString.AppendFormat("INNER JOIN {0} ON ASSOENTFCT{1}.FACETID = {2}.{3} ", FilterTypeName, FilterID, FilterTypeName, FilterPrimaryKeyNode.InnerText);

                        StrBuildObj = new StringBuilder();

                        ErrorObj = GetFilterString(FilterTypeName, FilterCollectionObj, ref StrBuildObj, ref TypeDetailsNode, false);

                        if (ErrorObj != null)
                        {
                            return ErrorObj;
                        }

                        QueryString.AppendFormat("WHERE {0}", StrBuildObj);
                    }

                    else if (HierarchyObj.m_ObjectType.ToUpper() == "FACET")
                    {
                        QueryString.AppendFormat("SELECT {1}{2}.{0} FROM {1} {1}{2} ", HierarchyObj.m_PrimaryKeyName, HierarchyObj.m_TableName, FilterID);
                        QueryString.AppendFormat("INNER JOIN ALOM_ASSOENTITYFACET ASSOENTFCT{0} ON {1}{0}.{2} = ASSOENTFCT{0}.FACETID ", FilterID, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                        QueryString.AppendFormat("AND (ASSOENTFCT{0}.RELATIONSHIPTYPEID = {1} OR ASSOENTFCT{0}.RELATIONSHIPTYPEID IS NULL)  ", FilterID, RelationshipTypeID);

                        FilterTypeName = "ALENT_" + TypeDetailsNode.SelectSingleNode("TYPENAME").InnerText;


                        QueryString.AppendFormat("INNER JOIN {0} ON ASSOENTFCT{1}.ENTITYID = {2}.{3} ", FilterTypeName, FilterID, FilterTypeName, FilterPrimaryKeyNode.InnerText);                        

                        StrBuildObj = new StringBuilder();

                        ErrorObj = GetFilterString(FilterTypeName, FilterCollectionObj, ref StrBuildObj, ref TypeDetailsNode, false);

                        if (ErrorObj != null)
                        {
                            return ErrorObj;
                        }

                        QueryString.AppendFormat("WHERE {0}", StrBuildObj);
                    }

                    // Same descriptor as the plain path. Only the variable name and the query text
                    // differ.
                    TableVariableCollectionObj = new TableVariableCollection();
                    TableVariableCollectionObj.m_TableVariableName = TableVariableName;
                    TableVariableCollectionObj.m_Query = QueryString.ToString();
                    TableVariableCollectionObj.m_TableVariablePrimaryKey = "FILTEREDOBJID";
                    TableVariableCollectionObj.m_FilterID = FilterID;
                    TableVariableCollectionObj.m_IsTableVariableInWhereClause = false;
                    TableVariableCollectionListObj.Add(TableVariableCollectionObj);
                }
            }
            catch (Exception ExceptionObj)
            {
                // Any exception, including parse and null failures in the XML reads, comes back as
                // one generic OMError with the exception attached.
                ErrorObj = new OMError(OMErrorCodes.NewSearchException, "Exception in PrepareTableVariable", OMErrorObjectType.NSEARCH, "", OMErrorType.EXCEPTION, ExceptionObj, "");
                return ErrorObj;
            }
            return null;
        }

        /// <summary>
        /// Checks only that the parentheses balance, ignoring every other character. "(1 AND 2)"
        /// returns true. ")(" returns false at the first ')'. "((1)" returns false because one '('
        /// stays open. "1 AND 2" with no parentheses returns true.
        /// </summary>
        private bool ValidateFilterCombination(string FilterCombinationString)
        {
            Stack   StackObj                = null;
            Char    CharacterObj;
            try
            {
                // A null or empty string falls through to return false.
                if (FilterCombinationString != null && FilterCombinationString != "")
                {
                    StackObj = new Stack();

                    foreach (Char Iter in FilterCombinationString)
                    {
                        CharacterObj = Iter;
                        
                        switch (CharacterObj)
                        {
                            case '(':
                                // Only the stack depth matters. The pushed string is never read
                                // back.
                                StackObj.Push(CharacterObj.ToString());
                                break;

                            case ')':
                                // A closing parenthesis with nothing open fails at once, so order
                                // matters and not just the counts.
                                if (StackObj.Count == 0)
                                {
                                    return false;
                                }
                                StackObj.Pop();
                                break;

                            default:
                                break;
                        }

                    }
                    // Any '(' still open at the end makes the string invalid.
                    if (StackObj.Count == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ExceptionObj)
            {
                throw ExceptionObj;
            }

        }

        /// <summary>
        /// Stores AssemblyAliasName on the first entry whose name matches RelationshipName,
        /// ignoring case. PrepareWhereClause later uses that alias to add a RELATIONSHIPTYPEID
        /// condition to the relationship's group. An empty list is an error, but a name that is not
        /// found in a non-empty list returns null with nothing changed.
        /// </summary>
        private OMError AddAssemblyAliasName(List<RelationshipCollection> RelationshipCollectionListObj, string RelationshipName, string AssemblyAliasName)
        {
            RelationshipCollection      RelationshipCollectionObj   = null;
            IEnumerator                 RelationshipCollectionObjEnumerator;
            OMError                     ErrorObj                    = null;
            try
            {
                // An empty list is the only case reported as not found.
                if (RelationshipCollectionListObj.Count == 0)
                {
                    ErrorObj = new OMError(OMErrorCodes.NewSearchException, "Exception in AddAssemblyAliasName : Relationship not found in collection", OMErrorObjectType.NSEARCH, "", OMErrorType.EXCEPTION, null, "");
                    return ErrorObj;
                }

                RelationshipCollectionObjEnumerator = RelationshipCollectionListObj.GetEnumerator();

                while (RelationshipCollectionObjEnumerator.MoveNext())
                {
                    RelationshipCollectionObj = RelationshipCollectionObjEnumerator.Current as RelationshipCollection;

                    // The comparison upper-cases both names. A null m_RelationshipName or
                    // RelationshipName throws and is returned as the generic error.
                    if (RelationshipCollectionObj != null && RelationshipCollectionObj.m_RelationshipName.ToUpper().CompareTo(RelationshipName.ToUpper()) == 0)
                    {
                        RelationshipCollectionObj.m_AssemblyAliasName = AssemblyAliasName;
                        return null;
                    }
                    RelationshipCollectionObj = null;
                }
            }
            catch (Exception ExceptionObj)
            {
                ErrorObj = new OMError(OMErrorCodes.NewSearchException, "Exception in AddAssemblyAliasName", OMErrorObjectType.NSEARCH, "", OMErrorType.EXCEPTION, ExceptionObj, "");
                return ErrorObj;
            }

            return null;
        }

        /// <summary>
        /// Same case-insensitive match as AddAssemblyAliasName, but the entry is returned through
        /// the ref parameter. An empty list or a missing name returns null without touching
        /// RetRelationshipCollectionObj, so callers detect not-found only if they set it to null
        /// first.
        /// </summary>
        private OMError GetRelationshipCollectionByName(List<RelationshipCollection> RelationshipCollectionListObj, string RelationshipName, ref RelationshipCollection RetRelationshipCollectionObj)
        {
            RelationshipCollection RelationshipCollectionObj = null;
            IEnumerator RelationshipCollectionObjEnumerator;
            OMError ErrorObj = null;
            try
            {
                // An empty list is not an error here, unlike in AddAssemblyAliasName.
                if (RelationshipCollectionListObj.Count == 0)
                {
                    return null;
                }

                RelationshipCollectionObjEnumerator = RelationshipCollectionListObj.GetEnumerator();

                while (RelationshipCollectionObjEnumerator.MoveNext())
                {
                    RelationshipCollectionObj = RelationshipCollectionObjEnumerator.Current as RelationshipCollection;

                    // The first match wins and the search stops there.
                    if (RelationshipCollectionObj != null && RelationshipCollectionObj.m_RelationshipName.ToUpper().CompareTo(RelationshipName.ToUpper()) == 0)
                    {
                        RetRelationshipCollectionObj = RelationshipCollectionObj;
                        return null;
                    }
                    RelationshipCollectionObj = null;
                }
            }
            catch (Exception ExceptionObj)
            {
                ErrorObj = new OMError(OMErrorCodes.NewSearchException, "Exception in AddAssemblyAliasName", OMErrorObjectType.NSEARCH, "", OMErrorType.EXCEPTION, ExceptionObj, "");
                return ErrorObj;
            }
            return null;
        }

        /// <summary>
        /// Appends to WhereClause and never clears it. ClauseCollection is a SortedList of clause
        /// text whose keys start with a relationship name and a '.'. Clauses are grouped per
        /// relationship, and the consumed entries are removed from the caller's SortedList, so it
        /// shrinks as a side effect. The clauses that are left are appended afterwards.
        /// </summary>
        private OMError PrepareWhereClause(SortedList ClauseCollection, List<RelationshipCollection> RelationshipCollectionListObj, ref StringBuilder WhereClause)
        {
            RelationshipCollection      RelationshipCollectionObj   = null;
            IEnumerator                 RelationshipCollectionObjEnumerator;
            OMError                     ErrorObj                    = null;
            string                      Key                         = null;
            int                         IndexOfDelimeter            = 0;
            ArrayList                   ClauseList                  = null;
            int                         ClauseCollectionIndex=0;
            bool                        IsClauseEmpty               = true;
            string                      ClauseCollectionKey         = null;
            int                         NoOfNullClause              = 0;
            ArrayList                   NullClauseCollectionKeys    = null;

            try
            {
                // With no relationships, every non-null clause is wrapped in parentheses and
                // joined with AND in key order. For example, "a=1" and "b=2" give "(a=1) AND
                // (b=2)". The collection is left untouched.
                if (RelationshipCollectionListObj.Count == 0)
                {
                    for (ClauseCollectionIndex = 0; ClauseCollectionIndex < ClauseCollection.Count; ClauseCollectionIndex++)
                    {
                        if (ClauseCollection.GetByIndex(ClauseCollectionIndex)!=null)
                        {
                            if (ClauseCollectionIndex != ClauseCollection.Count - 1)
                            {
                                WhereClause.AppendFormat("({0}) AND ", ClauseCollection.GetByIndex(ClauseCollectionIndex).ToString());
                            }
                            else
                            {
                                WhereClause.AppendFormat("({0})", ClauseCollection.GetByIndex(ClauseCollectionIndex).ToString());
                            }
                        }
                    }
                    return null;
                }

                // One pass per relationship. IsClauseEmpty stays true until some group writes
                // text, so only later groups are prefixed with " AND ".
                RelationshipCollectionObjEnumerator = RelationshipCollectionListObj.GetEnumerator();
                IsClauseEmpty = true;
                while (RelationshipCollectionObjEnumerator.MoveNext())
                {
                    RelationshipCollectionObj = RelationshipCollectionObjEnumerator.Current as RelationshipCollection;

                    if (RelationshipCollectionObj != null)
                    {
                        ClauseList = new ArrayList();
                        ClauseCollectionKey = null;
                        for (ClauseCollectionIndex = 0; ClauseCollectionIndex < ClauseCollection.Count; ClauseCollectionIndex++)
                        {
                            IndexOfDelimeter = 0;
                            Key = null;
                            // The prefix before the first '.' is the relationship the clause
                            // belongs to. A key with no '.' makes IndexOf return -1, Substring
                            // throws, and the generic PrepareWhereClause error is returned.
                            IndexOfDelimeter = ClauseCollection.GetKey(ClauseCollectionIndex).ToString().IndexOf(".");
                            Key = ClauseCollection.GetKey(ClauseCollectionIndex).ToString().Substring(0, IndexOfDelimeter);
                            // Unlike the lookup methods, this match is case-sensitive, so the key
                            // prefix must match m_RelationshipName exactly.
                            if (RelationshipCollectionObj.m_RelationshipName.CompareTo(Key) == 0)
                            {
                                ClauseList.Add(ClauseCollection.GetByIndex(ClauseCollectionIndex).ToString());
                                // Matched entries are set to null rather than removed, which keeps
                                // indexes stable while this loop runs. The nulls mark them for
                                // removal further down.
                                ClauseCollection.SetByIndex(ClauseCollectionIndex, null);
                                if (string.IsNullOrEmpty(ClauseCollectionKey))
                                {
                                    ClauseCollectionKey = ClauseCollectionIndex.ToString() + ";" ;
                                }
                                else
                                {
                                    ClauseCollectionKey = ClauseCollectionKey + ClauseCollectionIndex.ToString() + ";";
                                }
                            }
                        }
                        // Two or more clauses form one parenthesized group. For example, R.1 =
                        // "a=1" and R.2 = "b=2" with alias ASM and type 4 give "((a=1) AND (b=2)
                        // AND (ASM.RELATIONSHIPTYPEID = 4))".
                        if (ClauseList.Count > 1)
                        {
                            if (!IsClauseEmpty)
                            {
                                WhereClause.Append(" AND ");
                            }
                            WhereClause.Append("(");

                            for (int ClauseListIndex = 0; ClauseListIndex < ClauseList.Count; ClauseListIndex++)
                            {
                                if (ClauseListIndex != ClauseList.Count - 1)
                                {
                                    WhereClause.AppendFormat("({0}) AND ", ClauseList[ClauseListIndex]);
                                }
                                else
                                {
                                    WhereClause.AppendFormat("({0}) ", ClauseList[ClauseListIndex]);
                                }
                            }
                            // The type condition is added only when AddAssemblyAliasName has given
                            // this relationship an alias.
                            if (RelationshipCollectionObj.m_AssemblyAliasName != null && RelationshipCollectionObj.m_AssemblyAliasName != "")
                            {
                                WhereClause.AppendFormat(" AND ({0}.RELATIONSHIPTYPEID = {1})", RelationshipCollectionObj.m_AssemblyAliasName, RelationshipCollectionObj.m_RelationshionTypeId);
                            }
                            WhereClause.Append(")");
                        }
                        else if (ClauseList.Count == 1)
                        {
                            if (!IsClauseEmpty)
                            {
                                WhereClause.Append(" AND ");
                            }
                            if (RelationshipCollectionObj.m_AssemblyAliasName != null && RelationshipCollectionObj.m_AssemblyAliasName != "")
                            {
                                WhereClause.AppendFormat("(({0}) AND ", ClauseList[0].ToString());
                                WhereClause.AppendFormat("({0}.RELATIONSHIPTYPEID = {1}))", RelationshipCollectionObj.m_AssemblyAliasName, RelationshipCollectionObj.m_RelationshionTypeId);
                            }
                            else
                            {
                                WhereClause.AppendFormat("({0})", ClauseList[0].ToString());
                            }
                            
                        }
                        // After the first group that writes text, later groups are preceded by "
                        // AND ".
                        if (ClauseList.Count > 0)
                        {
                            IsClauseEmpty = false;
                        }
                    }
                    RelationshipCollectionObj = null;
                }
                // The flag is reused with the opposite sense: while it is true, the next leftover
                // clause is preceded by " AND ", which joins the leftovers to the groups written
                // above. It then turns false, and later leftovers rely on the trailing " AND " of
                // the clause before them.
                IsClauseEmpty = true;
                NullClauseCollectionKeys = new ArrayList();
                NoOfNullClause = 0;
                
                // Enumerating a SortedList yields entries in index order, so the running counter
                // equals each entry's index.
                foreach (DictionaryEntry Iter in ClauseCollection)
                {
                    if (Iter.Value == null)
                    {
                        NullClauseCollectionKeys.Add(NoOfNullClause);
                    }
                    NoOfNullClause = NoOfNullClause + 1;
                }

                
                if (NullClauseCollectionKeys.Count > 0)
                {
                    // Removing from the highest index down keeps the lower indexes valid. For
                    // example, null positions [0, 2, 3] are removed as 3, 2, 0.
                    NullClauseCollectionKeys.Reverse();
                }

                foreach (int iter in NullClauseCollectionKeys)
                {
                    ClauseCollection.RemoveAt(iter);
                }

                // Only clauses not claimed by any relationship remain. Each is parenthesized, with
                // " AND " between them, for example " AND (c=3) AND (d=4)".
                for (ClauseCollectionIndex = 0; ClauseCollectionIndex < ClauseCollection.Count; ClauseCollectionIndex++)
                {
                    if (ClauseCollection.GetByIndex(ClauseCollectionIndex) != null)
                    {
                        if (IsClauseEmpty)
                        {
                            WhereClause.Append(" AND ");
                        }

                        if (ClauseCollectionIndex != ClauseCollection.Count - 1)
                        {
                            WhereClause.AppendFormat("({0}) AND ", ClauseCollection.GetByIndex(ClauseCollectionIndex).ToString());
                        }
                        else
                        {
                            WhereClause.AppendFormat("({0})", ClauseCollection.GetByIndex(ClauseCollectionIndex).ToString());
                        }
                        IsClauseEmpty = false;
                    }
                }
                
            }
            catch (Exception ExceptionObj)
            {
                ErrorObj = new OMError(OMErrorCodes.NewSearchException, "Exception in PrepareWhereClause", OMErrorObjectType.NSEARCH, "", OMErrorType.EXCEPTION, ExceptionObj, "");
                return ErrorObj;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds SortColumnValue as one ", value" item per column in the shared
        /// m_SortPartitionColumnsList, in that list's enumeration order, with ", NULL" where no
        /// named value matches. The column named by FileSystemSortPartition gets a number derived
        /// from its value and FieldIndex. With value 10 and FieldIndex 2, BINDER gives 20,
        /// BINDERFILE gives 21 and FILE gives 30. Other columns copy their value as given.
        /// </summary>
        private OMError PrepareSortColumnValues(string FieldType, int FieldIndex, SortPartition FileSystemSortPartition, List<SortPartitionNamedValue> SortPartitionNamedValueList, ref StringBuilder SortColumnValue)
        {
            OMError                     ErrorObj                    = null;
            SortPartitionNamedValue     SortPartitionNamedValueObj  = null;
            int                         NamedValueNo                = 0;
            try
            {
                // The ref builder is created when null and otherwise emptied, so one builder can
                // be reused across calls without old text leaking into the next result.
                if (SortColumnValue == null)
                {
                    SortColumnValue = new StringBuilder(100);
                }
                else
                {
                    SortColumnValue.Remove(0, SortColumnValue.Length);
                }

                // An unrecognized FieldType leaves the builder empty, and a null FieldType throws
                // and is returned as an OMError.
                switch (FieldType.ToUpper())
                {
                    case "BINDERFILE":

                        // Only the entry's Value, the column name, is used. The key is ignored.
                        foreach (DictionaryEntry SortPartitionColumnsIter in m_NSearchCommonObj.m_SortPartitionColumnsList)
                        {
                            SortPartitionNamedValueObj = null;
                            foreach (SortPartitionNamedValue Iter in SortPartitionNamedValueList)
                            {
                                // The named value's name is upper-cased but the column name is
                                // compared as stored, so a column stored in lower or mixed case
                                // never matches and yields NULL.
                                if (Iter.SortPartitionName.ToUpper().CompareTo(SortPartitionColumnsIter.Value.ToString()) == 0)
                                {
                                    SortPartitionNamedValueObj = Iter;
                                    break;
                                }
                            }

                            if (SortPartitionNamedValueObj != null)
                            {


                                // This comparison upper-cases both sides, so the partition column
                                // is matched regardless of case.
                                if (SortPartitionNamedValueObj.SortPartitionName.ToUpper().CompareTo(FileSystemSortPartition.m_SortPartitionColumnName.ToUpper()) == 0)
                                {
                                    SortColumnValue.Append(", ");
                                    NamedValueNo = Convert.ToInt32(SortPartitionNamedValueObj.SortPartitionValue);
                                    // BINDERFILE: value × FieldIndex + 1. A non-numeric value
                                    // makes Convert.ToInt32 throw, and the call returns an error.
                                    SortColumnValue.Append((NamedValueNo * FieldIndex) + 1);
                                }
                                else
                                {
                                    SortColumnValue.Append(", ");
                                    SortColumnValue.Append(SortPartitionNamedValueObj.SortPartitionValue);
                                }
                            }
                            else
                            {
                                SortColumnValue.Append(", NULL");
                            }
                        }
                        break;

                    // BINDER uses the same matching as BINDERFILE without the +1, so for equal
                    // inputs a binder sorts just before its binder file.
                    case "BINDER":

                        foreach (DictionaryEntry SortPartitionColumnsIter in m_NSearchCommonObj.m_SortPartitionColumnsList)
                        {
                            SortPartitionNamedValueObj = null;

                            foreach (SortPartitionNamedValue Iter in SortPartitionNamedValueList)
                            {
                                if (Iter.SortPartitionName.ToUpper().CompareTo(SortPartitionColumnsIter.Value.ToString()) == 0)
                                {
                                    SortPartitionNamedValueObj = Iter;
                                    break;
                                }
                            }

                            if (SortPartitionNamedValueObj != null)
                            {
                                if (SortPartitionNamedValueObj.SortPartitionName.ToUpper().CompareTo(FileSystemSortPartition.m_SortPartitionColumnName.ToUpper()) == 0)
                                {
                                    SortColumnValue.Append(", ");
                                    NamedValueNo = Convert.ToInt32(SortPartitionNamedValueObj.SortPartitionValue);
                                    SortColumnValue.Append(NamedValueNo * FieldIndex);
                                }
                                else
                                {
                                    SortColumnValue.Append(", ");
                                    SortColumnValue.Append(SortPartitionNamedValueObj.SortPartitionValue);
                                }
                            }
                            else
                            {
                                SortColumnValue.Append(", NULL");
                            }
                        }
                        break;

                    // FILE multiplies by FieldIndex + 1, so FieldIndex 0 still yields the value
                    // itself instead of 0.
                    case "FILE":

                        foreach (DictionaryEntry SortPartitionColumnsIter in m_NSearchCommonObj.m_SortPartitionColumnsList)
                        {
                            SortPartitionNamedValueObj = null;
                            foreach (SortPartitionNamedValue Iter in SortPartitionNamedValueList)
                            {
                                if (Iter.SortPartitionName.ToUpper().CompareTo(SortPartitionColumnsIter.Value.ToString()) == 0)
                                {
                                    SortPartitionNamedValueObj = Iter;
                                    break;
                                }
                            }

                            if (SortPartitionNamedValueObj != null)
                            {



                                if (SortPartitionNamedValueObj.SortPartitionName.ToUpper().CompareTo(FileSystemSortPartition.m_SortPartitionColumnName.ToUpper()) == 0)
                                {
                                    SortColumnValue.Append(", ");
                                    NamedValueNo = Convert.ToInt32(SortPartitionNamedValueObj.SortPartitionValue);
                                    SortColumnValue.Append(NamedValueNo * (FieldIndex + 1));
                                }
                                else
                                {
                                    SortColumnValue.Append(", ");
                                    SortColumnValue.Append(SortPartitionNamedValueObj.SortPartitionValue);
                                }
                            }
                            else
                            {
                                // No named value for this column: an SQL NULL keeps the item count
                                // equal to the number of partition columns.
                                SortColumnValue.Append(", NULL");
                            }
                        }
                        break;

                    // Leaves the cleared or new builder empty and still returns null, not an
                    // error.
                    default:
                        break;
                }
            }
            catch (Exception ExceptionObj)
            {
                ErrorObj = new OMError(OMErrorCodes.NewSearchException, "Exception in PrepareSortColumnValue", OMErrorObjectType.NSEARCH, "", OMErrorType.EXCEPTION, ExceptionObj, "");
                return ErrorObj;
            }

            return null;
        }
        #endregion
    }
}
