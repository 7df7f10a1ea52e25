using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace OfficeConnectorClient.types
{
    /// <summary>
    /// Keeps the XML inside its element as it was read, e.g. the ribbon that the server sends
    /// </summary>
    public class OCSubXML : IXmlSerializable
    {
        private string contents;

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            this.contents = reader.ReadInnerXml();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            throw new System.NotSupportedException();
        }
        #endregion

        public override string ToString()
        {
            return contents;
        }
    }
}
