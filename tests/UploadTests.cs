/*
 * xUnit facts for uploading the template to the UploadServer stub on local port 80. They cover the
 * posted form, sign-in through the add-in's authentication form, the size limit, the upload
 * address and password hashing. xUnit makes a new instance for each fact, so each fact that starts
 * a server gets its own server and folder. Dispose stops the server and deletes the folder, and
 * facts that start no server skip both.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace OfficeConnectorClient.Tests
{
    public class UploadTests : IDisposable
    {
        private readonly string received = Path.Combine(Path.GetTempPath(), "OCUploadTests");
        private UploadServer.UploadServer server;

        private void startServer(string userName = null, string password = null, string hashAlgorithm = null)
        {
            server = new UploadServer.UploadServer("http://localhost:80/upload/", received, userName, password, hashAlgorithm);
            server.Start();
        }

        public void Dispose()
        {
            // Without a server, Start never created the folder, so there is nothing to delete.
            if (server == null) return;
            server.Stop();
            Directory.Delete(received, true);
        }

        [Fact]
        public void UploadSendsTheTemplateWithItsFieldsAndTheUsedFields()
        {
            AddinSession.WriteArchive();
            using (var session = new AddinSession().Start())
            {
                // No server is listening yet, so the post fails and the add-in shows this box.
                Assert.Equal(new[] { "Upload failed. Please try again \n" }, AddinSession.Answering(1, () => session.Upload()));
                startServer();
                session.AddField("amount");
                Assert.Equal(new[] { "Upload complete" }, AddinSession.Answering(1, () => session.Upload()));
                // The first template that a fresh server stores is template_1, because its counter
                // starts at 0 and is incremented before use.
                Assert.StartsWith(" MERGEFIELD amount", AddinSession.Paragraphs(received + "/template_1.docx")[0]);
                // The server writes the posted usedFields value unchanged, so this is exactly what
                // the add-in sent.
                Assert.Equal("<usedFields><field>amount</field>\n<field>name</field>\n<field>unknown</field>\n<field>img_photo</field>\n<field>item</field>\n</usedFields>",
                    File.ReadAllText(received + "/template_1.usedFields.xml"));
            }
        }

        [Fact]
        public void SignInDialogSendsTheUserAndPasswordHash()
        {
            // The server compares passHash with the lowercase hex SHA256 of the password, and the
            // archive edit turns the sign-in dialog on.
            startServer("jan", "secret", "SHA256");
            AddinSession.WriteArchive("<needAuthDialog>0", "<needAuthDialog>1");
            using (var session = new AddinSession().Start())
            {
                // With the dialog on, Upload only opens authForm; the post happens when
                // uploadButton is clicked.
                session.Upload();
                var form = session.addin.uploader.authForm;
                var password = form.Controls["passwordBox"];
                var upload = (Button)form.Controls["uploadButton"];
                Assert.Equal("jan", form.getUserName());

                password.Text = "wrong";
                Assert.Equal(new[] { "Upload failed: \nwrong user name or password" }, AddinSession.Answering(1, () => upload.PerformClick()));
                // After a refused sign-in the form stays open and the button works again for
                // another try.
                Assert.True(form.Visible && upload.Enabled);

                password.Text = "secret";
                Assert.Equal(new[] { "Upload complete" }, AddinSession.Answering(1, () => upload.PerformClick()));
                // A successful upload closes the form and clears uploader.authForm.
                Assert.Null(session.addin.uploader.authForm);
                Assert.True(File.Exists(received + "/template_1.docx"));

                session.Upload();
                // The next Upload opens a fresh form, so the accepted password is not kept.
                Assert.Equal("", session.addin.uploader.authForm.getPassword());
                session.addin.uploader.authForm.CancelButton.PerformClick();
                Assert.Null(session.addin.uploader.authForm);
            }
        }

        [Fact]
        public void UploadRefusesATemplateOverTheMaximumSize()
        {
            startServer();
            AddinSession.WriteArchive("<maxUploadSizeMb>10", "<maxUploadSizeMb>0");
            using (var session = new AddinSession().Start())
            {
                Assert.Equal(new[] { "Cannot upload the document. The size is bigger than 0 mb" }, AddinSession.Answering(1, () => session.Upload()));
                // The refusal comes before any post, so the server's folder, created by Start,
                // stays empty.
                Assert.Empty(Directory.GetFiles(received));
            }
        }

        [Fact]
        public void UploadAddressIsHttpOnPort80AndHttpsElsewhere()
        {
            // No archive or session is needed here; the request info is built directly.
            var requestInfo = new OCRequestInfo { uploadHost = "example.org", uploadPath = "/upload/" };
            requestInfo.uploadPort = 80;
            Assert.Equal("http://example.org/upload/", requestInfo.getUploadURI().ToString());
            requestInfo.uploadPort = 443;
            Assert.Equal("https://example.org/upload/", requestInfo.getUploadURI().ToString());
            requestInfo.uploadPort = 8443;
            // Port 80 gives http and port 443 gives https, with Uri leaving out either default
            // port; any other port keeps https and shows the port.
            Assert.Equal("https://example.org:8443/upload/", requestInfo.getUploadURI().ToString());
        }

        [Fact]
        public void PasswordIsHashedOnlyWithAnAllowedAlgorithm()
        {
            // Each pair is an algorithm and the passHash it should give. With SHA384 the add-in
            // sends the password unhashed. For SHA256 the archive edit replaces the name with
            // itself.
            foreach (var algorithm in new[] { new[] { "SHA256", "2bb1b87d13acad6621975845e70f331de99e587ba9d7a8235e210fccde5a0411" }, new[] { "SHA384", "secret" } })
            {
                AddinSession.WriteArchive("SHA256", algorithm[0]);
                using (var session = new AddinSession().Start())
                {
                    // Built on the running add-in; addPassword stores its result under "passHash".
                    var response = new OCResponse(session.addin);
                    response.addPassword("secret");
                    Assert.Equal(algorithm[1], response.responseValues["passHash"]);
                }
            }
        }
    }
}
