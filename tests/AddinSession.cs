/*
 * Drives the add-in the way Word would. WriteArchive builds the zipped request that the add-in
 * looks for in the temp folder. Start creates an OCAddin and calls OnConnection and then
 * OnStartupComplete through IDTExtensibility2, and the ribbon members call the add-in's button
 * handlers with fake controls. Dispose unloads the add-in if it is still loaded, then deletes the
 * archive, the debug files and every OC_* folder that did not exist when the session was
 * constructed. Answering closes and records message boxes, and DocumentXml and Paragraphs read a
 * saved .docx back. The assembly attribute turns off xUnit's parallel runs, so tests sharing these
 * fixed temp paths never run at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using NetOffice.OfficeApi;
using NetOffice.Tools;
using OfficeConnectorClient;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace OfficeConnectorClient.Tests
{
    /// <summary>
    /// A fake ribbon control: the handlers get only Id and Tag, and AddField passes the field name
    /// in Tag.
    /// </summary>
    class RibbonControl : IRibbonControl
    {
        public string Id { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// Joins the add-in to the stand-in Word as Word does; removes what the add-in left in the temp folder.
    /// </summary>
    class AddinSession : IDisposable
    {
        public static readonly string Temp = Path.GetTempPath();
        /// <summary>
        /// Start consumes this file (AddinTests checks that it is gone afterwards), so each test
        /// writes it again first.
        /// </summary>
        public static readonly string Archive = Temp + "ocDocxTemplate.ocv2";
        public static readonly string OCDebugLog = Temp + "OCDebugLog.txt";

        public readonly NetOffice.WordApi.Application word = new NetOffice.WordApi.Application();
        public OCAddin addin;
        /// <summary>
        /// The same empty array is passed by ref to every entry point of the session.
        /// </summary>
        private Array custom = new object[0];
        /// <summary>
        /// Taken when the session is constructed, before Start, so Dispose deletes only the work
        /// folders made during this session.
        /// </summary>
        private readonly string[] workFoldersBefore = Directory.GetDirectories(Temp, "OC_*");

        /// <summary>Puts example/archive, its request edited by the pairs (old, new), in the temp folder.</summary>
        public static void WriteArchive(params string[] requestEdits)
        {
            // The trailing separator makes Substring(source.Length) give a relative name, e.g.
            // "<base>/archive/ocRequestInfo.xml" becomes "ocRequestInfo.xml".
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "archive") + Path.DirectorySeparatorChar;
            // ZipFile.Open in Create mode fails if the file already exists, so any archive left
            // over is removed first.
            File.Delete(Archive);
            using (var zip = ZipFile.Open(Archive, ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    string name = file.Substring(source.Length).Replace('\\', '/');
                    byte[] content = File.ReadAllBytes(file);
                    if (name == "ocRequestInfo.xml")
                    {
                        string request = Encoding.UTF8.GetString(content);
                        // Pairs are applied in order and each replaces every occurrence. For
                        // example ("<needAuthDialog>0", "<needAuthDialog>1") flips that setting,
                        // and an odd trailing argument throws. Every other entry is copied
                        // unchanged.
                        for (int i = 0; i < requestEdits.Length; i += 2) request = request.Replace(requestEdits[i], requestEdits[i + 1]);
                        content = Encoding.UTF8.GetBytes(request);
                    }
                    using (var entry = zip.CreateEntry(name).Open()) entry.Write(content, 0, content.Length);
                }
            }
        }

        /// <summary>
        /// Returns this so tests can write "using (var session = new AddinSession().Start())". The
        /// COMAddin base catches exceptions thrown in the entry points and hands them to OnError,
        /// so Start returns normally even when startup fails.
        /// </summary>
        public AddinSession Start()
        {
            addin = new OCAddin();
            IDTExtensibility2 entry = addin;
            entry.OnConnection(word, ext_ConnectMode.ext_cm_Startup, addin, ref custom);
            entry.OnStartupComplete(ref custom);
            return this;
        }

        public string Ribbon
        {
            // Goes through the interface so an exception in the add-in's GetCustomUI becomes ""
            // rather than propagating.
            get { return ((IDTExtensibility2)addin).GetCustomUI("Microsoft.Word.Document"); }
        }

        public string WorkFolder
        {
            // Ends with a directory separator (AddinTests checks this), so callers append file
            // names directly.
            get { return addin.fileManager.getTmpPath(); }
        }

        public void AddField(string tag)
        {
            addin.OfficeConnecter_AddField(new RibbonControl { Id = "add", Tag = tag });
        }

        public void Preview()
        {
            addin.OfficeConnecter_GenerateMergeDocument(new RibbonControl { Id = "preview" });
        }

        public void Upload()
        {
            addin.OfficeConnecter_UploadTemplateDocument(new RibbonControl { Id = "upload" });
        }

        public void Unload()
        {
            ((IDTExtensibility2)addin).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            // Cleared so that Dispose does not disconnect the add-in a second time.
            addin = null;
        }

        public void Dispose()
        {
            if (addin != null) Unload();
            foreach (string file in new[] { Archive, Temp + "debugConfig.xml", OCDebugLog }) File.Delete(file);
            // Deleted recursively; folders that existed before this session are kept.
            foreach (string folder in Directory.GetDirectories(Temp, "OC_*").Except(workFoldersBefore)) Directory.Delete(folder, true);
        }

        /// <summary>
        /// Runs the action on a Windows Forms thread, answers each message box the add-in shows and
        /// waits (pumping messages, 30 s at most) until that many were shown; returns their texts.
        /// </summary>
        public static List<string> Answering(int count, Action action)
        {
            // Work that the add-in posts to this context runs while the loop below pumps messages.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var shown = new List<string>();
            // Mono's message box keeps its text in msgbox_text.
            var text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // A Windows Forms timer ticks through this thread's message loop. While the action is
            // blocked in a modal MessageBox.Show, that box's own loop dispatches the tick which
            // closes it.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList copies the matches first, because closing a form removes it from
                    // OpenForms during the loop.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form.GetType().DeclaringType == typeof(MessageBox)).ToList())
                    {
                        shown.Add((string)text.GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                action();
                // With count 0 the loop does not run, so only boxes shown while the action ran are
                // returned. More boxes than count may be returned, and fewer if 30 s pass.
                for (var until = DateTime.Now.AddSeconds(30); shown.Count < count && DateTime.Now < until; Thread.Sleep(20)) Application.DoEvents();
            }
            return shown;
        }

        /// <summary>word/document.xml of a saved .docx.</summary>
        public static XDocument DocumentXml(string fileName)
        {
            using (var zip = ZipFile.OpenRead(fileName))
            using (var stream = zip.GetEntry("word/document.xml").Open())
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>The paragraphs' text (w:t) and field codes (w:instrText) of a saved .docx, a line each.</summary>
        public static string[] Paragraphs(string fileName)
        {
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            // Field code and result text join in document order: "Dear " + " MERGEFIELD name " +
            // "«name»" + "," gives "Dear  MERGEFIELD name «name»,". A paragraph without text gives
            // "".
            return DocumentXml(fileName).Descendants(w + "p")
                .Select(paragraph => string.Concat(paragraph.Descendants().Where(text => text.Name == w + "t" || text.Name == w + "instrText").Select(text => text.Value)))
                .ToArray();
        }
    }
}
