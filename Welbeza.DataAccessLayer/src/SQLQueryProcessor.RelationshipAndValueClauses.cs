using System;
using System.Text;
using System.Xml;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// QueryProcessor class - helps in building queries for ALOM objects 
    /// based on the Criterions added in the AddClause method.
    /// </summary>
    public partial class SQLQueryProcessor : QueryProcessor
    {
        /// <summary>
        /// Reads the "RELATIONSHIPTYPE" field inside "ALOM_RELATIONSHIPTYPES"
        /// Table for the RELATIONSHIPNAME value passed as parameter
        /// </summary>
        /// <param name="RelationShipName">RELATIONSHIPNAME to search</param>
        /// <param name="RootNode">Root Node of the XmlDocument
        /// Returned the RELATIONSHIPTYPE field </param>
        /// <returns>Null, if everything is fine or <br></br> If RELATIONSHIPNAME value is not found in 
        /// ALOM_RELATIONSHIPTYPES TABLE, then returns a RELATIONSHIP NOT FOUND Error Object</returns>
        public OMError ReadByRelationShipNameEx(string RelationShipName, ref XmlNode RootNode)
        {
            OMError objOMError = null, objLocalError = null;
            string strRelationshipType = null;
            XmlDocument doc = null;
            try
            {
                //Add the clause
                objOMError = AddClause("RELATIONSHIPNAME", OMFieldDataType.DbString, OMOperator.EqualTo, RelationShipName, OMConjunction.Or);

                if (objOMError != null)
                    return objOMError;
                //read the RELATIONSHIPTYPE field in ALOM_RELATIONSHIPTYPES for the RELATIONSHIPNAME passed as input parameter
                try
                {
                    objOMError = ReadRecord("RELATIONSHIPTYPE", "ALOM_RELATIONSHIPTYPES", null, ref strRelationshipType);

                    if (objOMError != null)
                        return objOMError;
                }
                catch
                {
                    // A failed read is reported with its exception below, not as a missing name.
                    throw;
                }
                finally
                {
                    if (DataReaderObj != null && DataReaderObj.IsClosed == false)
                        DataReaderObj.Close();
                }
                if (objOMError != null || string.IsNullOrEmpty(strRelationshipType))
                {
                    //Relationship Name Not Found
                    objLocalError = new OMError(OMErrorCodes.RelationShipNameNotFound, "Relationship Name { " + RelationShipName + " } Not Found", OMErrorObjectType.Association, "Association",
                        objOMError != null ? objOMError.ErrorType : default(OMErrorType),
                        objOMError != null ? objOMError.ExceptionObject : null, null);
                    return objLocalError;
                }

                if (!string.IsNullOrEmpty(strRelationshipType))
                {
                    doc = new XmlDocument();
                    doc.LoadXml(strRelationshipType);
                    RootNode = doc.DocumentElement;
                }
                return objOMError;
            }
            catch (Exception e)
            {
                objOMError = new OMError(OMErrorCodes.PrivilegeCheckedException, e.Message, OMErrorObjectType.Exceptions, null, OMErrorType.SelfException, e, null);
                return objOMError;
            }
        }
        /// <summary>
        /// This function gets the string value after formatting it based on the
        /// database SQL language Syntax
        /// </summary>
        /// <param name="FieldValue">Value that needs formatting</param>
        /// <param name="Operator">SQL Operator to be used in the criterion</param>
        /// <returns>Formatted string value</returns>
        public override string GetStringValue(string FieldValue, string Operator)
        {
            StringBuilder strLocalBuilder = new StringBuilder();
            FieldValue = ReplaceEscapeCharacters(FieldValue, Operator);
            switch (Operator.ToUpper())
            {
                case "ENDSWITH":
                    strLocalBuilder.AppendFormat("N''%{0}''", FieldValue);
                    break;
                case "STARTSWITH":
                    strLocalBuilder.AppendFormat("N''{0}%''", FieldValue);
                    break;

                case "LIKE":
                case "CONTAINS":
                case "NOTLIKE":
                    strLocalBuilder.AppendFormat("N''%{0}%''", FieldValue);
                    break;
                case "EQUALTO":
                    strLocalBuilder.AppendFormat("N''{0}''", FieldValue);
                    break;
                case "IN":
                case "NOTIN":
                    strLocalBuilder.AppendFormat("{0}", FieldValue);
                    break;
                case "GREATERTHAN":
                case "LESSTHAN":
                case "GREATERTHANEQUALTO":
                case "LESSTHANEQUALTO":
                case "NOTEQUALTO":
                case "INRANGE":
                    strLocalBuilder.AppendFormat("N''{0}''", FieldValue);
                    break;
                case "IS":
                case "IS NOT":
                    strLocalBuilder.AppendFormat("{0}", FieldValue);
                    break;
                default:
                    break;
            }
            return strLocalBuilder.ToString();
        }

        /// <summary>
        /// Gets the case dependant SQL Clause based on the database
        /// object (PALM Element) passed as input parameter.
        /// </summary>
        /// <param name="FieldName">Name of the field for which case dependent clause needs to be attached</param>
        /// <param name="SearchOperator">SQL Expression operator to be used in the criterion</param>
        /// <param name="FieldValue">Value with which the field name is compared against</param>
        /// <param name="IsCaseSensitive">Flag indicating whether the SQL Clause should be 
        /// case sensitive or not</param>
        /// <returns>Constructed SQL Clause.</returns>
        public override StringBuilder GetCaseDependentClause(string FieldName, string SearchOperator, string FieldValue, string IsCaseSensitive)
        {
            StringBuilder strSQLClause = new StringBuilder();
            IsCaseSensitive = IsCaseSensitive.ToUpper();
            if (IsCaseSensitive.Equals("TRUE"))
            {
                strSQLClause.AppendFormat("{0} COLLATE SQL_Latin1_General_CP1_CS_AS {1} {2} ", FieldName, SearchOperator, FieldValue);
            }
            else
            {
                strSQLClause.AppendFormat("{0} {1} {2} ", FieldName, SearchOperator, FieldValue);
            }
            return strSQLClause;
        }
    }
}
