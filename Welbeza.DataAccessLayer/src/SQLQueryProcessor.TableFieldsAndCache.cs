/*
 * Changes a table's columns from an XML field list and loads whole tables into an in-memory cache.
 * addNewFields turns each FIELD marked NEW into its own ALTER TABLE ADD statement.
 * deleteExistingFields either drops the columns of each FIELD marked DELETE or, for XML fields,
 * deletes the stored XML of every row through the XML repository; for that it finds the key column
 * in ALOM_SCHEMA and reads every key value from the table. GetPrimaryKey and GetObjectIDs read
 * through the shared DataReaderObj filled by RetrieveResult and close it in a finally block.
 * InitializeCache reads each listed table with its own command and adds non-empty results to
 * CacheManager under a tenant-and-table key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.IO;


namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor : QueryProcessor
    {

        /// <summary>
        /// Runs one ALTER TABLE per NEW field and stops at the first OMError returned by Execute,
        /// returning it; fields added before that stay added. It returns null when every statement
        /// succeeds or no field is marked NEW, while a bad size or a SQL failure comes out as an
        /// exception.
        /// </summary>
        private OMError addNewFields(string ObjectTypeName, XmlNode FieldCollectionNode, string TableNamePassed, string DBName)
        {
            string mySqlType = null;
            XmlNodeList NewFieldCollectionNode;
            StringBuilder AddColumnQuery = null;


            XmlNode FieldName;
            XmlNode FieldType;
            XmlNode FieldSize;
            XmlNode IsMandatory;
            XmlNode IsPrimaryKey;
            OMError Error = null;


            try
            {

                // Only direct FIELD children whose OperationType attribute is exactly NEW are
                // picked; the attribute match is case-sensitive.
                NewFieldCollectionNode = FieldCollectionNode.SelectNodes("FIELD[@OperationType='NEW']");      //where Operation Type

                if (NewFieldCollectionNode.Count > 0)
                {

                    IXMLRepository xmlRepos = base.OMDataManager.XMLRepository;

                    foreach (XmlElement FieldNode in NewFieldCollectionNode)
                    {
                        FieldName = FieldNode.SelectSingleNode("FIELDNAME");
                        FieldType = FieldNode.SelectSingleNode("FIELDTYPE");

                        // XML, BINDER and FILE fields have no column of their own and are filtered
                        // out before the switch. The type comparison ignores case through ToUpper.
                        if (FieldType.InnerText.ToUpper() != "XML" && FieldType.InnerText.ToUpper() != "BINDER" && FieldType.InnerText.ToUpper() != "FILE")
                        {
                            FieldSize = FieldNode.SelectSingleNode("FIELDSIZE");
                            IsMandatory = FieldNode.SelectSingleNode("ISMANDATORY");
                            IsPrimaryKey = FieldNode.SelectSingleNode("ISPRIMARYKEY");

                            // A fresh builder per field keeps each field in its own statement.
                            AddColumnQuery = new StringBuilder();

                            //Alter Table ADD Syntax
                            AddColumnQuery.AppendFormat("ALTER TABLE {0} ADD ", QuoteObjectName(TableNamePassed));

                            //Type
                            switch (FieldType.InnerText.ToUpper())
                            {
                                case "STRING":
                                    mySqlType = "NVARCHAR";
                                    break;
                                case "BIGINT":
                                case "INTEGER":
                                    mySqlType = "BIGINT";
                                    break;
                                case "BOOLEAN":
                                    // As in CreateTable, a BOOLEAN column is one character long.
                                    mySqlType = "NVARCHAR";
                                    // The new element is not attached to the document; it only
                                    // supplies the size 1 that the size step below reads,
                                    // replacing any FIELDSIZE the XML gave.
                                    FieldSize = FieldNode.OwnerDocument.CreateElement("FIELDSIZE");
                                    FieldSize.InnerText = "1";
                                    break;
                                case "FLOAT":
                                case "DECIMAL":
                                    mySqlType = "FLOAT";
                                    break;
                                case "DATETIME":
                                    mySqlType = "DATETIME";
                                    break;
                                case "CURRENCY":
                                    mySqlType = "CURRENCY";
                                    // A currency field becomes two columns, NAME_C holding the
                                    // code as NVARCHAR(25) and NAME_A holding the amount as MONEY;
                                    // the names are upper-cased here, while the drop path does not
                                    // upper-case them. Like every added column they are NULL,
                                    // whatever ISMANDATORY says, so a table with rows takes them.
                                    AddColumnQuery.AppendFormat("{0} NVARCHAR (25)", QuoteIdentifier(FieldName.InnerText.Trim().ToUpper() + "_C"));
                                    AddColumnQuery.AppendFormat("NULL,");

                                    AddColumnQuery.AppendFormat("{0} MONEY ", QuoteIdentifier(FieldName.InnerText.Trim().ToUpper() + "_A"));
                                    AddColumnQuery.AppendFormat("NULL,");
                                    break;
                                case "TEXT":
                                    mySqlType = "NVARCHAR(MAX)";
                                    break;
                                // A type with no column of its own, such as XMLTEXT, adds none.
                                default:
                                    continue;
                            }

                            // Example: a STRING field Name with FIELDSIZE 50 builds "ALTER TABLE T
                            // ADD Name NVARCHAR  (50) NULL," with the names quoted by the helpers,
                            // and the trailing comma is removed before execution.
                            if (mySqlType != "CURRENCY")
                            {
                                AddColumnQuery.AppendFormat("{0} {1} ", QuoteIdentifier(FieldName.InnerText.Trim()), mySqlType);
                            }

                            // The size suffix is appended only for NVARCHAR, which covers STRING
                            // and BOOLEAN.
                            if (mySqlType != "BIGINT" && mySqlType != "DATETIME" && mySqlType != "CURRENCY" && mySqlType != "NVARCHAR(MAX)" && mySqlType != "FLOAT")//size not required (just a marker)
                            {
                                // A STRING field without a FIELDSIZE node throws here. Otherwise
                                // the size must be an integer or MAX in any case; anything else
                                // throws ArgumentException, which the catch below rethrows to the
                                // caller.
                                string ColumnSize = FieldSize.InnerText.Trim();
                                int ColumnSizeValue;
                                if (!int.TryParse(ColumnSize, out ColumnSizeValue) && !string.Equals(ColumnSize, "MAX", StringComparison.OrdinalIgnoreCase))
                                {
                                    throw new ArgumentException("Invalid field size: " + ColumnSize);
                                }
                                AddColumnQuery.AppendFormat(" ({0}) ", ColumnSize);
                            }



                            // Columns are always added as NULL regardless of ISMANDATORY, so
                            // adding a column to a table that already has rows does not fail for
                            // lack of a default; currency columns got theirs above.
                            if (mySqlType != "CURRENCY")
                            {
                                AddColumnQuery.AppendFormat("NULL,");
                            }

                            // The last character is always the comma after NULL. For CURRENCY the
                            // text is "X_C NVARCHAR (25)NULL,X_A MONEY NULL," so removing it
                            // leaves a two-column ADD list.
                            AddColumnQuery = AddColumnQuery.Remove(AddColumnQuery.Length - 1, 1);

                            Error = Execute(AddColumnQuery.ToString(), DBName);
                            AddColumnQuery = null;

                            if (Error != null)
                            {
                                return Error;
                            }


                        }


                    }
                }
            }
            catch (SqlException S)
            {
                // Both catch blocks rethrow the caught exception, so failures reach the caller as
                // exceptions rather than as an OMError.
                throw S;
            }
            catch (Exception G)
            {
                throw G;
            }
            return null;
        }

        /// <summary>
        /// Splits the name on every dot, trims each part, strips one pair of enclosing brackets and
        /// turns doubled closing brackets back into single ones, then quotes each part with
        /// QuoteIdentifier. Example: "dbo.[My Table]" gives the parts dbo and My Table, each quoted
        /// and joined with a dot. The split ignores brackets, so "[a.b]" yields "[a" and "b]",
        /// which are quoted with their brackets kept.
        /// </summary>
        private static string QuoteObjectName(string name)
        {
            string[] parts = name.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                // The length check keeps a lone "[" from being cut to a negative-length substring.
                if (part.Length > 1 && part.StartsWith("[") && part.EndsWith("]"))
                {
                    part = part.Substring(1, part.Length - 2).Replace("]]", "]");
                }
                parts[i] = QuoteIdentifier(part);
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// Passes a null DBName on to the four-argument overload.
        /// </summary>
        private OMError deleteExistingFields(string ObjectTypeName, XmlNode FieldCollectionNode, string TableNamePassed)
        {
            return deleteExistingFields(ObjectTypeName, FieldCollectionNode, TableNamePassed, null);
        }

        /// <summary>
        /// XML fields lose their stored XML documents for all rows, BINDER and FILE fields are left
        /// alone, and every other type has its column or columns dropped, one statement per field.
        /// The method returns the first OMError and stops there; when all steps succeed it returns
        /// null.
        /// </summary>
        private OMError deleteExistingFields(string ObjectTypeName, XmlNode FieldCollectionNode, string TableNamePassed, string DBName)
        {
            OMError Error = null;

            XmlNodeList DeletedFieldCollectionNode;
            XmlNode FieldName;
            XmlNode FieldType;
            StringBuilder DropColumnQuery = null;


            try
            {
                // deleting columns
                DeletedFieldCollectionNode = FieldCollectionNode.SelectNodes("FIELD[@OperationType='DELETE']");      //where Operation Type

                if (DeletedFieldCollectionNode.Count > 0)
                {

                    IXMLRepository xmlRepos = base.OMDataManager.XMLRepository;

                    foreach (XmlElement FieldNode in DeletedFieldCollectionNode)
                    {
                        FieldName = FieldNode.SelectSingleNode("FIELDNAME");
                        FieldType = FieldNode.SelectSingleNode("FIELDTYPE");

                        DropColumnQuery = new StringBuilder();

                        //Alert Table Syntax
                        if (FieldType.InnerText.ToUpper() == "XML")
                        {
                            // The field name is upper-cased before it is passed to the repository.
                            Error = DeleteAllXMLFilesOfXMLField(TableNamePassed, ObjectTypeName, (FieldName.InnerText.Trim()).ToUpper());

                            if (Error != null)
                            {
                                return Error;
                            }
                        }
                        else
                        {
                            // Since CURRENCY already passes the second part of this test, it
                            // amounts to "not XML, BINDER or FILE", and XML has already been
                            // handled above.
                            if (FieldType.InnerText.ToUpper() == "CURRENCY" || (FieldType.InnerText.ToUpper() != "XML" && FieldType.InnerText.ToUpper() != "BINDER" && FieldType.InnerText.ToUpper() != "FILE"))
                            {
                                DropColumnQuery.AppendFormat("ALTER TABLE {0} DROP COLUMN ", QuoteObjectName(TableNamePassed));

                                //Type
                                if (FieldType.InnerText.ToUpper() == "CURRENCY")
                                {
                                    // Example: a currency field Price drops Price_C and Price_A in
                                    // one statement once the trailing comma is removed.
                                    DropColumnQuery.AppendFormat("{0},{1},", QuoteIdentifier(FieldName.InnerText.Trim() + "_C"), QuoteIdentifier(FieldName.InnerText.Trim() + "_A"));
                                }
                                else if (FieldType.InnerText.ToUpper() != "XML" && FieldType.InnerText.ToUpper() != "BINDER" && FieldType.InnerText.ToUpper() != "FILE" && FieldType.InnerText.ToUpper() != "CURRENCY")
                                {
                                    DropColumnQuery.AppendFormat("{0},", QuoteIdentifier(FieldName.InnerText.Trim()));
                                }

                                // The removed character is always the trailing comma written by
                                // one of the two branches above.
                                DropColumnQuery = DropColumnQuery.Remove(DropColumnQuery.Length - 1, 1);

                                Error = Execute(DropColumnQuery.ToString(), DBName);

                                if (Error != null)
                                {
                                    return Error;
                                }
                                DropColumnQuery = null;
                            }
                        }


                    }

                }
            }
            catch (SqlException S)
            {
                throw S;
            }
            catch (Exception G)
            {
                throw G;
            }

            return Error;
        }

        /// <summary>
        /// Reads the key column name, then every key value in the table, and passes them all to
        /// DeleteXML in one call. With no key row in ALOM_SCHEMA or an empty table nothing is
        /// deleted, and the method returns the OMError of the lookup, null when the lookups
        /// succeed.
        /// </summary>
        private OMError DeleteAllXMLFilesOfXMLField(string TableName, string ObjectTypeName, string FieldName)
        {
            OMError Error = null;
            IXMLRepository xmlRepos = null;
            string PrimaryKeyFieldName;
            string[] ObjectIDsListArray = null;
            StringBuilder ObjectIDsList = null;


            try
            {
                Error = GetPrimaryKey(TableName, out PrimaryKeyFieldName);

                if (Error == null && PrimaryKeyFieldName != null)
                {
                    Error = GetObjectIDs(TableName, PrimaryKeyFieldName, out ObjectIDsList);

                    if (Error == null && ObjectIDsList != null && ObjectIDsList.Length > 0)
                    {
                        // Example: key values 10, 11 and 12 arrive as "10,11,12" and split into
                        // three IDs. A key value that itself holds a comma is split into several
                        // IDs.
                        ObjectIDsListArray = ObjectIDsList.ToString().Split(',');
                    }
                }

                if (ObjectIDsListArray != null && ObjectIDsListArray.Length > 0)
                {
                    xmlRepos = base.OMDataManager.XMLRepository;

                    Error = xmlRepos.DeleteXML(ObjectTypeName, ObjectIDsListArray, FieldName);

                }

                return Error;

            }
            catch (Exception G)
            {
                throw G;
            }
        }

        /// <summary>
        /// Looks up the FIELDNAME row in ALOM_SCHEMA for this table whose ISPRIMARYKEY is 'TRUE'
        /// and returns it upper-cased. The output is null when no row matches or RetrieveResult
        /// reports an error.
        /// </summary>
        private OMError GetPrimaryKey(string TableName, out string PrimaryKeyFieldName)
        {
            OMError Error = null;
            StringBuilder RetrieveXMLFieldsQuery = null;
            PrimaryKeyFieldName = null;

            try
            {
                RetrieveXMLFieldsQuery = new StringBuilder();

                RetrieveXMLFieldsQuery.Append("SELECT FIELDNAME FROM ALOM_SCHEMA");
                // Single quotes in the table name are doubled so the name stays inside the string
                // literal.
                RetrieveXMLFieldsQuery.AppendFormat(" WHERE TABLENAME = '{0}' AND ISPRIMARYKEY = '{1}'", TableName == null ? null : TableName.Replace("'", "''"), "TRUE");

                try
                {
                    Error = RetrieveResult(RetrieveXMLFieldsQuery.ToString());

                    // Only the first matching row is read, so if several fields are marked as key,
                    // the first one returned is used.
                    if (Error == null && DataReaderObj.Read())
                    {
                        PrimaryKeyFieldName = (DataReaderObj.GetValue(0).ToString()).ToUpper();
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // DataReaderObj is shared with the other query methods, so it is closed here
                    // whether the read succeeded or threw.
                    if (DataReaderObj != null && !DataReaderObj.IsClosed)
                    {
                        DataReaderObj.Close();
                    }
                }

            }
            catch (Exception G)
            {
                throw G;
            }


            return Error;
        }


        /// <summary>
        /// Reads the first column of every row and joins the values with commas. Example: rows 7
        /// and 9 give "7,9". An empty table with no error gives an empty builder, and an error from
        /// RetrieveResult leaves the output null.
        /// </summary>
        private OMError GetObjectIDs(string TableName, string PrimaryKeyFieldName, out StringBuilder ObjectIDsList)
        {
            OMError Error = null;
            string Seperator = "";


            StringBuilder GetObjectID = null;
            ObjectIDsList = null;
            try
            {
                GetObjectID = new StringBuilder();


                // A null primary-key name throws here, but the only caller in this code calls this
                // only after the key lookup found a name.
                GetObjectID.AppendFormat("SELECT {0} FROM {1}", QuoteIdentifier(PrimaryKeyFieldName.Trim()), QuoteObjectName(TableName));

                try
                {
                    Error = RetrieveResult(GetObjectID.ToString());

                    if (Error == null)
                    {
                        ObjectIDsList = new StringBuilder();

                        while (DataReaderObj.Read())
                        {
                            // The separator is empty before the first value and a comma
                            // afterwards, so the list has no leading comma.
                            ObjectIDsList.AppendFormat("{0}{1}", Seperator, DataReaderObj.GetValue(0).ToString());
                            Seperator = ",";

                        }

                    }

                }
                catch
                {
                    throw;
                }
                finally
                {
                    // The shared reader is closed here for the same reason as in GetPrimaryKey.
                    if (DataReaderObj != null && !DataReaderObj.IsClosed)
                    {
                        DataReaderObj.Close();
                    }
                }

            }
            catch (SqlException S)
            {
                throw S;

            }
            catch (Exception G)
            {
                throw G;
            }


            return Error;

        }

        /// <summary>
        /// A null TableList returns before any connection is made. A table whose query fails is
        /// skipped, and the outer catch swallows every other error, so the method never throws.
        /// Tables without rows are not cached.
        /// </summary>
        public override void InitializeCache(string ConnectionString, string[] TableList)
        {
            SqlCommand comm = null;
            SqlDataReader dr = null;


            string query = null;
            string CacheItemKey = null;
            DataTable CacheData = null;
            string sInstallationDirPath = null;
            string sOMCACHEDirPath = null;
            string sCacheFileName = null;

            try
            {
                sInstallationDirPath = ALCommon.GetInstallationDir();
                sOMCACHEDirPath = Path.Combine(sInstallationDirPath, "OMCACHE");

                if (TableList == null)
                {
                    return;
                }

                // The connection is set up only when there is none or it is not open.
                if (ConnectionObj == null || ConnectionObj.State != ConnectionState.Open)
                {
                    InitializeDatabaseSetup(ConnectionString);
                }

                foreach (string TableName in TableList)
                {
                    query = "SELECT * FROM " + QuoteObjectName(TableName);
                    try
                    {
                        comm = new SqlCommand(query, ConnectionObj as SqlConnection);
                        dr = comm.ExecuteReader();

                        if (dr.HasRows)
                        {
                            CacheData = new DataTable();
                            CacheData.Load(dr);

                            // Example: tenant t1 and table Orders give the key T1_ORDERS and the
                            // file OMCACHE\T1_ORDERS.txt under the installation directory.
                            CacheItemKey = TenantName.ToUpper() + "_" + TableName.ToUpper();
                            sCacheFileName = Path.Combine(sOMCACHEDirPath, CacheItemKey.ToUpper() + ".txt");
                            // The lock keeps directory creation, file creation and the cache add
                            // in one step among calls on this instance.
                            lock (this)
                            {
                                if (!(Directory.Exists(sOMCACHEDirPath)))
                                {
                                    Directory.CreateDirectory(sOMCACHEDirPath);
                                }

                                if (!(File.Exists(sCacheFileName)))
                                {
                                    // An existing file is kept unchanged; the current time is
                                    // written only when the file is first created.
                                    File.WriteAllText(sCacheFileName, DateTime.Now.ToString());
                                }

                                CacheManager.AddCacheItem(CacheItemKey.ToUpper(), CacheData, sCacheFileName);
                            }
                        }//end of has row
                    }
                    catch
                    {
                        //Error Dont add to cache;
                    }
                    finally
                    {
                        // The reader is closed and the command disposed after each table, so the
                        // next table's command runs on a connection with no open reader.
                        if (dr != null)
                        {
                            dr.Close();
                        }
                        if (comm != null)
                        {
                            comm.Dispose();
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}//end of namespace
