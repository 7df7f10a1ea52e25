/*
 * Checks the files extracted from the startup archive and records where they are. init needs a
 * template document, choosing template.docx over template.doc, plus data.csv and
 * ocRequestInfo.xml. It returns false as soon as one of these is missing or the XML cannot be
 * loaded. The image folder is optional.
 */
using System;
using System.IO;
using NetOffice.WordApi;

namespace OfficeConnectorClient
{
    public class OCRequest
    {
        private OCAddin addin;

        public string documentTemplateFileName {get; private set;}
        /// <summary>
        /// Records the template's format: 2007 for docx and 2003 for doc.
        /// </summary>
        public int documentTemplateFileVersion {get; private set;}
        private const int DOC_TEMPLATE_VERSION_2007 = 2007;
        private const int DOC_TEMPLATE_VERSION_2003 = 2003;

        public string dataSourceFileName {get; private set;}

        public OCRequestInfo requestInfo {get; private set;}

        public string imageDataPath { get; private set; }

        public OCRequest(OCAddin addin)
        {
            this.addin = addin;
        }

        public bool init()
        {
            // look for template
            if (!File.Exists(addin.fileManager.getTmpPath() + "template.docx"))
            {
                if (!File.Exists(addin.fileManager.getTmpPath() + "template.doc"))
                {
                    addin.debugStr("Archive without template document (doc or docx)");
                    return false;
                }
                else
                {
                    documentTemplateFileName = addin.fileManager.getTmpPath() + "template.doc";
                    documentTemplateFileVersion = DOC_TEMPLATE_VERSION_2003;
                }
            }
            else
            {
                documentTemplateFileName = addin.fileManager.getTmpPath() + "template.docx";
                documentTemplateFileVersion = DOC_TEMPLATE_VERSION_2007;
            }

            if (!File.Exists(addin.fileManager.getTmpPath() + "data.csv"))
            {
                addin.debugStr("Archive without data document (csv)");
                return false;
            }
            else
            {

                dataSourceFileName = addin.fileManager.getTmpPath() + "data.csv";
            }

            if (!File.Exists(addin.fileManager.getTmpPath() + "ocRequestInfo.xml"))
            {
                // A missing request info file returns false without writing a log entry, unlike
                // the other missing files.
                return false;
            }
            else
            {

                try
                {
                    addin.debugStr("parsing OCRequest");
                    // Parse errors are logged and turned into a false result, so callers never see
                    // an exception from here.
                    requestInfo = OCRequestInfo.LoadFromXMLFile(addin.fileManager.getTmpPath() + "ocRequestInfo.xml");
                }
                catch (Exception e)
                {
                    addin.debugStr("XML error: " + e.Message);
                    return false;
                }
            }

            // When the image folder exists, imageDataPath ends in a separator so
            // convertFieldToInlinePicture can append file names to it; otherwise it stays null and
            // image fields are removed during a preview.
            if (Directory.Exists(addin.fileManager.getTmpPath() + "image"))
            {
                imageDataPath = addin.fileManager.getTmpPath() + "image" + Path.DirectorySeparatorChar;
            }
            else
            {
                imageDataPath = null;
            }
            addin.debugStr("Parse done");
            return true;
        }

    }

}
