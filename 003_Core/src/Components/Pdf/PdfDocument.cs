/*
 * Builds a MigraDoc report document that PdfCreatorService later renders and saves. The
 * constructor sets four equal 1.7 cm margins, adds one section and copies the given font into the
 * Normal style. Callers then add a shaded title band, a three-part page header, an optional
 * right-aligned logo footer and PdfTable contents. Body content always goes to the last section,
 * each piece followed by an empty spacing paragraph. ConvertToDocument hands over the live
 * Document itself, so anything added afterwards also shows up in it.
 */
using System.Drawing;
using System.Globalization;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using Color = MigraDocCore.DocumentObjectModel.Color;
using Font = System.Drawing.Font;

namespace Core.Components.Pdf
{
    using MigraDoc = MigraDocCore;

    public class PdfDocument
    {
        private const int TitleFontSize = 14;
        private const double MarginInCentimeter = 1.7;
        private const double LogoWidth = 30;
        private const string Separator = " ";
        private const string ParanthesisStart = " (";
        private const string ParanthesisEnd = ")";
        private readonly Document document;
        private readonly Color telvonexColor = new Color(255, 85, 85, 85);
        private readonly Font font;

        public PdfDocument(Font font)
        {
            document = new Document();
            document.DefaultPageSetup.LeftMargin = Unit.FromCentimeter(MarginInCentimeter);
            document.DefaultPageSetup.RightMargin = Unit.FromCentimeter(MarginInCentimeter);
            document.DefaultPageSetup.TopMargin = Unit.FromCentimeter(MarginInCentimeter);
            document.DefaultPageSetup.BottomMargin = Unit.FromCentimeter(MarginInCentimeter);
            document.AddSection();
            this.font = font;

            var style = document.Styles["Normal"];
            style.Font.Name = font.Name;
            style.Font.Size = font.Size;
        }

        public double PageContentWidth
        {
            get
            {
                // Unit values cast to float give points: a 595 pt page with two 1.7 cm margins
                // (about 48.2 pt each) leaves about 498.6 pt for content.
                var margins = (float)document.DefaultPageSetup.LeftMargin + (float)document.DefaultPageSetup.RightMargin;
                return (float)document.DefaultPageSetup.PageWidth - margins;
            }

        }

        public void AddDocumentTitle(string siteName)
        {
            var table = new Table
            {
                Borders = { Width = 0.1, Color = telvonexColor }
            };
            // A single column spans the whole content width, so the shaded title row fills the
            // band from margin to margin.
            table.AddColumn(PageContentWidth);
            var row = new Row { Shading = { Color = telvonexColor } };
            Cell cell = row.Cells[0];
            cell.Format.Alignment = ParagraphAlignment.Center;
            cell.Format.Font.Color = Colors.White;
            cell.Format.Font.Name = font.Name;
            cell.Format.Font.Size = TitleFontSize;
            cell.AddParagraph(siteName);
            table.Rows.Add(row);
            document.LastSection.Add(table);
            // The empty paragraph keeps the next table from sitting directly against the title
            // band.
            AddParagraphSpacing();
        }

        public void AddDocumentHeader(string productName, string version)
        {
            // Three equal thirds: product and version on the left, the creation time in the
            // middle, page numbering on the right.
            double columnWidth = PageContentWidth / 3d;

            // Goes into the first section's primary header, so it repeats on every page of that
            // section.
            Table table = document.Sections[0].Headers.Primary.AddTable();
            table.AddColumn(columnWidth);
            table.AddColumn(columnWidth);
            table.AddColumn(columnWidth);

            Row firstRow = table.AddRow();
            firstRow.Format.Font.Color = telvonexColor;
            firstRow.Format.Alignment = ParagraphAlignment.Center;
            firstRow.Cells[0].AddParagraph(string.Join(Separator, productName, version));
            firstRow.Cells[0].Format.Alignment = ParagraphAlignment.Left;
            // The time is taken when the header is added, not when the PDF is rendered, and is
            // formatted with the current culture.
            firstRow.Cells[1].AddParagraph(System.DateTime.Now.ToString(CultureInfo.CurrentCulture));
            firstRow.Cells[1].Format.Alignment = ParagraphAlignment.Center;
            Paragraph paragraph = firstRow.Cells[2].AddParagraph();
            // The page field, then " (", the total-page field and ")", render for example as "2
            // (5)".
            paragraph.AddPageField();
            paragraph.AddText(ParanthesisStart);
            paragraph.AddNumPagesField();
            paragraph.AddText(ParanthesisEnd);
            firstRow.Cells[2].Format.Alignment = ParagraphAlignment.Right;
        }
   
        public void AddDocumentFooter(string imagePath)
        {
            // A null or empty path means no footer is added at all.
            if (string.IsNullOrEmpty(imagePath))
            {
                return;
            }

            // Zero spacing before and after keeps the 30 mm logo tight against the bottom margin.
            HeaderFooter footer = document.Sections[document.Sections.Count - 1].Footers.Primary;
            footer.Format.SpaceAfter = Unit.FromCentimeter(0);
            footer.Format.SpaceBefore = Unit.FromCentimeter(0);
            Paragraph paragraph = footer.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Right;
            MigraDoc.DocumentObjectModel.Shapes.Image image = paragraph.AddImage(imagePath);
            image.Width = Unit.FromMillimeter(LogoWidth);
        }

        public void AddTable(PdfTable pdfTable)
        {
            // Tables stack in the order they are added, each followed by a spacing paragraph.
            Section section = document.LastSection;
            section.Add(pdfTable.ConvertToTable());
            AddParagraphSpacing();
        }
        
        internal Document ConvertToDocument()
        {
            return document;
        }

        private void AddParagraphSpacing()
        {
            document.LastSection.AddParagraph();
        }
    }
}
