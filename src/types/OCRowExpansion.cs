/*
 * Expands template table rows for repeating data in a Word document opened through NetOffice. Each
 * OCRowExpansion names a set of merge fields and a row count. In every table it finds the first
 * row holding one of those fields and inserts copies until there are count such rows. It then
 * pastes the original cell contents into each row and renames the fields with a row index suffix.
 * OCRowExpansions reads these definitions from XML, keyed by name, and applies them to a document
 * in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.WordApi;
using System.Xml.Serialization;
using NetOffice.WordApi.Enums;

namespace OfficeConnectorClient.types
{
    [XmlRoot("rowExpansion")]
    public class OCRowExpansion
    {
        /// <summary>
        /// name is the key used in OCRowExpansions; count is the total number of rows wanted after
        /// expansion; elements lists the merge field names that mark the row to repeat.
        /// </summary>
        public string name;
        public int count;

        [XmlArrayItem("row")]
        public List<string> elements;

        /// <summary>
        /// For each table, scans rows and cells until a merge field listed in elements is found,
        /// expands that row, and records the original row's cell ranges by column index. Only the
        /// first matching row per table is expanded. The second pass copies saved range j into
        /// column j of each row in addedRows, including the original at the end, and renames that
        /// cell's fields with the row's position k.
        /// </summary>
        public void applyExpansionToDocument(Document document)
        {
            List<Row> addedRows = null;
            Dictionary<int, Range> cellRanges = new Dictionary<int, Range>();
            
            foreach (Table table in document.Tables)
            {
                Boolean expansionPointFound = false;

                foreach (Row row in table.Rows)
                {
                    if (isNotVerticallyMerged(row))
                    {
                        foreach (Cell cell in row.Cells)
                        {
                            if (cell.Range.Fields.Count != 0)
                            {
                                foreach (Field field in cell.Range.Fields)
                                {
                                    //if this is a merge field and its value is included in our list of elementaries
                                    if (field.Type == WdFieldType.wdFieldMergeField 
                                        && elements.Contains(getNameFromMergeField(field)))
                                    {
                                        addedRows = expandRows(table, row);
                                        expansionPointFound = true;
                                        break;
                                    }
                                }
                                if (expansionPointFound) break;
                            }
                        }
                        //if this is the specified row, save the cell ranges for later use
                        //break out of rows iteration this table.
                        if (expansionPointFound)
                        {
                            int j = 0;
                            foreach (Cell cell in row.Cells)
                            {
                                cellRanges[j] = cell.Range;
                                j += 1;
                            }
                            break;
                        }
                    }
                }
                if (expansionPointFound && addedRows != null)
                {
                    // k starts at -1 so the first row gets index 0; with count 3 the fields become
                    // name_0, name_1 and name_2, with the original row last.
                    int k = -1;
                    //copy-paste to paste the row format into the new rows
                    foreach (Row row in addedRows)
                    {
                        int l = 0;
                        k += 1;
                        foreach (Cell cell in row.Cells)
                        {
                            // A failing cell is skipped without advancing l, so the next cell in
                            // that row takes the same saved column range.
                            try
                            {
                                cellRanges[l].Copy();
                                cell.Range.Collapse(WdCollapseDirection.wdCollapseStart);
                                cell.Range.Paste();
                                this.replaceCellContentsWithElementaryFields(cell, k);
                                l += 1;
                            }
                            catch
                            {
                                //ignore errors silently
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reading Cells on a row that Word cannot address on its own throws, and the catch reports
        /// false; any row whose Cells can be read returns true, since Count is never below zero.
        /// </summary>
        private Boolean isNotVerticallyMerged(NetOffice.WordApi.Row row)
        {
            try
            {
                if (row.Cells.Count > -1)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                //some exception raised. can't define the row as vertically merged, it appears
                return false;
            }
        }
        /// <summary>
        /// Trims the field code, skips its first 11 characters (the MERGEFIELD keyword and a
        /// space), and keeps the text up to the next space, so " MERGEFIELD amount \* MERGEFORMAT "
        /// yields "amount".
        /// </summary>
        private string getNameFromMergeField(Field field)
        {
            string fieldCode = field.Code.Text.Trim().Substring(11).Trim();
            if (fieldCode.IndexOf(' ') == -1)
            {
                //a merge field with only a name, no formatting or qualifiers
                return fieldCode;
            }
            //a merge field with a name and some formatting or qualifiers
            fieldCode = fieldCode.Substring(0, fieldCode.IndexOf(' '));
            return fieldCode;
        }

        /// <summary>
        /// Rows.Add with a row argument inserts the new row before that row, so count - 1 new rows
        /// sit above the original, which is appended to the list last. A count of 0 or 1 adds
        /// nothing, and the list holds only the original row.
        /// </summary>
        private List<Row> expandRows(Table table, Row rowToExpand)
        {
            int rowsToExpand = count - 1;
            List<Row> addedRows = new List<Row>();

            for (int i = 0; i < rowsToExpand; i++)
            {
                addedRows.Add(table.Rows.Add(rowToExpand));
            }

            //add the to-expand row as last to the list for easier indexing later
            addedRows.Add(rowToExpand);

            return addedRows;
        }

        private void replaceCellContentsWithElementaryFields(NetOffice.WordApi.Cell cell, int rowIndex)
        {
            if (cell.Range.Fields.Count == 0)
            {
                //if there are no fields, there is nothing to replace
                return;
            }
            
            foreach (NetOffice.WordApi.Field field in cell.Range.Fields){
                //if this is a merge field and its value is included in our list of elementaries
                if (field.Type == WdFieldType.wdFieldMergeField
                    && elements.Contains(getNameFromMergeField(field)))
                {
                    expandMergeFieldCodeWithRowIndex(field, rowIndex);
                }
            }
        }

        /// <summary>
        /// Replaces every occurrence of the name in the code text, so "MERGEFIELD amount" at index
        /// 2 becomes "MERGEFIELD amount_2".
        /// </summary>
        private void expandMergeFieldCodeWithRowIndex(NetOffice.WordApi.Field field, int rowIndex)
        {
            string mergeFieldName = this.getNameFromMergeField(field);
            field.Code.Text = field.Code.Text.Replace(mergeFieldName, mergeFieldName + "_" + rowIndex.ToString());
        }
    }

    public class OCRowExpansions : System.Xml.Serialization.IXmlSerializable
    {
        public Dictionary<string, OCRowExpansion> expansions;
        
        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return(null);
        }

        /// <summary>
        /// Deserializes each rowExpansion child within the subtree and adds it by name, so a
        /// duplicate name throws. ReadEndElement moves the outer reader past the closing tag.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            System.Xml.XmlReader rowExpansionsReader = reader.ReadSubtree();
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(OCRowExpansion));
            this.expansions = new Dictionary<string, OCRowExpansion>();

            while (rowExpansionsReader.ReadToFollowing("rowExpansion"))
            {
                OCRowExpansion currentExpansion;
                System.Xml.XmlReader currentExpansionReader = rowExpansionsReader.ReadSubtree();
                currentExpansion = (OCRowExpansion)serializer.Deserialize(currentExpansionReader);
                addRowExpansion(currentExpansion);
            }
            //advance the reader
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Indexes the dictionary directly, so an unknown name throws KeyNotFoundException.
        /// </summary>
        public OCRowExpansion getExpansion(string name)
        {
            return this.expansions[name];
        }

        public int getCount()
        {
            return this.expansions.Count();
        }

        public void addRowExpansion(OCRowExpansion expansion)
        {
            this.expansions.Add(expansion.name, expansion);
        }

        /// <summary>
        /// Applies each expansion in dictionary enumeration order; later expansions work on a
        /// document that already holds the rows added by earlier ones.
        /// </summary>
        public void applyExpansionsToDocument(Document document)
        {
            foreach (KeyValuePair<string, OCRowExpansion> keyValuePair in this.expansions)
            {
                keyValuePair.Value.applyExpansionToDocument(document);
            }
        }
    }
}
