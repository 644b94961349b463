using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// Base of the database-specific query processors. It holds the connection, command,
    /// transaction and reader a processor works with, and the helpers that read the ALOM schema
    /// and run statements through them; the database-specific SQL is left to the derived class.
    /// </summary>
    public abstract class QueryProcessor : WelbezaBase
    {
        #region Data

        public IDbConnection ConnectionObj;

        public IDbCommand CommandObj;

        /// <summary>The transaction InitializeDatabaseSetup opened, which the caller commits or rolls back.</summary>
        public IDbTransaction TransactionObj;

        /// <summary>The reader left open by RetrieveResult and ExecuteStoredProcedureForRead, for the caller to read and close.</summary>
        public IDataReader DataReaderObj;

        public DataManager OMDataManager;

        /// <summary>Parameters of the next ExecuteStoredProcedureForRead, by name.</summary>
        public Dictionary<string, object> ParamDictionary = new Dictionary<string, object>();

        /// <summary>AND or OR between the words of a full-text search; AND when not set.</summary>
        public string FTSLogicalOperator;

        /// <summary>
        /// The criteria added with AddClause for the next ReadRecord or ReadAllRecord.
        /// </summary>
        private readonly StringBuilder m_WhereClause = new StringBuilder();

        /// <summary>
        /// Values of the parameters the next statement run by these helpers refers to.
        /// </summary>
        private readonly Dictionary<string, object> m_QueryParameters = new Dictionary<string, object>();

        private int m_ParameterCount;

        #endregion

        #region Reading records

        /// <summary>
        /// Adds a criterion, FieldName equal to FieldValue, for the next ReadRecord or
        /// ReadAllRecord; the conjunction joins it to the criteria added before it. An INTEGRAL
        /// value must be a whole number.
        /// </summary>
        public OMError AddClause(string FieldName, OMFieldDataType FieldDataType, OMOperator Operator, string FieldValue, OMConjunction Conjunction)
        {
            try
            {
                object value = FieldValue;
                if (FieldDataType == OMFieldDataType.INTEGRAL)
                {
                    value = long.Parse(FieldValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                string parameterName = GetNextParameterizedVariable();
                m_QueryParameters.Add(parameterName, value);
                if (m_WhereClause.Length > 0)
                {
                    m_WhereClause.Append(Conjunction == OMConjunction.AND ? " AND " : " OR ");
                }
                // EQUALTO is the one comparison OMOperator offers.
                m_WhereClause.AppendFormat("{0} = {1}", QuoteName(FieldName), parameterName);
                return null;
            }
            catch (Exception ExObj)
            {
                m_WhereClause.Length = 0;
                m_QueryParameters.Clear();
                return new OMError(OMErrorCodes.CORE_PARAM_EXCEPTION, "Invalid criterion on " + FieldName + ": " + ExObj.Message, OMErrorObjectType.QueryProcessor, FieldName, OMErrorType.ERROR, ExObj);
            }
        }

        /// <summary>
        /// Reads the first row of TableName that meets the criteria added with AddClause, as
        /// &lt;RecordName&gt; with one element per column; RecordXML is null when no row meets them.
        /// FieldNames lists the columns to read, or is null for all. The criteria are cleared.
        /// </summary>
        public OMError ReadRecord(string RecordName, string TableName, string FieldNames, ref string RecordXML)
        {
            List<string> records;
            OMError error = ReadRecords(RecordName, TableName, FieldNames, 1, out records);
            if (error == null)
            {
                RecordXML = records.Count > 0 ? records[0] : null;
            }
            return error;
        }

        /// <summary>
        /// Reads every row of TableName that meets the criteria added with AddClause, as
        /// &lt;RecordNameCOLLECTION&gt; of &lt;RecordName&gt;; CollectionXML is null when no row meets them.
        /// The criteria are cleared.
        /// </summary>
        public OMError ReadAllRecord(string RecordName, string TableName, string FieldNames, ref string CollectionXML)
        {
            List<string> records;
            OMError error = ReadRecords(RecordName, TableName, FieldNames, int.MaxValue, out records);
            if (error == null)
            {
                CollectionXML = records.Count > 0 ? "<" + RecordName + "COLLECTION>" + string.Concat(records) + "</" + RecordName + "COLLECTION>" : null;
            }
            return error;
        }

        private OMError ReadRecords(string RecordName, string TableName, string FieldNames, int MaximumCount, out List<string> Records)
        {
            Records = new List<string>();
            StringBuilder query = new StringBuilder();
            query.AppendFormat("SELECT {0} FROM {1}", string.IsNullOrEmpty(FieldNames) ? "*" : FieldNames, QuoteName(TableName));
            if (m_WhereClause.Length > 0)
            {
                query.Append(" WHERE ").Append(m_WhereClause);
            }
            m_WhereClause.Length = 0;
            try
            {
                OMError error = RetrieveResult(query.ToString());
                if (error != null)
                {
                    return error;
                }
                while (Records.Count < MaximumCount && DataReaderObj.Read())
                {
                    StringBuilder record = new StringBuilder();
                    using (XmlWriter writer = XmlWriter.Create(record, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
                    {
                        writer.WriteStartElement(RecordName);
                        for (int i = 0; i < DataReaderObj.FieldCount; i++)
                        {
                            writer.WriteElementString(DataReaderObj.GetName(i).ToUpperInvariant(), DataReaderObj.IsDBNull(i) ? "" : Convert.ToString(DataReaderObj.GetValue(i), CultureInfo.InvariantCulture));
                        }
                        writer.WriteEndElement();
                    }
                    Records.Add(record.ToString());
                }
                return null;
            }
            catch (Exception ExObj)
            {
                return new OMError(OMErrorCodes.QueryFailed, ExObj.Message, OMErrorObjectType.QueryProcessor, TableName, OMErrorType.EXCEPTION, ExObj, query.ToString());
            }
            finally
            {
                if (DataReaderObj != null && !DataReaderObj.IsClosed)
                {
                    DataReaderObj.Close();
                }
            }
        }

        /// <summary>
        /// Reads the schema of an ENTITY or FACET type: its ALOM_ENTITYTYPE or ALOM_FACETTYPE row
        /// as &lt;TYPE&gt; (TYPENAME, TABLENAME, PRIMARYKEY, ...) with the ALOM_SCHEMA rows of its
        /// table as FIELDCOLLECTION/FIELD (FIELDNAME, FIELDTYPE, FIELDSIZE, ISPRIMARYKEY, ...).
        /// The node is the root of a document of its own.
        /// </summary>
        public OMError ReadTypeDetails(string TypeKind, ulong TypeID, ref XmlNode TypeNode)
        {
            string typeXML = null;
            string fieldsXML = null;
            try
            {
                string kind = TypeKind.ToUpperInvariant();
                OMError error = AddClause(kind + "TYPEID", OMFieldDataType.INTEGRAL, OMOperator.EQUALTO, TypeID.ToString(CultureInfo.InvariantCulture), OMConjunction.AND);
                if (error == null)
                {
                    error = ReadRecord("TYPE", "ALOM_" + kind + "TYPE", null, ref typeXML);
                }
                if (error != null)
                {
                    return error;
                }
                if (string.IsNullOrEmpty(typeXML))
                {
                    return new OMError(OMErrorCodes.CORE_PARAM_EXCEPTION, kind + " type " + TypeID + " Not Found", OMErrorObjectType.QueryProcessor, kind);
                }

                XmlDocument typeDocument = new XmlDocument();
                typeDocument.LoadXml(typeXML);
                error = AddClause("TABLENAME", OMFieldDataType.STRING, OMOperator.EQUALTO, typeDocument.DocumentElement.SelectSingleNode("TABLENAME").InnerText, OMConjunction.AND);
                if (error == null)
                {
                    error = ReadAllRecord("FIELD", "ALOM_SCHEMA", null, ref fieldsXML);
                }
                if (error != null)
                {
                    return error;
                }
                XmlDocument fieldsDocument = new XmlDocument();
                fieldsDocument.LoadXml(fieldsXML != null ? fieldsXML : "<FIELDCOLLECTION/>");
                typeDocument.DocumentElement.AppendChild(typeDocument.ImportNode(fieldsDocument.DocumentElement, true));
                TypeNode = typeDocument.DocumentElement;
                return null;
            }
            catch (Exception ExObj)
            {
                return new OMError(OMErrorCodes.QueryFailed, ExObj.Message, OMErrorObjectType.QueryProcessor, TypeKind, OMErrorType.EXCEPTION, ExObj);
            }
        }

        #endregion

        #region Running statements

        /// <summary>
        /// Runs a statement that returns no rows on the current database.
        /// </summary>
        public OMError Execute(string Query)
        {
            return Execute(Query, null);
        }

        /// <summary>
        /// Runs a statement that returns no rows on the database DBName, or on the current one
        /// when DBName is null, and then returns to the current one. A failure comes back as an
        /// OMError.
        /// </summary>
        public OMError Execute(string Query, string DBName)
        {
            OMError error = null;
            string currentDatabase = null;
            try
            {
                if (!string.IsNullOrEmpty(DBName))
                {
                    currentDatabase = ConnectionObj.Database;
                    ConnectionObj.ChangeDatabase(DBName);
                }
                PrepareCommand(Query);
                CommandObj.ExecuteNonQuery();
            }
            catch (Exception ExObj)
            {
                error = new OMError(OMErrorCodes.QueryFailed, ExObj.Message, OMErrorObjectType.QueryProcessor, DBName, OMErrorType.EXCEPTION, ExObj, Query);
            }
            finally
            {
                ClearParameters();
            }
            try
            {
                if (currentDatabase != null)
                {
                    ConnectionObj.ChangeDatabase(currentDatabase);
                }
            }
            catch (Exception ExObj)
            {
                if (error == null)
                {
                    error = new OMError(OMErrorCodes.QueryFailed, ExObj.Message, OMErrorObjectType.QueryProcessor, currentDatabase, OMErrorType.EXCEPTION, ExObj, Query);
                }
            }
            return error;
        }

        /// <summary>
        /// Runs a query and leaves DataReaderObj open on its result; the caller reads and closes it.
        /// </summary>
        public OMError RetrieveResult(string Query)
        {
            try
            {
                PrepareCommand(Query);
                DataReaderObj = CommandObj.ExecuteReader();
                return null;
            }
            catch (Exception ExObj)
            {
                return new OMError(OMErrorCodes.QueryFailed, ExObj.Message, OMErrorObjectType.QueryProcessor, null, OMErrorType.EXCEPTION, ExObj, Query);
            }
            finally
            {
                ClearParameters();
            }
        }

        /// <summary>
        /// Sets CommandObj up for a text statement on ConnectionObj and TransactionObj, with the
        /// parameters the statement refers to; those are then cleared.
        /// </summary>
        private void PrepareCommand(string Query)
        {
            try
            {
                CommandObj.Connection = ConnectionObj;
                CommandObj.Transaction = TransactionObj;
                CommandObj.CommandType = CommandType.Text;
                CommandObj.CommandText = Query;
                CommandObj.Parameters.Clear();
                foreach (KeyValuePair<string, object> parameter in m_QueryParameters)
                {
                    IDbDataParameter dbParameter = CommandObj.CreateParameter();
                    dbParameter.ParameterName = parameter.Key;
                    dbParameter.Value = parameter.Value;
                    CommandObj.Parameters.Add(dbParameter);
                }
            }
            finally
            {
                m_QueryParameters.Clear();
            }
        }

        /// <summary>
        /// Takes the parameters of the statement that has run off CommandObj, so that the next
        /// command run through it, such as a stored procedure, is not sent them.
        /// </summary>
        private void ClearParameters()
        {
            if (CommandObj != null)
            {
                CommandObj.Parameters.Clear();
            }
        }

        /// <summary>
        /// A new SQL variable name, unique for this processor: '@' and a name.
        /// </summary>
        public string GetNextParameterizedVariable()
        {
            m_ParameterCount++;
            return "@PARAM" + m_ParameterCount.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Brackets a table or column name, doubling a closing bracket inside it.
        /// </summary>
        private static string QuoteName(string Name)
        {
            return "[" + Name.Trim().Replace("]", "]]") + "]";
        }

        #endregion

        #region Batch update

        /// <summary>
        /// Prepares the update of the fields given in InputXML, an element whose children are
        /// named for the fields of the type in ObjectTypeInfoXML (TYPE/FIELDCOLLECTION/FIELD with
        /// FIELDNAME and FIELDTYPE) and hold the new values. UpdateQuery gets "UPDATE table SET
        /// field = @parameter, ..." for the column fields, for the caller to complete with its
        /// FROM clause, or stays null when there are none; the values are bound as parameters
        /// whether or not the statement is used within dynamic SQL. XML fields, which are kept in
        /// the XML repository, go to UpdatedXMLFields as name and value.
        /// </summary>
        public OMError PrepareUpdateQuery(string TableName, string InputXML, string ObjectTypeInfoXML, bool ToBeUsedWithinDynamicSQL, ref NameValueCollection UpdatedXMLFields, ref string UpdateQuery)
        {
            try
            {
                XmlDocument input = new XmlDocument();
                input.LoadXml(InputXML);
                XmlDocument typeInfo = new XmlDocument();
                typeInfo.LoadXml(ObjectTypeInfoXML);
                StringBuilder assignments = new StringBuilder();
                foreach (XmlNode field in input.DocumentElement.ChildNodes)
                {
                    if (field.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    string fieldType = GetFieldType(typeInfo, field.Name);
                    switch (fieldType)
                    {
                        case null:
                            return new OMError(OMErrorCodes.CORE_PARAM_EXCEPTION, "FieldName " + field.Name + " Not Found", OMErrorObjectType.QueryProcessor, TableName);
                        case "XML":
                            UpdatedXMLFields.Add(field.Name, field.InnerXml);
                            break;
                        case "BINDER":
                        case "FILE":
                            break;
                        case "CURRENCY":
                            AddAssignment(assignments, field.Name + "_C", GetFieldValue("STRING", field.SelectSingleNode("CURRENCY")));
                            AddAssignment(assignments, field.Name + "_A", GetFieldValue("DECIMAL", field.SelectSingleNode("AMOUNT")));
                            break;
                        default:
                            AddAssignment(assignments, field.Name, GetFieldValue(fieldType, field));
                            break;
                    }
                }
                if (assignments.Length > 0)
                {
                    UpdateQuery = "UPDATE " + TableName + " SET " + assignments;
                }
                return null;
            }
            catch (Exception ExObj)
            {
                return new OMError(OMErrorCodes.UPDATE_TABLE_FAILED, ExObj.Message, OMErrorObjectType.QueryProcessor, TableName, OMErrorType.EXCEPTION, ExObj, InputXML);
            }
        }

        private void AddAssignment(StringBuilder Assignments, string FieldName, object Value)
        {
            string parameterName = GetNextParameterizedVariable();
            m_QueryParameters.Add(parameterName, Value);
            Assignments.AppendFormat("{0}{1} = {2}", Assignments.Length > 0 ? ", " : "", QuoteName(FieldName), parameterName);
        }

        /// <summary>
        /// Prepares "WHERE (condition) AND ..." from FILTER elements (EXPRESSION: the field,
        /// OPERATOR: a search operator name, EXPRESSIONVALUE: the value; a list in brackets for
        /// IN and NOTIN, VALUE Order 1 and 2 for INRANGE) for the fields of the type in
        /// ObjectTypeInfoXML. The values are bound as parameters.
        /// </summary>
        public OMError PrepareWhereClauseFromFilterList(string TableName, string FilterListXML, string ObjectTypeInfoXML, ref string WhereClause)
        {
            try
            {
                XmlDocument filterList = new XmlDocument();
                filterList.LoadXml(FilterListXML);
                XmlDocument typeInfo = new XmlDocument();
                typeInfo.LoadXml(ObjectTypeInfoXML);
                List<string> conditions = new List<string>();
                foreach (XmlNode filter in filterList.DocumentElement.SelectNodes("FILTER"))
                {
                    string fieldName = filter.SelectSingleNode("EXPRESSION").InnerText.Trim();
                    string operatorName = filter.SelectSingleNode("OPERATOR").InnerText.Trim().ToUpperInvariant();
                    XmlNode valueNode = filter.SelectSingleNode("EXPRESSIONVALUE");
                    string fieldType = GetFieldType(typeInfo, fieldName);
                    string comparison = NSearchCommon.GetSearchOperatorValue(operatorName);
                    if (fieldType == null || comparison == null)
                    {
                        return new OMError(OMErrorCodes.CORE_PARAM_EXCEPTION, "Filter on " + fieldName + " with " + operatorName + " is not valid", OMErrorObjectType.QueryProcessor, TableName);
                    }
                    string column = QuoteName(fieldName);
                    switch (comparison.Trim())
                    {
                        case "IN":
                        case "NOT IN":
                            List<string> names = new List<string>();
                            foreach (string item in valueNode.InnerText.Trim().TrimStart('(').TrimEnd(')').Split(','))
                            {
                                names.Add(AddParameter(GetFieldValue(fieldType, item.Trim().Trim('\''))));
                            }
                            conditions.Add(string.Format("({0}{1} ({2}))", column, comparison, string.Join(", ", names)));
                            break;
                        case "IS":
                        case "IS NOT":
                            conditions.Add(string.Format("({0}{1} NULL)", column, comparison));
                            break;
                        case "BETWEEN":
                            conditions.Add(string.Format("({0} BETWEEN {1} AND {2})", column,
                                AddParameter(GetFieldValue(fieldType, valueNode.SelectSingleNode("VALUE[@Order='1']"))),
                                AddParameter(GetFieldValue(fieldType, valueNode.SelectSingleNode("VALUE[@Order='2']")))));
                            break;
                        case "LIKE":
                        case "NOT LIKE":
                            string pattern = valueNode.InnerText.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
                            pattern = operatorName == "STARTSWITH" ? pattern + "%" : operatorName == "ENDSWITH" ? "%" + pattern : "%" + pattern + "%";
                            conditions.Add(string.Format("({0}{1} {2})", column, comparison, AddParameter(pattern)));
                            break;
                        default:
                            XmlNode singleValue = valueNode.SelectSingleNode("VALUE");
                            conditions.Add(string.Format("({0}{1} {2})", column, comparison, AddParameter(GetFieldValue(fieldType, singleValue != null ? singleValue : valueNode))));
                            break;
                    }
                }
                WhereClause = "WHERE " + string.Join(" AND ", conditions);
                return null;
            }
            catch (Exception ExObj)
            {
                return new OMError(OMErrorCodes.CORE_PARAM_EXCEPTION, ExObj.Message, OMErrorObjectType.QueryProcessor, TableName, OMErrorType.EXCEPTION, ExObj, FilterListXML);
            }
        }

        private string AddParameter(object Value)
        {
            string parameterName = GetNextParameterizedVariable();
            m_QueryParameters.Add(parameterName, Value);
            return parameterName;
        }

        /// <summary>
        /// The upper-cased FIELDTYPE of a field of the type, or null when the type has no such field.
        /// </summary>
        private static string GetFieldType(XmlDocument TypeInfo, string FieldName)
        {
            foreach (XmlNode field in TypeInfo.SelectNodes("//FIELDCOLLECTION/FIELD"))
            {
                XmlNode nameNode = field.SelectSingleNode("FIELDNAME");
                if (nameNode != null && string.Equals(nameNode.InnerText.Trim(), FieldName, StringComparison.OrdinalIgnoreCase))
                {
                    return field.SelectSingleNode("FIELDTYPE").InnerText.Trim().ToUpperInvariant();
                }
            }
            return null;
        }

        /// <summary>
        /// A value as its field type stores it: whole numbers, reals, dates from their XML form
        /// (YEAR, MONTH, DAY, ...), text otherwise; empty is NULL except for text.
        /// </summary>
        private static object GetFieldValue(string FieldType, XmlNode ValueNode)
        {
            if (FieldType == "DATETIME")
            {
                return ValueNode.SelectSingleNode("YEAR") == null ? DBNull.Value : (object)ALCommon.XmlToDateTime(ValueNode);
            }
            return GetFieldValue(FieldType, ValueNode.InnerText);
        }

        private static object GetFieldValue(string FieldType, string Value)
        {
            switch (FieldType)
            {
                case "INTEGER":
                case "BIGINT":
                    return Value.Trim().Length == 0 ? DBNull.Value : (object)long.Parse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case "FLOAT":
                case "DECIMAL":
                    return Value.Trim().Length == 0 ? DBNull.Value : (object)decimal.Parse(Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                default:
                    return Value;
            }
        }

        #endregion

        #region Cache

        /// <summary>
        /// Drops a table of this tenant from the cache InitializeCache filled.
        /// </summary>
        public void RemoveFromCache(string TableName)
        {
            CacheManager.RemoveCacheItem(TenantName.ToUpperInvariant() + "_" + TableName.ToUpperInvariant());
        }

        #endregion

        #region Database specific

        public abstract bool IsPagingSupported { get; }

        public abstract void InitializeDatabaseSetup(string ConnectionString);

        public abstract void InitializeDatabaseSetup(string ConnectionString, bool TransactionFlag);

        public abstract void InitializeCache(string ConnectionString, string[] TableList);

        public abstract OMError PrepareDynamicSQL(ref NSearchCommon NSearchCommonObj, ref StringBuilder DynamicSQL, ref List<string> ExecBeforeDynamicQueries, ref List<string> CleanupAfterDynamicQueries);

        public abstract OMError PrepareDynamicSQL_Scalar(ref NSearchCommon NSearchCommonObj, ref StringBuilder DynamicSQL);

        public abstract OMError GetFilterString(string TableAliasName, FilterCollection TempFilterObj, ref StringBuilder FilterClause, ref XmlNode ObjectTypeNode, bool IsINToBeOptimized);

        public abstract string GetStringValue(string FieldValue, string Operator);

        public abstract StringBuilder GetCaseDependentClause(string FieldName, string SearchOperator, string FieldValue, string IsCaseSensitive);

        public abstract string ReplaceEscapeCharacters(string FilterValue, string SearchOperator);

        public abstract string ReplaceSingleQuote(string FieldValue, bool ToBeUsedWithinDynamicSQL);

        public abstract StringBuilder PrepareDateMacroFilter(string FieldName, string InputFieldValue, string RelationshipName);

        public abstract string ConvertDate(string Date);

        public abstract string GetUnicodeCharacterSpecifier();

        public abstract string ChangeFieldNameIncaseItIsReserved(string FieldName);

        public abstract string GetDataTypesAndTheirSizes();

        public abstract OMError SearchTargetObjectForQueryString(XmlNode ObjectTypeNode, string DummyQuery, string DummyField, ref string TEQuery);

        public abstract OMError SearchSubFacetsForQueryString(XmlNode ObjectTypeNode, string TargetObjectType, ulong TargetObjectTypeID, string DummyQuery, string DummyField, ref string RFQuery);

        public abstract OMError SearchSubFacetsForQueryString(XmlNode ObjectTypeNode, string TargetObjectType, ulong TargetObjectTypeID, string DummyQuery, string DummyField, string simpleSearchQueryString, ref string RFQuery);

        public abstract OMError SearchTargetObjectForQueryStringInFile(XmlNode ObjectTypeNode, string SearchString, string RelationshipName, ref string TEQuery);

        public abstract OMError SearchSubFacetsForQueryStringInFile(XmlNode ObjectTypeNode, ulong TargetObjectTypeID, string simpleSearchQueryString, ref string RFQuery);

        public abstract OMError PrepareCreateTableQuery(string InputXML, ref string CreateTableQuery);

        public abstract OMError CreateTable(string InputXML);

        public abstract OMError UpdateTable(string InputXML);

        public abstract OMError UpdateTable(string InputXML, string DBName);

        public abstract OMError Replace(string OldValue, string NewValue, string TableNameFieldNameCollectionXML);

        public abstract OMError UpdateRecords(BatchUpdateInputParam BatchUpdateInputParamObj, out BatchUpdateOutputParam BatchUpdateOutputParamObj);

        public abstract OMError PrepareODSPopulationStoredProcedures(string ODSObjectTypeName, string MOMAndODSSpecificInfoXML, string MOMObjectTypeAndSchemaInfoXML, string MOMRelationshipCollectionXML, string ODSRelationshipCollectionXML, ref string ODSDataPopulationStoredProcedure, ref string ODSManageRelationsStoredProcedure);

        public abstract OMError PrepareQueryToDropODSStoredProcedures(string MOMAndODSSpecificInfoXML, ref string DeleteDataPopulationQuery, ref string DeleteManageRelationsQuery);

        public abstract OMError ExecuteDynamicSQLForScalar(string DynamicSQL, string ConnectionString, ref object ScalarResult);

        public abstract OMError ExecuteDynamicSQL_Scalar(string DynamicSQL, string ConnectionString, ref DataSet DS_Result);

        public abstract OMError ExecuteDynamicSQL(string DynamicSQL, string ConnectionString, NSearchCommon NSearchCommonObj, ref string SPOutputXML);

        public abstract OMError ExecuteDynamicSQLEx(ref string DynamicSQL, string ConnectionString, NSearchCommon NSearchCommonObj, ref string SPOutputXML);

        public abstract OMError ExecutePagingDynamicSQL(string DynamicSQL, string ConnectionString, NSearchCommon NSearchCommonObj, ref string SPOutputXML);

        public abstract OMError ExecutePagingDynamicSQLEx(string DynamicSQL, string ConnectionString, NSearchCommon NSearchCommonObj, ref string SPOutputXML);

        public abstract OMError ExecuteStoredProcedure(string StoredProcedureName, string ParameterCollectionXML, ref string ObjectCollectionXML);

        public abstract OMError ExecuteStoredProcedureForRead(string ProcedureName);

        #endregion
    }
}
