/*
 * Holds the add-in's settings, which load reads with XmlSerializer from debugConfig.xml in the
 * file manager's temp path, or builds from defaults when that file is absent. The public fields
 * are the serialized settings, and the private addin reference is attached after loading in both
 * cases.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace OfficeConnectorClient
{
    public class OCConfig
    {
        private OCAddin addin;

        /// <summary>
        /// This default stays when the XML omits the element, since the serializer only overwrites
        /// elements it finds.
        /// </summary>
        public string startupTemplateFileName = "ocDocxTemplate.ocv2";
        public bool keepTemporaryFiles;
        public bool createDebugLogFile;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the instance during
        /// Deserialize.
        /// </summary>
        public OCConfig()
        {

        }

        public static OCConfig load(OCAddin addin)
        {
            OCConfig loadedConfig;
            if (File.Exists(addin.fileManager.getBaseTmpPath() + "debugConfig.xml"))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(OCConfig));
                xmlSerializer.UnknownNode += serializer_UnknownNode;

                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // The reader rejects any DTD and resolves no external entities or schemas.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;

                using (FileStream fs = new FileStream(addin.fileManager.getBaseTmpPath() + "debugConfig.xml", FileMode.Open))
                using (XmlReader reader = XmlReader.Create(fs, readerSettings))
                {
                    // A malformed document makes Deserialize throw InvalidOperationException,
                    // which propagates out of load and the add-in constructor.
                    loadedConfig = (OCConfig)xmlSerializer.Deserialize(reader);
                }

                addin.debugStr("Addin config loaded");
            }
            else
            {
                addin.debugStr("Addin config not found, using defaults");
                loadedConfig = new OCConfig();
            }
            // addin is private and not serialized, so it is set here for both branches.
            loadedConfig.setAddin(addin);

            return loadedConfig;
        }

        public void setAddin(OCAddin addin)
        {
            this.addin = addin;
        }

        static void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
            // Unrecognized nodes are printed by name and otherwise ignored.
            Console.WriteLine(e.Name);
        }

        public string getStartupTemplateFileName()
        {
            return this.startupTemplateFileName;
        }

        public bool getKeepTemporaryFiles()
        {
            return this.keepTemporaryFiles;
        }
    }
}
