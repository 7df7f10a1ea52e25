/*
 * xUnit facts for the add-in's startup, ribbon and shutdown. Each fact writes, breaks or removes
 * the archive in the temp folder and then starts an AddinSession in a using block so that Dispose
 * cleans up. The assertions cover the work folder, the request the add-in parsed, the document
 * Word opened and the ribbon XML.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace OfficeConnectorClient.Tests
{
    public class AddinTests
    {
        [Fact]
        public void StartUnpacksTheArchiveAndOpensTheTemplate()
        {
            AddinSession.WriteArchive();
            using (var session = new AddinSession().Start())
            {
                string work = session.WorkFolder;
                // A work folder named OC_ plus digits, ending in a slash or backslash.
                Assert.Matches(@"OC_\d+[/\\]$", work);
                Assert.True(File.Exists(work + "data.csv"));
                // On a normal run the archive is removed after unpacking; compare the kept archive
                // when keepTemporaryFiles is set below.
                Assert.False(File.Exists(AddinSession.Archive));
                Assert.Equal("invoice.docx", session.addin.request.requestInfo.templateFileName);
                Assert.Equal(2007, session.addin.request.documentTemplateFileVersion);
                // The template opens from the work folder under "Template_" plus the request's
                // templateFileName.
                Assert.Equal(work + "Template_invoice.docx", session.word.ActiveDocument.FullName);
                Assert.Equal("Dear  MERGEFIELD name «name»,", AddinSession.Paragraphs(work + "Template_invoice.docx")[0]);
            }
        }

        [Fact]
        public void WithoutAnArchiveOrWithABrokenOneTheAddinStaysHidden()
        {
            // Three startups follow: with no archive, with a file that is not a zip, and with a
            // request that cannot be parsed. Each must give an empty ribbon.
            File.Delete(AddinSession.Archive);
            using (var session = new AddinSession().Start())
            {
                Assert.Equal("", session.Ribbon);
            }
            File.WriteAllText(AddinSession.Archive, "not a zip archive");
            using (var session = new AddinSession().Start())
            {
                Assert.Equal("", session.Ribbon);
                // The broken archive also leaves Word without any open document.
                Assert.Null(session.word.ActiveDocument);
            }
            AddinSession.WriteArchive("<templateFileName>", "<templateTitle>"); // ocRequestInfo.xml no longer well-formed
            using (var session = new AddinSession().Start())
            {
                Assert.Equal("", session.Ribbon);
            }
        }

        [Fact]
        public void TheRibbonIsTheRequestsRibbonInCustomUI()
        {
            AddinSession.WriteArchive();
            using (var session = new AddinSession().Start())
            {
                var customUI = XDocument.Parse(session.Ribbon).Root;
                Assert.Equal(XName.Get("customUI", "http://schemas.microsoft.com/office/2006/01/customui"), customUI.Name);
                // Button ids are compared in document order across the whole ribbon.
                Assert.Equal(new[] { "addName", "addAmount", "preview", "upload" },
                    customUI.Descendants(customUI.Name.Namespace + "button").Select(button => (string)button.Attribute("id")));
            }
        }

        [Fact]
        public void UnloadRemovesTheWorkFolderUnlessTemporaryFilesAreKept()
        {
            AddinSession.WriteArchive();
            using (var session = new AddinSession().Start())
            {
                string work = session.WorkFolder;
                session.Unload();
                Assert.False(Directory.Exists(work));
                Assert.False(File.Exists(AddinSession.OCDebugLog));
            }
            // Dispose deletes debugConfig.xml afterwards, so these settings do not reach later
            // tests.
            File.WriteAllText(AddinSession.Temp + "debugConfig.xml",
                "<OCConfig><keepTemporaryFiles>true</keepTemporaryFiles><createDebugLogFile>true</createDebugLogFile></OCConfig>");
            AddinSession.WriteArchive();
            using (var session = new AddinSession().Start())
            {
                string work = session.WorkFolder;
                session.Unload();
                Assert.True(File.Exists(work + "Template_invoice.docx"));
                Assert.True(File.Exists(AddinSession.Archive));
                // The debug log names the kept work folder, trailing separator included.
                Assert.Contains("Keeping directory : " + work, File.ReadAllText(AddinSession.OCDebugLog));
            }
        }

        [Fact]
        public void AnErrorInAnEntryPointIsShownToTheUser()
        {
            AddinSession.WriteArchive();
            // Update mode swaps template.docx for plain text, so opening the template fails during
            // OnStartupComplete.
            using (var zip = ZipFile.Open(AddinSession.Archive, ZipArchiveMode.Update))
            {
                zip.GetEntry("template.docx").Delete();
                using (var writer = new StreamWriter(zip.CreateEntry("template.docx").Open())) writer.Write("not a document");
            }
            // Start is not called here but inside Answering, so the error box it raises is closed
            // and its text returned.
            using (var session = new AddinSession())
            {
                Assert.Equal(new[] { "An error occurend in OnStartupComplete" }, AddinSession.Answering(1, () => session.Start()));
            }
        }
    }
}
