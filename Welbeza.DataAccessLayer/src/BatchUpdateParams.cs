using System.Collections.Specialized;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// What a batch update changes: the fields of InputXML, on the objects of the type that meet
    /// the filters of FilterListXML, for the user and groups given when AccessCheckRequired.
    /// </summary>
    public class BatchUpdateInputParam
    {
        public string TableName;
        public string PrimaryKeyName;
        public string ObjectTypeName;
        /// <summary>The object type's TYPE node, with FIELDCOLLECTION/FIELD (FIELDNAME, FIELDTYPE).</summary>
        public string ObjectTypeInfoXML;
        /// <summary>An element whose children are named for the fields to change and hold their new values.</summary>
        public string InputXML;
        /// <summary>FILTERLIST of FILTER (EXPRESSION, OPERATOR, EXPRESSIONVALUE).</summary>
        public string FilterListXML;
        public string UserID;
        /// <summary>Comma separated ids of the user's groups.</summary>
        public string GroupIDs;
        public bool AccessCheckRequired;
        /// <summary>1 to update the objects the user may write even when others are denied.</summary>
        public int AllowPartialAccess;
    }

    /// <summary>
    /// What a batch update reports back: the ids of the objects the user may not write.
    /// </summary>
    public class BatchUpdateOutputParam
    {
        public StringCollection AccessDeniedIDCollection = new StringCollection();
    }
}
