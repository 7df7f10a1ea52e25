/*
 * Reads an XML element's inner text as a boolean flag; it can be read from XML but not written.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace OfficeConnectorClient.types
{
    public class OCXmlBool : IXmlSerializable
    {
        private Boolean contents;

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Only the exact text "1" gives true; "true", " 1" or an empty element give false.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            this.contents = (reader.ReadInnerXml() == "1");
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            throw new System.NotSupportedException();
        }
        #endregion
        
        public bool toBool()
        {
            return contents;
        }
    }
}
