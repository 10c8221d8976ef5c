namespace Core.Components.Pdf
{
    using System.Threading.Tasks;

    /// <summary>
    ///     Renders a <see cref="PdfDocument" /> and saves it as a PDF file.
    /// </summary>
    public interface IPdfCreatorService
    {
        /// <summary>Renders and saves; the task faults with a <see cref="PdfException" /> on a rendering error.</summary>
        Task SavePdfDocumentAsync(PdfDocument pdfDocument, string filePath);
    }
}
