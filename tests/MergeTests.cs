/*
 * xUnit facts for the field and preview buttons. AddField inserts merge fields into the template,
 * and Preview merges the request's data into a new document named after templateFileName. The
 * facts also cover the boxes shown when the template is not the active document or the data file
 * is missing.
 */
using System.IO;
using System.Linq;
using NetOffice.WordApi;
using Xunit;

namespace OfficeConnectorClient.Tests
{
    public class MergeTests
    {
        [Fact]
        public void AddFieldInsertsMergeFieldsAtTheInsertionPointOfTheTemplateOnly()
        {
            AddinSession.WriteArchive();
            using (var session = new AddinSession().Start())
            {
                var template = session.word.ActiveDocument;
                session.AddField("name");
                session.AddField("amount");
                // The first two fields are the new ones, name with a MERGEFORMAT switch and amount
                // with a number picture. The third is the template's own name field, so insertions
                // land before the existing text.
                Assert.Equal(new[] { "MERGEFIELD name \\* MERGEFORMAT", "MERGEFIELD amount \\# \"#.##0,00\"", "MERGEFIELD name" },
                    template.Fields.Cast<Field>().Take(3).Select(field => field.Code.Text.Trim()));

                // An empty list means Preview showed no box. Preview leaves the merged document
                // active, so the next AddField is refused with one box.
                Assert.Empty(AddinSession.Answering(0, () => session.Preview()));
                Assert.Equal(new[] { "You can only add fields to the template document" }, AddinSession.Answering(1, () => session.AddField("name")));
                Assert.Same(template, session.word.ActiveDocument);
                Assert.Equal(8, template.Fields.Count);
                // The template on disk already holds both inserted fields ahead of "Dear".
                Assert.StartsWith(" MERGEFIELD name \\* MERGEFORMAT «name» MERGEFIELD amount",
                    AddinSession.Paragraphs(session.WorkFolder + "Template_invoice.docx")[0]);
            }
        }

        [Fact]
        public void PreviewMergesEachRowOfTheDataIntoTheTemplate()
        {
            AddinSession.WriteArchive();
            using (var session = new AddinSession().Start())
            {
                string work = session.WorkFolder;
                Assert.Empty(AddinSession.Answering(0, () => session.Preview()));
                Assert.Equal(work + "invoice.docx", session.word.ActiveDocument.FullName);
                // The intermediate merge source is not left in the work folder.
                Assert.False(File.Exists(work + "mergeSource.docx"));
                // The picture path points into the work folder's image subfolder and uses the
                // platform's separator.
                string picture = " INCLUDEPICTURE \"" + work + "image" + Path.DirectorySeparatorChar + "photo.png\" ";
                // Two records, each with its own Item and Packed lines per row expansion. The
                // amount is formatted with grouping and two decimals, an unknown field stays
                // empty, and the quotes inside data values are kept.
                Assert.Equal(new[] {
                    "Dear Smith, J.,", "Total: 1,234.50", "Unknown: ", picture, "Item", "Apples", "Item", "Pears", "", "Packed", "Apples", "Packed", "Pears", "", "",
                    "Dear Jones,", "Total: 7.00", "Unknown: ", picture, "Item", "Plums", "Item", "Figs \"dried\"", "", "Packed", "Plums", "Packed", "Figs \"dried\"", "" },
                    AddinSession.Paragraphs(work + "invoice.docx"));

                // The merged document is now active, so a second preview is refused.
                Assert.Equal(new[] { "You can only create a preview from the template document" }, AddinSession.Answering(1, () => session.Preview()));
            }
        }

        [Fact]
        public void PreviewWithoutKnownFieldsShowsTheTemplateWithoutFields()
        {
            // The edits drop the five column declarations and rename rowExpansions to none. Every
            // field then merges empty, and a single copy without the picture remains.
            AddinSession.WriteArchive("<col>name</col><col>amount</col><col>img_photo</col><col>item_0</col><col>item_1</col>", "", "<rowExpansions>", "<none>", "</rowExpansions>", "</none>");
            using (var session = new AddinSession().Start())
            {
                session.Preview();
                Assert.Equal(new[] { "Dear ,", "Total: ", "Unknown: ", "", "Item", "", "", "Packed", "", "" }, AddinSession.Paragraphs(session.WorkFolder + "invoice.docx"));
            }
        }

        [Fact]
        public void PreviewWithoutItsDataTellsTheUser()
        {
            AddinSession.WriteArchive();
            using (var session = new AddinSession().Start())
            {
                // Deleted after Start, so unpacking succeeded and only the preview fails, leaving
                // neither output nor intermediate file.
                File.Delete(session.WorkFolder + "data.csv");
                Assert.Equal(new[] { "Cannot create a preview. An error has occurred while generating the preview" },
                    AddinSession.Answering(1, () => session.Preview()));
                Assert.False(File.Exists(session.WorkFolder + "invoice.docx"));
                Assert.False(File.Exists(session.WorkFolder + "mergeSource.docx"));
            }
        }
    }
}
