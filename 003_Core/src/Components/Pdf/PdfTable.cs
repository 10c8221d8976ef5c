/*
 * Builds a MigraDoc table for PdfDocument.AddTable: a fixed 3 cm bold label column plus columns-1
 * data columns. Content arrives row by row (AddTableRow), column by column (AddTableColumn, which
 * breaks over-wide words after measuring them with PdfSharpCore), as full-width category bands, or
 * as an image row inserted on top. The live Table is handed over by ConvertToTable, so every
 * addition must come before the document is rendered. KeepTogether asks the renderer to keep all
 * rows on one page.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharp = PdfSharpCore;
using Color = MigraDocCore.DocumentObjectModel.Color;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;

namespace Core.Components.Pdf
{
    public class PdfTable
    {
        /// <summary>
        /// Images are sized to 94% of the cell dimension that limits them, leaving a small gap to
        /// the borders.
        /// </summary>
        private const double ImageScaleFactor = 0.94;
        private const int CategoryFontSize = 9;
        private const int MaxColumns = 5;
        private const double SnapshotHeight = 2.75;

        /// <summary>
        /// Widths in points that one unbroken run of text may reach before InsertSpacesInLongWords
        /// breaks it; Arabic UI text gets the narrower limit.
        /// </summary>
        private const int ArabicMaxWordWidth = 70;
        private const int DefaultMaxWordWidth = 95;
        private const string ArabicLanguageCode = "ar";
        private readonly int maxWordWidth;

        private readonly int columns;
        private readonly Table table;
        private readonly Unit columnWidth;

        private readonly Unit firstColumnWidth = Unit.FromCentimeter(3);
        private readonly Color telvonexColor = new Color(255, 85, 85, 85);
        private readonly Font font;
        /// <summary>
        /// Counts every AddTableColumn call; modulo columns it gives the column the next call
        /// fills.
        /// </summary>
        private int totalColumns;

        public PdfTable(int columns, double contentWidth, Font font)
        {
            this.columns = columns;

            table = new Table
            {
                Borders = { Width = 0.1, Color = telvonexColor }
            };
            Column firstColumn = table.AddColumn(firstColumnWidth);
            firstColumn.Format.Font.Bold = true;

            // The divisor is fixed at 4 whatever columns is: with 498.6 pt of content and a 3 cm
            // (about 85.0 pt) first column, each data column is (498.6 - 85.0) / 4 ≈ 103.4 pt.
            columnWidth = (contentWidth - (double)firstColumnWidth) / 4;
            for (int i = 1; i < columns; i++)
            {
                table.AddColumn(columnWidth);
            }

            // The check uses the UI culture at construction time; a later culture change does not
            // affect this table.
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals(ArabicLanguageCode))
            {
                maxWordWidth = ArabicMaxWordWidth;
            }
            else
            {
                maxWordWidth = DefaultMaxWordWidth;
            }

            this.font = font;
        }

        public void AddTableCategory(string categoryText)
        {
            var row = new Row { Shading = { Color = telvonexColor } };
            Cell cell = row.Cells[0];
            cell.Format.Font.Bold = false;
            cell.Format.Font.Color = Colors.White;
            cell.Format.Font.Size = CategoryFontSize;
            // Merging columns-1 cells to the right stretches the category text across the full
            // table width.
            cell.MergeRight = columns - 1;
            cell.AddParagraph(categoryText);
            table.Rows.Add(row);
        }

        /// <summary>
        /// Add a row to the table. Content should not exceed the column count of the table
        /// </summary>
        /// <param name="content">Content to add in table, one entry per cell</param>
        public void AddTableRow(params string[] content)
        {
            Row row = table.AddRow();
            // Cell i receives content[i]; shorter arrays leave the trailing cells of the row
            // empty.
            for (int i = 0; i < content.Length; i++)
            {
                row.Cells[i].AddParagraph(content[i]);
            }
        }

        /// <summary>
        /// Add a column to the table
        /// If a word is too wide for a table cell, whitespaces are inserted in it
        /// as line feeds to achieve a better look
        /// </summary>
        /// <param name="content">Content to add in table, amount of content added should be the same as the column count for each row</param>
        public void AddTableColumn(params string[] content)
        {
            // With columns = 4, calls 0 to 3 fill columns 0 to 3, and call 4 wraps to column 0,
            // which first appends a fresh block of content.Length rows.
            int column = totalColumns++ % columns;
            if (column == 0)
            {
                for (int i = 0; i < content.Length; i++)
                {
                    table.AddRow();
                }
            }
            for (int i = 0; i < content.Length; i++)
            {
                // Addresses the last content.Length rows, that is, the current block, so every
                // call within one block must pass the same number of entries.
                Row row = table.Rows[i + table.Rows.Count - content.Length];
                row.Cells[column].AddParagraph(InsertSpacesInLongWords(content[i]));
            }
        }

        public void AddSnapshotRow(IList<string> imagePaths, IEnumerable<Image> images)
        {
            // Images are matched to imagePaths by index, so both must be in the same order and
            // images needs an entry at every index that has a non-null path.
            var imageList = images.ToList();
            var row = new Row
            {
                Height = Unit.FromCentimeter(SnapshotHeight),
                HeightRule = RowHeightRule.Exactly,
                VerticalAlignment = VerticalAlignment.Center,
                Format = { Alignment = ParagraphAlignment.Center }
            };

            for (int i = 0; i < imagePaths.Count; i++)
            {
                var imagePath = imagePaths[i];
                if (imagePath == null)
                {
                    continue;
                }

                // The offset of one skips the label column; a null path leaves its cell empty.
                Cell cell = row.Cells[i + 1];
                cell.VerticalAlignment = VerticalAlignment.Center;
                cell.Format.Alignment = ParagraphAlignment.Center;
                Paragraph paragraph = cell.AddParagraph();
                var image = paragraph.AddImage(imagePath);
                image.LockAspectRatio = true;
                // Compares how much each dimension overflows its cell and pins the tighter one: a
                // 640x480 image gives 640 / 103.4 ≈ 6.19 against 480 / 77.95 ≈ 6.16 for a 2.75 cm
                // row, so the width is fixed.
                if (imageList[i].Width / (float)columnWidth > imageList[i].Height / (float)row.Height)
                {
                    image.Width = columnWidth;
                    image.ScaleWidth = ImageScaleFactor;
                }
                else
                {
                    image.Height = row.Height;
                    image.ScaleHeight = ImageScaleFactor;
                }
            }

            // Inserted at index 0, so the snapshots appear above every row added so far.
            table.Rows.InsertObject(0, row);
        }

        public void KeepTogether()
        {
            // KeepWith equal to the count of following rows ties the first row to all the rest, so
            // the table is not split across pages.
            table.Rows[0].KeepWith = table.Rows.Count - 1;
        }

        internal Table ConvertToTable()
        {
            return table;
        }

        /// <summary>
        /// Inserts spaces in string to ensure that no string is wider then our allowed table cells.
        /// </summary>
        /// <param name="content">string to expand</param>
        /// <returns>Expanded string content if to long else sent string is returned</returns>
        private string InsertSpacesInLongWords(string content)
        {
            // A throwaway PdfSharpCore page exists only to give XGraphics something to measure
            // text against.
            using (var document = new PdfSharp.Pdf.PdfDocument())
            {
                PdfPage page = document.AddPage();
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                {
                    var xFont = new XFont(font.Name, font.Size);
                    // Text that is blank or already fits within maxWordWidth is returned
                    // unchanged.
                    if (content.Trim().Length > 0 && gfx.MeasureString(content, xFont).Width > maxWordWidth)
                    {
                        var result = new StringBuilder();
                        var buffer = new StringBuilder();
                        // Characters collect in a buffer; when the buffer grows too wide, a space
                        // goes in before its last character and the chunk is flushed, so "ABCDEFG"
                        // overflowing at G becomes "ABCDEF G". Whitespace flushes too, so
                        // measuring restarts for every word.
                        foreach (var ch in content)
                        {
                            buffer.Append(ch);
                            if (gfx.MeasureString(buffer.ToString(), xFont).Width > maxWordWidth)
                            {
                                buffer.Insert(buffer.Length - 1, " ");
                                result.Append(buffer);
                                buffer.Clear();
                            }
                            else if (char.IsWhiteSpace(ch))
                            {
                                result.Append(buffer);
                                buffer.Clear();
                            }
                        }
                        result.Append(buffer);
                        return result.ToString();
                    }
                    else
                    {
                        return content;
                    }
                }
            }
        }
    }
}
