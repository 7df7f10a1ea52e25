/*
 * Builds a fixed-size sign-in dialog for the upload, with user name and password boxes, a status
 * line and a progress bar, and leaves the upload work itself to the add-in's uploader. The public
 * addin field must be set before the form is shown, because OnLoad, both button handlers and the
 * close handler read through it, and every caption comes from addin.request.requestInfo. Clicking
 * Upload or pressing Enter disables the inputs and calls uploader.callbackAuthFormSubmitted. The
 * typed values can then be read through getUserName and getPassword, and status and progress are
 * pushed in through setStatusLabel and setUploadProgress. Every way of closing the form ends in
 * uploader.formClosed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OfficeConnectorClient
{
    /// <summary>
    /// Sign-in dialog of the upload, shown modeless
    /// </summary>
    public class OCAuthForm : Form
    {
        public OCAddin addin;

        private Label captionLabel = new Label();
        private Label userNameLabel = new Label();
        private Label passwordLabel = new Label();
        private Label uploadStatusLabel = new Label();
        private Label statusLabel = new Label();
        private TextBox userNameBox = new TextBox();
        private TextBox passwordBox = new TextBox();
        private ProgressBar uploadProgress = new ProgressBar();
        private Button uploadButton = new Button();
        private Button cancelButton = new Button();

        public OCAuthForm()
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(340, 210);

            place(captionLabel, 12, 12, 316, 32);
            place(userNameLabel, 12, 55, 100, 20);
            place(userNameBox, 120, 52, 208, 20);
            place(passwordLabel, 12, 85, 100, 20);
            place(passwordBox, 120, 82, 208, 20);
            place(uploadStatusLabel, 12, 115, 100, 20);
            place(statusLabel, 120, 115, 208, 20);
            place(uploadProgress, 12, 140, 316, 18);
            place(uploadButton, 166, 172, 78, 26);
            place(cancelButton, 250, 172, 78, 26);

            passwordBox.Name = "passwordBox";
            passwordBox.PasswordChar = '*';
            uploadButton.Name = "uploadButton";
            this.AcceptButton = uploadButton;
            this.CancelButton = cancelButton;

            // Inputs are turned off before the uploader is told, so a second click or Enter cannot
            // submit again in the meantime; only resetForm turns them back on.
            uploadButton.Click += (sender, e) =>
            {
                setInputEnabled(false);
                addin.uploader.callbackAuthFormSubmitted();
            };
            cancelButton.Click += (sender, e) => this.Close();
            this.FormClosed += (sender, e) => addin.uploader.formClosed();
        }

        private void place(Control control, int x, int y, int width, int height)
        {
            control.SetBounds(x, y, width, height);
            this.Controls.Add(control);
        }

        /// <summary>
        /// Captions are set here rather than in the constructor because addin is assigned after
        /// construction; OnLoad runs once, just before the form is first shown.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            OCUserStrings userStrings = addin.request.requestInfo.userStrings;
            this.Text = userStrings.uploadTemplate;
            captionLabel.Text = addin.request.requestInfo.authDialogCaption;
            userNameLabel.Text = userStrings.userNameLabel;
            passwordLabel.Text = userStrings.passwordLabel;
            uploadStatusLabel.Text = userStrings.uploadStatusLabel;
            uploadButton.Text = userStrings.uploadSaveButtonCaption;
            cancelButton.Text = userStrings.uploadCancelButtonCaption;
            base.OnLoad(e);
        }

        private void setInputEnabled(bool enabled)
        {
            userNameBox.Enabled = enabled;
            passwordBox.Enabled = enabled;
            uploadButton.Enabled = enabled;
        }

        public void setUserInfo(string userName)
        {
            userNameBox.Text = userName;
        }

        public void resetForm()
        {
            setStatusLabel(addin.request.requestInfo.userStrings.uploadStatusStandby);
            uploadProgress.Value = 0;
            setInputEnabled(true);
            this.Show();
            this.Activate();
        }

        public void setStatusLabel(string text)
        {
            statusLabel.Text = text;
        }

        public void setUploadProgress(int percent)
        {
            setStatusLabel(String.Format(addin.request.requestInfo.userStrings.uploadStatusProgressing, percent));
            // ProgressBar throws outside its default range of 0 to 100, so the bar's value is
            // clamped while the label keeps the raw number: 130 shows 130 in the text and a full
            // bar.
            uploadProgress.Value = Math.Max(0, Math.Min(100, percent));
        }

        public string getUserName()
        {
            return userNameBox.Text;
        }

        public string getPassword()
        {
            return passwordBox.Text;
        }

        public void closeForm()
        {
            // Closing a modeless form also disposes it, so a new form is needed to show the dialog
            // again after this.
            this.Close();
        }
    }
}
