/*
 * Drives Word through NetOffice for one session: it opens the extracted template, previews a mail
 * merge against the CSV data, and prepares the template for upload. A preview saves the template
 * to mergeSource.docx and opens that copy. It then expands rows and rewrites or removes the copy's
 * merge fields. Finally it either merges the copy into a new result document or, when no merge
 * field is left, turns the copy itself into the result. The template, merge source and result
 * documents are fields shared by these steps, and prepareTemplate must run before any merge, field
 * insert or upload preparation.
 */
using System;
using System.Collections.Generic;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System.Linq;
using System.Globalization;
using System.Threading;

namespace OfficeConnectorClient
{
    public class OCOfficeHandler
    {
        private OCAddin addin;
        private NetOffice.WordApi.Application application;

        /// <summary>
        /// Set by prepareTemplate; the methods that compare against it or save it expect it to be
        /// set, except prepareDocumentForUpload, which returns early when it is null.
        /// </summary>
        public Document templateDocument;
        public Document mergeSourceDocument;
        /// <summary>
        /// Either the document created by the merge or, when no merge field survives preparation,
        /// the merge source itself.
        /// </summary>
        public Document resultDocument;
        /// <summary>
        /// Set to true at the start of each merge and to false when any step throws; runClientMerge
        /// saves and shows the result only while it is true.
        /// </summary>
        public bool validMergeDocument { get; private set; }
        /// <summary>
        /// Distinct merge field names in the order first seen; rebuilt by runMerge and by
        /// calculateActiveMergeFieldNames, and read by the uploader to build the used-fields list.
        /// </summary>
        private List<string> activeMergeFieldNames;

        /// <summary>
        /// Currency decimal separator of the thread culture, read once in the constructor;
        /// updateLocaleFormatting skips its rewrite when this is a comma.
        /// </summary>
        private string decimalSymbol;
        private string thousandSeparator;

        public OCOfficeHandler(OCAddin addin)
        {
            this.addin = addin;
            this.application = this.addin.getApplication();
            determineCulture();
        }

        public void prepareTemplate()
        {
            this.addin.debugStr("Opening template");
            // Opened with confirm conversions, read-only and add-to-recent-files all false, so the
            // template stays editable.
            templateDocument = application.Documents.Open(this.addin.request.documentTemplateFileName, false, false, false);
            this.addin.debugStr("Saving Template");
            // SaveAs rebinds the open document to the new name, so from here on the template is
            // edited as a docx under its template file name, even when the source was a .doc file.
            saveDocument(templateDocument, getTemplateDocumentFileName());
        }

        public void prepareDocumentForUpload()
        {
            if (templateDocument == null) { return; }
            // Writes the upload copy first and then saves back under the template name, so the
            // open document stays bound to the template file and not to uploadDocument.docx.
            saveDocument(templateDocument, getUploadTemplateDocumentFileName());
            saveDocument(templateDocument, getTemplateDocumentFileName());
            if (this.addin.request.requestInfo.getRequireUsedFields())
            {
                calculateActiveMergeFieldNames();
            }
        }

        public string getUploadTemplateDocumentFileName()
        {
            return (this.addin.fileManager.getTmpPath() + "uploadDocument.docx");
        }

        public string getTemplateDocumentFileName()
        {
            return (this.addin.fileManager.getTmpPath() + this.addin.request.requestInfo.getTemplateFileNameToUse());
        }

        public List<string> getActiveMergeFieldNames()
        {
            return this.activeMergeFieldNames;
        }

        public void insertMergeField(string fieldName)
        {
            if (!checkActiveIsTemplateDocument(this.addin.request.requestInfo.userStrings.canOnlyAddFieldsToTemplateDocument))
            {
                return;
            }
            this.addin.debugStr("Inserting field: " + fieldName);
            // Collapsing a non-empty selection to its start keeps the inserted field from
            // replacing the selected text.
            if (application.Selection.Type!= WdSelectionType.wdNoSelection)
            {
                application.Selection.SetRange(application.Selection.Range.Start, application.Selection.Range.Start);
            }
            // The field text is the name followed by its configured format; for example, name
            // amount with format \# 0.00 gives amount \# 0.00.
            string fieldString = fieldName + " " + addin.request.requestInfo.fieldDefinitions.getDefinition(fieldName).format;
            application.ActiveDocument.MailMerge.Fields.Add(application.Selection.Range, fieldString);
        }

        public bool checkActiveIsTemplateDocument(string messageOnFailure)
        {
            // When another document is active, the user is told why, the template is brought back
            // to the front, and the caller stops.
            if (application.ActiveDocument != templateDocument)
            {
                System.Windows.Forms.MessageBox.Show(messageOnFailure, "Office connector", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                templateDocument.Activate();
                return false;
            }
            return true;
        }

        public void runClientMerge()
        {
            if (!checkActiveIsTemplateDocument(this.addin.request.requestInfo.userStrings.canOnlyExecuteMergeFromTemplateDocument))
            {
                return;
            }
            try
            {
                prepareOfficeForClientMerge();
                runMerge();
                // runMerge rethrows after marking the result invalid, so on failure execution
                // never reaches this point and the catch below shows the error message.
                if (validMergeDocument)
                {
                    saveDocument(resultDocument, this.addin.fileManager.getTmpPath() + this.addin.request.requestInfo.getResultFileNameToUse());
                    resultDocument.Activate();
                }
                this.addin.debugStr("Merge Finished");
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(this.addin.request.requestInfo.userStrings.errorCannotMergeDocumentAnErrorHasOccurred, "Office connector", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

        }

        private void runMerge()
        {
            validMergeDocument = true;
            // Resetting the list here makes the name checks in prepareSpecificMergeFields start
            // empty for every preview.
            this.activeMergeFieldNames = new List<string>();
            try
            {
                expandExpansionRows();
                prepareMergeFields();
                // With no merge field kept there is nothing to merge, so the prepared copy becomes
                // the result and Word's mail merge is not run.
                if (activeMergeFieldNames.Count == 0)
                {
                    convertSourceDocumentToResultDocument();
                }
                else
                {
                    doMerge();
                    postProcessMerge();
                }
            }
            catch
            {
                this.validMergeDocument = false;
                throw;
            }
            finally
            {
                // Runs on success and on failure alike: it closes the merge source without saving
                // and removes its file. After convertSourceDocumentToResultDocument the source
                // field is null, so that document stays open as the result.
                cleanupAfterMerge();
            }
        }

        private void prepareOfficeForClientMerge()
        {
            this.addin.debugStr("Preparing merge");
            templateDocument.Activate();
            // Uses the same save-then-restore order as the upload path: the template ends up bound
            // to its own name, while a separate copy exists to be opened and altered as the merge
            // source.
            saveDocument(templateDocument, this.addin.fileManager.getTmpPath() + "mergeSource.docx");
            saveDocument(templateDocument, this.addin.fileManager.getTmpPath() + this.addin.request.requestInfo.getTemplateFileNameToUse());

            mergeSourceDocument = application.Documents.Open((this.addin.fileManager.getTmpPath() + "mergeSource.docx"), false, false, false);
            mergeSourceDocument.Activate();
            mergeSourceDocument.ActiveWindow.View.ShowFieldCodes = true;
        }

        private void doMerge()
        {
            this.addin.debugStr("Starting Merge");
            NetOffice.WordApi.MailMerge mailmerge = mergeSourceDocument.MailMerge;
            try
            {
                // Opens data.csv read-only and without a conversion prompt; the last argument is
                // the connection string that selects the ODBC text driver for CSV files.
                mailmerge.OpenDataSource(
                    this.addin.request.dataSourceFileName,
                    WdOpenFormat.wdOpenFormatAuto,
                    false,
                    true,
                    false,
                    false,
                    null,
                    null,
                    true,
                    null,
                    null,
                    @"Provider=MSDASQL;Driver={Microsoft Text Driver (*.csv)}");
            }
            catch
            {
                this.addin.debugStr("Cannot open datasource for merging");
                throw;
            }

            this.addin.debugStr("Executing Merge");
            try
            {
                mailmerge.Destination = WdMailMergeDestination.wdSendToNewDocument;
                mailmerge.Execute(false);
                // Executing with a new-document destination leaves the merged document active, so
                // the active document is taken as the result.
                resultDocument = application.ActiveDocument;
                resultDocument.ActiveWindow.View.ShowFieldCodes = false;
                mergeSourceDocument.Fields.UpdateSource();
                this.addin.debugStr("Merge done");
            }
            catch
            {
                this.addin.debugStr("Error while performing merge");
                throw;
            }
        }

        private void postProcessMerge()
        {
            this.addin.debugStr("Postprocessing document");
            try
            {
                // Picture fields built by convertFieldToInlinePicture carry the \d switch, which
                // leaves pictures linked; setting SavePictureWithDocument stores each picture in
                // the result document itself.
                foreach (InlineShape inlineShape in resultDocument.InlineShapes)
                {
                    if (inlineShape.LinkFormat != null)
                    {
                        inlineShape.LinkFormat.SavePictureWithDocument = true;
                    }
                }

                // Linked pictures inside text boxes that are not yet saved with the document are
                // gathered first and changed only after the loop over shapes ends.
                List<InlineShape> linkedInlineShapesInDrawingCanvas = new List<InlineShape>();
                foreach (Shape shape in resultDocument.Shapes)
                {
                    if (shape.Type == NetOffice.OfficeApi.Enums.MsoShapeType.msoTextBox || shape.Type == NetOffice.OfficeApi.Enums.MsoShapeType.msoShapeTypeMixed)
                    {
                        if (shape.TextFrame.TextRange.InlineShapes.Count > 0)
                        {
                            foreach (InlineShape inlineshape in shape.TextFrame.TextRange.InlineShapes)
                            {
                                if (inlineshape.LinkFormat != null)
                                {
                                    if (inlineshape.LinkFormat.SavePictureWithDocument == false)
                                    {
                                        linkedInlineShapesInDrawingCanvas.Add(inlineshape);
                                    }
                                }
                            }
                        }
                    }
                }
                foreach (InlineShape inlineShape in linkedInlineShapesInDrawingCanvas)
                {
                    inlineShape.LinkFormat.SavePictureWithDocument = true;
                }

                // Every story range is scanned as well, which reaches picture fields outside the
                // main text, such as those in headers and footers.
                foreach (Range range in resultDocument.StoryRanges)
                {
                    foreach (Field field in range.Fields)
                    {
                        if (field.InlineShape != null && field.InlineShape.LinkFormat != null)
                        {
                            field.InlineShape.LinkFormat.SavePictureWithDocument = true;
                        }
                    }
                }
            }
            catch
            {
                // A failure here only leaves some pictures linked, so it is logged and the merge
                // still counts as valid.
                this.addin.debugStr("Could not postProcess document. some images may be missing");
            }
        }

        private void convertSourceDocumentToResultDocument()
        {
            // Handing the document over and clearing the source field keeps cleanupAfterMerge from
            // closing it.
            resultDocument = mergeSourceDocument;
            mergeSourceDocument = null;
        }

        private void expandExpansionRows()
        {
            // Null or empty expansion data leaves the merge source unchanged.
            if ( this.addin.request.requestInfo.rowExpansions ==null || this.addin.request.requestInfo.rowExpansions.getCount() == 0)
            {
                return;
            }
            this.addin.request.requestInfo.rowExpansions.applyExpansionsToDocument(mergeSourceDocument);
        }

        private void calculateActiveMergeFieldNames()
        {
            this.activeMergeFieldNames = new List<string>();
            addFieldsToActiveMergeFields(templateDocument.Fields);
            if (templateDocument.Shapes.Count > 0)
            {
                foreach (Shape shape in templateDocument.Shapes)
                {
                    if (shape.Type == NetOffice.OfficeApi.Enums.MsoShapeType.msoTextBox || shape.Type == NetOffice.OfficeApi.Enums.MsoShapeType.msoShapeTypeMixed)
                    {
                        if (shape.TextFrame.TextRange.Fields.Count > 0)
                        {
                            addFieldsToActiveMergeFields(shape.TextFrame.TextRange.Fields);
                        }
                    }
                }
            }
            // Story ranges include the main text again, so fields already collected above are
            // skipped by the name check in addFieldsToActiveMergeFields.
            foreach (Range range in templateDocument.StoryRanges)
            {
                addFieldsToActiveMergeFields(range.Fields);
            }
        }

        private void addFieldsToActiveMergeFields(Fields fields)
        {
            foreach (Field field in fields)
            {
                if (isElementaryMergeField(field))
                {
                    string mergeFieldName = getNameFromMergeField(field);
                    // Keeps each name once, in the order first seen.
                    if (!activeMergeFieldNames.Contains(mergeFieldName))
                    {
                        activeMergeFieldNames.Add(mergeFieldName);
                    }
                }
            }
        }

        private void prepareMergeFields()
        {
            // Walks the same places as calculateActiveMergeFieldNames (main text, text boxes and
            // story ranges), but in the merge source, and changes the fields it finds.
            prepareSpecificMergeFields(mergeSourceDocument.Fields);
            if (mergeSourceDocument.Shapes.Count > 0)
            {
                foreach (Shape shape in mergeSourceDocument.Shapes)
                {
                    if (shape.Type == NetOffice.OfficeApi.Enums.MsoShapeType.msoTextBox || shape.Type == NetOffice.OfficeApi.Enums.MsoShapeType.msoShapeTypeMixed)
                    {
                        if (shape.TextFrame.TextRange.Fields.Count > 0)
                        {
                            prepareSpecificMergeFields(shape.TextFrame.TextRange.Fields);
                        }
                    }
                }
            }
            foreach (Range range in mergeSourceDocument.StoryRanges)
            {
                prepareSpecificMergeFields(range.Fields);
            }
        }

        private void prepareSpecificMergeFields(NetOffice.WordApi.Fields fields)
        {
            foreach (Field field in fields)
            {
                // Only MERGEFIELD fields whose code starts with the keyword are handled; every
                // other field is left untouched.
                if (field.Type == NetOffice.WordApi.Enums.WdFieldType.wdFieldMergeField && isElementaryMergeField(field))
                {
                    string mergefieldname = getNameFromMergeField(field);
                    if (mergefieldname.Length == 0)
                    {
                        continue;
                    }
                    try
                    {
                        // Fields that name a column missing from the CSV header are deleted, so
                        // Word never meets an unknown field during the merge.
                        if (!this.addin.request.requestInfo.csvHeaderColumns.Contains(mergefieldname))
                        {
                            field.Delete();
                            continue;
                        }
                    }
                    catch
                    {
                        this.addin.debugStr("Kan field " + mergefieldname + " niet verwijderden");
                        throw;
                    }
                    // Only the first field seen with a given name is registered and goes through
                    // image conversion and locale formatting; later fields with that name stay as
                    // they are.
                    if (!activeMergeFieldNames.Contains(mergefieldname))
                    {
                        activeMergeFieldNames.Add(mergefieldname);
                        try
                        {
                            if (isImageField(field))
                            {
                                convertFieldToInlinePicture(field, fields);
                                // The merge field now sits inside the picture field, so locale
                                // formatting is skipped for it.
                                continue;
                            }
                        }
                        catch
                        {
                            this.addin.debugStr("Could not convert picturefield in mergefield: " + field.Code.Text);
                            throw;
                        }
                        try
                        {
                            updateLocaleFormatting(field);
                        }
                        catch
                        {
                            this.addin.debugStr("Could not update local formatting in mergefield:" + field.Code.Text);
                            throw;
                        }
                    }
                }
            }
        }

        private bool isImageField(Field field)
        {
            // A name shorter than four characters cannot carry the img_ prefix; a name such as
            // img_logo marks a field whose value is appended to the image directory path.
            if (getNameFromMergeField(field).Length < 4)
            {
                return false;
            }
            return ((getNameFromMergeField(field)).Substring(0, 4).Equals("img_"));
        }

        private void convertFieldToInlinePicture(Field field, Fields context)
        {
            string fieldtext = field.Code.Text;
            // Deleting the selected field leaves an empty selection at its position, and the
            // picture field is then added there.
            field.Select();
            application.Selection.Delete();

            // Without an image directory in the archive, the merge field is simply removed.
            if (this.addin.request.imageDataPath == null) { return; }
            // Backslashes are doubled because Word reads a single backslash inside a quoted field
            // argument as an escape; for example, C:\a\ becomes C:\\a\\.
            string imageDir = this.addin.request.imageDataPath.Replace("\\", "\\\\");
            // Builds INCLUDEPICTURE "<dir>OCTAG" \d, where OCTAG is a marker word and \d keeps the
            // picture linked instead of stored.
            Field imgField = context.Add(application.Selection.Range, WdFieldType.wdFieldIncludePicture, "\"" + imageDir + "OCTAG\" \\d");
            foreach (Range range in imgField.Code.Words)
            {
                // The marker is replaced by a nested field that holds the original merge field
                // code, so after merging the picture path is the image directory followed by the
                // field's value.
                if (range.Text == "OCTAG")
                {
                    range.Select();
                    Field instField = context.Add(application.Selection.Range, WdFieldType.wdFieldEmpty);
                    instField.Code.Select();
                    application.Selection.Delete();
                    instField.Code.Text = fieldtext;
                    instField.Update();
                }
            }
        }

        private bool isElementaryMergeField(Field field)
        {
            // The keyword plus one following character makes eleven characters, so any shorter
            // code cannot qualify.
            if (field.Code.Text.Trim().Length < 11)
            {
                return false;
            }
            else
            {
                // The check ignores case and needs whitespace right after the keyword, so
                // MERGEFIELD name passes and MERGEFIELDX does not.
                return field.Code.Text.Trim().Substring(0, 11).Trim().ToLower() == "mergefield";
            }
        }

        private string getNameFromMergeField(Field field)
        {
            // For example, MERGEFIELD amount \# 0.00 gives amount; when nothing follows the name,
            // the whole remainder is returned.
            string fieldname = field.Code.Text.Trim().Substring(11).Trim();
            if (fieldname.IndexOf(' ') == -1)
            {
                return fieldname;
            }
            fieldname = fieldname.Substring(0, fieldname.IndexOf(' '));
            return fieldname;
        }

        private void updateLocaleFormatting(Field field, bool toNative = true)
        {
            // Runs only for cultures whose decimal separator is not a comma, and only for codes
            // that contain a # numeric picture.
            if (decimalSymbol == "," || !field.Code.Text.Contains('#'))
            {
                return;
            }
            if (toNative)
            {
                // Swaps dots and commas through a placeholder, so \# #,##0.00 becomes \# #.##0,00;
                // the swap covers the whole field code text, including the name.
                field.Code.Text = field.Code.Text.Replace(",", "@#@").Replace('.', ',').Replace("@#@", ".");
            }
            else
            {
                field.Code.Text = field.Code.Text.Replace(".", "@#@").Replace(',', '.').Replace("@#@", ",");
            }
        }

        private void saveDocument(NetOffice.WordApi.Document document, string fileName)
        {
            // Always saves in docx (Word XML) format and without adding the file to the recent
            // files list.
            document.SaveAs(fileName, WdSaveFormat.wdFormatXMLDocument, null, null, false);
        }

        private void cleanupAfterMerge()
        {
            if (mergeSourceDocument != null)
            {
                mergeSourceDocument.Close(false);
                if (System.IO.File.Exists(this.addin.fileManager.getTmpPath() + "mergeSource.docx"))
                {
                    System.IO.File.Delete(this.addin.fileManager.getTmpPath() + "mergeSource.docx");
                }
            }
        }

        private void determineCulture()
        {
            // The separators come from the currency format of the current thread culture, not from
            // its general number format.
            System.Globalization.NumberFormatInfo cultureFormat = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name).NumberFormat;
            decimalSymbol = cultureFormat.CurrencyDecimalSeparator;
            thousandSeparator = cultureFormat.CurrencyGroupSeparator;
        }

    }

}
