namespace Services.Components.ConfigurationSheet.Composer
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading.Tasks;

    using Telvonex.Core.DependencyInjection;

    /// <summary>
    /// Saves the configuration sheet's page images as temporary PNG files; one instance keeps
    /// the temporary folder between prints.
    /// </summary>
    [SingleInstance]
    public interface IImageFileService
    {
        /// <summary>
        /// Deletes the temporary folder and its files; failures are logged.
        /// </summary>
        void RemoveTempFolder();

        /// <summary>
        /// Saves each image as a PNG file in the temporary folder and gives the files' paths.
        /// </summary>
        /// <param name="images">The page images.</param>
        /// <exception cref="ConfigurationSheetException">The folder or an image could not be written.</exception>
        Task<IList<string>> SaveImagesAsync(IList<Image> images);
    }
}
