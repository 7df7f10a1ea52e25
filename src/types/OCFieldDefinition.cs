/*
 * Holds one field definition's name and format, filled by XML deserialization.
 */
using System.Xml.Serialization;

namespace OfficeConnectorClient.types
{
    [XmlRoot("fieldDefinition")]
    public class OCFieldDefinition
    {
        public string name{ get; set; }
        public string format { get; set; }
    }
}
