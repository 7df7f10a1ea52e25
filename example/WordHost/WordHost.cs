// Does Word's part of loading the add-in, and no more: starts the stand-in Word, loads and
// connects OCAddin, shows its ribbon's buttons and clicks the ones typed on standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using NetOffice.OfficeApi;
using NetOffice.Tools;
using OfficeConnectorClient;

namespace WordHost
{
    /// <summary>
    /// Stands in for the control that Office hands to a ribbon callback; click fills Id and Tag
    /// from the clicked button's XML attributes.
    /// </summary>
    class RibbonControl : IRibbonControl
    {
        public string Id { get; set; }
        public string Tag { get; set; }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            var word = new NetOffice.WordApi.Application();
            var addin = new OCAddin();
            var info = (COMAddinAttribute)Attribute.GetCustomAttribute(typeof(OCAddin), typeof(COMAddinAttribute));
            Console.WriteLine("Loaded add-in " + info.Name + ": " + info.Description);

            // The add-in is driven in the order a host uses: OnConnection with the application in
            // startup mode, then OnStartupComplete, and OnDisconnection only after the message
            // loop has ended; custom stays an empty array throughout.
            IDTExtensibility2 entry = addin;
            Array custom = new object[0];
            entry.OnConnection(word, ext_ConnectMode.ext_cm_Startup, addin, ref custom);
            entry.OnStartupComplete(ref custom);

            string ribbon = entry.GetCustomUI("Microsoft.Word.Document");
            // An empty ribbon string skips parsing; otherwise every element named button at any
            // depth is taken, whatever its namespace, in document order.
            List<XElement> buttons = ribbon == "" ? new List<XElement>()
                : XDocument.Parse(ribbon).Descendants().Where(element => element.Name.LocalName == "button").ToList();
            Console.WriteLine(buttons.Count == 0 ? "The add-in shows no ribbon." : "Ribbon buttons (type an id to click it, quit to end):");
            foreach (var button in buttons)
            {
                Console.WriteLine("  " + (string)button.Attribute("id") + ": " + (string)button.Attribute("label"));
            }
            showActiveDocument(word);

            // Word's message loop runs on this thread; typed clicks are handed to it.
            var ui = new WindowsFormsSynchronizationContext();
            // Console.ReadLine blocks, so input is read on a background thread that cannot keep
            // the process alive; each non-blank trimmed line is posted so that click runs on this
            // STA thread, and end of input or quit posts ExitThread, which ends Application.Run.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    string id = line.Trim();
                    if (id != "") ui.Post(state => click(addin, word, buttons, id), null);
                }
                ui.Post(state => Application.ExitThread(), null);
            }) { IsBackground = true }.Start();
            Application.Run();

            entry.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Console.WriteLine("Add-in unloaded.");
        }

        private static void click(OCAddin addin, NetOffice.WordApi.Application word, List<XElement> buttons, string id)
        {
            var button = buttons.FirstOrDefault(candidate => (string)candidate.Attribute("id") == id);
            if (button == null)
            {
                Console.WriteLine("No button " + id);
                return;
            }
            var control = new RibbonControl { Id = id, Tag = (string)button.Attribute("tag") };
            try
            {
                // The callback is found by the onAction name and given the control as its one
                // argument; an exception it throws arrives wrapped, so InnerException carries the
                // message shown.
                typeof(OCAddin).GetMethod((string)button.Attribute("onAction")).Invoke(addin, new object[] { control });
            }
            catch (Exception e)
            {
                Console.WriteLine("The add-in failed on " + id + ": " + (e.InnerException ?? e).Message);
            }
            // Printed after each click because a callback may open or create a document, as
            // MailMerge.Execute does by activating its result.
            showActiveDocument(word);
        }

        private static void showActiveDocument(NetOffice.WordApi.Application word)
        {
            if (word.ActiveDocument != null) Console.WriteLine("Active document: " + word.ActiveDocument.FullName);
        }
    }
}
