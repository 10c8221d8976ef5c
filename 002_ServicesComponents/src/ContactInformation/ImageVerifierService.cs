namespace Services.Components.ContactInformation
{
    using System;
    using System.Drawing;
    using System.IO;

    using Telvonex.Core.Logging;

    /// <summary>
    /// Checks an image file by loading it with GDI+.
    /// </summary>
    internal class ImageVerifierService : IImageVerifierService
    {
        public bool IsImageFile(string path)
        {
            try
            {
                using (Image.FromFile(path))
                {
                    return true;
                }
            }
            catch (OutOfMemoryException)
            {
                // GDI+ reports a file that is no image this way.
                Log.Info("Not an image file: {0}", path);
            }
            catch (IOException)
            {
                Log.Info("Could not read image file: {0}", path);
            }
            catch (ArgumentException)
            {
                Log.Info("Not an image file: {0}", path);
            }

            return false;
        }
    }
}
