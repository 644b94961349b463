using System.Collections;
using System.Collections.Generic;

namespace Welbeza
{
    /// <summary>
    /// One search request: the objects searched and shown (a hierarchy of HierarchyObject with
    /// their fields, filters and sorts), the user it runs for and the state the query builder
    /// keeps while it writes the SQL. A request is used for one search only.
    /// </summary>
    public class NSearchCommon
    {
        #region PUBLIC VARIABLES

        public List<HierarchyObject> HierarchyObjectList = new List<HierarchyObject>();

        public List<SortPartition> SortPartitionList = new List<SortPartition>();

        public ulong UserID;

        /// <summary>Comma separated ids of the user's groups.</summary>
        public string GroupIDList;

        public bool IsAuthorizationRequired;

        public bool m_Paging;

        /// <summary>Binder fields of a file system search: FIELDNAME to FIELDTYPE.</summary>
        public SortedList m_BinderFields = new SortedList();

        /// <summary>File fields of a file system search: FIELDNAME to FIELDTYPE.</summary>
        public SortedList m_FileFields = new SortedList();

        /// <summary>Fields of the association between files and binders: FIELDNAME to FIELDTYPE.</summary>
        public SortedList m_AssoFileBinderFields = new SortedList();

        /// <summary>The last FOR XML EXPLICIT tag number given out; 0 before the query is built.</summary>
        public int m_ParentNodeNumber;

        /// <summary>The number of columns of the FOR XML EXPLICIT structure.</summary>
        public int m_TotalNumberOfFields;

        public List<SortPartitionColumnTagIDPair> m_SPColTagIDList = new List<SortPartitionColumnTagIDPair>();

        public SortedList m_SortPartitionColumnsList = new SortedList();

        public SortedList m_StructureSortPartitionList = new SortedList();

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// The SQL comparison for a search operator name (EQUALTO, LIKE, IN, INRANGE, IS, ...); the
        /// comparisons start with a space, INRANGE gives BETWEEN. Null for an unknown name.
        /// </summary>
        public static string GetSearchOperatorValue(string OperatorName)
        {
            switch ((OperatorName != null ? OperatorName : "").Trim().ToUpperInvariant())
            {
                case "EQUALTO":
                    return " =";
                case "NOTEQUALTO":
                    return " <>";
                case "GREATERTHAN":
                    return " >";
                case "LESSTHAN":
                    return " <";
                case "GREATERTHANEQUALTO":
                    return " >=";
                case "LESSTHANEQUALTO":
                    return " <=";
                case "STARTSWITH":
                case "ENDSWITH":
                case "CONTAINS":
                case "LIKE":
                    return " LIKE";
                case "NOTLIKE":
                    return " NOT LIKE";
                case "IN":
                    return " IN";
                case "NOTIN":
                    return " NOT IN";
                case "INRANGE":
                    return "BETWEEN";
                case "IS":
                    return " IS";
                case "IS NOT":
                    return " IS NOT";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The value ALOM_AUTHORIZATION.PRIVILEGEVALUE holds for a privilege: READ 2, WRITE 3,
        /// DELETE 4; 5 denies. An unknown or missing name gives -1.
        /// </summary>
        public static int GetPrivilegeValueFromName(string PrivilegeName)
        {
            switch ((PrivilegeName != null ? PrivilegeName : "").Trim().ToUpperInvariant())
            {
                case "READ":
                    return 2;
                case "WRITE":
                    return 3;
                case "DELETE":
                    return 4;
                case "DENY":
                    return 5;
                default:
                    return -1;
            }
        }

        #endregion
    }
}
