/*
 * Word COM add-in whose constructor builds the file manager and config, then looks for a template
 * input file. If that file parses, it creates the request, menu and uploader and sets showAddin.
 * Word then asks GetCustomUI for ribbon XML, which is empty unless showAddin is set, and after
 * startup the office handler prepares the template. Ribbon callbacks forward to the office handler
 * and uploader, and disconnection hands cleanup to the file manager.
 */
using System;
using System.Runtime.InteropServices;
using NetOffice.Tools;

using Word = NetOffice.WordApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

using MSO = NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;

namespace OfficeConnectorClient
{
    [COMAddin("OfficeConnectorClient", "User interface for the OfficeConnector",3)]
    [ProgId("OfficeConnectorClient.OCAddin")]
    [Guid("B9CD1254-4146-4363-A3BF-89EB5397E409")]
    [RegistryLocation(RegistrySaveLocation.LocalMachine)]
    public class OCAddin : NetOffice.WordApi.Tools.COMAddin, NetOffice.OfficeApi.IRibbonExtensibility
    {
        /// <summary>
        /// Created only when the template input file parses; GetCustomUI reads it only in that
        /// case.
        /// </summary>
        private OCMenuHandler menu;

        public OCFileManager fileManager { get; private set; }
        public OCConfig config { get; private set; }
        public OCRequest request { get; private set; }

        /// <summary>
        /// Assigned in Addin_OnStartupComplete when showAddin is true and null otherwise; the field
        /// and merge callbacks dereference it.
        /// </summary>
        public OCOfficeHandler officeHandler { get; private set; }
        public OCUploader uploader { get; private set; }

        public string addinMajorVersion = "2";

        /// <summary>
        /// Becomes true only when prepareActions reaches its end, and gates both the ribbon XML and
        /// template preparation.
        /// </summary>
        private bool showAddin = false;

        public OCAddin()
            : base()
        {
            this.OnStartupComplete += Addin_OnStartupComplete;
            this.OnDisconnection += Addin_OnDisconnection;

            // fileManager must exist before OCConfig.load, which reads its temp path; while load
            // runs, config is still null, so its debugStr calls write nothing.
            fileManager = new OCFileManager(this);
            config = OCConfig.load(this);

            prepareActions();
        }

        public Word.Application getApplication()
        {
            return this.Application;
        }

        private void prepareActions()
        {
            // Without a template file, or when parsing fails, the method returns early, leaving
            // request, menu and uploader null and showAddin false.
            if (!OCInputParser.isTemplateFilePresent(this))
                return;

            OCInputParser inputParser = new OCInputParser(this);

            if (!inputParser.parseTemplateInputFile())
                return;

            request = inputParser.getParsedRequest();
            menu = new OCMenuHandler(this);
            uploader = new OCUploader(this);
            showAddin = true;
        }


        /// <summary>
        /// prepare the template document that the user edits with the connector's functions
        /// </summary>
        private void Addin_OnStartupComplete(ref Array custom)
        {
            if (showAddin)
            {
                officeHandler = new OCOfficeHandler(this);
                officeHandler.prepareTemplate();
            }
        }

        private void Addin_OnDisconnection(NetOffice.Tools.ext_DisconnectMode RemoveMode, ref Array custom)
        {
            fileManager.cleanup();
        }

        #region Ribbon Callbacks

        public void OfficeConnecter_AddField(NetOffice.OfficeApi.IRibbonControl control)
        {
            // The clicked control's Tag names the merge field to insert.
            officeHandler.insertMergeField(control.Tag);
        }

        public void OfficeConnecter_GenerateMergeDocument(NetOffice.OfficeApi.IRibbonControl control)
        {
            officeHandler.runClientMerge();
        }

        public void OfficeConnecter_UploadTemplateDocument(NetOffice.OfficeApi.IRibbonControl control)
        {
            uploader.initUpload();
        }
        #endregion


        public override string GetCustomUI(string RibbonID)
        {
            // An empty string gives Word no custom ribbon for this add-in.
            if (showAddin)
                return menu.getRibbonXML();
            else
                return "";
        }


        #region Error/Debugging

        /// <summary>
        /// Called on internal COM AddIn errors
        /// </summary>
        protected override void OnError(NetOffice.Tools.ErrorMethodKind methodKind, Exception exception)
        {
            System.Windows.Forms.MessageBox.Show("An error occurend in " + methodKind.ToString(), "OfficeConnectorClient");
        }

        /// <summary>
        /// register error handler
        /// </summary>
        [RegisterErrorHandler]
        public static void RegisterErrorHandler(RegisterErrorMethodKind methodKind, Exception exception)
        {
            System.Windows.Forms.MessageBox.Show("An error occurend in " + methodKind.ToString(), "OfficeConnectorClient");
        }
        #endregion

        #region Debug

        public void debugStr(string message)
        {
            // The null checks matter because debugStr can run during construction, before config
            // is assigned.
            if (config != null && fileManager != null && config.createDebugLogFile)
            {
                string path = fileManager.getBaseTmpPath() + "OCDebugLog.txt";
                System.IO.StreamWriter sw;
                if (System.IO.File.Exists(path))
                    sw = System.IO.File.AppendText(path);
                else
                    sw = System.IO.File.CreateText(path);


                sw.WriteLine(message);
                // The writer is closed after each message, so every call reopens the log file in
                // the temp path.
                sw.Close();
            }
        }

        #endregion
    }
}
