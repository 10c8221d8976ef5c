namespace Services.Components.TelvonexWebHostAddresses
{
    using Core.Components.Settings;

    /// <summary>
    ///     The hosts of the cloud's web services. The default points at this machine, where the
    ///     cloud stand-in answers; a deployment writes the cloud's hosts into the setting.
    /// </summary>
    public interface ITelvonexWebServicesSetting : IReadSetting<WebServiceHosts>
    {
    }

    internal class TelvonexWebServicesSetting : ApplicationReadOnlySetting<WebServiceHosts>, ITelvonexWebServicesSetting
    {
        public TelvonexWebServicesSetting()
            : base(new WebServiceHosts
            {
                TelvonexWebServiceHosts = new SerializableList<string>(new[] { "https://127.0.0.1/" }),
                TelvonexSoapWebServiceHost = "https://127.0.0.1/soap/"
            })
        {
        }
    }
}
