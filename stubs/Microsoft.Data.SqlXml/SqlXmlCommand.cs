// Replacement for SQLXML 4.0's Microsoft.Data.SqlXml.SqlXmlCommand, which is Windows-only and served
// by no registry. It holds only what this project calls: the constructor with a connection string,
// CommandText and ExecuteXmlReader. The work is handed on to System.Data.SqlClient.
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Xml;

namespace Microsoft.Data.SqlXml
{
    /// <summary>
    /// Runs a command whose result is XML and hands that XML back as a reader.
    /// </summary>
    public class SqlXmlCommand
    {
        private readonly string m_ConnectionString;

        /// <param name="ConnectionString">an OLE DB style connection string; its Provider key is dropped</param>
        public SqlXmlCommand(string ConnectionString)
        {
            var builder = new DbConnectionStringBuilder();
            builder.ConnectionString = ConnectionString;
            builder.Remove("Provider");
            m_ConnectionString = builder.ConnectionString;
        }

        public string CommandText { get; set; }

        /// <summary>
        /// Runs CommandText and returns the XML that came back, as a fragment reader over a copy
        /// held in memory, so that the connection is closed before the caller reads.
        /// </summary>
        public XmlReader ExecuteXmlReader()
        {
            var xml = new StringWriter();
            using (var connection = new SqlConnection(m_ConnectionString))
            using (var command = new SqlCommand(CommandText, connection))
            {
                connection.Open();
                using (XmlReader source = command.ExecuteXmlReader())
                using (XmlWriter copy = XmlWriter.Create(xml, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                {
                    source.Read();
                    while (!source.EOF)
                    {
                        copy.WriteNode(source, true);
                    }
                }
            }
            return XmlReader.Create(new StringReader(xml.ToString()), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment });
        }
    }
}
