/*
 * Sends the edited template to the server named in the request info. initUpload either shows the
 * authentication form, whose submit calls back into callbackAuthFormSubmitted, or uploads at once.
 * uploadTemplateDocument builds an OCResponse, has OCOfficeHandler save the upload copy, checks
 * its size and posts the values asynchronously. The completion handler reads the server reply,
 * reports it to the user, and either closes or resets the form. One WebClient is kept across calls
 * and released when an upload completes, and closing the form cancels a pending upload.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace OfficeConnectorClient
{
    public class OCUploader
    {
        private OCAddin addin;
        public OCAuthForm authForm;
        public OCResponse response;

        public WebClient client;

        public OCUploader(OCAddin addin)
        {
            this.addin = addin;
        }

        public void initUpload()
        {
            if (this.addin.request.requestInfo.getNeedAuthDialog())
            {
                initAuthForm();
                return;
            }
            uploadTemplateDocument();
        }

        public void initAuthForm()
        {
            // The form is created once and reused; later calls only reset it.
            if (authForm == null)
            {
                authForm = new OCAuthForm();
                authForm.addin = this.addin;
                authForm.setUserInfo(this.addin.request.requestInfo.authDialogUserName);
            }
            authForm.resetForm();
        }

        public void formClosed()
        {
            if (client != null)
            {
                // Cancelling ends the upload with Cancelled set, and the completion handler then
                // treats the reply as empty.
                client.CancelAsync();
            }
            this.authForm = null;
        }

        public void callbackAuthFormSubmitted()
        {
            uploadTemplateDocument();
        }

        public void uploadTemplateDocument()
        {
            // When preparation fails, for example because the file is over the size limit, the
            // form is closed and nothing is sent.
            if (!generateResponse())
            {
                if (authForm != null)
                {
                    authForm.closeForm();
                }
                return;
            }
            if (client == null)
            {
                client = new WebClient();
            }
            Uri uri = this.addin.request.requestInfo.getUploadURI();
            if (authForm != null)
            {
                authForm.setStatusLabel(addin.request.requestInfo.userStrings.uploadPreparingDocument);
            }
            // The call returns at once; progress and completion arrive later through the handlers
            // attached below.
            client.UploadValuesAsync(uri, this.response.getResponseAsNameValueCollection());
            client.UploadProgressChanged += new UploadProgressChangedEventHandler(ClientUploadProgressChanged);
            client.UploadValuesCompleted += new UploadValuesCompletedEventHandler(ClientUploadProgressCompleted);
        }

        private bool generateResponse()
        {
            response = new OCResponse(addin);
            if (this.addin.request.requestInfo.getNeedAuthDialog())
            {
                // When an auth dialog is required, authForm must already exist, because the user
                // name and password are read from it.
                response.addUsername(authForm.getUserName());
                response.addPassword(authForm.getPassword());
                authForm.setStatusLabel(addin.request.requestInfo.userStrings.uploadPreparingDocument);
            }


            // The save must come before the size check, because the size is taken from the newly
            // written upload copy.
            this.addin.officeHandler.prepareDocumentForUpload();
            var uploadDocumentFile = new FileInfo(this.addin.officeHandler.getUploadTemplateDocumentFileName());
            // The limit uses decimal megabytes: a maxUploadSizeMb of 5 allows files of up to
            // 5,000,000 bytes.
            if (uploadDocumentFile.Length > (this.addin.request.requestInfo.maxUploadSizeMb * 1000 * 1000))
            {
                System.Windows.Forms.MessageBox.Show(String.Format(this.addin.request.requestInfo.userStrings.errorCannotUploadTheDocumentTheFileIsTooLarge, this.addin.request.requestInfo.maxUploadSizeMb), "Office connector", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }

            if (this.addin.request.requestInfo.getRequireUsedFields())
            {
                response.addUsedFields(this.addin.officeHandler.getActiveMergeFieldNames());
            }
            response.addDocumentTemplate(this.addin.officeHandler.getUploadTemplateDocumentFileName());
            return true;
        }

        public void ClientUploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            if (authForm != null)
            {
                authForm.setUploadProgress(e.ProgressPercentage);
            }
        }

        public void ClientUploadProgressCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            // An error or a cancellation produces an empty reply, which falls through to the
            // generic failure branch below.
            Byte[] result = e.Error == null && !e.Cancelled ? e.Result : new Byte[0]; // Answer from server
            string resultString = System.Text.Encoding.UTF8.GetString(result);
            this.addin.debugStr("Reply: " + resultString);
            // Releasing the client here makes the next upload create a new one.
            client.Dispose();
            client = null;
            // A reply counts as success only when it starts with ok.
            if (resultString.IndexOf("ok") == 0)
            {
                System.Windows.Forms.MessageBox.Show(addin.request.requestInfo.userStrings.uploadCompleted, "Office connector", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                if (this.addin.request.requestInfo.getNeedAuthDialog() && authForm != null)
                {
                    authForm.closeForm();
                }
            }
            else if (resultString.IndexOf("error") == 0) 
            {
                // Everything after the first six characters is shown, so a reply of error:disk
                // full displays disk full.
                System.Windows.Forms.MessageBox.Show(this.addin.request.requestInfo.userStrings.errorUploadFailedBecause + resultString.Substring(6), "Office connector", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                if (this.addin.request.requestInfo.getNeedAuthDialog() && authForm != null)
                {
                    // The form is reset rather than closed, so the user can try again.
                    authForm.resetForm();
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(addin.request.requestInfo.userStrings.errorUploadFailedTryAgain, "Office connector", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                if (this.addin.request.requestInfo.getNeedAuthDialog() && authForm != null)
                {
                    authForm.resetForm();
                }
            }
        }
    }
}
