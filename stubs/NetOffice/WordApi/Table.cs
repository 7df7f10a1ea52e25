// Stand-in for Word's tables (NetOffice.WordApi): w:tbl, w:tr and w:tc as the file has them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NetOffice.WordApi
{
    public class Table
    {
        public Rows Rows { get; private set; }

        internal Table(Document document, XElement table)
        {
            Rows = new Rows(document, table);
        }
    }

    public class Rows : IEnumerable
    {
        private Document document;
        private XElement table;

        internal Rows(Document document, XElement table)
        {
            this.document = document;
            this.table = table;
        }

        public IEnumerator GetEnumerator()
        {
            return table.Elements(Document.W + "tr").Select(row => new Row(document, row)).ToList().GetEnumerator();
        }

        /// <summary>Inserts before the row an empty row with the same cells.</summary>
        public Row Add(object beforeRow)
        {
            // Word appends the new row at the end of the table when beforeRow is omitted, but this
            // stub requires a Row and throws on null.
            var before = ((Row)beforeRow).row;
            var row = new XElement(before);
            foreach (var cell in row.Elements(Document.W + "tc"))
            {
                cell.Elements().Where(block => block.Name != Document.W + "tcPr").Remove();
                cell.Add(new XElement(Document.W + "p"));
            }
            before.AddBeforeSelf(row);
            return new Row(document, row);
        }
    }

    public class Row
    {
        internal XElement row;
        /// <summary>
        /// This stub gives a list indexed from 0, while Word's Cells collection is indexed from 1.
        /// </summary>
        public List<Cell> Cells { get; private set; }

        internal Row(Document document, XElement row)
        {
            this.row = row;
            Cells = row.Elements(Document.W + "tc").Select(cell => new Cell(document, cell)).ToList();
        }
    }

    public class Cell
    {
        private Document document;
        private XElement cell;

        internal Cell(Document document, XElement cell)
        {
            this.document = document;
            this.cell = cell;
        }

        /// <summary>A new range over the cell's content at each call, as in Word.</summary>
        public Range Range
        {
            get { return new Range(document, cell); }
        }
    }
}
