/*
 * Builds the SQL filter text for a hierarchy object's query from its list of filters.
 * GetFilterClause either hands a filter combination to GetFilterClauseonFilterCombination or, for
 * plain filters, turns each distinct relationship name into INNER JOINs through the ALOM_ASSEMBLY
 * or ALOM_ASSOENTITYFACET link tables. Along the way it gathers per-field conditions in a sorted
 * list keyed by relationship, alias and field. PrepareWhereClause then merges those conditions,
 * using the assembly aliases recorded along the way, and the result is put after the joins and a
 * WHERE. Failures from the readers it calls come back as OMError values, and any exception inside
 * the try is caught and turned into one.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Microsoft.Data.SqlXml;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// This is SQLQueryProcessor
    /// </summary>
    /// 

    public partial class SQLQueryProcessor : QueryProcessor
    {
        #region Private Methods



        /// <summary>
        /// Writes into ReturnFilterClause and returns null on success, or else an OMError; on an
        /// error return the ref argument keeps whatever the caller passed. The text is null when
        /// there is nothing to filter. It is the bare combination text when m_FilterCombination is
        /// set and there are two or more filters. Otherwise it is join clauses followed by WHERE (
        /// ... ). At the top level (m_ParentID 0) the clause refers to the object's table as TE;
        /// for a child object it uses m_TableName followed by _ALIAS.
        /// </summary>
        private OMError GetFilterClause(HierarchyObject HierarchyObj, ref string ReturnFilterClause)
        {
            OMError omError = null;
            OMError omError1 = null;
            ArrayList tablesList = null;
            XmlNode tableDefinitionNode = null;
            XmlNode tableFieldCollection = null;
            XmlNode tmpTableFieldCollection = null;

            StringBuilder sbJoinStmt = null;
            StringBuilder sbAdvJoin = null;
            StringBuilder sbtmp = null;

            StringBuilder whereClause = new StringBuilder();


            string fieldCriteria = "";

            SortedList whereClauseList = null;

            ulong relationshipTypeID = 0;
            ulong containerTypeID = 0;
            ulong containsTypeID = 0;
            ulong relatedTypeId = 0;
            long i = 0;
            bool bEntityHierarchySupported = false;
            string relatedTableType = null;
            string relatedTableName = null;
            string alias = null;
            string relatedAliasName = null;
            string assemblyTableAlias = null;
            string containsType = null;
            string containerType = null;
            string relatedColumnName = null;
            string xidentityColumn = "";
            string entityFacetAlias = null;
            List<RelationshipCollection> assemblyAliasNames = null;
            RelationshipCollection assemblyAliasNameObj = null;
            bool bFacetEntity = false;
            bool bsecFacet=false;

            HierarchyObject TempObj = null;

            try
            {
                whereClause = new StringBuilder();
                // No filters leaves whereClause empty; the tail of the method then returns null
                // or, with a simple search string at the top level, only the @SSFILTEREDTABLE
                // restriction.
                if (HierarchyObj.FilterCollectionList.Count == 0)
                {
                    // If user has not given any filter. Just return null. This number of rows is taken care of by
                    // TOP property
                }
                else
                {
                    sbJoinStmt = new StringBuilder();
                    // A combination string applies only with more than one filter; a single filter
                    // with a combination set goes through the per-relationship path below.
                    // sbJoinStmt stays empty on this path and is not used for the combination
                    // result.
                    if (HierarchyObj.m_FilterCombination != null && HierarchyObj.m_FilterCombination != "" && HierarchyObj.FilterCollectionList.Count > 1)
                    {
                        omError = GetFilterClauseonFilterCombination(ref HierarchyObj, ref whereClause);
                        if (omError != null)
                            return omError;
                    }
                    else
                    {
                        // whereClauseList keys are relationship name, alias and field name joined
                        // by dots, and each value is a StringBuilder holding that field's
                        // condition. assemblyAliasNames collects the entity-to-entity and
                        // facet-to-facet relationships, whose assembly aliases PrepareWhereClause
                        // receives.
                        whereClauseList = new SortedList();
                        tablesList = new ArrayList();
                        assemblyAliasNames = new List<RelationshipCollection>();

                        //Prepare tables list involved
                        foreach (FilterCollection filter in HierarchyObj.FilterCollectionList)
                        {
                            // Only distinct non-empty relationship names are kept, so each related
                            // table is joined once however many filters refer to it. Filters with
                            // no relationship name are handled after the join loop against the
                            // object's own table.
                            if (filter.m_RelationshipName != null && filter.m_RelationshipName != "" && !tablesList.Contains(filter.m_RelationshipName))
                                tablesList.Add(filter.m_RelationshipName);
                        }
                        // Get parent hierarchy object 
                        omError = GetParentHierarchyObject(HierarchyObj, ref TempObj);

                        // TempObj, the parent object, decides which outer alias a child object's
                        // joins hang from; it is read once before the loop and its error is
                        // returned unchanged.
                        if (omError != null)
                            return omError;

                        sbAdvJoin = new StringBuilder();

                        //Prepare join statement for each table those are in filter criteria
                        foreach (string tablename in tablesList)
                        {
                            // These flags are reset for each relationship because each case below
                            // sets only some of them.
                            tableFieldCollection = null;
                            bEntityHierarchySupported = false;
                            bFacetEntity = false;
                            bsecFacet = false;

                            // Reads the relationship's definition node; an error is rewrapped with
                            // the GetHierarchyObject code while keeping the original message,
                            // types, exception and XML.
                            omError = ReadByRelationShipNameEx(tablename, ref tableFieldCollection);
                            if (omError != null)
                            {
                                omError1 = new OMError(OMErrorCodes.GetHierarchyObject, omError.ErrorMessage, omError.ObjectType, omError.ObjectTypeName, omError.ErrorType, omError.ExceptionObject, omError.ErrorXML);
                                return omError1;
                            }

                            // The three ids and two type names come from child elements of the
                            // definition; a missing element or non-numeric id throws and ends up
                            // in the catch below as a generic OMError.
                            relationshipTypeID = ulong.Parse(tableFieldCollection.SelectSingleNode("RELATIONSHIPTYPEID").InnerText.ToString());
                            containerTypeID = ulong.Parse(tableFieldCollection.SelectSingleNode("CONTAINERTYPEID").InnerText.ToString());
                            containsTypeID = ulong.Parse(tableFieldCollection.SelectSingleNode("CONTAINSTYPEID").InnerText.ToString());

                            //To decide on join stmt for bidirectional recursive relationship.
                            containerType = tableFieldCollection.SelectSingleNode("CONTAINERTYPE").InnerText.ToString();
                            containsType = tableFieldCollection.SelectSingleNode("CONTAINSTYPE").InnerText.ToString();

                            // The object's own type id is compared with the container and contains
                            // sides to find which side is the related one. When both sides equal
                            // it, the relationship is recursive: bEntityHierarchySupported is set
                            // and, since the container test runs first, relatedColumnName becomes
                            // CONTAINSID. Example: object type 7, container 7, contains 9 gives
                            // related type 9 reached through CONTAINSID.
                            if (containerType.ToUpper() == "ENTITY" && containsType.ToUpper() == "ENTITY")
                            {
                                if (HierarchyObj.m_ObjectTypeID == containerTypeID && HierarchyObj.m_ObjectTypeID == containsTypeID)
                                    bEntityHierarchySupported = true;

                                if (HierarchyObj.m_ObjectTypeID == containerTypeID)
                                {
                                    relatedTypeId = containsTypeID;
                                    relatedTableType = "ENTITY";
                                    relatedColumnName = "CONTAINSID";
                                }
                                else if (HierarchyObj.m_ObjectTypeID == containsTypeID)
                                {
                                    relatedTypeId = containerTypeID;
                                    relatedTableType = "ENTITY";
                                    relatedColumnName = "CONTAINERID";
                                }
                                alias = "RELATEDENTITY";

                                // Entity-to-entity relationships are recorded with their type id
                                // and name so the assembly alias chosen later can be attached to
                                // them.
                                assemblyAliasNameObj = new RelationshipCollection();
                                assemblyAliasNameObj.m_RelationshionTypeId = relationshipTypeID;
                                assemblyAliasNameObj.m_RelationshipName = tablename;

                                assemblyAliasNames.Add(assemblyAliasNameObj);
                                assemblyAliasNameObj = null;


                            }
                            else if (containerType.ToUpper() == "ENTITY" && containsType.ToUpper() == "FACET")
                            {
                                // Entity to facet: when the object is the entity the related table
                                // is the facet. When the object is the facet the related table is
                                // the entity, and bFacetEntity reverses the link direction used
                                // for child objects below.
                                if (HierarchyObj.m_ObjectTypeID == containerTypeID)
                                {
                                    relatedTypeId = containsTypeID;
                                    relatedTableType = "FACET";
                                }
                                else if (HierarchyObj.m_ObjectTypeID == containsTypeID)
                                {
                                    relatedTypeId = containerTypeID;
                                    relatedTableType = "ENTITY";
                                    bFacetEntity = true;
                                }
                                alias = "RELATEDFACET";
                            }
                            else if (containerType.ToUpper() == "FACET" && containsType.ToUpper() == "FACET")
                            {
                                // Facet to facet follows the entity case, choosing CONTAINSID or
                                // CONTAINERID by which side the object is on. bsecFacet routes
                                // child joins through ALOM_ASSEMBLY rather than
                                // ALOM_ASSOENTITYFACET.
                                if (HierarchyObj.m_ObjectTypeID == containerTypeID)
                                {
                                    relatedTypeId = containsTypeID;
                                    relatedColumnName = "CONTAINSID";
                                }
                                else if (HierarchyObj.m_ObjectTypeID == containsTypeID)
                                {
                                    relatedTypeId = containerTypeID;
                                    relatedColumnName = "CONTAINERID";
                                }
                                relatedTableType = "FACET";
                                alias = "RELATEDFACET";
                                bsecFacet = true;

                                assemblyAliasNameObj = new RelationshipCollection();
                                assemblyAliasNameObj.m_RelationshionTypeId = relationshipTypeID;
                                assemblyAliasNameObj.m_RelationshipName = tablename;

                                assemblyAliasNames.Add(assemblyAliasNameObj);
                                assemblyAliasNameObj = null;
                            }

                            // Loads the related type's definition; this node is also handed to
                            // GetFilterString along with each filter of this relationship.
                            omError = ReadTypeDetails(relatedTableType, relatedTypeId, ref tableDefinitionNode);
                            if (omError != null)
                            {
                                // Same rewrapping as for the relationship read above.
                                omError1 = new OMError(OMErrorCodes.GetHierarchyObject, omError.ErrorMessage, omError.ObjectType, omError.ObjectTypeName, omError.ErrorType, omError.ExceptionObject, omError.ErrorXML);
                                return omError1;
                            }

                            relatedTableName = tableDefinitionNode.SelectSingleNode("TABLENAME").InnerText;
                            // The leading // makes the XPath search the whole document holding
                            // tableDefinitionNode, and SelectSingleNode takes the first field
                            // flagged ISPRIMARYKEY='TRUE'. That field's name is the column the
                            // related table is joined on; if none matches, the next line throws
                            // and the catch reports it.
                            tmpTableFieldCollection = tableDefinitionNode.SelectSingleNode("//FIELDCOLLECTION/FIELD[ISPRIMARYKEY='TRUE']");
                            xidentityColumn = tmpTableFieldCollection.SelectSingleNode("FIELDNAME").InnerText;
                            // bAliasName makes the join text be written only for the first filter
                            // of this relationship; later filters reuse the same aliases and only
                            // add conditions.
                            bool bAliasName = false;

                            // The number placed in i is appended to the related table name and to
                            // ASSEMBLY and ASSOENTFCT to form this relationship's aliases.
                            // Example: table ORG with i = 3 gives ORG3 and ASSEMBLY3.
                            GetUniqueId(ref i);

                            foreach (FilterCollection filter in HierarchyObj.FilterCollectionList)
                            {
                                if (filter.m_RelationshipName == tablename)
                                {
                                    // Here it is a subquery join, two different tables are related using a many to many table.
                                    sbtmp = new StringBuilder();
                                    if (bAliasName == false)
                                    {
                                        bAliasName = true;

                                        relatedAliasName = relatedTableName + i;
                                        assemblyTableAlias = "ASSEMBLY" + i;

                                        // Entity to entity goes through ALOM_ASSEMBLY: first the
                                        // link row is matched to the object's key, then the
                                        // related table is matched on the link's other column.
                                        if (alias == "RELATEDENTITY")
                                        {
                                            // At the top level, TOPDOWN on a recursive
                                            // relationship matches the object as CONTAINSID, so
                                            // the related row is the link's CONTAINERID; BOTTOMUP
                                            // does the reverse. Otherwise, when the related side
                                            // is CONTAINSID the object sits in CONTAINERID, and
                                            // vice versa. Example: related column CONTAINSID gives
                                            // ASSEMBLY3.CONTAINERID = TE.key and then ORG3.key =
                                            // ASSEMBLY3.CONTAINSID.
                                            if (HierarchyObj.m_ParentID == 0)
                                            {
                                                if (filter.m_IsParent == "TOPDOWN" && bEntityHierarchySupported != false)
                                                    sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINSID = TE.{1} ", assemblyTableAlias, HierarchyObj.m_PrimaryKeyName); // To support a table which is a bi directional table.
                                                else if (filter.m_IsParent == "BOTTOMUP" && bEntityHierarchySupported != false)
                                                    sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINERID = TE.{1} ", assemblyTableAlias, HierarchyObj.m_PrimaryKeyName);
                                                else if (relatedColumnName == "CONTAINSID")
                                                    sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINERID = TE.{1} ", assemblyTableAlias, HierarchyObj.m_PrimaryKeyName);
                                                else
                                                    sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINSID = TE.{1} ", assemblyTableAlias, HierarchyObj.m_PrimaryKeyName);
                                            }
                                            else
                                            {
                                                // A child object's own row is its table joined as
                                                // table name followed by _ALIAS, and for a recursive
                                                // relationship it is matched on the column opposite
                                                // to the related table's, as at the top level.
                                                if (filter.m_IsParent == "BOTTOMUP" && bEntityHierarchySupported)
                                                    sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINERID = {1}_ALIAS.{2} ", assemblyTableAlias, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);
                                                else if (filter.m_IsParent == "TOPDOWN" && bEntityHierarchySupported != false)
                                                    sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINSID = {1}_ALIAS.{2} ", assemblyTableAlias, HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName); // To support a table which is a bi directional table.
                                                else if (TempObj.m_ObjectType.ToUpper() == "ENTITY")
                                                {
                                                    // For a child object under an entity parent the link
                                                    // is matched to the m_ContainerName column of the
                                                    // ASSEMBLY alias, which is not joined in this
                                                    // clause, so the query it is appended to has to
                                                    // supply it.
                                                    if (relatedColumnName == "CONTAINSID")
                                                        sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINERID = {1}.{2} ", assemblyTableAlias, "ASSEMBLY", HierarchyObj.m_ContainerName);
                                                    else
                                                        sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINSID = {1}.{2} ", assemblyTableAlias, "ASSEMBLY", HierarchyObj.m_ContainerName);
                                                }
                                                else if (TempObj.m_ObjectType.ToUpper() == "FACET")
                                                {
                                                    // Under a facet parent the link is matched to
                                                    // ENTITYID of the ASSOENTFCT alias instead, again an
                                                    // alias taken from the surrounding query.
                                                    if (relatedColumnName == "CONTAINSID")
                                                        sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINERID = {1}.{2} ", assemblyTableAlias, "ASSOENTFCT", "ENTITYID");
                                                    else
                                                        sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINSID = {1}.{2} ", assemblyTableAlias, "ASSOENTFCT", "ENTITYID");
                                                }
                                            }

                                            // The related table's key is joined to the link column
                                            // opposite the one matched above: CONTAINERID for
                                            // recursive TOPDOWN, CONTAINSID for recursive
                                            // BOTTOMUP, and relatedColumnName otherwise.
                                            if (filter.m_IsParent == "TOPDOWN" && bEntityHierarchySupported != false)
                                                sbJoinStmt.AppendFormat(" INNER JOIN {0} {1} ON {2}.CONTAINERID = {3}.{4}", relatedTableName, relatedAliasName, assemblyTableAlias, relatedAliasName, xidentityColumn);
                                            else if (filter.m_IsParent == "BOTTOMUP" && bEntityHierarchySupported != false)
                                                sbJoinStmt.AppendFormat(" INNER JOIN {0} {1} ON {2}.CONTAINSID = {3}.{4}", relatedTableName, relatedAliasName, assemblyTableAlias, relatedAliasName, xidentityColumn);
                                            else
                                                sbJoinStmt.AppendFormat(" INNER JOIN {0} {1} ON {2}.{3} = {4}.{5}", relatedTableName, relatedAliasName, assemblyTableAlias, relatedColumnName, relatedAliasName, xidentityColumn);

                                            // Passes the relationship name and its assembly alias
                                            // to AddAssemblyAliasName together with
                                            // assemblyAliasNames, the list later handed to
                                            // PrepareWhereClause.
                                            AddAssemblyAliasName(assemblyAliasNames, tablename, assemblyTableAlias);

                                        }
                                        else if (alias == "RELATEDFACET")
                                        {
                                            // Facet relationships join through
                                            // ALOM_ASSOENTITYFACET under this alias, except the
                                            // facet-to-facet child case, which uses ALOM_ASSEMBLY.
                                            entityFacetAlias = "ASSOENTFCT" + i;

                                            if (HierarchyObj.m_ParentID == 0)
                                            {
                                                // At the top level the link row's ENTITYID is the
                                                // object's key and its FACETID the related key. Rows
                                                // whose RELATIONSHIPTYPEID equals this
                                                // relationship's id or is NULL both qualify. This
                                                // pair is written for every facet relationship at
                                                // the top level, whatever bFacetEntity or bsecFacet
                                                // hold.
                                                sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSOENTITYFACET {0} ON {0}.ENTITYID = TE.{1} AND ({0}.RELATIONSHIPTYPEID = {2} OR {0}.RELATIONSHIPTYPEID IS NULL)", entityFacetAlias, HierarchyObj.m_PrimaryKeyName, relationshipTypeID);
                                                sbJoinStmt.AppendFormat(" INNER JOIN {0} {1} ON {2}.FACETID = {3}.{4} AND ({2}.RELATIONSHIPTYPEID = {5} OR {2}.RELATIONSHIPTYPEID IS NULL)", relatedTableName, relatedAliasName, entityFacetAlias, relatedAliasName, xidentityColumn, relationshipTypeID);
                                            }
                                            else
                                            {
                                                // Facet to facet below a parent: the ALOM_ASSEMBLY
                                                // link hangs from ASSOENTFCT.FACETID under an entity
                                                // parent, or from ALASSEMBLY's m_ContainerName
                                                // column under a facet parent. The related facet is
                                                // then joined on relatedColumnName.
                                                if (bsecFacet)
                                                {
                                                    if (TempObj.m_ObjectType.ToUpper() == "ENTITY")
                                                    {
                                                        if (relatedColumnName == "CONTAINSID")
                                                            sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINERID = {1}.{2} ", assemblyTableAlias, "ASSOENTFCT", "FACETID");//FACETID IS THE COLUMN OF TABLE-ALOMASSOENTITYFACET
                                                        else
                                                            sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINSID = {1}.{2} ", assemblyTableAlias, "ASSOENTFCT", "FACETID");
                                                    }
                                                    else if (TempObj.m_ObjectType.ToUpper() == "FACET")
                                                    {
                                                        if (relatedColumnName == "CONTAINSID")
                                                            sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINERID = {1}.{2} ", assemblyTableAlias, "ALASSEMBLY", HierarchyObj.m_ContainerName);
                                                        else
                                                            sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSEMBLY {0} ON  {0}.CONTAINSID = {1}.{2} ", assemblyTableAlias, "ALASSEMBLY", HierarchyObj.m_ContainerName);
                                                    }
                                                    sbJoinStmt.AppendFormat(" INNER JOIN {0} {1} ON {2}.{3} = {4}.{5}", relatedTableName, relatedAliasName, assemblyTableAlias, relatedColumnName, relatedAliasName, xidentityColumn);

                                                    // The assembly alias is registered here only for
                                                    // child objects, since the top-level facet joins use
                                                    // none.
                                                    AddAssemblyAliasName(assemblyAliasNames, tablename, assemblyTableAlias);
                                                }

                                                else
                                                {
                                                    // Facet object with a related entity: the link is
                                                    // found by FACETID from the parent-side column and
                                                    // the entity by the link's ENTITYID. An entity
                                                    // object reverses this, finding the link by ENTITYID
                                                    // and the facet by FACETID. Only the related-table
                                                    // join filters on RELATIONSHIPTYPEID.
                                                    if (bFacetEntity)
                                                    {
                                                        // Under a facet parent the link is matched to
                                                        // ALASSEMBLY's m_ContainerName column; under an
                                                        // entity parent, to ASSOENTFCT.FACETID.
                                                        if (TempObj.m_ObjectType.ToUpper() == "FACET")
                                                        {
                                                            sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSOENTITYFACET {0} ON {0}.FACETID = {1}.{2}", entityFacetAlias, "ALASSEMBLY", HierarchyObj.m_ContainerName);
                                                            sbJoinStmt.AppendFormat(" INNER JOIN {0} {1} ON {2}.ENTITYID = {3}.{4} AND ({2}.RELATIONSHIPTYPEID = {5} OR {2}.RELATIONSHIPTYPEID IS NULL)", relatedTableName, relatedAliasName, entityFacetAlias, relatedAliasName, xidentityColumn, relationshipTypeID);
                                                        }
                                                        else if (TempObj.m_ObjectType.ToUpper() == "ENTITY")
                                                        {
                                                            sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSOENTITYFACET {0} ON {0}.FACETID = {1}.{2}", entityFacetAlias, "ASSOENTFCT", "FACETID");
                                                            sbJoinStmt.AppendFormat(" INNER JOIN {0} {1} ON {2}.ENTITYID = {3}.{4} AND ({2}.RELATIONSHIPTYPEID = {5} OR {2}.RELATIONSHIPTYPEID IS NULL)", relatedTableName, relatedAliasName, entityFacetAlias, relatedAliasName, xidentityColumn, relationshipTypeID);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Under a facet parent the link's ENTITYID matches
                                                        // ASSOENTFCT.ENTITYID; under an entity parent it
                                                        // matches ASSEMBLY's m_ContainerName column.
                                                        if (TempObj.m_ObjectType.ToUpper() == "FACET")
                                                        {
                                                            sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSOENTITYFACET {0} ON {0}.ENTITYID = {1}.{2}", entityFacetAlias, "ASSOENTFCT", "ENTITYID");
                                                            sbJoinStmt.AppendFormat(" INNER JOIN {0} {1} ON {2}.FACETID = {3}.{4} AND ({2}.RELATIONSHIPTYPEID = {5} OR {2}.RELATIONSHIPTYPEID IS NULL)", relatedTableName, relatedAliasName, entityFacetAlias, relatedAliasName, xidentityColumn, relationshipTypeID);
                                                        }
                                                        else if (TempObj.m_ObjectType.ToUpper() == "ENTITY")
                                                        {
                                                            sbJoinStmt.AppendFormat(" INNER JOIN ALOM_ASSOENTITYFACET {0} ON {0}.ENTITYID = {1}.{2}", entityFacetAlias, "ASSEMBLY", HierarchyObj.m_ContainerName);
                                                            sbJoinStmt.AppendFormat(" INNER JOIN {0} {1} ON {2}.FACETID = {3}.{4} AND ({2}.RELATIONSHIPTYPEID = {5} OR {2}.RELATIONSHIPTYPEID IS NULL)", relatedTableName, relatedAliasName, entityFacetAlias, relatedAliasName, xidentityColumn, relationshipTypeID);
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    // Builds this filter's condition against the related alias
                                    // into sbtmp. relatedAliasName is set by the first filter of
                                    // the relationship, so every filter of it refers to the same
                                    // joined table.
                                    omError = GetFilterString(relatedAliasName, filter, ref sbtmp, ref tableDefinitionNode, false);
                                    if (omError != null)
                                        return omError;
                                    // Conditions on the same relationship, alias and field are
                                    // ORed: the earlier text is appended after the new one and the
                                    // entry replaced, since SortedList.Add throws on a duplicate
                                    // key. Example: two filters on NAME of relationship R with
                                    // alias ORG3 leave key R.ORG3.NAME holding cond2 OR cond1.
                                    // Different fields keep separate entries for
                                    // PrepareWhereClause to combine.
                                    if (whereClauseList.ContainsKey(tablename + "." + relatedAliasName + "." + filter.m_FieldName))
                                    {
                                        fieldCriteria = whereClauseList[tablename + "." + relatedAliasName + "." + filter.m_FieldName].ToString();
                                        sbtmp.AppendFormat(" OR {0}", fieldCriteria);
                                        whereClauseList.Remove(tablename + "." + relatedAliasName + "." + filter.m_FieldName);
                                    }
                                    whereClauseList.Add(tablename + "." + relatedAliasName + "." + filter.m_FieldName, sbtmp);
                                }
                            }
                        }
                        if (HierarchyObj.m_IsRelatedEntity)
                            relatedTableType = "ENTITY";
                        else
                            relatedTableType = "FACET";

                        // The object's own definition replaces the related one so GetFilterString
                        // sees the object's fields for filters without a relationship.
                        tableDefinitionNode = null;
                        if ((omError = ReadTypeDetails(HierarchyObj.m_ObjectType, HierarchyObj.m_ObjectTypeID, ref tableDefinitionNode)) != null)
                        {
                            omError1 = new OMError(OMErrorCodes.GetHierarchyObject, omError.ErrorMessage, omError.ObjectType, omError.ObjectTypeName, omError.ErrorType, omError.ExceptionObject, omError.ErrorXML);
                            return omError1;
                        }

                        foreach (FilterCollection filter in HierarchyObj.FilterCollectionList)
                        {
                            // Filters with no relationship name apply to the object's own row:
                            // alias TE at the top level, otherwise m_TableName followed by _ALIAS,
                            // matching the aliases used in the joins above.
                            if (filter.m_RelationshipName == null || filter.m_RelationshipName == "")
                            {
                                sbtmp = new StringBuilder();

                                if (HierarchyObj.m_ParentID == 0)
                                    assemblyTableAlias = "TE";
                                else
                                    assemblyTableAlias = HierarchyObj.m_TableName + "_ALIAS";

                                omError = GetFilterString(assemblyTableAlias, filter, ref sbtmp, ref tableDefinitionNode, false);
                                if (omError != null)
                                    return omError;
                                // Keys here start with the object's m_RelationshipName, and
                                // conditions on the same field are ORed in the same way as for
                                // related tables.
                                if (whereClauseList.ContainsKey(HierarchyObj.m_RelationshipName + "." + assemblyTableAlias + "." + filter.m_FieldName))
                                {
                                    fieldCriteria = whereClauseList[HierarchyObj.m_RelationshipName + "." + assemblyTableAlias + "." + filter.m_FieldName].ToString();
                                    sbtmp.AppendFormat(" OR {0}", fieldCriteria);
                                    whereClauseList.Remove(HierarchyObj.m_RelationshipName + "." + assemblyTableAlias + "." + filter.m_FieldName);
                                }
                                whereClauseList.Add(HierarchyObj.m_RelationshipName + "." + assemblyTableAlias + "." + filter.m_FieldName, sbtmp);
                            }
                        }
                        // PrepareWhereClause turns the sorted entries and the assembly aliases
                        // into the condition text in whereClause; its error is returned as is.
                        omError = PrepareWhereClause(whereClauseList, assemblyAliasNames, ref whereClause);

                        if (omError != null)
                            return omError;
                    }
                }
                // When a filter combination is used (two or more filters), the text is returned
                // without the join prefix or the WHERE keyword.
                if (!string.IsNullOrEmpty(HierarchyObj.m_FilterCombination) && HierarchyObj.FilterCollectionList.Count > 1)
                {
                    ReturnFilterClause = whereClause.ToString();
                }
                else if (string.IsNullOrEmpty(whereClause.ToString()))
                {
                    // Filters that produced no condition text give a null clause.
                    ReturnFilterClause = null;
                }
                else
                {
                    // A simple search at the top level limits rows to those listed in the
                    // @SSFILTEREDTABLE table variable, which this text refers to but does not
                    // declare. The AND lands inside the parentheses: WHERE ( conds AND TE.key IN
                    // (...) ).
                    if ((HierarchyObj.FilterCollectionList.Count > 0) && !string.IsNullOrEmpty(HierarchyObj.m_SimpleSearchString) && HierarchyObj.m_ParentID == 0)
                    {
                        whereClause.AppendFormat(" AND TE.{0} IN ( SELECT SSOBJECTID FROM  @SSFILTEREDTABLE )", HierarchyObj.m_PrimaryKeyName);
                    }

                    // Join text comes first so the WHERE follows every INNER JOIN, and the
                    // parentheses keep all conditions grouped.
                    ReturnFilterClause = sbJoinStmt.ToString() + " WHERE ( " + whereClause.ToString() + " )";
                }
                // With no filters but a simple search string at the top level, this replaces the
                // null set above with a WHERE that holds only the @SSFILTEREDTABLE restriction; no
                // joins exist in that case.
                if (HierarchyObj.FilterCollectionList.Count == 0 && !string.IsNullOrEmpty(HierarchyObj.m_SimpleSearchString) && HierarchyObj.m_ParentID == 0)
                {
                    ReturnFilterClause = " WHERE TE." + HierarchyObj.m_PrimaryKeyName + " IN ( SELECT SSOBJECTID FROM @SSFILTEREDTABLE) ";
                }

                // omError is null on every path that reaches this line, since each non-null result
                // was returned earlier.
                return omError;
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing XML element or an id that does not parse,
                // becomes an OMError with the GetHierarchyObject code and the exception attached.
                omError = new OMError(OMErrorCodes.GetHierarchyObject, "Exception in GetFilterClause", OMErrorObjectType.OmQueryProcessor, "", OMErrorType.OtherError, ex, "");
                return omError;
            }
        }

        /// <summary>
        /// Delegates to PrepareQueryFromFilterCombination and returns its OMError unchanged, or
        /// null on success; any exception is wrapped with the GetHierarchyObject code. HierarchyObj
        /// is passed by ref but is not reassigned here.
        /// </summary>
        private OMError GetFilterClauseonFilterCombination(ref HierarchyObject HierarchyObj, ref StringBuilder WhereClause)
        {
            OMError omError = null;
            OMError omError1 = null;
            try
            {

                // WhereClause is the caller's builder, so the text written here is what
                // GetFilterClause returns bare when a combination applies.
                omError = PrepareQueryFromFilterCombination(HierarchyObj, ref WhereClause);
           
                if (omError != null)
                    return omError;


                return null;


            }
            catch (Exception ex)
            {

                omError1 = new OMError(OMErrorCodes.GetHierarchyObject, "Exception in GetFilterClauseonFilterCombination", OMErrorObjectType.OmQueryProcessor, "", OMErrorType.OtherError, ex, "");
                return omError1;
            }

        }

        #endregion

    }
}
