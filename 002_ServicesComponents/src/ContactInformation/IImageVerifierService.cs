namespace Services.Components.ContactInformation
{
    /// <summary>
    /// Checks that a file holds an image.
    /// </summary>
    public interface IImageVerifierService
    {
        /// <summary>
        /// Determines whether the file can be read as an image.
        /// </summary>
        /// <param name="path">The file.</param>
        bool IsImageFile(string path);
    }
}
