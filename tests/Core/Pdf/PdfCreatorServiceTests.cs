/*
 * Builds a PDF report with a header, title, footer image and a table with a snapshot row, saves it
 * through IPdfCreatorService, and reads the saved file back to check that its text is there. The
 * text is read back with PdfSharpCore: each font's ToUnicode table maps glyph ids to characters,
 * and the show-text operations in the page content streams are decoded with that map.
 */
namespace Tests.Core.Pdf
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    using Autofac;

    using global::Core.Components.Pdf;
    using PdfDocument = global::Core.Components.Pdf.PdfDocument;

    using PdfSharpCore.Pdf;
    using PdfSharpCore.Pdf.Advanced;
    using PdfSharpCore.Pdf.IO;

    using Xunit;

    public class PdfCreatorServiceTests
    {
        [Fact]
        public void AReportIsSavedAsAPdfThatHoldsItsText()
        {
            // A random folder under the temp path keeps the snapshot and the report apart from
            // other runs, and the whole folder is deleted at the end.
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            var snapshot = Path.Combine(folder, "snapshot.png");
            // A blank 160 by 90 bitmap is enough, because the footer and the snapshot row only
            // need an image file to exist.
            using (var bitmap = new Bitmap(160, 90))
            {
                bitmap.Save(snapshot, ImageFormat.Png);
            }

            var path = Path.Combine(folder, "report.pdf");
            using (var font = new Font("DejaVu Sans", 9))
            using (var image = Image.FromFile(snapshot))
            using (var container = Container.Build())
            {
                var document = new PdfDocument(font);
                document.AddDocumentHeader("Companion", "4.2");
                document.AddDocumentTitle("Harbour");
                document.AddDocumentFooter(snapshot);
                var table = new PdfTable(3, document.PageContentWidth, font);
                table.AddTableCategory("Cameras");
                table.AddTableColumn("Name", "Serial");
                table.AddTableColumn("Gate", "00408C1234AB");
                table.AddTableColumn("Quay", "00408C5678CD");
                // The second snapshot path is null while both images are given, so the row has one
                // path and two images.
                table.AddSnapshotRow(new[] { snapshot, null }, new[] { image, image });
                table.AddTableRow("Recording", "continuous", "motion");
                table.KeepTogether();
                document.AddTable(table);

                container.Resolve<IPdfCreatorService>().SavePdfDocumentAsync(document, path).Wait();
            }

            var text = ReadText(path);
            // "1 ( 1 )" is the page number text as the reader produces it, since it puts a space
            // after every decoded text operation.
            foreach (var word in new[] { "Companion", "4.2", "Harbour", "Cameras", "Name", "Gate", "00408C5678CD", "Recording", "motion", "1 ( 1 )" })
            {
                Assert.Contains(word, text);
            }

            Directory.Delete(folder, true);
        }

        /// <summary>
        ///     The text of every page: each shown glyph string mapped to Unicode through its font's
        ///     ToUnicode table (one-glyph ranges, as PdfSharpCore writes them).
        /// </summary>
        private static string ReadText(string path)
        {
            var text = new StringBuilder();
            var document = PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly);
            foreach (var page in document.Pages)
            {
                // Each page lists its fonts by resource name, such as "/F0"; the leading slash is
                // dropped so the names match the operand of Tf in the content stream.
                var fonts = page.Resources.Elements.GetDictionary("/Font");
                var maps = fonts.Elements.Keys.ToDictionary(key => key.TrimStart('/'), key =>
                {
                    var toUnicode = Encoding.ASCII.GetString(fonts.Elements.GetDictionary(key).Elements.GetDictionary("/ToUnicode").Stream.UnfilteredValue);
                    // Only entries whose three fields are four hex digits each are read, and the
                    // first and third become the glyph id and its Unicode character, so each entry
                    // maps one glyph; the middle field is not checked.
                    return Regex.Matches(toUnicode, "<([0-9A-F]{4})><[0-9A-F]{4}><([0-9A-F]{4})>").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => (char)System.Convert.ToInt32(m.Groups[2].Value, 16));
                });
                // UnfilteredValue gives the decoded stream bytes, and all content streams of the
                // page are joined so operators split across streams are read in order.
                var content = string.Concat(page.Contents.Elements.Select(item => Encoding.ASCII.GetString(((PdfDictionary)((PdfReference)item).Value).Stream.UnfilteredValue)));
                var map = new Dictionary<string, char>();
                // Walks the font selections and hex text strings in the order they appear, so each
                // string is decoded with the font selected last.
                foreach (Match operation in Regex.Matches(content, "/(\\w+) [\\d.]+ Tf|<([0-9A-F]+)> Tj"))
                {
                    if (operation.Groups[1].Success)
                    {
                        // A Tf switches the current map; any text shown before the first Tf would
                        // be looked up in the empty map.
                        map = maps[operation.Groups[1].Value];
                        continue;
                    }

                    var glyphs = operation.Groups[2].Value;
                    // Every four hex digits are one glyph id: "<00240025> Tj" gives the ids "0024"
                    // and "0025", which become two characters followed by one space.
                    text.Append(Enumerable.Range(0, glyphs.Length / 4).Select(i => map[glyphs.Substring(i * 4, 4)]).ToArray()).Append(' ');
                }
            }

            return text.ToString();
        }
    }
}
