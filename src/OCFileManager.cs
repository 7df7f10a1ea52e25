/*
 * Creates and removes one scratch directory per session under the system temp folder. getTmpPath
 * creates it on first call and returns the same path afterwards, so every caller shares one
 * directory. cleanup deletes it with its contents unless the configuration asks to keep temporary
 * files.
 */
using System;
using System.IO;

namespace OfficeConnectorClient
{
    public class OCFileManager
    {
        private OCAddin addin;
        /// <summary>
        /// Null until the first getTmpPath call; after that it is a path ending in a directory
        /// separator, so callers append file names to it directly.
        /// </summary>
        private string tmpPath;

        public OCFileManager(OCAddin addin)
        {
            this.addin = addin;
            this.tmpPath = null;
        }

        public string getTmpPath()
        {
            if (this.tmpPath == null) { createTmpPath(); }
            return this.tmpPath;
        }

        public string getBaseTmpPath()
        {
            return (Path.GetTempPath());
        }

        private void createTmpPath()
        {
            int counter = 1;
            string basepath = getBaseTmpPath();
            // Tries OC_1, OC_2 and so on, and stops at the first name that does not exist yet;
            // with OC_1 and OC_2 already present the result is OC_3.
            while (this.tmpPath == null || Directory.Exists(this.tmpPath))
            {
                this.tmpPath = basepath + "OC_" + counter + Path.DirectorySeparatorChar;
                counter++;
            }
            Directory.CreateDirectory(this.tmpPath);
        }

        public void cleanup()
        {
            if (this.tmpPath == null)
            {
                return;
            }
            if (!this.addin.config.getKeepTemporaryFiles())
            {
                try
                {
                    Directory.Delete(this.tmpPath, true);
                }
                catch (Exception exc)
                {
                    this.addin.debugStr("Cannot remove Directory " + this.tmpPath + ": " + exc.Message);
                }
                this.addin.debugStr("Removed temporary directory : " + this.getTmpPath());
            }
            else
            {
                this.addin.debugStr("Keeping directory : " + this.getTmpPath());
            }
        }
    }
}
