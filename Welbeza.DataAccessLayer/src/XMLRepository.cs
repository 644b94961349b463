/*
 * Stores each object's value of an XML field as a file on disk, not in the object tables. Save
 * creates any missing folders, then writes the file, and DeleteXML removes the files for a list of
 * object IDs. Both build the path through GetFilePath, which upper-cases the tenant, type and
 * field names, so names that differ only in case share a file. Each method returns null on success
 * and turns any exception into an OMError instead of throwing.
 */
using System;
using System.Globalization;
using System.IO;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// Where the values of XML fields are kept, outside the object tables.
    /// </summary>
    public interface IXMLRepository
    {
        OMError Save(string ObjectTypeName, ulong ObjectID, string FieldName, string FieldValue);

        OMError DeleteXML(string ObjectTypeName, string[] ObjectIDs, string FieldName);
    }

    /// <summary>
    /// Keeps each object's XML field values as files under the installation folder:
    /// XMLREPOSITORY/TENANT/OBJECTTYPE/FIELD/ID.xml.
    /// </summary>
    public class XMLRepository : IXMLRepository
    {
        private readonly string m_TenantName;

        public XMLRepository(string TenantName)
        {
            m_TenantName = TenantName;
        }

        public OMError Save(string ObjectTypeName, ulong ObjectID, string FieldName, string FieldValue)
        {
            try
            {
                string filePath = GetFilePath(ObjectTypeName, ObjectID, FieldName);
                // Creates every missing folder on the path and does nothing when the folder
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                // Overwrites any value saved before for the same object and field.
                File.WriteAllText(filePath, FieldValue);
                return null;
            }
            catch (Exception ExObj)
            {
                return new OMError(OMErrorCodes.EXCEPTION, "Exception in Save", OMErrorObjectType.DALAYER, ObjectTypeName, OMErrorType.EXCEPTION, ExObj);
            }
        }

        public OMError DeleteXML(string ObjectTypeName, string[] ObjectIDs, string FieldName)
        {
            try
            {
                // IDs arrive as text and are trimmed and parsed with the invariant culture, so "
                // 42 " maps to 42.xml. An ID that fails to parse ends the loop in the catch below,
                // and the files deleted before it stay deleted.
                foreach (string objectID in ObjectIDs)
                {
                    // An object whose value of the field was never saved has nothing to delete.
                    string filePath = GetFilePath(ObjectTypeName, ulong.Parse(objectID.Trim(), CultureInfo.InvariantCulture), FieldName);
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                return null;
            }
            catch (Exception ExObj)
            {
                return new OMError(OMErrorCodes.EXCEPTION, "Exception in DeleteXML", OMErrorObjectType.DALAYER, ObjectTypeName, OMErrorType.EXCEPTION, ExObj);
            }
        }

        /// <summary>
        /// Builds the path from the tenant, type, field and ID. For tenant "demo", type "Book",
        /// field "Notes" and ID 7 it gives
        /// &lt;installation&gt;/XMLREPOSITORY/DEMO/BOOK/NOTES/7.xml.
        /// </summary>
        private string GetFilePath(string ObjectTypeName, ulong ObjectID, string FieldName)
        {
            return Path.Combine(ALCommon.GetInstallationDir(), "XMLREPOSITORY", m_TenantName.ToUpperInvariant(),
                ObjectTypeName.ToUpperInvariant(), FieldName.ToUpperInvariant(), ObjectID.ToString(CultureInfo.InvariantCulture) + ".xml");
        }
    }
}
