/*
 * Parses a block of fieldDefinition elements into a lookup keyed by field name, then answers
 * existence and lookup queries against it. ReadXml must run before add or the getters, because it
 * creates the dictionary; the type can only be read from XML, not written.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace OfficeConnectorClient.types
{
    public class OCFieldDefinitions : IXmlSerializable
    {
        private Dictionary<string, OCFieldDefinition> fieldDefinitions;

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Walks a subtree reader so the loop stops at this element's end, deserializing each
        /// fieldDefinition child; a repeated name makes add throw. ReadEndElement then moves the
        /// outer reader past the closing tag so the surrounding deserializer can continue.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            System.Xml.XmlReader definitionsReader = reader.ReadSubtree();
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(OCFieldDefinition));
            this.fieldDefinitions = new Dictionary<string, OCFieldDefinition>();

            while (definitionsReader.ReadToFollowing("fieldDefinition"))
            {
                OCFieldDefinition currentDefinition;
                System.Xml.XmlReader currentDefinitionReader = definitionsReader.ReadSubtree();
                currentDefinition = (OCFieldDefinition)serializer.Deserialize(currentDefinitionReader);
                this.add(currentDefinition);
            }
            //advance the reader
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            throw new System.NotSupportedException();
        }
        #endregion

        public void add(OCFieldDefinition definition)
        {
            this.fieldDefinitions.Add(definition.name, definition);
        }

        public bool definitionExists(string definitionName)
        {
            return (this.fieldDefinitions.ContainsKey(definitionName));
        }
        /// <summary>
        /// Returns null rather than throwing when the name is unknown.
        /// </summary>
        public OCFieldDefinition getDefinition(string definitionName)
        {
            if (this.definitionExists(definitionName))
            {
                return this.fieldDefinitions[definitionName];
            }
            return null;
        }
    }
}
