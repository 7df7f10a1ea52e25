// Stand-in for Word's mail merge (NetOffice.WordApi): merges a CSV file into a new document.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    public class MailMerge
    {
        private Document document;
        private List<List<string>> records;

        internal MailMerge(Document document)
        {
            this.document = document;
        }

        public MailMergeFields Fields
        {
            get { return new MailMergeFields(document); }
        }

        public WdMailMergeDestination Destination { get; set; }

        /// <summary>Reads the CSV file: the first line names the columns.</summary>
        public void OpenDataSource(string name, object format = null, object confirmConversions = null, object readOnly = null,
            object linkToSource = null, object addToRecentFiles = null, object passwordDocument = null, object passwordTemplate = null,
            object revert = null, object writePasswordDocument = null, object writePasswordTemplate = null, object connection = null)
        {
            // Only a comma-separated text file is read, and every argument but name is ignored,
            // unlike Word, which opens other data sources and uses format and connection.
            records = readCsv(File.ReadAllText(name));
        }

        private static List<List<string>> readCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var value = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') value.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') value.Append(text[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',' || c == '\n')
                {
                    row.Add(value.ToString());
                    value.Clear();
                    if (c == '\n')
                    {
                        rows.Add(row);
                        row = new List<string>();
                    }
                }
                else if (c != '\r') value.Append(c);
            }
            if (value.Length > 0 || row.Count > 0)
            {
                row.Add(value.ToString());
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Makes a new, active document holding the main document once per record, each MERGEFIELD
        /// replaced by the record's value (formatted by its \# picture).
        /// </summary>
        public void Execute(object pause = null)
        {
            // Destination and pause are ignored: the result is always a new document, never the
            // printer or e-mail output that Word's other destinations give.
            var columns = records[0];
            var result = new Document(document.application, document.package, new XDocument(document.xml));
            var body = result.Body;
            var sectionProperties = body.Element(Document.W + "sectPr");
            body.RemoveNodes();
            foreach (var record in records.Skip(1))
            {
                var copy = new Document(document.application, document.package, new XDocument(document.xml));
                foreach (Field field in copy.Fields)
                {
                    if (field.Type != WdFieldType.wdFieldMergeField) continue;
                    string code = field.Code.Text;
                    int column = columns.IndexOf(code.Trim().Split(' ')[1].Trim('"'));
                    string value = column < 0 || column >= record.Count ? "" : record[column];
                    // Only the \# picture switch is applied, through .NET numeric format strings;
                    // other switches such as \* are ignored, unlike Word.
                    var picture = Regex.Match(code, @"\\#\s*(""[^""]*""|\S+)");
                    decimal number;
                    if (picture.Success && decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        value = number.ToString(picture.Groups[1].Value.Trim('"'));
                    }
                    var parts = field.Parts();
                    string kind = copy.InCode(parts[0]) ? "instrText" : "t";
                    copy.Delete(parts[0], parts[2] + 1);
                    copy.Insert(parts[0], new[] { Document.TextRun(kind, value) });
                }
                if (body.HasElements)
                {
                    body.Add(new XElement(Document.W + "p", new XElement(Document.W + "r", new XElement(Document.W + "br", new XAttribute(Document.W + "type", "page")))));
                }
                body.Add(copy.Body.Elements().Where(block => block.Name != Document.W + "sectPr"));
            }
            body.Add(sectionProperties);
            document.application.Documents.open.Add(result);
            result.Activate();
        }
    }

    public class MailMergeFields
    {
        private Document document;

        internal MailMergeFields(Document document)
        {
            this.document = document;
        }

        /// <summary>Inserts MERGEFIELD with the name and switches, and leaves the insertion point after it.</summary>
        public Field Add(Range range, string name)
        {
            var field = document.Fields.Add(range, WdFieldType.wdFieldMergeField, name);
            int after = field.Parts()[2] + 1;
            document.Selection.SetRange(after, after);
            return field;
        }
    }
}
