using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Welbeza
{
    /// <summary>
    /// One object of a search: its type and table, the fields shown, the filters and sorts, and
    /// where it hangs in the result (m_TagID, m_ParentID; the top object has m_ParentID 0).
    /// </summary>
    public class HierarchyObject
    {
        public long m_TagID;
        public long m_ParentID;
        /// <summary>The FOR XML EXPLICIT tag the query builder gives this object.</summary>
        public long m_ActualTagID;
        public string m_ObjectType;
        public ulong m_ObjectTypeID;
        public string m_ObjectTypeName;
        public string m_ObjectAliasName;
        public string m_CollectionName;
        public string m_TableName;
        public string m_PrimaryKeyName;
        public string m_RelationshipName;
        public ulong m_RelationshipTypeID;
        public int m_RelatedObjectLevel;
        /// <summary>CONTAINERID when this object is the container of the relationship.</summary>
        public string m_ContainerName;
        public bool m_IsRelatedEntity;
        public string m_FilterCombination;
        public bool m_IsFilterCombinationAdded;
        public string m_PrivilegeLevel;
        public int m_MaxResultSize;
        /// <summary>Below 0, no count is checked before the search.</summary>
        public long m_ThresholdResultCount = -1;
        public bool m_DoPaging;
        public int m_PageNumber;
        public int m_RecordsPerPage;
        public string m_PagingSortField;
        public string m_PagingSortFieldOrder;
        public string m_SimpleSearchString;
        public bool m_IsSearchInDocuments;
        public bool m_IsHierarchyObjectProcessed;
        public string m_EveryOneUserTableName;
        public string m_PrimaryKeyforTableVariable;
        public string m_ColumnList;
        public StringBuilder SimpleSearchQueryBuilder = new StringBuilder();
        public StringBuilder DocumentSearchQueryBuilder = new StringBuilder();
        public List<FieldCollection> FieldCollectionList = new List<FieldCollection>();
        public List<FieldCollection> CustomFieldCollectionList = new List<FieldCollection>();
        public List<FilterCollection> FilterCollectionList = new List<FilterCollection>();
        public List<SortSpecification> SortSpecificationList = new List<SortSpecification>();
        public List<AggregateAttributes> AggregateAttrList = new List<AggregateAttributes>();
    }

    /// <summary>
    /// A field shown in the result; m_FieldDataType holds the schema type (STRING, DATETIME,
    /// CURRENCY, INTEGER, ...).
    /// </summary>
    public class FieldCollection
    {
        public string m_FieldName;
        public string m_Alias;
        public string m_FieldDataType;
        public bool m_IsHidden;
        public bool m_IsPrimaryKey;
        public bool m_IsSortRequested;
        public string m_SortType;
        /// <summary>The FOR XML EXPLICIT column the query builder gives this field.</summary>
        public string m_StructureColumnName;
    }

    /// <summary>
    /// A filter criterion: the field, the operator name (EQUALTO, IN, INRANGE, DATEMACRO, ...)
    /// and the value; m_XMLNode is the FILTER node for values given as XML (ranges, dates,
    /// currency). The query builder fills the parameter lists and the SQL type.
    /// </summary>
    public class FilterCollection
    {
        public int m_FilterID;
        public string m_FieldName;
        public string m_Operator;
        public string m_FieldValue;
        /// <summary>TRUE or FALSE.</summary>
        public string m_IsCaseSensitive = "FALSE";
        public string m_RelationshipName;
        /// <summary>TOPDOWN or BOTTOMUP for a recursive relationship.</summary>
        public string m_IsParent;
        public XmlNode m_XMLNode;
        public bool m_IsINOptimized;
        /// <summary>The SQL type the parameters of this filter are declared with.</summary>
        public string m_FieldDataType;
        public List<string> m_ParameterizedVariables = new List<string>();
        public List<string> m_FieldValueParameterized = new List<string>();
    }

    /// <summary>
    /// A requested sort: field, ASC or DESC, and its place among the sorts (0 for none).
    /// </summary>
    public class SortSpecification
    {
        public string m_SortFieldName;
        public string m_SortOrder;
        public int m_SortSequence;
    }

    /// <summary>
    /// A node of the sort partitions that order related objects under their parents.
    /// </summary>
    public class SortPartition
    {
        public long m_NodeID;
        public long m_ParentID;
        public long m_SortPartitionID;
        public string m_SortPartitionColumnName;
        public int m_StartColumnNumber;
        public List<Predecessor> PredecessorList = new List<Predecessor>();
        public List<Sibling> SiblingList = new List<Sibling>();
    }

    /// <summary>
    /// A sort partition beside another one, with the value it sorts by.
    /// </summary>
    public class Sibling
    {
        public long m_SortPartitionID;
        public string m_SortValue;
    }

    /// <summary>
    /// An object whose columns come before a sort partition's in the result.
    /// </summary>
    public class Predecessor
    {
        public long m_PredecessorID;
        public int m_NumberofFields;
        public int m_StartColumnNumber;
        public string m_RelationshipName;
        public int m_RelatedObjectLevel;
    }

    /// <summary>
    /// A sort partition column and the value it takes.
    /// </summary>
    public class SortPartitionNamedValue
    {
        public string SortPartitionName;
        public string SortPartitionValue;
    }

    /// <summary>
    /// A sort partition column, its FOR XML EXPLICIT column and the tags it belongs to.
    /// </summary>
    public class SortPartitionColumnTagIDPair
    {
        public string SortPartitionColumnName;
        public string SortPartitionStructColumnName;
        public long TagID;
        public long ParentID;
    }

    /// <summary>
    /// An aggregate shown in the result, such as COUNT(DISTINCT field) AS alias.
    /// </summary>
    public class AggregateAttributes
    {
        public string m_FunctionName;
        public string m_FieldName;
        public string m_Alias;
        public string m_RelationshipName;
        public bool m_IsDistinct;
    }

    /// <summary>
    /// A table variable made for one filter of a filter combination.
    /// </summary>
    public class TableVariableCollection
    {
        public string m_TableVariableName;
        public string m_Query;
        public string m_TableVariablePrimaryKey;
        public string m_FilterID;
        public bool m_IsTableVariableInWhereClause;
    }

    /// <summary>
    /// A relationship a filter goes through, with the ALOM_ASSEMBLY alias joined for it.
    /// </summary>
    public class RelationshipCollection
    {
        public ulong m_RelationshionTypeId;
        public string m_RelationshipName;
        public string m_AssemblyAliasName;
    }
}
