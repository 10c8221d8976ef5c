using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using MigraDocCore.Rendering;
using PdfSharpCore;
using System.Threading.Tasks;

namespace Core.Components.Pdf
{
    public class PdfCreatorService : IPdfCreatorService
    {
        /// <summary>
        /// Returns at once; rendering and saving run on a separate long-running task.
        /// </summary>
        public Task SavePdfDocumentAsync(PdfDocument pdfDocument, string filePath)
        {
            return RenderAndSaveDocumentAsync(pdfDocument, filePath);
        }

        /// <summary>
        /// Converts the document to a pdf document and writes it to the given path
        /// </summary>
        /// <param name="document">Document to convert</param>
        /// <param name="filePath">Path to write file to</param>
        /// <returns>Task which faults with a PdfException if rendering or saving fails</returns>
        private static Task RenderAndSaveDocumentAsync(PdfDocument document, string filePath)
        {
            // Errors surface through the returned task rather than being thrown to the caller.
            return LongRunningTask.Run(() =>
            {
                try
                {
                    // Unicode output (PdfSharpCore always embeds the fonts), so non-Latin text in
                    // site names and values can render.
                    var pdfDocumentRenderer = new PdfDocumentRenderer(unicode: true)
                    {
                        Document = document.ConvertToDocument()
                    };
                    pdfDocumentRenderer.RenderDocument();
                    pdfDocumentRenderer.PdfDocument.Save(filePath);
                }
                catch (PdfSharpException e)
                {
                    // Only PDFsharp errors are wrapped; file system errors from Save pass through
                    // unchanged.
                    throw new PdfException("Error when rendering and saving the pdf document", e);
                }
            });
        }
    }
}
