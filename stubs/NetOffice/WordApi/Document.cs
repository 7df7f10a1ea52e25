// Stand-in for Word's Document (NetOffice.WordApi): a .docx package whose word/document.xml is
// held as XML. Its text is addressed as in Word, by character positions: each character of
// w:t and w:instrText, each field character (w:fldChar) and each paragraph end counts one.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    internal struct Atom
    {
        public XElement Run, Paragraph;
        public int Offset;
        public char Char;
    }

    public class Document
    {
        internal static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        internal const char FieldBegin = '\u0013', FieldSeparator = '\u0014', FieldEnd = '\u0015';
        private static readonly string[] fieldCharTypes = { "begin", "separate", "end" };

        internal Application application;
        internal byte[] package;
        internal XDocument xml;

        public string FullName { get; internal set; }
        public Selection Selection { get; private set; }
        public Window ActiveWindow { get; } = new Window();
        public MailMerge MailMerge { get; private set; }
        public Shapes Shapes { get; } = new Shapes();

        internal Document(Application application, byte[] package, XDocument xml)
        {
            this.application = application;
            this.package = package;
            if (xml == null)
            {
                using (var archive = new ZipArchive(new MemoryStream(package)))
                using (var stream = archive.GetEntry("word/document.xml").Open())
                {
                    xml = XDocument.Load(stream);
                }
            }
            this.xml = xml;
            Selection = new Selection(this);
            MailMerge = new MailMerge(this);
            normalize();
        }

        internal XElement Body
        {
            get { return xml.Root.Element(W + "body"); }
        }

        public Fields Fields
        {
            get { return new Fields(this, null); }
        }

        /// <summary>
        /// Only INCLUDEPICTURE fields count as pictures here; pictures embedded as drawings, which
        /// Word lists among InlineShapes, are left out.
        /// </summary>
        public List<InlineShape> InlineShapes
        {
            get { return new Range(this, Body).InlineShapes; }
        }

        /// <summary>
        /// Only the main text is returned; Word also returns header, footer, footnote and other
        /// stories where the document has them.
        /// </summary>
        public List<Range> StoryRanges
        {
            get { return new List<Range> { new Range(this, Body) }; }
        }

        /// <summary>
        /// Nested tables are included here, whereas Word's Document.Tables holds only the outermost
        /// ones.
        /// </summary>
        public List<Table> Tables
        {
            get { return Body.Descendants(W + "tbl").Select(table => new Table(this, table)).ToList(); }
        }

        public void Activate()
        {
            application.ActiveDocument = this;
        }

        /// <summary>
        /// saveChanges is ignored: nothing is saved, and the document is only dropped from the open
        /// list, the last one opened becoming active.
        /// </summary>
        public void Close(object saveChanges = null)
        {
            application.Documents.open.Remove(this);
            if (application.ActiveDocument == this)
            {
                application.ActiveDocument = application.Documents.open.LastOrDefault();
            }
        }

        /// <summary>Writes the document's package with word/document.xml rewritten.</summary>
        public void SaveAs(object fileName, object fileFormat = null, object lockComments = null, object password = null, object addToRecentFiles = null)
        {
            // fileFormat, password and the other options are ignored: the .docx package is always
            // written, its other entries copied unchanged, whatever format Word would have
            // written.
            using (var output = new MemoryStream())
            {
                using (var source = new ZipArchive(new MemoryStream(package)))
                using (var target = new ZipArchive(output, ZipArchiveMode.Create, true))
                {
                    foreach (var entry in source.Entries)
                    {
                        using (var to = target.CreateEntry(entry.FullName).Open())
                        using (var from = entry.Open())
                        {
                            if (entry.FullName == "word/document.xml") xml.Save(to);
                            else from.CopyTo(to);
                        }
                    }
                }
                File.WriteAllBytes((string)fileName, output.ToArray());
            }
            FullName = (string)fileName;
        }

        // w:fldSimple becomes a complex field, and each run holds one piece of content, so that a
        // position falls in one run.
        private void normalize()
        {
            foreach (var simple in Body.Descendants(W + "fldSimple").Reverse().ToList())
            {
                simple.ReplaceWith(new[] { FieldChar("begin"), TextRun("instrText", (string)simple.Attribute(W + "instr")), FieldChar("separate") }
                    .Concat(simple.Elements()).Concat(new[] { FieldChar("end") }));
            }
            foreach (var run in Body.Descendants(W + "r").ToList())
            {
                var properties = run.Element(W + "rPr");
                var parts = run.Elements().Where(part => part != properties).ToList();
                if (parts.Count > 1)
                {
                    run.ReplaceWith(parts.Select(part => new XElement(W + "r", run.Attributes(), properties, part)));
                }
            }
        }

        internal static XElement TextRun(string kind, string text)
        {
            return new XElement(W + "r", new XElement(W + kind, new XAttribute(XNamespace.Xml + "space", "preserve"), text));
        }

        internal static XElement FieldChar(string type)
        {
            return new XElement(W + "r", new XElement(W + "fldChar", new XAttribute(W + "fldCharType", type)));
        }

        private static XElement content(XElement run)
        {
            return run.Elements().FirstOrDefault(part => part.Name != W + "rPr");
        }

        private static void setText(XElement part, string text)
        {
            part.Value = text;
            part.SetAttributeValue(XNamespace.Xml + "space", "preserve");
        }

        private static bool isText(XElement part)
        {
            return part.Name == W + "t" || part.Name == W + "instrText";
        }

        internal List<Atom> Atoms()
        {
            var atoms = new List<Atom>();
            walk(Body, atoms);
            return atoms;
        }

        /// <summary>
        /// Line breaks, drawings and other run content take no position here, so positions can
        /// differ from Word's for the same text.
        /// </summary>
        private static void walk(XElement element, List<Atom> atoms)
        {
            if (element.Name == W + "r")
            {
                var part = content(element);
                if (part == null) return;
                if (isText(part))
                {
                    for (int i = 0; i < part.Value.Length; i++) atoms.Add(new Atom { Run = element, Offset = i, Char = part.Value[i] });
                }
                else if (part.Name == W + "fldChar")
                {
                    atoms.Add(new Atom { Run = element, Char = (char)(FieldBegin + Array.IndexOf(fieldCharTypes, (string)part.Attribute(W + "fldCharType"))) });
                }
                else if (part.Name == W + "tab")
                {
                    atoms.Add(new Atom { Run = element, Char = '\t' });
                }
                return;
            }
            foreach (var child in element.Elements()) walk(child, atoms);
            if (element.Name == W + "p") atoms.Add(new Atom { Paragraph = element, Char = '\r' });
        }

        internal string Text(int start, int end)
        {
            return new string(Atoms().Skip(start).Take(end - start).Select(atom => atom.Char).ToArray());
        }

        /// <summary>The positions that the element spans: [start, end).</summary>
        internal int[] Bounds(XElement element)
        {
            var atoms = Atoms();
            int start = -1, end = -1;
            for (int i = 0; i < atoms.Count; i++)
            {
                var node = atoms[i].Run ?? atoms[i].Paragraph;
                if (node == element || node.Ancestors().Contains(element))
                {
                    if (start < 0) start = i;
                    end = i + 1;
                }
            }
            return new[] { start, end };
        }

        /// <summary>Whether the position lies in a field's code.</summary>
        internal bool InCode(int position)
        {
            var inCode = new Stack<bool>();
            foreach (var atom in Atoms().Take(position))
            {
                if (atom.Char == FieldBegin) inCode.Push(true);
                else if (atom.Char == FieldSeparator) { inCode.Pop(); inCode.Push(false); }
                else if (atom.Char == FieldEnd) inCode.Pop();
            }
            return inCode.Count > 0 && inCode.Peek();
        }

        /// <summary>Removes the runs' content in [start, end); paragraph ends stay.</summary>
        internal void Delete(int start, int end)
        {
            foreach (var run in Atoms().Skip(start).Take(end - start).Where(atom => atom.Run != null).GroupBy(atom => atom.Run))
            {
                var part = content(run.Key);
                int from = run.Min(atom => atom.Offset), count = run.Max(atom => atom.Offset) + 1 - from;
                if (isText(part) && count < part.Value.Length) setText(part, part.Value.Remove(from, count));
                else run.Key.Remove();
            }
        }

        /// <summary>Puts the runs at the position, splitting the run that holds it.</summary>
        internal void Insert(int position, IEnumerable<XElement> runs)
        {
            var atoms = Atoms();
            if (position >= atoms.Count)
            {
                Body.Descendants(W + "p").Last().Add(runs);
                return;
            }
            var atom = atoms[position];
            if (atom.Run == null)
            {
                atom.Paragraph.Add(runs);
                return;
            }
            if (atom.Offset > 0)
            {
                var part = content(atom.Run);
                var rest = new XElement(atom.Run);
                setText(content(rest), part.Value.Substring(atom.Offset));
                setText(part, part.Value.Substring(0, atom.Offset));
                atom.Run.AddAfterSelf(rest);
                rest.AddBeforeSelf(runs);
                return;
            }
            atom.Run.AddBeforeSelf(runs);
        }
    }

    /// <summary>Text boxes: the stand-in's documents hold none.</summary>
    public class Shapes : List<Shape> { }

    public class Shape
    {
        public NetOffice.OfficeApi.Enums.MsoShapeType Type { get; }
        public TextFrame TextFrame { get; }
    }

    public class TextFrame
    {
        public Range TextRange { get; }
    }
}
