/*
 * Signals a failed site import, optionally wrapping the exception that caused it.
 */
namespace Services.Components.Sites.Import
{
    using System;

    [Serializable]
    public class ImportSiteException : Exception
    {
        public ImportSiteException(Exception innerException = null)
            : base(string.Empty, innerException)
        {
        }
    }
}
