// Stand-in for Word's Range, Fields, Field and InlineShape (NetOffice.WordApi). A range spans
// either fixed positions or an element (a cell, the main text), whose positions follow its content.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    public class Range
    {
        internal Document document;
        private XElement element;
        private int start, end;

        internal Range(Document document, int start, int end)
        {
            this.document = document;
            this.start = start;
            this.end = end;
        }

        internal Range(Document document, XElement element)
        {
            this.document = document;
            this.element = element;
        }

        /// <summary>
        /// Start is read-only and End is not public here, whereas Word lets both be read and set.
        /// </summary>
        public int Start
        {
            get { return element == null ? start : document.Bounds(element)[0]; }
        }

        internal int End
        {
            get { return element == null ? end : document.Bounds(element)[1]; }
        }

        /// <summary>Setting it replaces what the range spans (field code within a field's code).</summary>
        public string Text
        {
            get { return document.Text(Start, End); }
            // The new run has no run properties, so it loses the surrounding formatting, and a
            // fixed-position range keeps its old bounds rather than covering the new text as in
            // Word.
            set
            {
                int at = Start;
                document.Delete(at, End);
                document.Insert(at, new[] { Document.TextRun(document.InCode(at) ? "instrText" : "t", value) });
            }
        }

        public Fields Fields
        {
            get { return new Fields(document, this); }
        }

        public List<InlineShape> InlineShapes
        {
            get { return Fields.Cast<Field>().Select(field => field.InlineShape).Where(shape => shape != null).ToList(); }
        }

        /// <summary>Runs of letters and digits; each other character is a word of its own.</summary>
        public List<Range> Words
        {
            get
            {
                // Each space is a word here; Word attaches trailing spaces to the word before
                // them.
                int first = Start;
                string text = Text;
                var words = new List<Range>();
                for (int i = 0; i < text.Length;)
                {
                    int j = i + 1;
                    if (char.IsLetterOrDigit(text[i]))
                    {
                        while (j < text.Length && char.IsLetterOrDigit(text[j])) j++;
                    }
                    words.Add(new Range(document, first + i, first + j));
                    i = j;
                }
                return words;
            }
        }

        public void Select()
        {
            document.Selection.SetRange(Start, End);
        }

        public void Collapse(object direction)
        {
            start = end = (WdCollapseDirection)direction == WdCollapseDirection.wdCollapseStart ? Start : End;
            element = null;
        }

        /// <summary>Copies the element's paragraphs and tables to the stand-in's clipboard.</summary>
        public void Copy()
        {
            // This clipboard is a list on the application, not the system clipboard that Word
            // uses.
            document.application.clipboard = blocks().Select(block => new XElement(block)).ToList();
        }

        /// <summary>Replaces the element's paragraphs and tables with the clipboard's.</summary>
        public void Paste()
        {
            blocks().Remove();
            element.Add(document.application.clipboard.Select(block => new XElement(block)));
        }

        private IEnumerable<XElement> blocks()
        {
            return element.Elements().Where(block => !block.Name.LocalName.EndsWith("Pr"));
        }
    }

    public class Fields : IEnumerable
    {
        private Document document;
        private Range range;

        internal Fields(Document document, Range range)
        {
            this.document = document;
            this.range = range;
        }

        private List<Field> list()
        {
            var atoms = document.Atoms();
            int start = range == null ? 0 : range.Start, end = range == null ? atoms.Count : range.End;
            return atoms.Skip(start).Take(end - start).Where(atom => atom.Char == Document.FieldBegin)
                .Select(atom => new Field(document, atom.Run)).ToList();
        }

        public int Count
        {
            get { return list().Count; }
        }

        /// <summary>Enumerates the fields there were at the start, passing over those deleted since.</summary>
        public IEnumerator GetEnumerator()
        {
            return list().Where(field => field.begin.Document != null).GetEnumerator();
        }

        /// <summary>Puts a new field where the range is, replacing what the range spans.</summary>
        public Field Add(Range range, WdFieldType type, object text = null, object preserveFormatting = null)
        {
            // preserveFormatting is ignored, and types other than MERGEFIELD and INCLUDEPICTURE
            // get no keyword, unlike Word.
            string code = ((type == WdFieldType.wdFieldMergeField ? "MERGEFIELD " : type == WdFieldType.wdFieldIncludePicture ? "INCLUDEPICTURE " : "") + text).Trim();
            var runs = new List<XElement> { Document.FieldChar("begin"), Document.TextRun("instrText", " " + code + " ") };
            if (type == WdFieldType.wdFieldMergeField)
            {
                runs.Add(Document.FieldChar("separate"));
                runs.Add(Document.TextRun("t", "«" + code.Split(' ')[1] + "»"));
            }
            runs.Add(Document.FieldChar("end"));
            int at = range.Start;
            document.Delete(at, range.End);
            document.Insert(at, runs);
            return new Field(document, runs[0]);
        }

        /// <summary>Linked files are not written back by the stand-in.</summary>
        public void UpdateSource() { }
    }

    public class Field
    {
        private Document document;
        internal XElement begin;

        internal Field(Document document, XElement begin)
        {
            this.document = document;
            this.begin = begin;
        }

        /// <summary>Positions of the field's begin, separator (-1 if none) and end characters.</summary>
        internal int[] Parts()
        {
            var atoms = document.Atoms();
            int first = atoms.FindIndex(atom => atom.Run == begin), separator = -1, depth = 0;
            for (int i = first; i < atoms.Count; i++)
            {
                if (atoms[i].Char == Document.FieldBegin) depth++;
                else if (atoms[i].Char == Document.FieldSeparator && depth == 1) separator = i;
                else if (atoms[i].Char == Document.FieldEnd && --depth == 0) return new[] { first, separator, i };
            }
            throw new InvalidOperationException("The field has no end");
        }

        public WdFieldType Type
        {
            get
            {
                // Other field kinds all come out as wdFieldEmpty, whereas Word reports each one's
                // type.
                string keyword = Code.Text.Trim().Split(' ')[0].ToUpperInvariant();
                return keyword == "MERGEFIELD" ? WdFieldType.wdFieldMergeField
                    : keyword == "INCLUDEPICTURE" ? WdFieldType.wdFieldIncludePicture : WdFieldType.wdFieldEmpty;
            }
        }

        public Range Code
        {
            get
            {
                var parts = Parts();
                return new Range(document, parts[0] + 1, parts[1] < 0 ? parts[2] : parts[1]);
            }
        }

        public InlineShape InlineShape
        {
            get { return Type == WdFieldType.wdFieldIncludePicture ? new InlineShape(this) : null; }
        }

        public void Select()
        {
            var parts = Parts();
            document.Selection.SetRange(parts[0], parts[2] + 1);
        }

        public void Delete()
        {
            var parts = Parts();
            document.Delete(parts[0], parts[2] + 1);
        }

        /// <summary>The stand-in keeps the result a field was written with.</summary>
        public void Update() { }
    }

    /// <summary>A picture: an INCLUDEPICTURE field.</summary>
    public class InlineShape
    {
        public LinkFormat LinkFormat { get; private set; }

        internal InlineShape(Field field)
        {
            LinkFormat = new LinkFormat(field);
        }
    }

    public class LinkFormat
    {
        private static readonly Regex notSaved = new Regex(@"\s*\\d\b");
        private Field field;

        internal LinkFormat(Field field)
        {
            this.field = field;
        }

        /// <summary>False while the field has the switch \d.</summary>
        public bool SavePictureWithDocument
        {
            get { return !notSaved.IsMatch(field.Code.Text); }
            // Setting false changes nothing here, whereas Word then stops storing the picture in
            // the document.
            set
            {
                if (value && !SavePictureWithDocument) field.Code.Text = notSaved.Replace(field.Code.Text, "");
            }
        }
    }
}
