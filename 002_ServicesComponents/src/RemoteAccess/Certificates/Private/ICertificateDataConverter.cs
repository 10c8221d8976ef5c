namespace Services.Components.RemoteAccess.Certificates.Private
{
    using Telvonex.Web.Data;

    /// <summary>
    ///     Turns certificates into the stored JSON text and back.
    /// </summary>
    internal interface ICertificateDataConverter
    {
        /// <summary>Reads the stored text; empty text gives no certificates.</summary>
        CertificateData ConvertToCertificateData(RemoteData certificatesData);

        RemoteData ConvertToRemoteData(CertificateData certificateData);
    }
}
