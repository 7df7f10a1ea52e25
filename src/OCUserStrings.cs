/*
 * Holds the texts shown to the user, read from the userStrings element of the request info through
 * XmlSerializer. The constructor fills in English defaults. Because XmlSerializer runs the
 * constructor before assigning elements, any string missing from the XML keeps its default.
 */
using System.Xml.Serialization;

namespace OfficeConnectorClient
{
    [XmlRoot("userStrings")]
    public class OCUserStrings
    {
        /// <summary>
        /// Shown by checkActiveIsTemplateDocument when a field insert is started from a document
        /// other than the template.
        /// </summary>
        public string canOnlyAddFieldsToTemplateDocument;
        /// <summary>
        /// Shown by checkActiveIsTemplateDocument when a preview is started from a document other
        /// than the template.
        /// </summary>
        public string canOnlyExecuteMergeFromTemplateDocument;

        public string uploadTemplate;
        public string userNameLabel;
        public string passwordLabel;
        public string uploadStatusLabel;
        public string uploadSaveButtonCaption;
        public string uploadCancelButtonCaption;

        public string uploadStatusStandby;
        public string uploadStatusProgressing;

        public string templateFileNamePrefix;

        public string errorCannotMergeDocumentAnErrorHasOccurred;
        public string errorCannotUploadTheDocumentTheFileIsTooLarge;
        public string uploadPreparingDocument;
        public string uploadCompleted;
        public string errorUploadFailedBecause;
        public string errorUploadFailedTryAgain;

        public OCUserStrings()
        {
            this.canOnlyAddFieldsToTemplateDocument = "You can only add fields to the template document";
            this.canOnlyExecuteMergeFromTemplateDocument = "You can only create a preview from the template document";
            this.uploadTemplate = "Upload template document";
            this.userNameLabel = "Username:";
            this.passwordLabel = "Password:";
            this.uploadStatusLabel = "Status:";
            this.uploadSaveButtonCaption = "Upload";
            this.uploadCancelButtonCaption = "Cancel";
            this.uploadStatusStandby = "Standby";
            // Contains a {0} placeholder for a number, so any replacement text must keep the
            // placeholder.
            this.uploadStatusProgressing = "Uploading: {0}%";
            this.errorCannotMergeDocumentAnErrorHasOccurred = "Cannot create a preview. An error has occurred while generating the preview";
            this.templateFileNamePrefix = "Template";
            this.uploadPreparingDocument = "Preparing document...";
            // OCUploader passes maxUploadSizeMb to String.Format for {0}, so a limit of 5 reads
            // "bigger than 5 mb".
            this.errorCannotUploadTheDocumentTheFileIsTooLarge = "Cannot upload the document. The size is bigger than {0} mb";
            this.uploadCompleted = "Upload complete";
            // OCUploader appends the server's error text after this prefix, which is why it ends
            // in a line break.
            this.errorUploadFailedBecause = "Upload failed: \n";
            this.errorUploadFailedTryAgain = "Upload failed. Please try again \n";
        }
    }
}
