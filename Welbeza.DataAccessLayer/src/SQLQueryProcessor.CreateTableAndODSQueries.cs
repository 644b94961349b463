/************************************************************************/
/* File Name: SQLQueryProcessor.CreateTableAndODSQueries.cs                                          
/* Date of Creation: March 08 2006                                      
/* Version: 1                                                         
/* Description: Implementdescription File for SQLQueryProcessor class
/* Classes Included: SQLQueryProcessor                                         
/* Logic:  initialized queryprocessor with required connection data 
   PrepareCreateTableQuery Generate a creastion string for creation table       
    ExecuteStoredProcedure This method Executes procedure.
   PrepareODSPopulationStoredProcedures Generate storedprocedure for ODS population       
/************************************************************************/
using System;
using System.Xml;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Text;
using System.IO;

namespace Welbeza.DataAccessLayer
{
	/// <summary>
	/// This class is inherited from base class QueryProcessor. In this class  MSSql database specific functionality is implemented.
	/// </summary>
	public partial class SQLQueryProcessor : QueryProcessor
	{

		#region "Methods"

        /// <summary>
        /// This method generates a creation string for creation table
        /// </summary>
        /// <param name="InputXML">Type information in XML format</param>
        /// <param name="CreateTableQuery">String for creation table</param>
        /// <returns>error object (in case if something went wrong) or null (if everything went fine)</returns>
        public override OMError PrepareCreateTableQuery(string InputXML, ref string CreateTableQuery)
		{

			// Collects the column clauses of the statement; each clause ends with a comma, and the
			// last comma is trimmed once every field has been handled.
			StringBuilder createStmntBuilder = null;

			

			XmlDocument xDoc = null;
			XmlNode typeNode = null;
			XmlNode tableNode = null;
			string fieldType = null;

			XmlNodeList tempNodeList = null;
			
			XmlNode fieldListNode = null;
			XmlNode nameNode = null;
			XmlNode typeAttr = null;
			XmlNode fieldSizeNode = null;
			XmlNode isMandatoryNode = null;
            XmlNode isPrimaryKeyNode = null;

			// Stays null unless an exception is caught, so a null return means CreateTableQuery
			// holds a complete statement.
			OMError error = null;

			try
			{

				createStmntBuilder = new StringBuilder();

				
				var xmlRepository = OMDataManager.XMLRepository;

				// The TYPE document is read from the root down: TYPE holds TABLENAME, TYPENAME and
				// FIELDCOLLECTION, and each FIELD holds FIELDNAME, FIELDTYPE and optionally
				// FIELDSIZE, ISMANDATORY and ISPRIMARYKEY. A missing required node leads to a
				// NullReferenceException, which the catch below turns into an error.
				xDoc = new XmlDocument();
				// With no resolver the document does not fetch external resources such as DTDs
				// while it loads.
				xDoc.XmlResolver = null;
				xDoc.LoadXml(InputXML);

				typeNode = xDoc.SelectSingleNode("TYPE");

				tableNode = typeNode.SelectSingleNode("TABLENAME");
				fieldListNode = typeNode.SelectSingleNode("FIELDCOLLECTION");
				tempNodeList = fieldListNode.SelectNodes("FIELD");
				typeAttr = typeNode.SelectSingleNode("TYPENAME");
				string typeName = typeAttr.InnerText.Trim().ToUpper();

				// The table name is upper-cased, so a TABLENAME of "Item" gives "CREATE TABLE ITEM
				// (".
				createStmntBuilder.AppendFormat("CREATE TABLE {0} (", tableNode.InnerText.ToUpper());

                //XML, Binder and File fields get no column in the table.

                foreach (XmlElement fieldElement in tempNodeList)
				{

					nameNode = fieldElement.SelectSingleNode("FIELDNAME");
					typeAttr = fieldElement.SelectSingleNode("FIELDTYPE");


					// The type is upper-cased before each test, so "xml", "Binder" and "FILE" are
					// all left out.
					if(typeAttr.InnerText.ToUpper() != "XML" && typeAttr.InnerText.ToUpper() != "BINDER" && typeAttr.InnerText.ToUpper() != "FILE")
					{
					// ISMANDATORY is read for every field but only changes the CURRENCY columns;
					// other columns get NOT NULL only through ISPRIMARYKEY.
					isMandatoryNode = fieldElement.SelectSingleNode("ISMANDATORY");
                    isPrimaryKeyNode = fieldElement.SelectSingleNode("ISPRIMARYKEY");

					// Each case picks the SQL type and, where that type needs a length, a
					// FIELDSIZE node. BOOLEAN, FLOAT and DECIMAL build their own size node in
					// memory, and STRING takes its size from the field's XML.
					switch(typeAttr.InnerText.ToUpper()){
					
					   case "TEXT":
							fieldType = "NVARCHAR(MAX)";
							break;

					   case "STRING":
							fieldType = "NVARCHAR";
							// fieldSizeNode is declared outside the loop, so it keeps the node set
							// by an earlier field until a later case replaces it.
							fieldSizeNode = fieldElement.SelectSingleNode("FIELDSIZE");
							break;

					   case "BIGINT":
							fieldType = "BIGINT";
							break;

					   case "INTEGER":
							// INTEGER and BIGINT both become BIGINT columns, and no length is
							// appended for either.
							fieldType = "BIGINT";
							break;

					   case "BOOLEAN":
							// A BOOLEAN is stored as a one-character NVARCHAR. A field FLAG that
							// is not a primary key gives "FLAG NVARCHAR (1) NULL,".
							fieldType = "NVARCHAR";
							fieldSizeNode = xDoc.CreateElement("FIELDSIZE");
							fieldSizeNode.InnerText = "1";
							break;

						case "FLOAT":
							fieldType = "FLOAT";
							fieldSizeNode = xDoc.CreateElement("FIELDSIZE");
							fieldSizeNode.InnerText = "8";
							break;

						case "DECIMAL":
							// DECIMAL is stored as FLOAT. The size node "8" is never written out,
							// because FLOAT is excluded from the length step below.
							fieldType = "FLOAT";
							fieldSizeNode = xDoc.CreateElement("FIELDSIZE");
							fieldSizeNode.InnerText = "8";
							break;

						case "DATETIME":
							fieldType = "DATETIME";
							break;

						case "CURRENCY":
							// "CURRENCY" is used here only as a marker, so that the generic column
							// steps below skip this field. The field is written at once as two
							// columns instead.
							fieldType = "CURRENCY";
							// A mandatory field AMT gives "AMT_C NVARCHAR (25)NOT NULL,AMT_A MONEY
							// NOT NULL,". The _C and _A names are the same ones the ODS population
							// procedure below selects and inserts.
							createStmntBuilder.AppendFormat("{0}_C NVARCHAR (25)", nameNode.InnerText.ToUpper());
							if (isMandatoryNode != null && isMandatoryNode.InnerText == "TRUE")
								createStmntBuilder.AppendFormat("NOT NULL,");
							else
								createStmntBuilder.AppendFormat("NULL,");

							createStmntBuilder.AppendFormat("{0}_A MONEY ", nameNode.InnerText.ToUpper());
							if (isMandatoryNode != null && isMandatoryNode.InnerText == "TRUE")
								createStmntBuilder.AppendFormat("NOT NULL,");
							else
								createStmntBuilder.AppendFormat("NULL,");

							break;

						// A type with no column of its own, such as XMLTEXT, which the ODS
						// procedures leave out as well, gets none.
						default:
							// Inside the switch, continue moves to the next FIELD, so this field
							// adds no clause.
							continue;
					}

                    // For a non-currency field, the name and SQL type come first, for example
                    // "NAME NVARCHAR ".
                    if (fieldType != "CURRENCY")
                        createStmntBuilder.AppendFormat("{0} {1} ", nameNode.InnerText.ToUpper(), fieldType);

                    // Only NVARCHAR reaches this step, since every other value fieldType can take
                    // is in the list. A STRING field NAME with FIELDSIZE 50 continues as "NAME
                    // NVARCHAR (50) ".
                    if (fieldType != "BIGINT" && fieldType != "DATETIME" && fieldType != "CURRENCY" && fieldType != "NVARCHAR(MAX)" && fieldType != "FLOAT" && fieldType != "DECIMAL")
                        createStmntBuilder.AppendFormat("({0}) ", fieldSizeNode.InnerText);

                    if (fieldType != "CURRENCY")
                    {
                        // ISPRIMARYKEY must be exactly "TRUE" (case-sensitive) to give "NOT NULL
                        // PRIMARY KEY,". Any other value, or a missing node, gives "NULL,".
                        if (isPrimaryKeyNode != null && isPrimaryKeyNode.InnerText == "TRUE")
                            createStmntBuilder.AppendFormat("NOT NULL PRIMARY KEY,");
                        else
                            createStmntBuilder.AppendFormat("NULL,");
                    }
					}
				}

				// Removes the trailing comma of the last column clause, so "...NAME NVARCHAR (50)
				// NULL," becomes "...NAME NVARCHAR (50) NULL" before the closing parenthesis is
				// added.
				createStmntBuilder = createStmntBuilder.Remove(createStmntBuilder.Length - 1, 1);
				createStmntBuilder.AppendFormat(")");
				// The ref output is assigned only here, on success. On failure the caller's value
				// is left as it was.
				CreateTableQuery = createStmntBuilder.ToString();

			}
			catch (Exception exp)
			{
				// Any failure, including a missing node, bad XML or a STRING field with no
				// FIELDSIZE, is reported as a Complete CreateTableError that carries the
				// exception.
				error = new OMError(OMErrorCodes.CreateTableError, 
					exp.Message, 
					OMErrorObjectType.ObjectManager, null, 
					OMErrorType.Complete, 
					exp);
			}
			return error;
		}

        
		/// <summary>
		/// This method Executes procedure
		/// </summary>
		/// <param name="ProcedureName">procedure name to be executed</param>
		/// <returns>error object (in case if something went wrong) or null (if everything went fine)</returns>
		public override OMError ExecuteStoredProcedureForRead(string ProcedureName)
		{
			// The command, connection, transaction and parameter dictionary are shared members of
			// the query processor, so they must be set up before this call.
			CommandObj.CommandText  = ProcedureName;
			CommandObj.CommandType  = System.Data.CommandType.StoredProcedure;
			CommandObj.Connection   = ConnectionObj;
			CommandObj.Transaction  = TransactionObj;

			// Each dictionary key becomes a parameter name, and its value becomes the parameter
			// value.
			foreach (string propName in ParamDictionary.Keys)
			{		
				SqlParameter param = new SqlParameter(propName, ParamDictionary[propName]);			
				CommandObj.Parameters.Add(param);
			}
			// The reader is left open in DataReaderObj for the caller to consume. This method has
			// no try/catch, so a database exception goes to the caller instead of becoming an
			// OMError, and the method returns null whenever ExecuteReader succeeds.
			DataReaderObj = (SqlDataReader)CommandObj.ExecuteReader();
			return null;

		}


        /// <summary>
        /// This method Generate storedprocedure for ODS population
        /// </summary>
        /// <param name="ODSObjectTypeName">Ods Object Type Name</param>
        /// <param name="MOMAndODSSpecificInfoXML">MOMAndODS Specific Info XML</param>
        /// <param name="MOMObjectTypeAndSchemaInfoXML">Mom Object TypeAnd Schema Info XML</param>
        /// <param name="MOMRelationshipCollectionXML">MOM Relationship Collection XML</param>
        /// <param name="ODSRelationshipCollectionXML">ODS RelationshipCollection XML</param>
        /// <param name="ODSDataPopulationStoredProcedure">ODS Data Population Stored Procedure</param>
        /// <param name="ODSManageRelationsStoredProcedure">ODS Manage Relations Stored Procedure</param>
        /// <returns>error object (in case if something went wrong) or null (if everything went fine)</returns>
        public override OMError PrepareODSPopulationStoredProcedures(string ODSObjectTypeName, string MOMAndODSSpecificInfoXML, string MOMObjectTypeAndSchemaInfoXML, string MOMRelationshipCollectionXML, string ODSRelationshipCollectionXML, ref string ODSDataPopulationStoredProcedure, ref string ODSManageRelationsStoredProcedure)
        {
            // Stays null on success. Each early return sends back a Partial error, and the catch
            // sends back a Complete one. In every error case neither ref output is assigned.
            OMError error =null;
            // This text is added to the detail of every error raised in this method, together with
            // the MOM schema XML where that is available.
            const string ERRORMESSAGE = "Error occurred in SQLQueryProcessor.PrepareODSPopulationStoredProcedures() while generating stored procedures.";

                XPathDocument MOMObjectTypeAndSchemaXPathDoc = null;
                XPathDocument MOMAndODSSpecificInfoXPathDoc = null;
                XPathDocument MOMRelationshipCollectionXPathDoc = null;
                XPathDocument ODSRelationshipCollectionXPathDoc = null;
                XPathNavigator MOMObjectTypeAndSchemaNav = null;
                XPathNavigator MOMAndODSSpecificInfoNav = null;
                XPathNavigator MOMObjectConfigurationNav = null;
                XPathNavigator ODSObjectConfigurationNav = null;
                XPathNavigator ODSRelationshipCollectionNav = null;
                XPathNavigator relationshipTypeNav = null;
                XPathNavigator relatedODSObjectNav = null;
                XPathNavigator foundExportedODSPrimaryFieldNav = null;
                XPathNodeIterator FieldsIterator = null;
                XPathNodeIterator ExportedODSPrimaryFieldsIterator = null;
                XPathNodeIterator foundExportedODSPrimaryFieldsIterator = null;
                // Numbers the aliases of joined related MOM tables: MOMRelatedType1,
                // MOMRelatedType2, and so on.
                int MOMRelatedTypeNameCounter = 0;
                // Bumped twice for each manage-relations block, so the T-SQL variables declared in
                // one procedure never repeat their names.
                short PrimaryKeyCounter = 0;
                string fieldTypeName = null;
                string fieldName = null;
                string MOMRelationshipName = null;
                string MOMPrimaryKeyName = null;
                string MOMTypeName = null;
                string MOMObjectTypeName = null;
                string ODSObjectTypePrimaryKey = null;
                string MOMObjectPrimaryKey = null;
                string ODSPrimaryKeyVariable = null;
                string MOMPrimaryKeyVariable = null;
                // Holds the joins from the MOM table to the association tables
                // (ALOM_ASSOENTITYFACET, ALOM_ASSEMBLY, ALOM_RELATIONSHIPTYPES). It is placed
                // ahead of MOMRelatedObjectFieldsForODSJoins in the final FROM clause, because
                // those joins refer to the MOMAssociations and MOMAssemblies aliases defined here.
                string MOMRelatedObjectSourceFieldsForODSNames = null;
                string MOMRelatedObjectFieldsForODSJoins = null;
                string MOMRelationshipTypesForIDsNames = null;
                // A ", "-separated list of the MOM relationship names already joined. It drives
                // both the duplicate check and the later loop that builds the relations procedure.
                string relationshipTypesForIDs = null;
                string containerTypeName = null;
                string containerTypeID = null;
                string containsTypeName = null;
                string containsTypeID = null;
                string MOMDatabaseName = null;
                string ODSDatabaseName = null;
                string dataPopulationStoredProcedureName = null;
                string manageRelationsStoredProcedureName = null;
                string MOMRelatedObjectAlias = null;
                string parentObject = null;
                string insertQuery = null;
                string fromClause = null;
                string truncateQuery = null;
                string manageRelationsQuery = null;
                string[] RelationshipCollection = null;
                // These flags make sure that each association-table join is added at most once,
                // and that the join to ALOM_RELATIONSHIPTYPES matches whichever aliases exist.
                // isInitialized means an ALOM_ASSEMBLY join was added.
                bool IsVariableAdded = false;
                bool foundEntityFacet = false; 
                bool foundFacetFacetOnContainerID = false;
                bool foundFacetFacetOnContainsID = false;
                bool isInitialized = false;

            try
            {
                {
                    MOMObjectTypeAndSchemaXPathDoc = new XPathDocument(new StringReader(MOMObjectTypeAndSchemaInfoXML));
                    MOMObjectTypeAndSchemaNav = MOMObjectTypeAndSchemaXPathDoc.CreateNavigator();
                    MOMObjectTypeAndSchemaNav = MOMObjectTypeAndSchemaNav.SelectSingleNode("TYPE");

                    // Every column of the population procedure comes from this field list, so an
                    // empty list stops here with a Partial error.
                    FieldsIterator = MOMObjectTypeAndSchemaNav.Select("FIELDCOLLECTION/FIELD");

                    if (FieldsIterator.Count <= 0)
                    {
                        error = new OMError(OMErrorCodes.NoSchemaLoadedAtInitializationError, "The schema information for MOM object type is NULL or EMPTY.", OMErrorObjectType.QueryProcessor, "ODS", OMErrorType.Partial, null, ERRORMESSAGE + " MOM Object's Schema XML: " + MOMObjectTypeAndSchemaInfoXML);
                        return error;
                    }
                    MOMAndODSSpecificInfoXPathDoc = new XPathDocument(new StringReader(MOMAndODSSpecificInfoXML));
                    MOMAndODSSpecificInfoNav = MOMAndODSSpecificInfoXPathDoc.CreateNavigator();
                    MOMObjectConfigurationNav = MOMAndODSSpecificInfoNav.SelectSingleNode("ODSINFOXML/MOMOBJECTCONFIGURATION");
                    // Picks the ODS object whose ODSObjectTypeName matches the argument. Its table
                    // name, object type and exported key fields drive the rest of the method.
                    ODSObjectConfigurationNav = MOMAndODSSpecificInfoNav.SelectSingleNode("ODSINFOXML/ODSOBJECTCONFIGURATION/RelatedMOMObjectsForODS/ODSObject[@ODSObjectTypeName='" + ODSObjectTypeName + "']");

                    MOMDatabaseName = MOMAndODSSpecificInfoNav.SelectSingleNode("ODSINFOXML/MOMDATABASENAME").InnerXml;
                    ODSDatabaseName = MOMAndODSSpecificInfoNav.SelectSingleNode("ODSINFOXML/ODSDATABASENAME").InnerXml;
                    dataPopulationStoredProcedureName = MOMAndODSSpecificInfoNav.SelectSingleNode("ODSINFOXML/DATAPOPULATIONSTOREDPROCEDURENAME").InnerXml;
                    manageRelationsStoredProcedureName = MOMAndODSSpecificInfoNav.SelectSingleNode("ODSINFOXML/MANAGERELATIONSSTOREDPROCEDURENAME").InnerXml;

                    // The INSERT column list and the SELECT list are built side by side, with a
                    // column added to both at each step, so that the two lists keep the same order
                    // and count.
                    insertQuery = " INSERT INTO " + ODSDatabaseName + ".DBO." + ODSObjectConfigurationNav.GetAttribute("ODSObjectTypeTableName", "") + "(";
                    string selectQuery = " SELECT ";
                    //Prepare the fields 
                    // Insert Into Item ( Name , Type, Size ) 
                    // Select Name , Type, Size from MOMObjectType 
                    // Start preparing the query with the fields.     
                    foreach (XPathNavigator fieldNav in FieldsIterator)
                    {
                        // Types are compared as written, with no upper-casing, so the names must
                        // appear in capitals. These are the same types PrepareCreateTableQuery
                        // leaves without a column, plus XMLTEXT.
                        fieldTypeName = fieldNav.SelectSingleNode("FIELDTYPE").InnerXml;
                        if (fieldTypeName == "BINDER" || fieldTypeName == "FILE" || fieldTypeName == "XML" || fieldTypeName == "XMLTEXT")
                            continue;
                        else if (fieldTypeName == "CURRENCY")
                        {
                            fieldName = fieldNav.SelectSingleNode("FIELDNAME").InnerXml;
                            // A currency field is copied as the two columns
                            // PrepareCreateTableQuery creates for it. A field AMT adds
                            // "MOMObjectType.AMT_C, MOMObjectType.AMT_A, " to the select and
                            // "AMT_C, AMT_A, " to the insert.
                            selectQuery = selectQuery + "MOMObjectType." + fieldName + "_C" + ", MOMObjectType." + fieldName + "_A" + ", ";
                            insertQuery = insertQuery + fieldName + "_C" + ", " + fieldName + "_A" + ", ";

                        }
                        else
                        {
                            fieldName = fieldNav.SelectSingleNode("FIELDNAME").InnerXml;
                            selectQuery = selectQuery + "MOMObjectType." + fieldName + ", ";
                            insertQuery = insertQuery + fieldName + ", ";
                        }
                    }

                    // The MOM table is aliased MOMObjectType, the prefix used for every selected
                    // field above and in the association joins below.
                    fromClause = " FROM " + MOMDatabaseName + ".DBO." + MOMObjectTypeAndSchemaNav.SelectSingleNode("TABLENAME").InnerXml + " AS MOMObjectType";

                    //Prepare the join for all the related objects using relationship collection.

                    ExportedODSPrimaryFieldsIterator = ODSObjectConfigurationNav.Select("MOMPrimaryKeyAsODSFields/Field");

                    // The MOM relationship collection is parsed for every object type but is read
                    // only in the FACET branch.
                    MOMRelationshipCollectionXPathDoc = new XPathDocument(new StringReader(MOMRelationshipCollectionXML));
                    MOMObjectTypeName = ODSObjectConfigurationNav.GetAttribute("ObjectType", "");
                    MOMPrimaryKeyName = MOMObjectTypeAndSchemaNav.SelectSingleNode("PRIMARYKEY").InnerXml;
                    MOMTypeName = MOMObjectTypeAndSchemaNav.SelectSingleNode("TYPEID").InnerXml;
                    // Only FACET adds anything here. For ENTITY or any other value there is no
                    // truncate and no join, and manageRelationsQuery stays null, so the relations
                    // procedure body after "AS" is empty.
                    switch (MOMObjectTypeName.ToUpper())
                    {
                        case "ENTITY":
                            break;
                        case "FACET":
                            // A facet ODS table is emptied first, so each run of the population
                            // procedure reloads it from scratch instead of adding rows on top of
                            // earlier ones.
                            truncateQuery = " TRUNCATE TABLE " + ODSDatabaseName + ".DBO." + ODSObjectConfigurationNav.GetAttribute("ODSObjectTypeTableName", "");
                            relationshipTypesForIDs = "";

                            // Each exported key field names a MOM relationship. A field is used
                            // only if that relationship exists in the MOM collection and has not
                            // already been joined.
                            foreach (XPathNavigator ExportedODSPrimaryField in ExportedODSPrimaryFieldsIterator)
                            {
                                MOMRelationshipName = ExportedODSPrimaryField.GetAttribute("MOMRelationshipName", "");
                                if (!string.IsNullOrEmpty(MOMRelationshipName))
                                {
                                    relationshipTypeNav = MOMRelationshipCollectionXPathDoc.CreateNavigator().SelectSingleNode("RELATIONSHIPCOLLECTION/RELATIONSHIPTYPE[RELATIONSHIPNAME='" + MOMRelationshipName + "']");
                                    if (relationshipTypeNav != null)
                                    {
                                        // The duplicate check looks for the name followed by ", "
                                        // in the list built so far, so a relationship repeated
                                        // across several fields is joined only once.
                                        if (!relationshipTypesForIDs.Contains(MOMRelationshipName + ", "))
                                        {
                                            MOMRelatedTypeNameCounter++;
                                            MOMRelatedObjectAlias = "MOMRelatedType" + MOMRelatedTypeNameCounter.ToString();
                                            relationshipTypesForIDs = relationshipTypesForIDs + MOMRelationshipName + ", ";
                                            // The related table's MOM primary key is selected
                                            // through its alias and inserted into the ODS column
                                            // named by the field's text, which keeps both lists
                                            // aligned.
                                            selectQuery = selectQuery + MOMRelatedObjectAlias + "." + ExportedODSPrimaryField.GetAttribute("MOMObjectTypePrimaryKey", "") + ", ";

                                            insertQuery = insertQuery + ExportedODSPrimaryField.InnerXml + ", ";

                                            switch (ExportedODSPrimaryField.GetAttribute("MOMObjectType", "").ToUpper())
                                            {
                                                // A related entity is matched through the
                                                // MOMAssociations alias, so it depends on the
                                                // ALOM_ASSOENTITYFACET join added further down.
                                                case "ENTITY":
                                                    MOMRelatedObjectFieldsForODSJoins = MOMRelatedObjectFieldsForODSJoins + " LEFT OUTER JOIN " + MOMDatabaseName + ".DBO." + ExportedODSPrimaryField.GetAttribute("MOMObjectTypeTableName", "") + " " + MOMRelatedObjectAlias + " ON " + MOMRelatedObjectAlias + "." + ExportedODSPrimaryField.GetAttribute("MOMObjectTypePrimaryKey", "") + " = MOMAssociations.ENTITYID";
                                                    break;
                                                case "FACET":
                                                    // A related facet is matched through MOMAssemblies.
                                                    // If IsParentObject is "True" (any case), the facet
                                                    // is matched on CONTAINERID; otherwise it is matched
                                                    // on CONTAINSID.
                                                    MOMRelatedObjectFieldsForODSJoins = MOMRelatedObjectFieldsForODSJoins + " LEFT OUTER JOIN " + MOMDatabaseName + ".DBO." + ExportedODSPrimaryField.GetAttribute("MOMObjectTypeTableName", "") + " " + MOMRelatedObjectAlias + " ON " + MOMRelatedObjectAlias + "." + ExportedODSPrimaryField.GetAttribute("MOMObjectTypePrimaryKey", "");
                                                    parentObject = ExportedODSPrimaryField.GetAttribute("IsParentObject", "");
                                                    if (!string.IsNullOrEmpty(parentObject) && parentObject.Equals("True", StringComparison.CurrentCultureIgnoreCase))
                                                        MOMRelatedObjectFieldsForODSJoins = MOMRelatedObjectFieldsForODSJoins + " = MOMAssemblies.CONTAINERID";
                                                    else
                                                        MOMRelatedObjectFieldsForODSJoins = MOMRelatedObjectFieldsForODSJoins + " = MOMAssemblies.CONTAINSID";
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }



                            ODSRelationshipCollectionXPathDoc = new XPathDocument(new StringReader(ODSRelationshipCollectionXML));
                            // The ODS relationship collection supplies the type IDs written into
                            // the association rows, so a document without a RELATIONSHIPCOLLECTION
                            // root stops with a Partial error.
                            ODSRelationshipCollectionNav = ODSRelationshipCollectionXPathDoc.CreateNavigator().SelectSingleNode("RELATIONSHIPCOLLECTION");

                            if (ODSRelationshipCollectionNav == null)
                            {
                                error = new OMError(OMErrorCodes.NoSchemaLoadedAtInitializationError, "The ODS relationship collection is NULL or EMPTY.", OMErrorObjectType.QueryProcessor, "ODS", OMErrorType.Partial, null, ERRORMESSAGE + " MOM Object's Schema XML: " + MOMObjectTypeAndSchemaInfoXML);
                                return error;
                            }

                            // @CNT is declared once for the whole procedure. Each cursor block
                            // below resets it and then seeds it again.
                            manageRelationsQuery = "DECLARE @CNT BIGINT";
                            if (!string.IsNullOrEmpty(relationshipTypesForIDs))
                            {
                                // Normalises the list. "R1, R2, " becomes "R1,R2," and then
                                // "R1,R2", which is split into R1 and R2. The list is non-empty
                                // here, so a comma is always found.
                                relationshipTypesForIDs = relationshipTypesForIDs.Replace(" ", "");
                                relationshipTypesForIDs = relationshipTypesForIDs.Remove(relationshipTypesForIDs.LastIndexOf(","));
                                RelationshipCollection = relationshipTypesForIDs.Split(',');
                                foreach (string relationship in RelationshipCollection)
                                {
                                    relationshipTypeNav = MOMRelationshipCollectionXPathDoc.CreateNavigator().SelectSingleNode("RELATIONSHIPCOLLECTION/RELATIONSHIPTYPE[RELATIONSHIPNAME='" + relationship + "']");
                                    if (relationshipTypeNav != null)
                                    {
                                        // Every relationship found adds its type ID, for example
                                        // "12, 15, ", to the IN list used later for the
                                        // ALOM_RELATIONSHIPTYPES join.
                                        MOMRelationshipTypesForIDsNames = MOMRelationshipTypesForIDsNames + relationshipTypeNav.SelectSingleNode("RELATIONSHIPTYPEID").InnerXml + ", ";
                                        containerTypeName = relationshipTypeNav.SelectSingleNode("CONTAINERTYPE").InnerXml;
                                        containerTypeID = relationshipTypeNav.SelectSingleNode("CONTAINERTYPEID").InnerXml;
                                        containsTypeName = relationshipTypeNav.SelectSingleNode("CONTAINSTYPE").InnerXml;
                                        containsTypeID = relationshipTypeNav.SelectSingleNode("CONTAINSTYPEID").InnerXml;

                                        //Code block added to handle manage relations stored procedure.
                                        if (containerTypeName.Equals("ENTITY", StringComparison.CurrentCultureIgnoreCase) && containsTypeName.Equals("FACET", StringComparison.CurrentCultureIgnoreCase) && containsTypeID.Equals(MOMTypeName))
                                        {
                                            // IsVariableAdded keeps the MOMAssociations join to a
                                            // single copy, even when several entity–facet
                                            // relationships apply.
                                            if (!IsVariableAdded)
                                            {
                                                MOMRelatedObjectSourceFieldsForODSNames = MOMRelatedObjectSourceFieldsForODSNames + " LEFT OUTER JOIN " + MOMDatabaseName + ".DBO.ALOM_ASSOENTITYFACET MOMAssociations ON MOMAssociations.FACETID = MOMObjectType." + MOMPrimaryKeyName;
                                                IsVariableAdded = true;
                                                foundEntityFacet = true;
                                            }

                                            
                                            // Each exported field tied to this relationship
                                            // produces one cursor block that copies its links into
                                            // the ODS association table.
                                            foundExportedODSPrimaryFieldsIterator = ODSObjectConfigurationNav.Select("MOMPrimaryKeyAsODSFields/Field[@MOMRelationshipName='" + relationship + "']");
                                            if (foundExportedODSPrimaryFieldsIterator.Count != 0)
                                            {
                                                foreach (XPathNavigator foundExportedODSPrimaryField in foundExportedODSPrimaryFieldsIterator)
                                                {
                                                    // The ODS relationship named by the field must
                                                    // exist. If it does not, generation stops with a
                                                    // Partial error instead of emitting a block without
                                                    // its type IDs.
                                                    relationshipTypeNav = ODSRelationshipCollectionNav.SelectSingleNode("RELATIONSHIPTYPE[RELATIONSHIPNAME='" + foundExportedODSPrimaryField.GetAttribute("ODSRelationshipName", "") + "']");
                                                    if (relationshipTypeNav == null)
                                                    {
                                                        error = new OMError(OMErrorCodes.NoSchemaLoadedAtInitializationError, "The ODS relationship does not exist. Relationship name is " + foundExportedODSPrimaryField.GetAttribute("ODSRelationshipName", ""), OMErrorObjectType.QueryProcessor, "ODS", OMErrorType.Partial, null, ERRORMESSAGE + " MOM Object's Schema XML: " + MOMObjectTypeAndSchemaInfoXML);
                                                        return error;
                                                    }
                                                    
                                                    // When ODSRelationshipFor is set, it picks the
                                                    // matching ODSObject under the related MOMObject.
                                                    // Otherwise the first ODSObject is used.
                                                    if (!string.IsNullOrEmpty(foundExportedODSPrimaryField.GetAttribute("ODSRelationshipFor", "")))
                                                        relatedODSObjectNav = MOMObjectConfigurationNav.SelectSingleNode("MOMObject[@MOMObjectTypeName='" + foundExportedODSPrimaryField.GetAttribute("MOMObjectTypeName", "") + "']/ODSObject[@ODSRelationshipFor='" + foundExportedODSPrimaryField.GetAttribute("ODSRelationshipFor", "") + "']");
                                                    else
                                                        relatedODSObjectNav = MOMObjectConfigurationNav.SelectSingleNode("MOMObject[@MOMObjectTypeName='" + foundExportedODSPrimaryField.GetAttribute("MOMObjectTypeName", "") + "']/ODSObject");
                                                    if (relatedODSObjectNav != null)
                                                    {
                                                        // Here the ODS key comes from a child element of the
                                                        // MOMOBJECTCONFIGURATION entry. The facet–facet
                                                        // branch reads it as an attribute of a
                                                        // RelatedMOMObjectsForODS entry instead.
                                                        ODSObjectTypePrimaryKey = relatedODSObjectNav.SelectSingleNode("ODSPrimaryKey").InnerXml;
                                                        MOMObjectPrimaryKey = MOMObjectTypeAndSchemaNav.SelectSingleNode("PRIMARYKEY").InnerXml;
                                                        // With ODS key ITEMID and MOM key FACETKEY, the
                                                        // first block declares @ITEMID1 and @FACETKEY2, and
                                                        // the next declares @ITEMID3 and @FACETKEY4.
                                                        ODSPrimaryKeyVariable = ODSObjectTypePrimaryKey + (++PrimaryKeyCounter);
                                                        MOMPrimaryKeyVariable = MOMObjectPrimaryKey + (++PrimaryKeyCounter);

                                                        manageRelationsQuery = manageRelationsQuery + " DECLARE @" + ODSPrimaryKeyVariable + " BIGINT, @" + MOMPrimaryKeyVariable + " BIGINT";
                                                        // The block numbers new rows after the highest
                                                        // ASSOCIATIONID in the ODS table, or after
                                                        // 91000000000 when that table is empty. Its cursor
                                                        // reads the distinct key pairs from the target ODS
                                                        // table joined to this ODS table on the exported
                                                        // field.
                                                        manageRelationsQuery = manageRelationsQuery + @" SET @CNT = 0
                                                    SELECT @CNT = (SELECT MAX(ASSOCIATIONID) FROM " + ODSDatabaseName + @".DBO.ALOM_ASSOENTITYFACET)
                                                    IF (@CNT IS NULL) SET @CNT = 91000000000
                                                    DECLARE C1 CURSOR FOR 
                                                    SELECT DISTINCT " + ODSObjectTypePrimaryKey + ", " + MOMObjectPrimaryKey + " FROM " + ODSDatabaseName + ".DBO." + relatedODSObjectNav.GetAttribute("ODSObjectTableName", "") + " AS TargetObjectType INNER JOIN " + ODSDatabaseName + ".DBO." + ODSObjectConfigurationNav.GetAttribute("ODSObjectTypeTableName", "") + " ODSObjectType " +
                                                            " ON ODSObjectType." + foundExportedODSPrimaryField.InnerXml + " = TargetObjectType." + relatedODSObjectNav.SelectSingleNode("MOMPrimaryKeyAsODSField").InnerXml +
                                                          " OPEN C1 FETCH NEXT FROM C1 INTO @" + ODSPrimaryKeyVariable + ", @" + MOMPrimaryKeyVariable + " WHILE @@FETCH_STATUS = 0 BEGIN SELECT @CNT = @CNT + 1 ";
                                                        // For each cursor row it inserts one association
                                                        // with the next @CNT, PARENTID 0 and the ODS
                                                        // relationship's type IDs. The INSERT target has no
                                                        // database prefix, so it resolves in the database
                                                        // that holds the procedure. C1 is closed and
                                                        // deallocated at the end, so a later block can
                                                        // declare C1 again.
                                                        manageRelationsQuery = manageRelationsQuery + @" INSERT INTO ALOM_ASSOENTITYFACET
                                                    (ASSOCIATIONID, ENTITYID, ENTITYTYPEID, FACETID, FACETTYPEID, PARENTID, RELATIONSHIPTYPEID)
                                                    VALUES ( @CNT, @" + ODSPrimaryKeyVariable + ", " + relationshipTypeNav.SelectSingleNode("CONTAINERTYPEID").InnerXml + ", @" + MOMPrimaryKeyVariable + ", " + relationshipTypeNav.SelectSingleNode("CONTAINSTYPEID").InnerXml + @", 0, " + relationshipTypeNav.SelectSingleNode("RELATIONSHIPTYPEID").InnerXml + @")  FETCH NEXT FROM C1 INTO @" + ODSPrimaryKeyVariable + ", @" + MOMPrimaryKeyVariable + @" END CLOSE C1 DEALLOCATE C1";

                                                    }

                                                }

                                            }
                                        }
                                        else if (containerTypeName.Equals("FACET", StringComparison.CurrentCultureIgnoreCase) && containsTypeName.Equals("FACET", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            //The assembly table is joined on the side whose type is the type of the MOM object.
                                            if (!foundFacetFacetOnContainerID && containerTypeID.Equals(MOMTypeName))
                                            {
                                                MOMRelatedObjectSourceFieldsForODSNames = MOMRelatedObjectSourceFieldsForODSNames + " LEFT OUTER JOIN " + MOMDatabaseName + ".DBO.ALOM_ASSEMBLY MOMAssemblies ON MOMAssemblies.CONTAINERID = MOMObjectType." + MOMPrimaryKeyName;
                                                foundFacetFacetOnContainerID = true;
                                                isInitialized = true;
                                            }

                                            else if (!foundFacetFacetOnContainsID && containsTypeID.Equals(MOMTypeName))
                                            {
                                                MOMRelatedObjectSourceFieldsForODSNames = MOMRelatedObjectSourceFieldsForODSNames + " LEFT OUTER JOIN " + MOMDatabaseName + ".DBO.ALOM_ASSEMBLY MOMAssemblies ON MOMAssemblies.CONTAINSID = MOMObjectType." + MOMPrimaryKeyName;
                                                foundFacetFacetOnContainsID = true;
                                                isInitialized = true;
                                            }

                                            // Once the contains-side join has been added, this
                                            // flag stays true, so this branch is taken for that
                                            // relationship and for every later facet–facet
                                            // relationship.
                                            if (foundFacetFacetOnContainsID)
                                            {
                                                foundExportedODSPrimaryFieldNav = ODSObjectConfigurationNav.SelectSingleNode("MOMPrimaryKeyAsODSFields/Field[@MOMRelationshipName='" + relationship + "']");
                                                if (foundExportedODSPrimaryFieldNav != null)
                                                {
                                                    relationshipTypeNav = ODSRelationshipCollectionNav.SelectSingleNode("RELATIONSHIPTYPE[RELATIONSHIPNAME='" + foundExportedODSPrimaryFieldNav.GetAttribute("ODSRelationshipName", "") + "']");
                                                    if (relationshipTypeNav == null)
                                                    {
                                                        error = new OMError(OMErrorCodes.NoSchemaLoadedAtInitializationError, "The ODS relationship does not exist. Relationship name is " + foundExportedODSPrimaryFieldNav.GetAttribute("ODSRelationshipName", ""), OMErrorObjectType.QueryProcessor, "ODS", OMErrorType.Partial, null, ERRORMESSAGE + " MOM Object's Schema XML: " + MOMObjectTypeAndSchemaInfoXML);
                                                        return error;
                                                    }
                                                   
                                                    // The related ODS object is looked up by
                                                    // MOMObjectTypeName among RelatedMOMObjectsForODS,
                                                    // the same node set that holds this object's own
                                                    // configuration.
                                                    relatedODSObjectNav = MOMAndODSSpecificInfoNav.SelectSingleNode("ODSINFOXML/ODSOBJECTCONFIGURATION/RelatedMOMObjectsForODS/ODSObject[@MOMObjectTypeName='" + foundExportedODSPrimaryFieldNav.GetAttribute("MOMObjectTypeName", "") + "']");
                                                    if (relatedODSObjectNav != null)
                                                    {
                                                        ODSObjectTypePrimaryKey = relatedODSObjectNav.GetAttribute("ODSPrimaryKey", "");
                                                        MOMObjectPrimaryKey = MOMObjectTypeAndSchemaNav.SelectSingleNode("PRIMARYKEY").InnerXml;
                                                        ODSPrimaryKeyVariable = ODSObjectTypePrimaryKey + (++PrimaryKeyCounter);
                                                        MOMPrimaryKeyVariable = MOMObjectPrimaryKey + (++PrimaryKeyCounter);

                                                        manageRelationsQuery = manageRelationsQuery + " DECLARE @" + ODSPrimaryKeyVariable + " BIGINT, @" + MOMPrimaryKeyVariable + " BIGINT";
                                                        // This mirrors the entity–facet block, but numbers
                                                        // after MAX(ASSEMBLYID) in ALOM_ASSEMBLY and joins
                                                        // the target table on its own ODS key.
                                                        manageRelationsQuery = manageRelationsQuery + @" SET @CNT = 0
                                                SELECT @CNT = (SELECT MAX(ASSEMBLYID) FROM " + ODSDatabaseName + @".DBO.ALOM_ASSEMBLY)
                                                IF (@CNT IS NULL) SET @CNT = 91000000000
                                                DECLARE C1 CURSOR FOR 
                                                SELECT DISTINCT " + ODSObjectTypePrimaryKey + ", " + MOMObjectPrimaryKey + " FROM " + ODSDatabaseName + ".DBO." + relatedODSObjectNav.GetAttribute("ODSObjectTypeTableName", "") + " AS TargetObjectType INNER JOIN " + ODSDatabaseName + ".DBO." + ODSObjectConfigurationNav.GetAttribute("ODSObjectTypeTableName", "") + " ODSObjectType " +
                                                                " ON ODSObjectType." + foundExportedODSPrimaryFieldNav.InnerXml + " = TargetObjectType." + ODSObjectTypePrimaryKey +
                                                              " OPEN C1 FETCH NEXT FROM C1 INTO @" + ODSPrimaryKeyVariable + ", @" + MOMPrimaryKeyVariable + " WHILE @@FETCH_STATUS = 0 BEGIN SELECT @CNT = @CNT + 1 ";
                                                        // Each row records a 'FACET' assembly, taking the
                                                        // relationship type name and ID from the ODS
                                                        // relationship.
                                                        manageRelationsQuery = manageRelationsQuery + @" INSERT INTO ALOM_ASSEMBLY
                                                (ASSEMBLYID, CONTAINERID, CONTAINERTYPEID, CONTAINSID, CONTAINSTYPEID, TYPE, RELATIONSHIPTYPE, RELATIONSHIPTYPEID)
                                                VALUES ( @CNT, @" + ODSPrimaryKeyVariable + ", " + relationshipTypeNav.SelectSingleNode("CONTAINERTYPEID").InnerXml + ", @" + MOMPrimaryKeyVariable + ", " + relationshipTypeNav.SelectSingleNode("CONTAINSTYPEID").InnerXml + @", 'FACET', '" + relationshipTypeNav.SelectSingleNode("RELATIONSHIPTYPE").InnerXml + @"', " + relationshipTypeNav.SelectSingleNode("RELATIONSHIPTYPEID").InnerXml + @")  FETCH NEXT FROM C1 INTO @" + ODSPrimaryKeyVariable + ", @" + MOMPrimaryKeyVariable + @" END CLOSE C1 DEALLOCATE C1";

                                                    }

                                                }

                                            }
                                        }

                                    }
                                }
                            }

                            // Relationship-type rows are joined only when at least one MOM
                            // relationship was found. "12, 15, " becomes "12,15" for the IN list.
                            if (!string.IsNullOrEmpty(MOMRelationshipTypesForIDsNames))
                            {
                                MOMRelationshipTypesForIDsNames = MOMRelationshipTypesForIDsNames.Replace(" ", "");
                                MOMRelationshipTypesForIDsNames = MOMRelationshipTypesForIDsNames.Remove(MOMRelationshipTypesForIDsNames.LastIndexOf(","));


                                // When both association tables are joined, a relationship-type row
                                // matches through either one. Otherwise it matches through
                                // whichever alias exists.
                                if (foundEntityFacet == true && isInitialized == true)
                                {
                                    MOMRelatedObjectSourceFieldsForODSNames = MOMRelatedObjectSourceFieldsForODSNames + " LEFT OUTER JOIN " + MOMDatabaseName + ".DBO.ALOM_RELATIONSHIPTYPES MOMRelationshipTypes ON " +
                                                " (MOMAssociations.RELATIONSHIPTYPEID = MOMRelationshipTypes.RELATIONSHIPTYPEID OR MOMAssemblies.RELATIONSHIPTYPEID = MOMRelationshipTypes.RELATIONSHIPTYPEID) AND MOMRelationshipTypes.RELATIONSHIPTYPEID IN (" +
                                                MOMRelationshipTypesForIDsNames + ")";
                                }
                                else if (foundEntityFacet)
                                {
                                    MOMRelatedObjectSourceFieldsForODSNames = MOMRelatedObjectSourceFieldsForODSNames + " LEFT OUTER JOIN " + MOMDatabaseName + ".DBO.ALOM_RELATIONSHIPTYPES MOMRelationshipTypes ON " +
                                    " MOMAssociations.RELATIONSHIPTYPEID = MOMRelationshipTypes.RELATIONSHIPTYPEID AND MOMRelationshipTypes.RELATIONSHIPTYPEID IN (" +
                                    MOMRelationshipTypesForIDsNames + ")";
                                }
                                else if (isInitialized)
                                {
                                    MOMRelatedObjectSourceFieldsForODSNames = MOMRelatedObjectSourceFieldsForODSNames + " LEFT OUTER JOIN " + MOMDatabaseName + ".DBO.ALOM_RELATIONSHIPTYPES MOMRelationshipTypes ON " +
                                    " MOMAssemblies.RELATIONSHIPTYPEID = MOMRelationshipTypes.RELATIONSHIPTYPEID AND MOMRelationshipTypes.RELATIONSHIPTYPEID IN (" +
                                    MOMRelationshipTypesForIDsNames + ")";
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    // Drops the trailing ", " of each list. If no column was added to a list,
                    // LastIndexOf gives -1 and Remove throws, which the catch reports as an error.
                    selectQuery = selectQuery.Remove(selectQuery.LastIndexOf(","));
                    insertQuery = insertQuery.Remove(insertQuery.LastIndexOf(","));
                    insertQuery = insertQuery + ")";
                    // Concatenating null in C# adds nothing, so an ENTITY procedure is simply
                    // "CREATE PROCEDURE [DBO].[name] AS  INSERT INTO db.DBO.table(cols) ( SELECT
                    // ... FROM db.DBO.table AS MOMObjectType)".
                    ODSDataPopulationStoredProcedure = "CREATE PROCEDURE [DBO].[" + dataPopulationStoredProcedureName + "] AS " + truncateQuery + insertQuery + " (" + selectQuery + fromClause + MOMRelatedObjectSourceFieldsForODSNames + MOMRelatedObjectFieldsForODSJoins + ")";
                    // The relations procedure is the DECLARE of @CNT followed by every cursor
                    // block built above, in order.
                    ODSManageRelationsStoredProcedure = "CREATE PROCEDURE [DBO].[" + manageRelationsStoredProcedureName + "] AS " + manageRelationsQuery;
                }

            }
            catch (Exception ex)
            {
                // Unexpected failures, such as a missing node or malformed XML, become a Complete
                // error that carries the exception.
                error = new OMError(OMErrorCodes.NoSchemaLoadedAtInitializationError, ex.Message, OMErrorObjectType.QueryProcessor, "ODS", OMErrorType.Complete, ex, ERRORMESSAGE);
            }
            // Null here means both procedure strings were assigned.
            return error;
        }

		#endregion
	}
}
