/*
 * Detects and unpacks the startup archive that begins a session. isTemplateFilePresent looks for
 * the archive directly in the system temp folder. parseTemplateInputFile extracts it into the
 * session directory from OCFileManager, builds an OCRequest from the extracted files, and then
 * deletes the archive unless temporary files are kept.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace OfficeConnectorClient
{
    public class OCInputParser
    {
        private OCAddin addin;
        private OCRequest parsedRequest;

        public static bool isTemplateFilePresent(OCAddin addin)
        {
            if (!File.Exists(addin.fileManager.getBaseTmpPath() + addin.config.getStartupTemplateFileName()))
            {
                return false;
            }
            addin.debugStr("Template detected. starting plugin");
            return true;           
        }

        public OCInputParser(OCAddin addin)
        {
            this.addin = addin;
        }

        public bool parseTemplateInputFile()
        {
            this.addin.debugStr("Parsing template");

            string zipFilePath = this.addin.fileManager.getBaseTmpPath() + this.addin.config.getStartupTemplateFileName();
            try
            {
                //extract files
                ZipArchive zipArchive = ZipFile.Open(zipFilePath, ZipArchiveMode.Read);
                // The session directory is newly created, so the extracted files cannot collide
                // with files left over from earlier runs.
                zipArchive.ExtractToDirectory(this.addin.fileManager.getTmpPath());
                zipArchive.Dispose();
                this.addin.debugStr("Template extracted");
            }
            catch (Exception e)
            {
                this.addin.debugStr("Could not open Zipfile " + zipFilePath + " Exception: " + e.Message);
                return (false);
            }
            // When the request cannot be built, the method returns before the deletion below, so
            // the archive stays in place.
            if (!createOCRequest()) { return false; }

            //remove file
          
            if (!this.addin.config.getKeepTemporaryFiles())
            {
                this.addin.debugStr("Removing startup file");
                try
                {
                    File.Delete(zipFilePath);
                }
                catch (Exception e)
                {
                    this.addin.debugStr(e.Message);
                }
            }
            this.addin.debugStr("Request created");
            return true;
        }

        private bool createOCRequest()
        {
            // The request is stored even when init fails, so getParsedRequest can return a partly
            // filled request after a failed parse.
            parsedRequest = new OCRequest(this.addin);            
            return parsedRequest.init();
        }

        public OCRequest getParsedRequest()
        {
            return (this.parsedRequest);
        }

    }
}
