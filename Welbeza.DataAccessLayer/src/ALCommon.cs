using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Welbeza
{
    /// <summary>
    /// Helpers shared by the layers: where the installation and the tenant files are, reading the
    /// values written in them, dates in their XML form and tagged values in a string.
    /// </summary>
    public static class ALCommon
    {
        /// <summary>
        /// The running program's folder, ending in a separator.
        /// </summary>
        public static string GetInstallationDir()
        {
            string directory = AppContext.BaseDirectory;
            if (!directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                directory += Path.DirectorySeparatorChar;
            }
            return directory;
        }

        /// <summary>
        /// The tenant file: Tenants/TENANTNAME.xml under the installation folder. It holds
        /// CONFIGURATION/DATABASE/CONNECTIONSTRING and CONNECTIONSTRINGFORSP, and may hold
        /// CONFIGURATION/FULLTEXTSEARCH/NOISEWORDS.
        /// </summary>
        public static string GetTenantXMLPath(string TenantName)
        {
            return Path.Combine(GetInstallationDir(), "Tenants", TenantName.ToUpperInvariant() + ".xml");
        }

        /// <summary>
        /// Reads a value written in a tenant file: the Base64 form of its UTF-8 text.
        /// </summary>
        public static string Decrypt(string EncryptedValue)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(EncryptedValue.Trim()));
        }

        /// <summary>
        /// A date in its XML form: YEAR, MONTH and DAY, with HOUR, MINUTE and SECOND when given.
        /// </summary>
        public static DateTime XmlToDateTime(XmlNode DateNode)
        {
            return new DateTime(DatePart(DateNode, "YEAR"), DatePart(DateNode, "MONTH"), DatePart(DateNode, "DAY"),
                DatePart(DateNode, "HOUR"), DatePart(DateNode, "MINUTE"), DatePart(DateNode, "SECOND"));
        }

        private static int DatePart(XmlNode DateNode, string PartName)
        {
            XmlNode partNode = DateNode.SelectSingleNode(PartName);
            return partNode == null ? 0 : int.Parse(partNode.InnerText.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text between the first StartTag and the EndTag after it; null when either is missing.
        /// </summary>
        public static string GetInnerValue(ref string Source, string StartTag, string EndTag)
        {
            int start = Source.IndexOf(StartTag, StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }
            start += StartTag.Length;
            int end = Source.IndexOf(EndTag, start, StringComparison.Ordinal);
            return end < 0 ? null : Source.Substring(start, end - start);
        }
    }
}
