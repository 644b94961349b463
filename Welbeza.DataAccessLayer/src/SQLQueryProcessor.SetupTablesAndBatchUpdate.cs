/*
 * Builds and runs SQL Server statements for a generic data layer, with most inputs taken from XML
 * that describes a type, its table and its fields. CreateTable turns a FIELDCOLLECTION into one
 * CREATE TABLE statement, while UpdateTable alters an existing table in three passes: modify, add
 * and delete. InitializeDatabaseSetup sets ConnectionObj, CommandObj and, when asked,
 * TransactionObj on the instance. UpdateRecords builds one batch that sorts filtered record IDs
 * into allowed and denied, runs it through base.RetrieveResult, reads DataReaderObj and saves each
 * updated field through the XML repository. The remaining members escape quotes and LIKE
 * wildcards, quote identifiers and return fixed settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Xml.Schema;
namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor : QueryProcessor
    {
        #region Private Members

        /// <summary>
        /// Unique id
        /// </summary>
        private long int_UniqueIDCount = 1000;

        /// <summary>
        /// DataType Size mapping XML
        /// </summary>
        private string DataType_SizeMappingXML = "<DATATYPES>\r\n                                                        <STRING>1024</STRING>\r\n                                                        <BIGINT>8</BIGINT>\r\n                                                        <INTEGER>8</INTEGER>\r\n                                                        <BOOLEAN>1</BOOLEAN>    \r\n                                                        <FLOAT>8</FLOAT>    \r\n                                                        <DECIMAL>8</DECIMAL>    \r\n                                                        <DATETIME>8</DATETIME>\r\n                                                        <CURRENCY>0</CURRENCY>\r\n                                                        <TEXT>0</TEXT>\r\n                                                        <FILE>0</FILE>    \r\n                                                        <BINDER>0</BINDER>\r\n                                                        <XML>0</XML>\r\n                                                   </DATATYPES>";

        #endregion

        /// <summary>
        /// prepares the queries that drop the data population and manage relations stored procedures
        /// </summary>
        /// <param name="MOMAndODSSpecificInfoXML"></param>
        /// <param name="DeleteDataPopulationQuery"></param>
        /// <param name="DeleteManageRelationsQuery"></param>
        /// <returns></returns>
        public override OMError PrepareQueryToDropODSStoredProcedures(string MOMAndODSSpecificInfoXML, ref string DeleteDataPopulationQuery, ref string DeleteManageRelationsQuery)
        {
            OMError OMErrorObj = null;
            string ErrorMessage = null;
            string DataPopulationProcedureName = null;
            string ManageRelationsProcedureName = null;

            try
            {
                // Set before any work so that the catch block can pass it on as the error's
                // message text.
                ErrorMessage = "Error occurred in SQLQueryProcessor.PrepareQueryToDropODSStoredProcedures() while generating delete queries.";
                DataPopulationProcedureName = ALCommon.GetInnerValue(ref MOMAndODSSpecificInfoXML, "<DATAPOPULATIONSTOREDPROCEDURENAME>", "</DATAPOPULATIONSTOREDPROCEDURENAME>");
                ManageRelationsProcedureName = ALCommon.GetInnerValue(ref MOMAndODSSpecificInfoXML, "<MANAGERELATIONSSTOREDPROCEDURENAME>", "</MANAGERELATIONSSTOREDPROCEDURENAME>");
                // Each closing bracket in the name is doubled, so a name such as a]b gives DROP
                // PROCEDURE [DBO].[a]]b] and stays one identifier. A null name concatenates as
                // empty text and gives [DBO].[].
                DeleteDataPopulationQuery = "DROP PROCEDURE [DBO].[" + (DataPopulationProcedureName == null ? null : DataPopulationProcedureName.Replace("]", "]]")) + "]";
                DeleteManageRelationsQuery = "DROP PROCEDURE [DBO].[" + (ManageRelationsProcedureName == null ? null : ManageRelationsProcedureName.Replace("]", "]]")) + "]";
            }
            catch (Exception ExObj)
            {
                // The statements are only built here, never executed. Any failure comes back as an
                // error object rather than an exception, and the ref strings keep whatever was
                // assigned before the failure.
                OMErrorObj = new OMError(OMErrorCodes.DROP_ODS_STOREDPROCEDURES_FAILED, ExObj.Message, OMErrorObjectType.ODS, "ODS", OMErrorType.SystemError, ExObj, ErrorMessage);
            }
            // Null means both queries were built.
            return OMErrorObj;
        }

        /// <summary>
        /// paging is supported by sql server
        /// </summary>
        public override bool IsPagingSupported
        {
            get
            {
                // Always true, whatever the connection or input.
                return true;
            }
        }

        /// <summary>
        /// reads the date format to be used.
        /// </summary>
        /// <param name="Date"></param>
        /// <returns></returns>
        public override string ConvertDate(string Date)
        {
            StringBuilder stringBuilderObj = null;
            stringBuilderObj = new StringBuilder();
            // Style 101 tells SQL Server to read the text as month/day/year. The input goes
            // between the quotes as given, so for input X the result is CONVERT(DATETIME,'X',101).
            stringBuilderObj.AppendFormat("CONVERT(DATETIME,'{0}',101)", Date);
            return stringBuilderObj.ToString();
        }

        #region Constructor / Init/ Destructor

        /// <summary>
        /// initializes the sql server access db setup
        /// </summary>
        /// <param name="ConnectionString"></param>
        /// <param name="TransactionFlag"></param>
        public override void InitializeDatabaseSetup(string ConnectionString, bool TransactionFlag)
        {
            try
            {
                // With no transaction wanted, enlist=false is added to the connection string so
                // that SqlClient does not enlist the connection in an ambient transaction. For
                // example, Server=s;Database=d becomes Server=s;Database=d;enlist=false, while a
                // null or empty string becomes just enlist=false.
                if (!TransactionFlag)
                {
                    // The option follows the given keys after a separator of its own when the
                    // string does not end in one.
                    if (!string.IsNullOrEmpty(ConnectionString) && !ConnectionString.TrimEnd().EndsWith(";"))
                    {
                        ConnectionString += ";";
                    }
                    ConnectionString += "enlist=false";
                }
                // The connection is opened at once, so a bad connection string or an unreachable
                // server fails here rather than at the first query.
                this.ConnectionObj = new SqlConnection(ConnectionString);
                this.ConnectionObj.Open();
                this.CommandObj = new SqlCommand();
                if (TransactionFlag)
                {
                    // The transaction belongs to this connection and is kept in TransactionObj.
                    // Only the true-flag path begins one.
                    this.TransactionObj = this.ConnectionObj.BeginTransaction();
                }
            }
            catch (SqlException SQLExceptionObj)
            {
                // A SqlException is passed straight on to the caller; other exception types are
                // not caught here at all.
                throw SQLExceptionObj;
            }
        }


        /// <summary>
        /// initializes the sql server access db setup
        /// </summary>
        /// <param name="ConnectionString"></param>
        public override void InitializeDatabaseSetup(string ConnectionString)
        {
            try
            {
                // Behaves like the two-argument overload called with false: enlist=false is always
                // appended and no transaction is started.
                if (!string.IsNullOrEmpty(ConnectionString) && !ConnectionString.TrimEnd().EndsWith(";"))
                {
                    ConnectionString += ";";
                }
                ConnectionString += "enlist=false";
                this.ConnectionObj = new SqlConnection(ConnectionString);
                this.ConnectionObj.Open();
                this.CommandObj = new SqlCommand();
            }
            catch (SqlException SQLExceptionObj)
            {
                throw SQLExceptionObj;
            }
        }
        #endregion


        #region Create Table
        /// <summary>
        /// Creates the table described by the input XML.
        /// </summary>
        /// <param name="InputXML">Input XML</param>
        /// <returns>
        /// null on success, otherwise the error
        /// </returns>
        public override OMError CreateTable(string InputXML)
        {
            StringBuilder StringBuilderObj = null;
            XmlDocument InputXMLDocumentObj = null;
            XmlNode ObjectTypeNode = null;
            String SQLDataTypeString = null;
            XmlNodeList FieldNodeList = null;
            XmlNode TableNameNode = null;
            XmlNode FieldNameNode = null;
            XmlNode FieldType = null;
            XmlNode FieldSize = null;
            XmlNode Mandatory = null;
            XmlNode PrimaryKeyNode = null;
            XmlNode FieldCollectionNode = null;
            OMError ErrorCodeObj = null;

            try
            {
                StringBuilderObj = new StringBuilder();

                IXMLRepository IXMLRepsoitoryObj = this.OMDataManager.XMLRepository;
                InputXMLDocumentObj = new XmlDocument();
                InputXMLDocumentObj.LoadXml(InputXML);
                // The input needs a TYPE root holding TABLENAME, FIELDCOLLECTION and TYPENAME. If
                // any of them is missing, a NullReferenceException follows, and the catch below
                // turns it into CREATE_TABLE_FAILED.
                ObjectTypeNode = InputXMLDocumentObj.SelectSingleNode("TYPE");
                TableNameNode = ObjectTypeNode.SelectSingleNode("TABLENAME");
                FieldCollectionNode = ObjectTypeNode.SelectSingleNode("FIELDCOLLECTION");
                FieldNodeList = FieldCollectionNode.SelectNodes("FIELD");
                string TypeName = ObjectTypeNode.SelectSingleNode("TYPENAME").InnerText.Trim().ToUpper();

                // The table name is upper-cased but written without brackets. Column names below
                // are upper-cased the same way.
                StringBuilderObj.AppendFormat("CREATE TABLE {0} (", TableNameNode.InnerText.ToUpper());


                foreach (XmlElement FieldNodeListEnum in FieldNodeList)
                {
                    FieldNameNode = FieldNodeListEnum.SelectSingleNode("FIELDNAME");
                    FieldType = FieldNodeListEnum.SelectSingleNode("FIELDTYPE");
                    // XML, BINDER and FILE fields get no column in the table. The comparisons
                    // upper-case FIELDTYPE, so the match ignores case.
                    if ((!(FieldType.InnerText.ToUpper() == "XML")) && (!(FieldType.InnerText.ToUpper() == "BINDER")) && (!(FieldType.InnerText.ToUpper() == "FILE")))
                    {
                        // Both nodes are looked up again for every field, so a field without
                        // ISMANDATORY or ISPRIMARYKEY gets null here and ends up NULL-able.
                        Mandatory = FieldNodeListEnum.SelectSingleNode("ISMANDATORY");
                        PrimaryKeyNode = FieldNodeListEnum.SelectSingleNode("ISPRIMARYKEY");
                        // Mapping: STRING becomes NVARCHAR of FIELDSIZE, BIGINT and INTEGER become
                        // BIGINT, BOOLEAN becomes NVARCHAR(1), FLOAT and DECIMAL become FLOAT,
                        // DATETIME stays DATETIME, TEXT becomes NVARCHAR(MAX), and CURRENCY
                        // becomes two columns.
                        switch (FieldType.InnerText.ToUpper())
                        {
                            case "STRING":
                                SQLDataTypeString = "NVARCHAR";
                                // A STRING field without FIELDSIZE leaves FieldSize null, and the
                                // size step below then throws, which fails the whole CREATE TABLE.
                                FieldSize = FieldNodeListEnum.SelectSingleNode("FIELDSIZE");
                                break;

                            case "BIGINT":
                            case "INTEGER":
                                SQLDataTypeString = "BIGINT";
                                break;
                            case "BOOLEAN":
                                SQLDataTypeString = "NVARCHAR";
                                // A detached FIELDSIZE element holding 1 is made so that the size
                                // step below treats BOOLEAN like a one-character STRING.
                                FieldSize = InputXMLDocumentObj.CreateElement("FIELDSIZE");
                                FieldSize.InnerText = "1";
                                break;

                            case "FLOAT":
                            case "DECIMAL":
                                SQLDataTypeString = "FLOAT";
                                FieldSize = InputXMLDocumentObj.CreateElement("FIELDSIZE");
                                FieldSize.InnerText = "8";
                                break;

                            case "DATETIME":
                                SQLDataTypeString = "DATETIME";
                                break;

                            case "CURRENCY":
                                SQLDataTypeString = "CURRENCY";
                                // CURRENCY writes its whole column text here, and the later steps
                                // skip it. For a mandatory field PRICE this appends PRICE_C
                                // NVARCHAR (25)NOT NULL,PRICE_A MONEY NOT NULL, and ISPRIMARYKEY
                                // is never consulted.
                                StringBuilderObj.AppendFormat("{0}_C NVARCHAR (25)", FieldNameNode.InnerText.ToUpper());
                                // Only the exact text TRUE counts, so true or True leaves the
                                // column NULL-able.
                                if ((Mandatory != null) && (Mandatory.InnerText == "TRUE"))
                                {
                                    StringBuilderObj.AppendFormat("NOT NULL,");
                                }
                                else
                                {
                                    StringBuilderObj.AppendFormat("NULL,");
                                }
                                StringBuilderObj.AppendFormat("{0}_A MONEY ", FieldNameNode.InnerText.ToUpper());

                                if ((Mandatory != null) && (Mandatory.InnerText == "TRUE"))
                                {
                                    StringBuilderObj.AppendFormat("NOT NULL,");
                                }
                                else
                                {
                                    StringBuilderObj.AppendFormat("NULL,");
                                }
                                break;

                            case "TEXT":
                                SQLDataTypeString = "NVARCHAR(MAX)";
                                break;

                            // A type with no column of its own, such as XMLTEXT, gets none.
                            default:
                                continue;
                        }
                        // Every mapped type other than CURRENCY writes its name and SQL type, for
                        // example NAME NVARCHAR followed by a space.
                        if (SQLDataTypeString != "CURRENCY")
                        {
                            StringBuilderObj.AppendFormat("{0} {1} ", FieldNameNode.InnerText.ToUpper(), SQLDataTypeString);
                        }
                        // Only NVARCHAR columns, coming from STRING or BOOLEAN, reach this line
                        // and get a size in parentheses. With a FIELDSIZE of 50 this gives
                        // NVARCHAR (50).
                        if ((SQLDataTypeString != "BIGINT") && (SQLDataTypeString != "DATETIME") && (SQLDataTypeString != "CURRENCY") && (SQLDataTypeString != "FLOAT") && (SQLDataTypeString != "NVARCHAR(MAX)"))
                        {
                            StringBuilderObj.AppendFormat("({0}) ", FieldSize.InnerText);
                        }
                        if (SQLDataTypeString != "CURRENCY")
                        {
                            // Primary key is checked before mandatory, so a field marked as both
                            // gets NOT NULL PRIMARY KEY once. A field marked only mandatory gets
                            // NOT NULL.
                            if ((PrimaryKeyNode != null) && (PrimaryKeyNode.InnerText == "TRUE"))
                            {
                                StringBuilderObj.AppendFormat("NOT NULL PRIMARY KEY,");
                            }
                            else if ((Mandatory != null) && (Mandatory.InnerText == "TRUE"))
                            {
                                StringBuilderObj.AppendFormat("NOT NULL,");
                            }
                            else
                            {
                                StringBuilderObj.AppendFormat("NULL,");
                            }
                        }
                    }

                }

                // Each column fragment ends in a comma, and this drops the last one before the
                // closing parenthesis. If no field produced a column, the character removed is the
                // opening parenthesis instead.
                StringBuilderObj = StringBuilderObj.Remove(StringBuilderObj.Length - 1, 1);
                StringBuilderObj.AppendFormat(")");
                // The single statement for the whole table runs here, and its error object, or
                // null, is returned.
                ErrorCodeObj = Execute(StringBuilderObj.ToString());
            }
            catch (Exception ExObj)
            {
                // Every exception is mapped to CREATE_TABLE_FAILED with no object name, so XML
                // that cannot be parsed and a failed statement look alike to the caller.
                ErrorCodeObj = new OMError(OMErrorCodes.CREATE_TABLE_FAILED, ExObj.Message, OMErrorObjectType.Table, null, OMErrorType.SystemError, ExObj, null);
            }
            return ErrorCodeObj;
        }
        #endregion

        #region Modify Table

        /// <summary>
        ///Updates the tables
        ///Modifies existing fields, adds new fields and removes existing fields
        /// </summary>
        /// <param name="InputXML">Input XML</param>
        /// <returns>
        /// null on success, otherwise the error
        /// </returns>
        public override OMError UpdateTable(string InputXML)
        {
            // A null DBName is passed to each of the three passes below.
            return UpdateTable(InputXML, null);
        }


        /// <summary>
        ///Updates the tables     
        /// </summary>
        /// <param name="InputXML">Input XML</param>
        /// <param name="DBName">database name is used if the table is to be altered in TRAIL database (versioning)</param>
        /// <returns>
        /// null on success, otherwise the error
        /// </returns>
        public override OMError UpdateTable(string InputXML, string DBName)
        {
            XmlDocument InputXMLDocumentObj = null;
            XmlNode TableNameNode = null;
            XmlNode ObjectTypeNode = null;
            XmlNode FieldCollectionNode = null;
            OMError ErrorCodeObj = null;
            string TypeName = null;


            try
            {
                InputXMLDocumentObj = new XmlDocument();
                InputXMLDocumentObj.LoadXml(InputXML);
                ObjectTypeNode = InputXMLDocumentObj.SelectSingleNode("TYPE");
                TableNameNode = ObjectTypeNode.SelectSingleNode("TABLENAME");
                FieldCollectionNode = ObjectTypeNode.SelectSingleNode("FIELDCOLLECTION");
                TypeName = ObjectTypeNode.SelectSingleNode("TYPENAME").InnerText.Trim().ToUpper();
                // Without FIELDCOLLECTION, nothing is altered, the cache is not touched and null
                // is returned.
                if (FieldCollectionNode != null)
                {
                    // The passes run in a fixed order, modify, then add, then delete, each
                    // receiving the whole collection. The first one to return an error stops the
                    // rest, and changes already applied by earlier passes stay in place.
                    ErrorCodeObj = this.modifyExistingFields(TypeName, FieldCollectionNode, TableNameNode.InnerText.ToUpper(), DBName);
                    if (ErrorCodeObj != null)
                    {
                        return ErrorCodeObj;
                    }

                    ErrorCodeObj = this.addNewFields(TypeName, FieldCollectionNode, TableNameNode.InnerText.ToUpper(), DBName);
                    if (ErrorCodeObj != null)
                    {
                        return ErrorCodeObj;
                    }

                    ErrorCodeObj = this.deleteExistingFields(TypeName, FieldCollectionNode, TableNameNode.InnerText.ToUpper(), DBName);
                    if (ErrorCodeObj == null)
                    {
                         // The cache entry for the upper-cased table name is dropped only when all
                         // three passes succeeded. After a failed pass it is left as it was.
                         RemoveFromCache(TableNameNode.InnerText.ToUpper());
                    }
                }
            }
            catch (Exception ExObj)
            {
                // Exceptions rethrown by the pass helpers also end up here as
                // ALTER_COMPLEX_TABLE_FAILED.
                ErrorCodeObj = new OMError(OMErrorCodes.ALTER_COMPLEX_TABLE_FAILED, ExObj.Message, OMErrorObjectType.Table, null, OMErrorType.SystemError, ExObj, null);
            }
            return ErrorCodeObj;
            
        }
        #endregion


        #region Replace Escape Characters
        /// <summary>
        /// replaces the escape characters in the value
        /// for the wild card handling
        /// there are two scenarios
        /// first is where the wildcards are specified
        /// second is where startsw, contains, endsw and such are used.
        /// </summary>
        /// <param name="FilterValue"></param>
        /// <param name="SearchOperator">it is equal to operator</param>
        /// <returns></returns>
        public override string ReplaceEscapeCharacters(string FilterValue, string SearchOperator)
        {
            string operatorValue = SearchOperator;
            // An operator outside the listed ones, null included, falls to default, which doubles
            // quotes twice but leaves wildcards alone. A null FilterValue throws in every branch.
            switch (operatorValue)
            {
                case "IN":
                case "NOTIN":
                    // IN and NOT IN values only need each single quote doubled, because they go
                    // straight into a quoted list.
                    if (FilterValue.Contains("'"))
                    {
                        FilterValue = FilterValue.Replace("'", "''");
                    }
                    break;
                case "ENDSWITH":
                case "STARTSWITH":
                case "CONTAINS":
                case "NOTLIKE":
                case "LIKE":
                    // The [ replacement must come first. Otherwise the brackets added for % and _
                    // would be escaped again, turning [%] into [[]%]. In order, 50%_a[b becomes
                    // 50[%][_]a[[]b.
                    if (FilterValue.Contains("["))
                    {
                        FilterValue = FilterValue.Replace("[", "[[]");
                    }
                    if (FilterValue.Contains("%"))
                    {
                        FilterValue = FilterValue.Replace("%", "[%]");
                    }
                    if (FilterValue.Contains("_"))
                    {
                        FilterValue = FilterValue.Replace("_", "[_]");
                    }
                    if (FilterValue.Contains("'"))
                    {
                        // Each quote becomes four, so O'Neil becomes O''''Neil. UpdateRecords
                        // later collapses every doubled pair in its batch, which turns this into
                        // O''Neil, a single quote inside the SQL literal.
                        FilterValue = FilterValue.Replace("'", "''''");
                    }
                    break;
                default:
                    if (FilterValue.Contains("'"))
                    {
                        FilterValue = FilterValue.Replace("'", "''''");
                    }
                    break;
            }
            return FilterValue;
        }


        #endregion



        #region Replace
        /// <summary>
        /// handle escape seqeunces while replacing text in nvarchar/varchar fields
        /// </summary>
        /// <param name="OldValue"></param>
        /// <param name="NewValue"></param>
        /// <param name="TableNameFieldNameCollectionXML"></param>
        /// <returns></returns>
        public override OMError Replace(string OldValue, string NewValue, string TableNameFieldNameCollectionXML)
        {
            XmlDocument Document = null;
            OMError omErrorObj = null;
            XmlNodeList TableNodeCollection = null;
            XmlNodeList FieldNodeCollection = null;
            StringBuilder sbObj = null;

            try
            {
                Document = new XmlDocument();
                sbObj = new StringBuilder();
                Document.LoadXml(TableNameFieldNameCollectionXML);
                // The root element's TABLE children carry the table name in a Name attribute, and
                // their FIELD children hold column names as inner text.
                TableNodeCollection = Document.DocumentElement.SelectNodes("TABLE");

                // With no TABLE element, nothing runs and the method falls through to return null.
                if (TableNodeCollection.Count > 0)
                {
                    foreach (XmlNode TableNodeObj in TableNodeCollection)
                    {
                        FieldNodeCollection = TableNodeObj.SelectNodes("FIELD");
                        foreach (XmlNode FieldNodeObj in FieldNodeCollection)
                        {
                            // One UPDATE per field, touching only rows where PATINDEX finds the
                            // old value. The pattern is escaped by EscapePatternValue so wildcards
                            // in OldValue match literally, then quote-doubled for the string
                            // literal. LEN uses the unescaped OldValue because the escaped pattern
                            // is longer than the text it matches: a_b becomes a[_]b, five
                            // characters that match three.
                            sbObj.AppendFormat("update {0} set {1} = SUBSTRING({1},1,PATINDEX('%{2}%',{1}) - 1)\r\n                                                          " +

                                                          "+ '{3}' + SUBSTRING({1},PATINDEX('%{2}%',{1}) +  LEN('{4}'))\r\n                                                          " +
                                                          "where PATINDEX('%{2}%',{1}) > 0;", QuoteIdentifier(TableNodeObj.Attributes.GetNamedItem("Name").Value),
                                                          QuoteIdentifier(FieldNodeObj.InnerText), EscapePatternValue(OldValue).Replace("'", "''"), NewValue.Replace("'", "''"), OldValue.Replace("'", "''"));

                        }
                    }

                    // Every statement for every table and field goes to the database in one batch,
                    // each one ending in a semicolon.
                    omErrorObj = Execute(sbObj.ToString());
                    return omErrorObj;

                }

            }
            catch (Exception ex)
            {
                // A null NewValue or OldValue, or a TABLE without a Name attribute, throws before
                // anything runs and is reported as UPDATE_TABLE_FAILED.
                omErrorObj = new OMError(OMErrorCodes.UPDATE_TABLE_FAILED, ex.Message, OMErrorObjectType.Table, null, OMErrorType.SystemError, ex, null);
                return omErrorObj;
            }
            return null;
        }



        /// <summary>
        /// changes the field name if reserved otherwise does nothing
        /// In e.g.s returned (in case of sqlserver) , it happens to be the
        /// same value as the one passed.
        /// </summary>
        /// <param name="FieldName"></param>
        /// <returns></returns>
        public override string ChangeFieldNameIncaseItIsReserved(string FieldName)
        {
            // Returns the name unchanged for every input.
            return FieldName;
        }

        /// <summary>
        /// wraps a table or field name in brackets
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        private static string QuoteIdentifier(string Name)
        {
            // Surrounding spaces are trimmed and each closing bracket is doubled, so " my]col "
            // becomes [my]]col]. A null name throws.
            return "[" + Name.Trim().Replace("]", "]]") + "]";
        }

        /// <summary>
        /// makes the pattern wildcards in a value match literally
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        private static string EscapePatternValue(string Value)
        {
            // Same escaping order as the LIKE branch of ReplaceEscapeCharacters, so abc_% becomes
            // abc[_][%]. Quotes are left for the caller to double.
            return Value.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
        }

        #endregion


        #region GetDataTypesAndTheirSizes
        /// <summary>
        /// gets the xml data types and their correspondg sizes
        /// </summary>
        /// <returns></returns>
        public override string GetDataTypesAndTheirSizes()
        {
            // Returns the same fixed XML text on every call.
            return DataType_SizeMappingXML;
        }

        #endregion

        #region Batch Update



        /// <summary>
        /// Update Records
        /// </summary>
        /// <param name="BatchUpdateInputParamObj"></param>
        /// <param name="BatchUpdateOutputParamObj">Holds the collection of object id's for which the user does not have access</param>
        /// <returns></returns>
        public override OMError UpdateRecords(BatchUpdateInputParam BatchUpdateInputParamObj, out BatchUpdateOutputParam BatchUpdateOutputParamObj)
        {
            OMError OMErrorObj = null;
            int int_PrivilegeValue = 0;
            string DynamicSql = null;
            string WhereClause = null;
            string InnerJoinClause = null;
            string PredicateBinderId = null;
            string strAccessAllowedObjIDs = null;
            NameValueCollection nvcUpdatedFields = null;
            StringBuilder strSQLClauseObj = null;
            StringCollection scFilteredIDCollection = null;
            IXMLRepository XMLRepositoryObj = null;
            XmlDocument filterDocument = null;
            XmlNode filterListNode = null;
            XmlNodeList filterNodeList = null;
            StringBuilder innerjoinFilterXML = null;
            StringBuilder conditionalFilterListId = null;
            string conditionalFilterID = null;

            // Created before the try so that the caller always gets an output object, even on an
            // early error return.
            BatchUpdateOutputParamObj = new BatchUpdateOutputParam();

            try
            {
                strSQLClauseObj = new StringBuilder();
                scFilteredIDCollection = new StringCollection();
                XMLRepositoryObj = this.OMDataManager.XMLRepository;
                innerjoinFilterXML = new StringBuilder();
                nvcUpdatedFields = new NameValueCollection();


                // Its ref outputs steer the rest of the method. nvcUpdatedFields, the field names
                // and values to save, decides whether IDs are collected and saved.
                // strAccessAllowedObjIDs, when not empty, is placed in front of a FROM ... JOIN
                // clause in the batch.
                OMErrorObj = PrepareUpdateQuery(BatchUpdateInputParamObj.TableName, BatchUpdateInputParamObj.InputXML, BatchUpdateInputParamObj.ObjectTypeInfoXML, true, ref nvcUpdatedFields, ref strAccessAllowedObjIDs);

                if (OMErrorObj != null)
                {
                    return OMErrorObj;
                }

                filterDocument = new XmlDocument();
                conditionalFilterListId = new StringBuilder(512);

                filterDocument.LoadXml(BatchUpdateInputParamObj.FilterListXML);
                filterListNode = filterDocument.DocumentElement;

                // Selects FILTER elements whose EXPRESSION equals the primary key name and whose
                // OPERATOR is IN. translate upper-cases only the node text and only ASCII a-z,
                // while PrimaryKeyName is inserted as given, so it has to be upper case for any
                // filter to match.
                conditionalFilterListId.AppendFormat("FILTER[EXPRESSION[translate(text(), 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='{0}'] and OPERATOR[translate(text(), 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='IN']]", BatchUpdateInputParamObj.PrimaryKeyName);

                filterNodeList = filterListNode.SelectNodes(conditionalFilterListId.ToString());

                foreach (XmlNode indexNodeObj in filterNodeList)
                {
                    // The ID list loses its parentheses, and lists from several filters are joined
                    // with commas. For example (1,2) and (5) give 1,2,5. conditionalFilterID is
                    // null on the first pass, so no comma comes first.
                    PredicateBinderId = indexNodeObj.SelectSingleNode("EXPRESSIONVALUE").InnerText;
                    PredicateBinderId = PredicateBinderId.Replace("(", "");
                    PredicateBinderId = PredicateBinderId.Replace(")", "");
                    innerjoinFilterXML.Append(conditionalFilterID + PredicateBinderId);
                    if (conditionalFilterID == null)
                    {
                        conditionalFilterID = ",";
                    }
                }

                if (filterNodeList.Count > 0)
                {
                    // The ID filters are removed, walking backwards through the list, so that the
                    // remaining filters alone make up the WHERE clause. The IDs travel separately
                    // as innerjoinFilterXML.
                    for (int indexFilter = filterNodeList.Count; indexFilter > 0; indexFilter--)
                    {
                        filterNodeList[indexFilter - 1].ParentNode.RemoveChild(filterNodeList[indexFilter - 1]);
                    }
                }
                // If only ID filters were present, WhereClause stays null.
                if (filterListNode.SelectSingleNode("FILTER") != null)
                {
                    OMErrorObj = PrepareWhereClauseFromFilterList(BatchUpdateInputParamObj.TableName, filterListNode.OuterXml, BatchUpdateInputParamObj.ObjectTypeInfoXML, ref WhereClause);

                    if (OMErrorObj != null)
                    {
                        return OMErrorObj;
                    }
                }

                if (BatchUpdateInputParamObj.AccessCheckRequired)
                {
                    // The privilege checked for a batch update is WRITE.
                    int_PrivilegeValue = NSearchCommon.GetPrivilegeValueFromName("WRITE");

                    // DynamicSql has to declare the table variables @TEOBJECT and
                    // @TEAUTHEVERYONEUSER, because the statements appended below use them without
                    // declaring them.
                    OMErrorObj = PrepareDynamicSQLForAccessControlCheck(BatchUpdateInputParamObj.TableName, BatchUpdateInputParamObj.PrimaryKeyName,
                                                                        WhereClause, innerjoinFilterXML.ToString(), BatchUpdateInputParamObj.UserID, 
                                                                        BatchUpdateInputParamObj.GroupIDs, int_PrivilegeValue, ref DynamicSql);

                    if (OMErrorObj != null)
                    {
                        return OMErrorObj;
                    }
                    // With partial access, denied IDs are those in @TEOBJECT but missing from
                    // @TEAUTHEVERYONEUSER, and the allowed statement runs for the allowed IDs
                    // whatever was denied. The final SELECT returns one row per ID, with the
                    // allowed ID in column 0 or the denied ID in column 1 and the other column
                    // NULL.
                    if (BatchUpdateInputParamObj.AllowPartialAccess == 1)
                    {
                        strSQLClauseObj.Append(DynamicSql);
                        strSQLClauseObj.Append(" DECLARE @TEACCESSDENIED TABLE (FILTEREDOBJID NUMERIC) ");
                        strSQLClauseObj.Append(" INSERT INTO @TEACCESSDENIED (FILTEREDOBJID) ");
                        strSQLClauseObj.Append(" SELECT TE.FILTEREDOBJID FROM @TEOBJECT  AS TE WHERE TE.FILTEREDOBJID NOT IN (SELECT ACCALLOWED.FILTEREDOBJID FROM @TEAUTHEVERYONEUSER AS ACCALLOWED)");

                        if (!string.IsNullOrEmpty(strAccessAllowedObjIDs))
                        {
                            strSQLClauseObj.AppendFormat(" {0} FROM {1} JOIN @TEAUTHEVERYONEUSER TEAUTH ON {1}.{2} = TEAUTH.FILTEREDOBJID", strAccessAllowedObjIDs, BatchUpdateInputParamObj.TableName, BatchUpdateInputParamObj.PrimaryKeyName);
                        }
                        strSQLClauseObj.Append(" DECLARE @TEACCESSALLOWED_DENIED TABLE (ACCESSALLOWEDID NUMERIC,ACCESSDENIEDID NUMERIC)");
                        strSQLClauseObj.Append(" INSERT INTO @TEACCESSALLOWED_DENIED (ACCESSALLOWEDID) ");
                        strSQLClauseObj.Append(" SELECT TE.FILTEREDOBJID FROM @TEAUTHEVERYONEUSER AS TE");
                        strSQLClauseObj.Append(" INSERT INTO @TEACCESSALLOWED_DENIED (ACCESSDENIEDID) ");
                        strSQLClauseObj.Append(" SELECT TE.FILTEREDOBJID FROM @TEACCESSDENIED AS TE");
                        strSQLClauseObj.Append(" SELECT TE.ACCESSALLOWEDID,TE.ACCESSDENIEDID FROM @TEACCESSALLOWED_DENIED AS TE");
                    }
                    else
                    {
                        strSQLClauseObj.Append(DynamicSql);
                        strSQLClauseObj.Append(" DECLARE @TEACCESSDENIED TABLE (FILTEREDOBJID NUMERIC) ");
                        strSQLClauseObj.Append(" INSERT INTO @TEACCESSDENIED (FILTEREDOBJID) ");
                        strSQLClauseObj.Append(" SELECT TE.FILTEREDOBJID FROM @TEOBJECT  AS TE WHERE TE.FILTEREDOBJID NOT IN (SELECT ACCALLOWED.FILTEREDOBJID FROM @TEAUTHEVERYONEUSER AS ACCALLOWED)");

                        if (!string.IsNullOrEmpty(strAccessAllowedObjIDs))
                        {
                            // The WHERE 0 IN (...) guard lets this statement touch rows only when
                            // no ID was denied. COUNT without GROUP BY returns one row, so with 3
                            // filtered IDs of which 1 is denied the count is 1 and no row is
                            // affected.
                            strSQLClauseObj.AppendFormat(" {0} FROM {1} JOIN @TEAUTHEVERYONEUSER TEAUTH ON {1}.{2} = TEAUTH.FILTEREDOBJID WHERE 0 IN (SELECT TOP 1 COUNT(TEAD.FILTEREDOBJID) FROM @TEACCESSDENIED AS TEAD)", strAccessAllowedObjIDs, BatchUpdateInputParamObj.TableName, BatchUpdateInputParamObj.PrimaryKeyName);
                        }
                        strSQLClauseObj.Append(" DECLARE @TEACCESSALLOWED_DENIED TABLE (ACCESSALLOWEDID NUMERIC,ACCESSDENIEDID NUMERIC)");
                        strSQLClauseObj.Append(" INSERT INTO @TEACCESSALLOWED_DENIED (ACCESSALLOWEDID) ");
                        strSQLClauseObj.Append(" SELECT TE.FILTEREDOBJID FROM @TEAUTHEVERYONEUSER AS TE");
                        strSQLClauseObj.Append(" INSERT INTO @TEACCESSALLOWED_DENIED (ACCESSDENIEDID) ");
                        strSQLClauseObj.Append(" SELECT TE.FILTEREDOBJID FROM @TEACCESSDENIED AS TE");
                        strSQLClauseObj.Append(" SELECT TE.ACCESSALLOWEDID,TE.ACCESSDENIEDID FROM @TEACCESSALLOWED_DENIED AS TE");

                    }
                }
                else
                {
                    // Without an access check, every filtered ID in @TEOBJECT is reported as
                    // allowed, with NULL in the denied column.
                    OMErrorObj = PrepareDynamicSQLForPopulatingTargetObjectTable(BatchUpdateInputParamObj.TableName, BatchUpdateInputParamObj.PrimaryKeyName, WhereClause, innerjoinFilterXML.ToString(), ref InnerJoinClause);
                    if (OMErrorObj != null)
                    {
                        return OMErrorObj;
                    }
                    strSQLClauseObj.AppendFormat(" {0}", InnerJoinClause);
                    if (!string.IsNullOrEmpty(strAccessAllowedObjIDs))
                    {
                        strSQLClauseObj.AppendFormat(" {0} FROM {1} JOIN @TEOBJECT TEAUTH ON {1}.{2} = TEAUTH.FILTEREDOBJID", strAccessAllowedObjIDs, BatchUpdateInputParamObj.TableName, BatchUpdateInputParamObj.PrimaryKeyName);
                    }
                    strSQLClauseObj.Append(" SELECT TE.FILTEREDOBJID AS ACCESSALLOWEDID,NULL AS ACCESSDENIEDID FROM @TEOBJECT AS TE");

                }


                if (BatchUpdateInputParamObj.AccessCheckRequired)
                {
                    try
                    {
                        // Every doubled quote pair in the batch is collapsed to one before it
                        // runs, so the four quotes produced by ReplaceEscapeCharacters or
                        // ReplaceSingleQuote end up as two, a single quote inside a literal.
                        OMErrorObj = base.RetrieveResult(strSQLClauseObj.ToString().Replace("''", "'"));

                        if (OMErrorObj != null)
                        {
                            return OMErrorObj;
                        }

                        // DataReaderObj is the reader left by base.RetrieveResult. A NULL column
                        // reads as an empty string, so each row adds to only one of the two lists.
                        // Allowed IDs are kept only when there are fields to save, while denied
                        // IDs are always collected for the caller.
                        while (DataReaderObj.Read())
                        {
                            if (nvcUpdatedFields.Count > 0 && !string.IsNullOrEmpty(DataReaderObj[0].ToString()))
                                scFilteredIDCollection.Add(DataReaderObj[0].ToString());
                            if (!string.IsNullOrEmpty(DataReaderObj[1].ToString()))
                                BatchUpdateOutputParamObj.AccessDeniedIDCollection.Add(DataReaderObj[1].ToString());
                        }
                    }
                    finally
                    {
                        // The finally block closes the reader even when an error return happens
                        // inside the try.
                        if (DataReaderObj != null && !DataReaderObj.IsClosed)
                        {
                            DataReaderObj.Close();
                        }
                    }
                }
                else
                {
                    try
                    {
                        OMErrorObj = base.RetrieveResult(strSQLClauseObj.ToString().Replace("''", "'"));

                        if (OMErrorObj != null)
                        {
                            return OMErrorObj;
                        }
                        // With nothing to save, the result rows are never read and the reader is
                        // simply closed.
                        if (nvcUpdatedFields.Count > 0)
                        {
                            while (DataReaderObj.Read())
                            {
                                if (!string.IsNullOrEmpty(DataReaderObj[0].ToString()))
                                    scFilteredIDCollection.Add(DataReaderObj[0].ToString());
                            }
                        }
                    }
                    finally
                    {
                        if (DataReaderObj != null && !DataReaderObj.IsClosed)
                        {
                            DataReaderObj.Close();
                        }
                    }
                }

                // Each ID gets one Save call per updated field, so 2 IDs and 3 fields make 6
                // calls. The ID text is converted to UInt64, and the first failing Save returns at
                // once, keeping the saves made before it.
                if (nvcUpdatedFields.Count > 0)
                {
                    if (BatchUpdateInputParamObj.AllowPartialAccess == 1)
                    {
                        for (int indexIDs = 0; indexIDs < scFilteredIDCollection.Count; indexIDs++)
                        {
                            for (int indexField = 0; indexField < nvcUpdatedFields.Count; indexField++)
                            {
                                OMErrorObj = XMLRepositoryObj.Save(BatchUpdateInputParamObj.ObjectTypeName, Convert.ToUInt64(scFilteredIDCollection[indexIDs]), nvcUpdatedFields.GetKey(indexField), nvcUpdatedFields.Get(indexField));

                                if (OMErrorObj != null)
                                {
                                    return OMErrorObj;
                                }
                            }
                        }
                    }
                    else
                    {
                     
                        // Without partial access, any denied ID blocks every save. The method then
                        // returns null with the denied IDs in the output for the caller to
                        // inspect.
                        if (BatchUpdateOutputParamObj.AccessDeniedIDCollection.Count == 0)
                        {
                            for (int indexIDs = 0; indexIDs < scFilteredIDCollection.Count; indexIDs++)
                            {
                                for (int indexField = 0; indexField < nvcUpdatedFields.Count; indexField++)
                                {
                                    OMErrorObj = XMLRepositoryObj.Save(BatchUpdateInputParamObj.ObjectTypeName, Convert.ToUInt64(scFilteredIDCollection[indexIDs]), nvcUpdatedFields.GetKey(indexField), nvcUpdatedFields.Get(indexField));

                                    if (OMErrorObj != null)
                                    {
                                        return OMErrorObj;
                                    }
                                }
                            }
                        }

                    }
                }

                // Null even when IDs were denied, so the caller must check
                // AccessDeniedIDCollection to learn of skipped records.
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, a non-numeric ID in Convert.ToUInt64 included, becomes
                // UPDATE_TABLE_FAILED. IDs gathered before the failure stay in the output.
                OMErrorObj = new OMError(OMErrorCodes.UPDATE_TABLE_FAILED, ex.Message, OMErrorObjectType.Table, null, OMErrorType.SystemError, ex, null);
                return OMErrorObj;
            }

        }
        #endregion

        #region ReplaceSingleQuote

        /// <summary>
        /// single quote needs to be handled differently duringthe where clause generation
        /// whenever its used within dynamic sql etc.
        /// </summary>
        /// <param name="FieldValue"></param>
        /// <param name="ToBeUsedWithinDynamicSQL"></param>
        /// <returns></returns>
        public override string ReplaceSingleQuote(string FieldValue, bool ToBeUsedWithinDynamicSQL)
        {
            // Inside dynamic SQL the value goes through one more level of quoting, so each quote
            // becomes four in order to end up as one; otherwise it is doubled once. For example,
            // a'b gives a''''b or a''b. A null value throws.
            if (ToBeUsedWithinDynamicSQL)
            {
                FieldValue = FieldValue.Replace("'", "''''");
            }
            else
            {
                FieldValue = FieldValue.Replace("'", "''");
            }
            return FieldValue;
        }
        #endregion

        /// <summary>
        /// Checks for modified fields and modifies them
        /// </summary>
        /// <param name="ObjectTypeName"></param>
        /// <param name="FieldCollectionNode"></param>
        /// <param name="TableNamePassed"></param>
        /// <returns></returns>
        private OMError modifyExistingFields(string ObjectTypeName, XmlNode FieldCollectionNode, string TableNamePassed)
        {
            // Passes null for DBName.
            return this.modifyExistingFields(ObjectTypeName, FieldCollectionNode, TableNamePassed, null );
        }


        /// <summary>
        /// Checks for modified fields and modifies them
        /// </summary>
        /// <param name="ObjectTypeName"></param>
        /// <param name="FieldCollectionNode"></param>
        /// <param name="TableNamePassed"></param>
        /// <param name="DBName"></param>
        /// <returns></returns>
        private OMError modifyExistingFields(string ObjectTypeName, XmlNode FieldCollectionNode, string TableNamePassed, string DBName)
        {
            String SQLDataTypeString = null;
            XmlNodeList FieldNodeList = null;
            StringBuilder StringBuilderObj = null;
            XmlNode FieldNameNode = null;
            XmlNode FieldType = null;
            XmlNode FieldSize = null;
            XmlNode Mandatory = null;
            XmlNode PrimaryKeyNode = null;
            OMError OMErrorObj = null;

            try
            {
                // Only fields whose OperationType attribute is exactly MODIFY are altered; fields
                // with any other operation are ignored by this pass. With none, the method returns
                // null.
                FieldNodeList = FieldCollectionNode.SelectNodes("FIELD[@OperationType='MODIFY']");
                if (FieldNodeList.Count > 0)
                {
                    IXMLRepository IXMLRepsoitoryObj = this.OMDataManager.XMLRepository;
                    foreach (XmlElement FieldNodeListEnum in FieldNodeList)
                    {
                        FieldNameNode = FieldNodeListEnum.SelectSingleNode("FIELDNAME");
                        FieldType = FieldNodeListEnum.SelectSingleNode("FIELDTYPE");
                        // Each field gets its own builder and its own statement, so fields are
                        // altered one at a time.
                        StringBuilderObj = new StringBuilder();
                        if ((!(FieldType.InnerText.ToUpper() == "XML")) && (!(FieldType.InnerText.ToUpper() == "BINDER")) && (!(FieldType.InnerText.ToUpper() == "FILE")))
                        {

                            // Unlike CreateTable, FLOAT gets no size element here, and a STRING
                            // field needs its own FIELDSIZE or the size step throws.
                            FieldSize = FieldNodeListEnum.SelectSingleNode("FIELDSIZE");
                            Mandatory = FieldNodeListEnum.SelectSingleNode("ISMANDATORY");
                            PrimaryKeyNode = FieldNodeListEnum.SelectSingleNode("ISPRIMARYKEY");
                            switch (FieldType.InnerText.ToUpper())
                            {
                                case "STRING":
                                    SQLDataTypeString = "NVARCHAR";
                                    break;

                                case "BIGINT":
                                case "INTEGER":
                                    SQLDataTypeString = "BIGINT";
                                    break;
                                case "BOOLEAN":
                                    // As in CreateTable, a BOOLEAN column is one character long.
                                    SQLDataTypeString = "NVARCHAR";
                                    FieldSize = FieldNodeListEnum.OwnerDocument.CreateElement("FIELDSIZE");
                                    FieldSize.InnerText = "1";
                                    break;

                                case "FLOAT":
                                case "DECIMAL":
                                    SQLDataTypeString = "FLOAT";
                                    break;

                                case "DATETIME":
                                    SQLDataTypeString = "DATETIME";
                                    break;

                                case "CURRENCY":
                                    SQLDataTypeString = "CURRENCY";
                                    // CURRENCY alters both of its columns in one batch of two
                                    // statements. For an optional field P on table T this gives
                                    // ALTER TABLE T ALTER COLUMN P_C NVARCHAR (25)NULL ALTER TABLE
                                    // T ALTER COLUMN P_A MONEY NULL, with a trailing comma that is
                                    // removed below.
                                    StringBuilderObj.AppendFormat("ALTER TABLE {0} ALTER COLUMN {1}_C NVARCHAR (25)", TableNamePassed, FieldNameNode.InnerText.ToUpper());
                                    if ((Mandatory != null) && (Mandatory.InnerText == "TRUE"))
                                    {
                                        StringBuilderObj.AppendFormat("NOT NULL");
                                    }
                                    else
                                    {
                                        StringBuilderObj.AppendFormat("NULL");
                                    }
                                    StringBuilderObj.AppendFormat(" ALTER TABLE {0} ALTER COLUMN {1}_A MONEY ", TableNamePassed, FieldNameNode.InnerText.ToUpper());

                                    if ((Mandatory != null) && (Mandatory.InnerText == "TRUE"))
                                    {
                                        StringBuilderObj.AppendFormat("NOT NULL,");
                                    }
                                    else
                                    {
                                        StringBuilderObj.AppendFormat("NULL,");
                                    }
                                    break;

                                case "TEXT":
                                    SQLDataTypeString = "NVARCHAR(MAX)";
                                    break;

                                // A type with no column of its own, such as XMLTEXT, is left alone.
                                default:
                                    continue;
                            }
                            if (SQLDataTypeString != "CURRENCY")
                            {
                                StringBuilderObj.AppendFormat("ALTER TABLE {0} ", TableNamePassed);
                                // Here the column name is FIELDNAME as given, while the currency
                                // columns above and the columns in CreateTable are upper-cased.
                                StringBuilderObj.AppendFormat("ALTER COLUMN {0} {1} ", FieldNameNode.InnerText, SQLDataTypeString);
                            }
                            if ((SQLDataTypeString != "BIGINT") && (SQLDataTypeString != "DATETIME") && (SQLDataTypeString != "CURRENCY") && (SQLDataTypeString != "NVARCHAR(MAX)") && (SQLDataTypeString != "FLOAT"))
                            {
                                // Only NVARCHAR gets a size, for example ALTER COLUMN NAME
                                // NVARCHAR  (50) NOT NULL.
                                StringBuilderObj.AppendFormat(" ({0}) ", FieldSize.InnerText);
                            }
                            if (SQLDataTypeString != "CURRENCY")
                            {
                                // ISPRIMARYKEY is not consulted here; only the exact text TRUE in
                                // ISMANDATORY gives NOT NULL.
                                if ((Mandatory != null) && (Mandatory.InnerText == "TRUE"))
                                {
                                    StringBuilderObj.AppendFormat("NOT NULL,");
                                }
                                else
                                {
                                    StringBuilderObj.AppendFormat("NULL,");
                                }
                            }
                            // Every branch ends with a comma, and this removes it before the
                            // statement runs.
                            StringBuilderObj = StringBuilderObj.Remove(StringBuilderObj.Length - 1, 1);
                            // Runs against DBName when one is given. The first failing statement
                            // returns its error, and columns already altered stay altered.
                            OMErrorObj = Execute(StringBuilderObj.ToString(), DBName);

                            StringBuilderObj = null;

                            if (OMErrorObj != null)
                            {
                                return OMErrorObj;
                            }
                        }
                    }
                }
            }
            catch (SqlException SQLExceptionObj)
            {
                // Exceptions are passed on rather than turned into errors, so UpdateTable's catch
                // reports them as ALTER_COMPLEX_TABLE_FAILED.
                throw SQLExceptionObj;
            }
            catch (Exception ExObj)
            {
                throw ExObj;
            }
            return null;
        }



        /// <summary>
        /// Checks for new fields and appends them
        /// </summary>
        /// <param name="ObjectTypeName"></param>
        /// <param name="FieldCollectionNode"></param>
        /// <param name="TableNamePassed"></param>
        /// <returns></returns>
        private OMError addNewFields(string ObjectTypeName, XmlNode FieldCollectionNode, string TableNamePassed)
        {
            // Passes null for DBName.
            return addNewFields(ObjectTypeName, FieldCollectionNode, TableNamePassed, null  );
        }
    }
}
