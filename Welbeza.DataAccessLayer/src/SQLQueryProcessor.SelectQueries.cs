/*
 * Builds parts of a SQL Server SELECT whose rows use the column-naming form that SQL Server's FOR
 * XML EXPLICIT mode reads: each column is named Element!Tag!Attribute!Directive, and each row
 * carries TAG and PARENT. FormXMLStructureQueryforREandRF walks the hierarchy objects depth first
 * from a given tag, appending NULL placeholder columns and numbering tags through the shared
 * counter m_NSearchCommonObj.m_ParentNodeNumber. FormTESelectQuery appends the UNION branch for
 * tag 2 and pads it with NULLs up to m_TotalNumberOfFields. FormREandRFSelectQueries picks
 * FormFileSystemSelectQuery by the exact name FILESYSTEM, which the structure pass writes onto
 * file-system nodes. FormSelectQuery_Scalar writes a flat column list instead, and each method
 * returns null on success or a fatal OMError.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// SQLQueryProcessor process the XML queries into SQL queries by checking the access rights and 
    /// filters defined in the XML queries.
    /// </summary>
    public partial class SQLQueryProcessor : QueryProcessor
    {

        #region Private Methods

        
        /// <summary>
        /// FormXMLStructureQueryforREandRF forms XML structure part of the SELECT query
        /// with all the fields from the selected Entities
        /// such as RE
        /// </summary>
        /// <param name="HierarchyObj">HierarchyObject object</param>
        /// <param name="TEXMLStructQuery">TEXMLStructQuery</param>
        /// <param name="TagID">TagID</param>
        /// <returns>OMError</returns>
        private OMError FormXMLStructureQueryforREandRF(HierarchyObject HierarchyObj,
                                                    ref StringBuilder TEXMLStructQuery,
                                                    long TagID)
        {
            // ALSearchErrorObj carries the result of the recursive calls, and errorObj is what
            // gets returned. Both stay null when the whole subtree is built without error.
            OMError ALSearchErrorObj = null;
            OMError errorObj = null;

            // These flags are set from the node's custom fields and pick which BINDER/FILE element
            // layout is emitted under FILESYSTEM.
            bool IsBinderFields = false;
            bool IsFileFields = false;
            
            try
            {
                // A node with ParentID 0 is the root, and it emits no columns here. For the root,
                // the method only recurses into the root's children further down.
                if (HierarchyObj.m_ParentID != 0)
                {
                    //check whether the path is not for the files under TE
                    if (!HierarchyObj.m_RelationshipName.Contains("AL$FILESYSTEM_AL$"))
                    {


                        // For simple/blank search queries               
                        m_NSearchCommonObj.m_ParentNodeNumber++;
                        // The counter is bumped twice: once for the relationship wrapper element
                        // and once for the object element whose fields follow. For example, with
                        // the counter at 2, relationship R1 and a DATETIME field D on type T1 give
                        // ", NULL AS [R1!3!]" then ", NULL AS [T1!4!D!XML]", and the counter is
                        // left at 4.
                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!]", HierarchyObj.m_RelationshipName, m_NSearchCommonObj.m_ParentNodeNumber);
                        m_NSearchCommonObj.m_ParentNodeNumber++;
                        // The object element's tag is recorded on the node, so its rows can later
                        // be tied to the same tag number used in these column names.
                        HierarchyObj.m_ActualTagID = m_NSearchCommonObj.m_ParentNodeNumber;

                        // With no fields, only the relationship header column is written. The
                        // counter has still advanced by two.
                        if (HierarchyObj.FieldCollectionList.Count > 0)
                        {

                            foreach (FieldCollection field in HierarchyObj.FieldCollectionList)
                            {
                                // Hidden fields get the HIDE directive, so the column stays in the
                                // row set (for example for sorting) but does not appear in the
                                // produced XML.
                                if (!field.m_IsHidden)
                                {
                                    // DATETIME and CURRENCY use XML because their select
                                    // expressions are ready-made XML fragments that must not be
                                    // entity-encoded. The numeric types use ELEMENTXSINIL, so a
                                    // NULL still yields an element marked xsi:nil. Everything else
                                    // becomes a plain ELEMENT.
                                    switch (field.m_FieldDataType)
                                    {
                                        case "DATETIME":
                                        case "CURRENCY":
                                            TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML]", HierarchyObj.m_ObjectTypeName, m_NSearchCommonObj.m_ParentNodeNumber, field.m_Alias);
                                            // The structure column name repeats exactly the alias
                                            // just appended, so the same column can be named again
                                            // elsewhere. If the two strings drift apart,
                                            // references to the column no longer match.
                                            field.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + m_NSearchCommonObj.m_ParentNodeNumber + "!" + field.m_Alias + "!XML]";
                                            break;

                                        case "INTEGER":
                                        case "BIGINT":
                                        case "FLOAT":
                                            TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENTXSINIL]", HierarchyObj.m_ObjectTypeName, m_NSearchCommonObj.m_ParentNodeNumber, field.m_Alias);
                                            field.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + m_NSearchCommonObj.m_ParentNodeNumber + "!" + field.m_Alias + "!ELEMENTXSINIL]";
                                            break;

                                        default:
                                            TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT]", HierarchyObj.m_ObjectTypeName, m_NSearchCommonObj.m_ParentNodeNumber, field.m_Alias);
                                            field.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + m_NSearchCommonObj.m_ParentNodeNumber + "!" + field.m_Alias + "!ELEMENT]";
                                            break;
                                    }
                                }
                                else
                                {
                                    // The hidden branch has its own CURRENCY_A case, but it yields
                                    // the same ELEMENT!HIDE text as the default case.
                                    switch (field.m_FieldDataType)
                                    {
                                        case "DATETIME":
                                        case "CURRENCY":
                                            TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML!HIDE]", HierarchyObj.m_ObjectTypeName, m_NSearchCommonObj.m_ParentNodeNumber, field.m_Alias);
                                            field.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + m_NSearchCommonObj.m_ParentNodeNumber + "!" + field.m_Alias + "!XML!HIDE]";
                                            break;

                                        case "CURRENCY_A":
                                            TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT!HIDE]", HierarchyObj.m_ObjectTypeName, m_NSearchCommonObj.m_ParentNodeNumber, field.m_Alias);
                                            field.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + m_NSearchCommonObj.m_ParentNodeNumber + "!" + field.m_Alias + "!ELEMENT!HIDE]";
                                            break;

                                        case "INTEGER":
                                        case "BIGINT":
                                        case "FLOAT":
                                            TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENTXSINIL!HIDE]", HierarchyObj.m_ObjectTypeName, m_NSearchCommonObj.m_ParentNodeNumber, field.m_Alias);
                                            field.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + m_NSearchCommonObj.m_ParentNodeNumber + "!" + field.m_Alias + "!ELEMENTXSINIL!HIDE]";
                                            break;

                                        default:
                                            TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT!HIDE]", HierarchyObj.m_ObjectTypeName, m_NSearchCommonObj.m_ParentNodeNumber, field.m_Alias);
                                            field.m_StructureColumnName = "[" + HierarchyObj.m_ObjectTypeName + "!" + m_NSearchCommonObj.m_ParentNodeNumber + "!" + field.m_Alias + "!ELEMENT!HIDE]";
                                            break;
                                    }
                                }
                            }// Foreach Ends
                            
                            

                        } // if (HierarchyObj.FieldCollectionList.Count>0) Ends
                    }
                    else
                    {

                        // For simple/blank search queries               
                        m_NSearchCommonObj.m_ParentNodeNumber++;
                        // The relationship name is overwritten on the node itself.
                        // FormREandRFSelectQueries later matches the exact name FILESYSTEM to
                        // route this node to FormFileSystemSelectQuery.
                        HierarchyObj.m_RelationshipName = "FILESYSTEM";
                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!]", HierarchyObj.m_RelationshipName, m_NSearchCommonObj.m_ParentNodeNumber);
                        m_NSearchCommonObj.m_ParentNodeNumber++;
                        // For file-system nodes, ActualTagID is the tag right after FILESYSTEM. A
                        // BINDER element, or a FILE element when only file fields are present,
                        // reuses this same number.
                        HierarchyObj.m_ActualTagID = m_NSearchCommonObj.m_ParentNodeNumber;
                        //if file attribute and binder attributes are present in the search criteria 
                        // the main structure should be FILESYSTEM-->BINDER-->FILE-->FILE
                        // if only file attribute present in the search criteria the main structure should be FILESYSTEM-->FILE-->FILE
                        
                        foreach (FieldCollection customField in HierarchyObj.CustomFieldCollectionList)
                        {

                            // The comparison is case-insensitive through ToUpper. Repeated BINDER
                            // or FILE fields only set the flag again. If neither type occurs, only
                            // the FILESYSTEM header column is written.
                            if (customField.m_FieldDataType.ToUpper() == "BINDER")
                            {
                                IsBinderFields = true;
                            }
                            if (customField.m_FieldDataType.ToUpper() == "FILE")
                            {
                                IsFileFields = true;
                            }
                        } // foreach Ends

                        // These sort locals are refilled for each SEQUENCEORDER field found in
                        // either binder branch.
                        SortSpecification sortSpecification = null;
                        FieldCollection fieldColl = null;
                        string strsortfileName = null;

                        // When both binder and file fields are present, three elements are nested.
                        // For example, with FILESYSTEM at tag 3, BINDER takes tag 4, the first
                        // FILE takes tag 5 and the inner FILE takes tag 6.
                        if (IsBinderFields)
                        {
                            if (IsFileFields)
                            {
                                // No increment happens before BINDER, so it shares the tag stored
                                // in ActualTagID.
                                TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!]", "BINDER", m_NSearchCommonObj.m_ParentNodeNumber);
                                foreach (DictionaryEntry fields in m_NSearchCommonObj.m_BinderFields)
                                {
                                    if (fields.Value.ToString() == "DATETIME" || fields.Value.ToString() == "CURRENCY")
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML]", "BINDER", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }

                                    else
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT]", "BINDER", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }
                                }

                                // The FILE element under BINDER takes the next tag, and its
                                // columns are the associated file-binder fields followed by the
                                // file fields.
                                m_NSearchCommonObj.m_ParentNodeNumber++;
                                TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber);

                                // Each dictionary value is the field's data type, and each key is
                                // used directly as the attribute name.
                                foreach (DictionaryEntry fields in m_NSearchCommonObj.m_AssoFileBinderFields)
                                {
                                    if (fields.Value.ToString() == "DATETIME" || fields.Value.ToString() == "CURRENCY")
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }
                                    else
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }

                                    // A SEQUENCEORDER key, matched without regard to case, also
                                    // queues an ascending sort on that column. The sort
                                    // specification and a new FieldCollection are appended to the
                                    // node's lists rather than replacing earlier entries.
                                    if (fields.Key.ToString().ToUpper().Equals("SEQUENCEORDER"))
                                        {
                                            sortSpecification = new SortSpecification();
                                            fieldColl = new FieldCollection();

                                            if (fields.Value.ToString() == "DATETIME" || fields.Value.ToString() == "CURRENCY")
                                            {
                                                // The sort column name is built with the same tag
                                                // and directive as the column appended just above,
                                                // so that the sort can refer to that column.
                                                strsortfileName = "[FILE!" + m_NSearchCommonObj.m_ParentNodeNumber + "!" + fields.Key.ToString() + "!XML]";
                                            }
                                            else
                                            {
                                                strsortfileName = "[FILE!" + m_NSearchCommonObj.m_ParentNodeNumber + "!" + fields.Key.ToString() + "!ELEMENT]";
                                            }

                                            sortSpecification.m_SortFieldName = fields.Key.ToString();
                                            sortSpecification.m_SortOrder = "ASC";

                                            // Only the sort field name and ASC are set on the new
                                            // sort specification.
                                            HierarchyObj.SortSpecificationList.Add(sortSpecification);

                                            fieldColl.m_IsSortRequested = true;
                                            fieldColl.m_FieldName = fields.Key.ToString();
                                            fieldColl.m_StructureColumnName = strsortfileName;

                                            // The added FieldCollection has only its sort flag,
                                            // field name and structure column name set. Its data
                                            // type and alias stay unset.
                                            HierarchyObj.FieldCollectionList.Add(fieldColl);

                                        }


                                    
                                }

                                // The file fields go into the same FILE element as the associated
                                // binder fields, under the same tag.
                                foreach (DictionaryEntry fields in m_NSearchCommonObj.m_FileFields)
                                {
                                    if (fields.Value.ToString() == "DATETIME" || fields.Value.ToString() == "CURRENCY")
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }
                                    else
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }
                                }
                                
                                // A second FILE element, nested one tag deeper, repeats the file
                                // fields. This gives the FILESYSTEM, BINDER, FILE, FILE chain
                                // described above.
                                m_NSearchCommonObj.m_ParentNodeNumber++;
                                TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber);

                                foreach (DictionaryEntry fields in m_NSearchCommonObj.m_FileFields)
                                {
                                    if (fields.Value.ToString() == "DATETIME" || fields.Value.ToString() == "CURRENCY")
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }
                                    else
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }
                                }

                            } // if (IsFileFields) Ends
                        } // if (IsBinderFields) Ends


                        // When there are file fields but no binder fields, a single FILE element
                        // is written directly under FILESYSTEM.
                        if (IsFileFields)
                        {
                            if (!IsBinderFields)
                            {

                                
                                // Without an increment, this FILE element takes the tag stored in
                                // ActualTagID.
                                TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber);
                                foreach (DictionaryEntry fields in m_NSearchCommonObj.m_FileFields)
                                {
                                    if (fields.Value.ToString() == "DATETIME" || fields.Value.ToString() == "CURRENCY")
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }

                                    else
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }
                                }

                            }// (!IsBinderFields) Ends

                        }// if (IsFileFields) Ends

                        
                        
                        // When there are binder fields but no file fields, BINDER is written with
                        // a FILE element under it that holds the associated and file fields. No
                        // second FILE element is added.
                        if (IsBinderFields)
                        {
                            if (!IsFileFields)
                            {


                                
                                // BINDER again shares the ActualTagID tag.
                                TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!]", "BINDER", m_NSearchCommonObj.m_ParentNodeNumber);
                                foreach (DictionaryEntry fields in m_NSearchCommonObj.m_BinderFields)
                                {
                                    if (fields.Value.ToString() == "DATETIME" || fields.Value.ToString() == "CURRENCY")
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML]", "BINDER", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }

                                    else
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT]", "BINDER", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }
                                }

                                // The FILE element under BINDER takes the next tag.
                                m_NSearchCommonObj.m_ParentNodeNumber++;
                                TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber);

                                // This is the same associated-field loop as in the combined case,
                                // including the SEQUENCEORDER sort entries.
                                foreach (DictionaryEntry fields in m_NSearchCommonObj.m_AssoFileBinderFields)
                                {
                                    if (fields.Value.ToString() == "DATETIME" || fields.Value.ToString() == "CURRENCY")
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }
                                    else
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }
                                    // Here too, the sort entry and the synthetic field are
                                    // appended to the node for the SEQUENCEORDER key.
                                    if (fields.Key.ToString().ToUpper().Equals("SEQUENCEORDER"))
                                    {
                                        sortSpecification = new SortSpecification();
                                        fieldColl = new FieldCollection();

                                        if (fields.Value.ToString() == "DATETIME" || fields.Value.ToString() == "CURRENCY")
                                        {
                                            strsortfileName = "[FILE!" + m_NSearchCommonObj.m_ParentNodeNumber + "!" + fields.Key.ToString() + "!XML]";
                                        }
                                        else
                                        {
                                            strsortfileName = "[FILE!" + m_NSearchCommonObj.m_ParentNodeNumber + "!" + fields.Key.ToString() + "!ELEMENT]";

                                        }

                                        sortSpecification.m_SortFieldName = fields.Key.ToString();
                                        sortSpecification.m_SortOrder = "ASC";

                                        HierarchyObj.SortSpecificationList.Add(sortSpecification);

                                        fieldColl.m_IsSortRequested = true;
                                        fieldColl.m_FieldName = fields.Key.ToString();
                                        fieldColl.m_StructureColumnName = strsortfileName;

                                        HierarchyObj.FieldCollectionList.Add(fieldColl);

                                    }
                                }

                                // The file fields are added to the same FILE tag as the associated
                                // binder fields.
                                foreach (DictionaryEntry fields in m_NSearchCommonObj.m_FileFields)
                                {
                                    if (fields.Value.ToString() == "DATETIME" || fields.Value.ToString() == "CURRENCY")
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!XML]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }

                                    else
                                    {
                                        TEXMLStructQuery.AppendFormat(", NULL AS [{0}!{1}!{2}!ELEMENT]", "FILE", m_NSearchCommonObj.m_ParentNodeNumber, fields.Key.ToString());
                                    }
                                }

                            }// if (!IsFileFields) Ends

                        }// if (IsBinderFields) Ends

                    } // else Ends
                } // if (HierarchyObj.m_ParentID!=0)Ends.



                //Traverse the remaining ObjectIDs linked to TE3JOIN
                foreach (HierarchyObject HierarchyObj_1 in m_NSearchCommonObj.HierarchyObjectList)
                {
                    // Children are found by scanning the whole list for a ParentID equal to TagID.
                    // Passing the child's own m_TagID continues the search one level down. Tags
                    // are therefore numbered in depth-first order, with siblings handled in list
                    // order.
                    if (HierarchyObj_1.m_ParentID == TagID)
                    {
                        // The recursive call appends to the same builder and advances the same
                        // shared counter.
                        ALSearchErrorObj = FormXMLStructureQueryforREandRF(HierarchyObj_1, ref TEXMLStructQuery, HierarchyObj_1.m_TagID);

                        // The first error stops the remaining siblings and is passed back up
                        // through every enclosing call.
                        if (ALSearchErrorObj != null)
                        {
                            break;
                        }
                    }

                }// Foreach Ends
                
                // Reaching this point with a null result means every child built its columns
                // without error.
                errorObj = ALSearchErrorObj;
            }
            catch (Exception ex)
            {
                // Any exception becomes a fatal OMError. Columns already appended stay in the
                // builder, and counter increments already made are not undone.
                ALSearchErrorObj = new OMError(OMErrorCodes.SearchExceptionOccurred,
                                        "Exception in FormTEXMLStructureQuery",
                                         OMErrorObjectType.SQLQueryProcessor,
                                        "", OMErrorType.Fatal, ex);

                errorObj = ALSearchErrorObj;
            }
            
            // A null return means success, and a non-null OMError means the caller should stop.
            return errorObj;
        } // FormXMLStructureQueryforREandRF 


         /// <summary>
        /// FormTESelectQuery forms SELECT query part for the TE Entity
        /// </summary>
        /// <param name="HierarchyObj">HierarchyObject</param>
        /// <param name="TESelectQuery">StringBuilder</param>
        /// <returns>OMError</returns>
        private OMError FormTESelectQuery(HierarchyObject HierarchyObj, ref StringBuilder TESelectQuery)
        {
            
            // A null error object on return means the select branch was fully appended.
            OMError ALSearchErrorObj = null;
            OMError errorObj = null;
            // fieldTagCount counts the select-list columns written so far, counting from 1.
            int fieldTagCount = 0;
            int nullIndex = 0;

            bool IsAggregateQuery = false;

            StringBuilder sbGroupByColumns = null;

            try
            {

                // The text begins with UNION, so it must be appended after an earlier SELECT in
                // the same builder. That SELECT must produce the same number of columns.
                TESelectQuery.Append(" UNION");

                // This branch supplies the rows for tag 2 with parent tag 1. The two NULLs fill
                // columns 3 and 4, which is why fieldTagCount starts at 4.
                TESelectQuery.Append(" SELECT 2 AS TAG, 1 AS PARENT");
                TESelectQuery.Append(", NULL, NULL");

                fieldTagCount = 4;

                // Any aggregate attribute turns this into a grouped query. Every plain field
                // column must then also be listed in GROUP BY.
                if (HierarchyObj.AggregateAttrList.Count > 0)
                {
                    IsAggregateQuery = true;
                    // The group-by builder exists only for aggregate queries. It stays null
                    // otherwise.
                    sbGroupByColumns = new StringBuilder();
                }

                foreach (FieldCollection field in HierarchyObj.FieldCollectionList)
                {
                    fieldTagCount++;

                    // Each case appends exactly one select-list column, which keeps fieldTagCount
                    // equal to the real column position.
                    switch (field.m_FieldDataType)
                    {
                        case "DATETIME":
                            // The date is turned into a string of YEAR to SECOND elements. Style
                            // 101 gives mm/dd/yyyy, so characters 1-2 hold the month and 4-5 the
                            // day. The doubled quotes turn into single quotes only once this text
                            // sits inside an enclosing SQL string literal.
                            TESelectQuery.AppendFormat(", ISNULL(''<YEAR>'' + CONVERT(VARCHAR(22), DATEPART(YEAR, TE.{0})) + ''</YEAR>''", field.m_FieldName);
                            TESelectQuery.AppendFormat(" + ''<MONTH>'' + SUBSTRING(CONVERT(VARCHAR(22), TE.{0},101),1,2) + ''</MONTH>''", field.m_FieldName);
                            TESelectQuery.AppendFormat(" + ''<DAY>'' + SUBSTRING(CONVERT(VARCHAR(22), TE.{0},101),4,2) + ''</DAY>''", field.m_FieldName);
                            // Style 121 gives yyyy-mm-dd hh:mi:ss.mmm, so the hour starts at
                            // character 12, the minute at 15 and the second at 18.
                            TESelectQuery.AppendFormat(" + ''<HOUR>'' + SUBSTRING(CONVERT(VARCHAR(22), TE.{0},121),12,2) + ''</HOUR>''", field.m_FieldName);
                            TESelectQuery.AppendFormat(" + ''<MINUTE>'' + SUBSTRING(CONVERT(VARCHAR(22), TE.{0},121),15,2) + ''</MINUTE>''", field.m_FieldName);
                            // If the column is NULL, the whole concatenation is NULL, and ISNULL
                            // replaces it with an empty string instead of a partial fragment.
                            TESelectQuery.AppendFormat(" + ''<SECOND>'' + SUBSTRING(CONVERT(VARCHAR(22), TE.{0},121),18,2) + ''</SECOND>'','''')", field.m_FieldName);

                            if (IsAggregateQuery)
                            {
                                sbGroupByColumns.AppendFormat(", TE.{0}", field.m_FieldName);
                            }
                            
                            break;

                        case "CURRENCY":
                            // The currency and amount columns are joined into one select-list
                            // column as CURRENCY and AMOUNT elements. Each part is wrapped in
                            // ISNULL separately, so a missing currency code still leaves the
                            // amount.
                            TESelectQuery.AppendFormat(",ISNULL(''<CURRENCY>'' + TE.{0} + ''</CURRENCY>'','''')", field.m_FieldName + "_C");
                            TESelectQuery.AppendFormat(" + ISNULL(''<AMOUNT>'' + RTRIM(CAST(TE.{0} AS DECIMAL(30,4))) + ''</AMOUNT>'','''')", field.m_FieldName + "_A");
                            if (IsAggregateQuery)
                            {
                                sbGroupByColumns.AppendFormat(", TE.{0}", field.m_FieldName + "_C");
                                // Both underlying columns must be grouped, because the expression
                                // uses both.
                                sbGroupByColumns.AppendFormat(", TE.{0}", field.m_FieldName + "_A");
                            }
                            break;

                        case "CURRENCY_A":
                            // Casting to DECIMAL(30,4) fixes the output at four decimal places.
                            TESelectQuery.AppendFormat(", CAST(TE.{0} AS DECIMAL(30,4))", field.m_FieldName);
                            if (IsAggregateQuery)
                            {
                                sbGroupByColumns.AppendFormat(", TE.{0}", field.m_FieldName);
                            }
                            break;
                        case "FLOAT":
                            TESelectQuery.AppendFormat(", CAST(TE.{0} AS DECIMAL(30,4))", field.m_FieldName);
                            if (IsAggregateQuery)
                            {
                                sbGroupByColumns.AppendFormat(", TE.{0}", field.m_FieldName);
                            }
                            break;
                        case "BIGINT":
                        // Integer values are passed through without ISNULL, so NULL stays NULL.
                        case "INTEGER":
                            TESelectQuery.AppendFormat(", TE.{0}", field.m_FieldName);
                            if (IsAggregateQuery)
                            {
                                sbGroupByColumns.AppendFormat(", TE.{0}", field.m_FieldName);
                            }
                            break;
                        default:
                            // Other types default to an empty string when NULL.
                            TESelectQuery.AppendFormat(", ISNULL(TE.{0},'''')", field.m_FieldName);
                            if (IsAggregateQuery)
                            {
                                sbGroupByColumns.AppendFormat(", TE.{0}", field.m_FieldName);
                            }
                            break;
                    }

                }
                // Aggregate columns follow the field columns, and each one adds one column to the
                // count.
                foreach (AggregateAttributes aggAttributes in HierarchyObj.AggregateAttrList)
                {
                    fieldTagCount++;
                    if (aggAttributes.m_RelationshipName == null || aggAttributes.m_RelationshipName == "")
                    {
                        if (aggAttributes.m_IsDistinct)
                        {
                            // The aggregate function name is inserted as given. DISTINCT makes the
                            // function see each distinct non-NULL-replaced value only once.
                            TESelectQuery.AppendFormat(", {0}(DISTINCT(ISNULL(TE.{1},'''')))", aggAttributes.m_FunctionName, aggAttributes.m_FieldName);
                        }
                        else
                        {
                            TESelectQuery.AppendFormat(", {0}(ISNULL(TE.{1},''''))", aggAttributes.m_FunctionName, aggAttributes.m_FieldName);
                        }
                    }
                    else
                    {
                        // An aggregate over a related object has a column in the structure, so it
                        // keeps its place here with NULL.
                        TESelectQuery.Append(", NULL");
                    }
                }
                
                // This increment moves the counter to the first column still to be filled. For
                // example, two fields take the count from 4 to 6, and this makes it 7. If
                // m_TotalNumberOfFields is 10, the loop appends four NULLs. No NULLs are added if
                // the total is already reached.
                fieldTagCount++;
                for (nullIndex = fieldTagCount; nullIndex <= m_NSearchCommonObj.m_TotalNumberOfFields; nullIndex++)
                {
                    TESelectQuery.AppendFormat(" ,NULL");
                }

                //Check security
                if (m_NSearchCommonObj.IsAuthorizationRequired)
                {
                    // The two names are T-SQL table variables that the surrounding batch must
                    // already declare. The authorized set is used when authorization is required.
                    TESelectQuery.Append(" FROM @TEAUTHEVERYONEUSER AS TEEU");
                }
                else
                {
                    TESelectQuery.Append(" FROM @TEOBJECT AS TEEU");
                }
                // Only objects whose primary key appears in FILTEREDOBJID of the chosen set are
                // returned.
                TESelectQuery.AppendFormat(" INNER JOIN {0} AS TE ON TE.{1} = TEEU.FILTEREDOBJID", HierarchyObj.m_TableName, HierarchyObj.m_PrimaryKeyName);

                // Checking the count first stops sbGroupByColumns being read when it is null. An
                // aggregate-only query with no fields gets no GROUP BY.
                if (HierarchyObj.AggregateAttrList.Count > 0 && sbGroupByColumns.Length > 0)
                {
                    TESelectQuery.AppendFormat(" GROUP BY ");
                    // Each group-by entry starts with ", ", so Substring(2) strips only the
                    // leading separator.
                    TESelectQuery.AppendFormat(sbGroupByColumns.ToString().Substring(2));
                }

                // Reaching this point means no exception occurred while building the branch.
                errorObj = ALSearchErrorObj;

            }
            catch (Exception ex)
            {
                // The exception becomes a fatal OMError, and any partly appended text is left in
                // the builder.
                ALSearchErrorObj = new OMError(OMErrorCodes.SearchExceptionOccurred,
                                        "Exception in FormTEXMLStructureQuery",
                                         OMErrorObjectType.SQLQueryProcessor,
                                        "", OMErrorType.Fatal, ex);

                errorObj = ALSearchErrorObj;
            }

            return errorObj;
        }// FormTESelectQuery


        /// <summary>
        /// FormSelectQuery_Scalar forms the scalar select query part with all the fields from 
        /// the selected entities
        /// </summary>
        /// <param name="SB_DynamicQuery">StringBuilder object</param>
        /// <returns>OMError</returns>
        private OMError FormSelectQuery_Scalar(ref StringBuilder SB_DynamicQuery)
        {
            // A null return means the flat select list was fully appended.
            OMError ALSearchErrorObj = null;
            OMError errorObj = null;
            // commaStr starts as null, which AppendFormat writes as nothing, so the first column
            // gets no leading comma.
            string commaStr = null;
            string fieldName = null;

            try
            {
                // Only the SELECT list is written here. If there are no fields, the text is just
                // "SELECT ".
                SB_DynamicQuery.Append("SELECT ");
                foreach (HierarchyObject hierarchyObj in m_NSearchCommonObj.HierarchyObjectList)
                {
                    foreach (FieldCollection field in hierarchyObj.FieldCollectionList)
                    {
                        // The output name falls back to the field name when no alias is set.
                        if (string.IsNullOrEmpty(field.m_Alias))
                        {
                            fieldName = field.m_FieldName;
                        }
                        else
                        {
                            fieldName = field.m_Alias;
                        }

                        switch (field.m_FieldDataType)
                        {
                            case "CURRENCY":
                                // A currency field becomes two columns. For example, alias A,
                                // field F and name X give "A.F_C AS A$X_C,A.F_A AS A$X_A".
                                SB_DynamicQuery.AppendFormat("{0}{1}.{2}_C AS {1}${3}_C", commaStr, hierarchyObj.m_ObjectAliasName, field.m_FieldName, fieldName);
                                SB_DynamicQuery.AppendFormat(",{0}.{1}_A AS {0}${2}_A", hierarchyObj.m_ObjectAliasName, field.m_FieldName, fieldName);
                                break;

                            default:
                                // Every other type becomes a single column. For example, alias A,
                                // field F and name X give "A.F AS A$X".
                                SB_DynamicQuery.AppendFormat("{0}{1}.{2} AS {1}${3}", commaStr, hierarchyObj.m_ObjectAliasName, field.m_FieldName, fieldName);
                                break;
                        }

                        // After the first column, every later column is preceded by a comma.
                        if (string.IsNullOrEmpty(commaStr))
                        {
                            commaStr = ",";
                        }
                    }

                }

                errorObj = ALSearchErrorObj;

            }
            catch (Exception ex)
            {
                ALSearchErrorObj = new OMError(OMErrorCodes.SearchExceptionOccurred,
                                        "Exception in FormSelectQuery_Scalar",
                                         OMErrorObjectType.SQLQueryProcessor,
                                        "", OMErrorType.Fatal, ex);

                errorObj = ALSearchErrorObj;
            }
            // The result is null unless an exception was caught.
            return errorObj;

        }//FormSelectQuery_Scalar

        /// <summary>
        /// FormREandRFSelectQueries forms SELECT query part for fields from the entities other 
        /// than the TE Entity
        /// </summary>
        /// <param name="HierarchyObj">HierarchyObject</param>
        /// <param name="SortPartitionList">SortPartitionList</param>
        /// <param name="REandRFSelectQuery">REandRFSelectQuery</param>
        /// <returns>OMError</returns>
        private OMError FormREandRFSelectQueries(HierarchyObject HierarchyObj,
                                                   ref List<SortPartition> SortPartitionList,
                                                   ref StringBuilder REandRFSelectQuery)
        {
            // A null return means every child object's select part was appended.
            OMError ALSearchErrorObj = null;
            OMError errorObj = null;

            try
            {
                //Traverse to the various entities
                foreach (HierarchyObject childHierarchyObj in m_NSearchCommonObj.HierarchyObjectList)
                {
                    // The list is scanned flat rather than recursively, and the root (ParentID 0)
                    // is skipped.
                    if (childHierarchyObj.m_ParentID != 0)
                    {
                        // The match is case-insensitive. FormXMLStructureQueryforREandRF writes
                        // the name FILESYSTEM onto file-system nodes.
                        if (childHierarchyObj.m_RelationshipName.ToUpper() == "FILESYSTEM")
                        { 
                            ALSearchErrorObj = FormFileSystemSelectQuery(childHierarchyObj,ref REandRFSelectQuery);
                        }
                        else
                        {
                            // All other related objects go through FormRESelectQuery with the
                            // shared sort partition list.
                            ALSearchErrorObj = FormRESelectQuery(childHierarchyObj,
                                                                  ref m_NSearchCommonObj.SortPartitionList,
                                                                  ref REandRFSelectQuery);
                        }

                        // The first failing object stops the loop, and its error is returned.
                        if (ALSearchErrorObj != null)
                        {
                            break;
                        }
                    }

                }// Foreach Ends

                // Reaching this point means the loop finished or stopped on an error, and the last
                // result is returned.
                errorObj = ALSearchErrorObj;
            }
            catch (Exception ex)
            {
                ALSearchErrorObj = new OMError(OMErrorCodes.SearchExceptionOccurred,
                                        "Exception in FormREandRFSelectQueries",
                                         OMErrorObjectType.SQLQueryProcessor,
                                        "", OMErrorType.Fatal, ex);

                errorObj = ALSearchErrorObj;
            }

            return errorObj;
        }// FormREandRFSelectQueries

         #endregion

    } // Class Ends
} // Namespace Ends
