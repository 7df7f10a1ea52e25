/*
 * Describes one connector request loaded from an XML file: template naming, upload target, auth
 * dialog settings, version limits, CSV column headers and nested sections that parse themselves.
 * LoadFromXMLFile is the entry point and must run first, so that the custom-read sections and the
 * default userStrings exist before the helper getters are called. The getters derive file names,
 * the upload URI and flags from the loaded values, and they treat missing flag elements as false.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace OfficeConnectorClient
{
    using types;

    [XmlRoot("OCRequestInfo")]
    public class OCRequestInfo
    {
        //template info
        public string templateTitle { get; set; }
        public string templateFileName { get; set; }
        /// <summary>
        /// Cuts at the last dot, so "report.v2.docx" gives "report.v2"; a name with no dot makes
        /// LastIndexOf return -1 and Substring throw.
        /// </summary>
        public string getTemplateFileNameWithoutExtension()
        {
            //we don't expect extensions other than .docx
            return this.templateFileName.Substring(0, this.templateFileName.LastIndexOf('.'));
        }
        /// <summary>
        /// Reads the prefix from userStrings, so it relies on LoadFromXMLFile having filled that
        /// section; prefix "tpl" with "report.docx" gives "tpl_report.docx".
        /// </summary>
        public string getTemplateFileNameToUse()
        {
            return userStrings.templateFileNamePrefix
                + "_"
                + this.getTemplateFileNameWithoutExtension()
                + ".docx";
        }
        public string getResultFileNameToUse()
        {
            return this.getTemplateFileNameWithoutExtension() + ".docx";
        }

        //post info
        public string uploadHost { get; set; }
        public int uploadPort { get; set; }
        public string uploadPath { get; set; }
        public OCXmlBool requireUsedFields { get; set; }
        public OCXmlBool needAuthDialog { get; set; }
        public string passHashAlgorithm { get; set; }
        public string supportContactString { get; set; }
        public int maxUploadSizeMb { get; set; }

        //authentication
        public string authDialogUserName { get; set; }
        public string authDialogCaption { get; set; }

        //update info
        public int minimumOCVersion { get; set; }
        public int latestOCVersion { get; set; }
        public string latestOCUpdateLocation { get; set; }
 
        
        //xml sections that are outputted somewhere else
        public OCSubXML ribbonUIContents { get; set; }
        public OCFieldDefinitions fieldDefinitions { get; set; }
        public OCRowExpansions rowExpansions { get; set; }
        public OCUserStrings userStrings { get; set; }

        //the CSV file column headers
        [XmlArrayItem("col")]
        public List<String> csvHeaderColumns { get; set; }

        public Uri getUploadURI()
        {
            string uriScheme = "http";
            if (this.uploadPort != 80)
            {
                uriScheme += "s";
            }
            string uploadUrl = uriScheme + "://";
            uploadUrl += uploadHost;
            if (this.uploadPort != 443 && this.uploadPort != 80)
            {
                uploadUrl += ":" + uploadPort.ToString();
            }
            uploadUrl += uploadPath;

            return new Uri(uploadUrl);
        }
        /// <summary>
        /// A missing element leaves the property null, which reads as false.
        /// </summary>
        public bool getRequireUsedFields()
        {
            if (requireUsedFields != null)
            {
                return requireUsedFields.toBool();
            }

            return false;
        }

        public bool getNeedAuthDialog()
        {
            if (needAuthDialog != null)
            {
                return needAuthDialog.toBool();
            }

            return false;
        }

        //static method to deserialize an XML file into an OCRequestInfo object
        public static OCRequestInfo LoadFromXMLFile(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(OCRequestInfo));
            serializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
            OCRequestInfo requestInfo;
            TextReader textReader = new StreamReader(fileName);
            requestInfo = (OCRequestInfo)serializer.Deserialize(textReader);

            if (requestInfo.userStrings == null) requestInfo.userStrings = new OCUserStrings();

            textReader.Close();

            return requestInfo;
        }

        private static void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {

        }
    }
}
