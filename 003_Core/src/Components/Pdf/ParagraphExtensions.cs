namespace Core.Components.Pdf
{
    using MigraDocCore.DocumentObjectModel;
    using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
    using MigraDocCore.DocumentObjectModel.Shapes;

    using PdfSharpCore.Utils;

    using SixLabors.ImageSharp.PixelFormats;

    /// <summary>
    ///     Adds an image file to a paragraph, as MigraDoc 1.3 did; MigraDocCore takes an image source.
    /// </summary>
    internal static class ParagraphExtensions
    {
        public static Image AddImage(this Paragraph paragraph, string imagePath)
        {
            if (ImageSource.ImageSourceImpl == null)
            {
                ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
            }

            return paragraph.AddImage(ImageSource.FromFile(imagePath));
        }
    }
}
