// Stand-in for Word's Application, Documents and Selection (NetOffice.WordApi).
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    public class Application
    {
        internal List<XElement> clipboard = new List<XElement>();

        public Documents Documents { get; private set; }
        public Document ActiveDocument { get; internal set; }

        public Selection Selection
        {
            get { return ActiveDocument.Selection; }
        }

        public Application()
        {
            Documents = new Documents(this);
        }
    }

    public class Documents
    {
        private Application application;
        internal List<Document> open = new List<Document>();

        internal Documents(Application application)
        {
            this.application = application;
        }

        /// <summary>Reads a .docx and makes it the active document, the insertion point at the start of its text.</summary>
        public Document Open(object fileName, object confirmConversions = null, object readOnly = null, object addToRecentFiles = null)
        {
            // readOnly and the other options are ignored here, unlike Word, which honours
            // ReadOnly.
            var document = new Document(application, File.ReadAllBytes((string)fileName), null);
            document.FullName = (string)fileName;
            open.Add(document);
            document.Activate();
            return document;
        }
    }

    public class Selection
    {
        private Document document;
        private int start, end;

        internal Selection(Document document)
        {
            this.document = document;
        }

        public WdSelectionType Type
        {
            get { return start == end ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal; }
        }

        public Range Range
        {
            get { return new Range(document, start, end); }
        }

        public void SetRange(int start, int end)
        {
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// An insertion point deletes nothing here, whereas Word's Selection.Delete then removes
        /// the next character.
        /// </summary>
        public void Delete()
        {
            document.Delete(start, end);
            end = start;
        }
    }

    public class Window
    {
        public View View { get; } = new View();
    }

    public class View
    {
        public bool ShowFieldCodes { get; set; }
    }
}
